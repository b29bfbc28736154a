/*
 * Downloads five configuration sets from the game server when the component starts and keeps the
 * parsed results in static fields. Start launches one coroutine per set; each counts itself as
 * requested, waits for its request, then on success parses the JSON, hands it to GameConfig or
 * stores a config object, and counts itself as loaded. ConfigsLoaded compares the two counters,
 * and the static getters expose the stored configs to the rest of the game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConfigData : MonoBehaviour 
{
    static BotConfig _botConfig;
    static CampaignConfig _campaignConfig;
    static ChestConfig _chestConfig;
    static RankConfig _rankConfig;

    /// <summary>
    /// Static, so shared by every instance; Start resets both to zero before launching the loads.
    /// </summary>
    internal static int _requestedConfigs;
    internal static int _loadedConfigs;

    public static bool ConfigsLoaded()
    {
        // StartCoroutine runs each coroutine up to its first yield at once, so _requestedConfigs
        // is already 5 when Start returns and this is true only after all five succeed; with one
        // failed download loaded stays at 4 and this stays false. The > 0 check keeps it false
        // before Start has run, when both counters are 0.
        return _loadedConfigs > 0 && _loadedConfigs >= _requestedConfigs;
    }
		
    private void Start()
    {
        _requestedConfigs = 0;
        _loadedConfigs = 0;
        StartCoroutine(LoadGameConfig ());
        StartCoroutine(LoadRankConfig());
        StartCoroutine(LoadCampaignConfig());
        StartCoroutine(LoadBotConfig());
        StartCoroutine(LoadChestConfig());
    }
    
    IEnumerator LoadGameConfig()
    {
        _requestedConfigs++;
        WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/gameconfig", null, ProfileManager.GetWWWHeader());
        // Yielding the WWW suspends the coroutine until the request finishes or fails; the loaded
        // counter is incremented only in the success branch below.
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Game config data loading returned error: " + www.error);
        }
        else
        {
            JSONObject j = new JSONObject(www.text, -2, false, false);
					
            GameConfig.LoadConfig(j);
            _loadedConfigs++;
        }
    }

    IEnumerator LoadRankConfig()
    {
        _requestedConfigs++;
        WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/rank", null, ProfileManager.GetWWWHeader());
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Rank config data loading returned error: " + www.error);
        }
        else
        {
            JSONObject j = new JSONObject(www.text, -2, false, false);
            _rankConfig = new RankConfig(j);
            _loadedConfigs++;
        }
    }
    
    IEnumerator LoadCampaignConfig()
    {
        _requestedConfigs++;
        WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/campaign", null, ProfileManager.GetWWWHeader());
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Campaign config data loading returned error: " + www.error);
        }
        else
        {
            JSONObject j = new JSONObject(www.text, -2, false, false);
            _campaignConfig = new CampaignConfig(j);
            _loadedConfigs++;
        }         
    }

    IEnumerator LoadBotConfig()
    {
        _requestedConfigs++;
        WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/bot", null, ProfileManager.GetWWWHeader());
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Bot config data loading returned error: " + www.error);
        }
        else
        {
            JSONObject j = new JSONObject(www.text, -2, false, false);
            _botConfig = new BotConfig(j);
            _loadedConfigs++;
        }                 
    }

    IEnumerator LoadChestConfig()
    {
        _requestedConfigs++;
        WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/chest", null, ProfileManager.GetWWWHeader());
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Chest config data loading returned error: " + www.error);
        }
        else
        {
            JSONObject j = new JSONObject(www.text, -2, false, false);
            _chestConfig = new ChestConfig(j);
            _loadedConfigs++;
        }
    }
    
    public static RankConfig GetRankConfig()
    {
        // Each getter returns a fresh empty config while its download has not succeeded, so
        // callers get no null but a config whose lookups fall back to defaults.
        if (_rankConfig == null) return new RankConfig();
        return _rankConfig;
    }

    public static CampaignConfig GetCampaignConfig()
    {
        if (_campaignConfig == null) return new CampaignConfig();
        return _campaignConfig;
    }

    public static BotConfig GetBotConfig()
    {
        if (_botConfig == null) return new BotConfig();
        return _botConfig;
    }

    public static ChestConfig GetChestConfig()
    {
        if (_chestConfig == null) return new ChestConfig();
        return _chestConfig;
    }
}
