/*
 * Loads campaign battles from a JSON array into a dictionary sorted by battle index, and answers
 * lookups by index or by progress. A later entry with the same index replaces an earlier one.
 */
using System.Collections.Generic;

public class CampaignConfig
{
    private SortedDictionary<int, CampaignBattleData> _config;

    public CampaignConfig()
    {
    }

    public CampaignConfig(JSONObject j)
    {
        _config = new SortedDictionary<int, CampaignBattleData>();
        for (int i = 0; i < j.list.Count; i++)
        {
            CampaignBattleData data = new CampaignBattleData(j.list[i]);
            if (_config.ContainsKey(data.BattleIndex))
            {
                _config[data.BattleIndex] = data;
            }
            else
            {
                _config.Add(data.BattleIndex, data);
            }
        }
    }

    public SortedDictionary<int, CampaignBattleData> GetData()
    {
        return _config;
    }

    public CampaignBattleData GetConfigData(int id)
    {
        if (_config != null && _config.ContainsKey(id))
        {
            return _config[id];
        }

        return new CampaignBattleData();
    }

    /// <summary>
    /// Keys are visited in ascending order, so the first key above progress is the next battle:
    /// keys 1, 2 and 5 with progress 2 give battle 5. Null is returned if no key is larger or
    /// nothing was loaded.
    /// </summary>
    public CampaignBattleData GetNextBattle(int progress)
    {
        CampaignBattleData nextBattle = null;

        if (_config == null)
        {
            return nextBattle;
        }

        foreach (int i in _config.Keys)
        {
            if (i > progress)
            {
                nextBattle = _config[i];
                break;
            }
        }

        return nextBattle;
    }
}
