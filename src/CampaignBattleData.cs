/// <summary>
/// Holds the settings of one campaign battle, read by key from a JSON object in the constructor;
/// the parameterless constructor leaves every field at its C# default. Each read passes a fallback
/// value, so a missing key gives a 120 battle duration, 35 win XP, 5 loss XP, 100 points per side,
/// zero key and gold rewards, and the VictoryPointControl match type. Nothing is range-checked, so
/// zero or negative values pass through as read.
/// </summary>
public class CampaignBattleData
{
    public int BattleIndex;
    public string BattleTitle;
    public string BattleName;
    public string BattleDescription;
    public string TitleText;
    public string Scene;
    public int BattleDuration;
    public string EnemyBot;
    public int WinXP;
    public int LossXP;
    public int PlayerPoints;
    public int EnemyPoints;
		
    public int WinGoldenKeys;
    public int WinSilverKeys;
    public int WinGold;
		
    public bool BonusMap;
    public MatchType Type;
		
    public CampaignBattleData()
    {
        
    }
    public CampaignBattleData(JSONObject j)
    {
        BattleIndex = j.GetInt("battle_index", 0);
        BattleTitle = j.GetString("battle_title", string.Empty);
        BattleName = j.GetString("battle_name", string.Empty);
        BattleDescription = j.GetString("battle_description", string.Empty);
        TitleText = j.GetString("title_text", string.Empty);
        Scene = j.GetString("scene", string.Empty);
        BattleDuration = j.GetInt("battle_duration", 120);
        EnemyBot = j.GetString("enemy_bot", string.Empty);
        WinXP = j.GetInt("win_xp", 35);
        LossXP = j.GetInt("loss_xp", 5);
        PlayerPoints = j.GetInt("player_points", 100);
        EnemyPoints = j.GetInt("enemy_points", 100);
        BonusMap = j.GetBool("bonus_map", false);
        Type = j.GetEnum<MatchType>("match_type", MatchType.VictoryPointControl);
        WinGoldenKeys = j.GetInt("winG_key", 0);
        WinSilverKeys = j.GetInt("winS_key", 0);
        WinGold = j.GetInt("winGold", 0);
    }
}
