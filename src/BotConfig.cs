/*
 * Loads bot definitions from a JSON array into a dictionary keyed by bot id and returns them by
 * id, with an empty fallback when an id is missing. BotData parses each array element. It reads
 * timing values with their own defaults, and a unit list whose entries are either short type names
 * or full objects.
 */
using System.Collections.Generic;
using CharacterModule;

public class BotConfig
{
    /// <summary>
    /// Stays null when the parameterless constructor is used; the lookups below check for that, and
    /// GetData then returns null.
    /// </summary>
    private Dictionary<string, BotData> _config;

    public BotConfig()
    {
    }

    public BotConfig(JSONObject j)
    {
        _config = new Dictionary<string, BotData>();
        for (int i = 0; i < j.list.Count; i++)
        {
            BotData data = new BotData(j.list[i]);
            // Dictionary.Add throws if two entries share a BotId, so bot ids in the JSON must be
            // unique.
            _config.Add(data.BotId, data);
        }
    }

    public Dictionary<string, BotData> GetData()
    {
        return _config;
    }

    public BotData GetBotData(string id)
    {
        if (_config != null && _config.ContainsKey(id))
        {
            return _config[id];
        }

        // The fallback comes from the empty constructor, so its floats are 0 and its strings null,
        // not the 3, 6, 2, 2 and 4 defaults that the JSON constructor applies.
        return new BotData();
    }

    public BotData GetDefaultBotData()
    {
        return GetBotData("Default");
    }
}

public class BotData
{
    public class Unit
    {
        public string name;
        public CharacterManager.CharacterTypes type;
        public int rank;
        public int level;
        /// <summary>
        /// Weights stay at 1 and 0 for units given as plain strings; only object entries override
        /// them.
        /// </summary>
        public int weight1 = 1;
        public int weight2 = 0;
    }

    public string BotId;
    public string BotName;
    public float SpawnCooldownMin;
    public float SpawnCooldownMax;
    public float ThinkInterval;
    public float BattleStartDelayMin;
    public float BattleStartDelayMax;

    public List<Unit> Units = new List<Unit>();

    public BotData()
    {
    }

    public BotData(JSONObject j)
    {
		BotId = j.GetString("bot_id", string.Empty);
		BotName = j.GetString("bot_name", string.Empty);
		SpawnCooldownMin = j.GetFloat("spawn_cooldown_min", 3f);
		SpawnCooldownMax = j.GetFloat("spawn_cooldown_max", 6f);
		ThinkInterval = j.GetFloat("think_interval", 2f);
		BattleStartDelayMin = j.GetFloat("battle_start_delay_min", 2f);
		BattleStartDelayMax = j.GetFloat("battle_start_delay_max", 4f);

		Units.Clear();

		JSONObject listUnit = j.GetField("units");
		if (listUnit != null)
		{
			for (int i = 0, count = listUnit.Count; i < count; i++)
			{
				JSONObject unitData = listUnit[i];
				Unit unit = new Unit();
				// A plain string entry is shorthand: RIFLE, MG and MORTAR each map to a type with
				// rank and level 1, and any other string leaves type at the enum's zero value.
				if (unitData.IsString)
				{
					switch (unitData.str)
					{
						case "RIFLE":
							unit.type = CharacterModule.CharacterManager.CharacterTypes.LIGHT_INFANTRY;
							break;
						case "MG":
							unit.type = CharacterModule.CharacterManager.CharacterTypes.HEAVY_INFANTRY;
							break;
						case "MORTAR":
							unit.type = CharacterModule.CharacterManager.CharacterTypes.MORTAR;
							break;
					}
					unit.rank = 1;
					unit.level = 1;
				}
				else
				{
					unit.type = unitData.GetEnum<CharacterModule.CharacterManager.CharacterTypes>("type", CharacterModule.CharacterManager.CharacterTypes.NONE);
					unit.rank = unitData.GetInt("rank", 1);
					unit.level = unitData.GetInt("level", 1);
					unit.weight1 = unitData.GetInt("weight1", 1);
					unit.weight2 = unitData.GetInt("weight2", 0);
				}
				Units.Add(unit);
			}
		}
    }
}
