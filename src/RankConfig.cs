/*
 * Stores rank thresholds keyed by rank in ascending order and converts between rank and required
 * XP. A repeated rank replaces the earlier row, and MaxRank tracks the highest rank seen, starting
 * from 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class RankConfig
{
    private SortedDictionary<int, RankConfigData> _config;
    internal int MaxRank = 1;

    public RankConfig()
    {

    }

    public RankConfig(JSONObject j)
    {
        _config = new SortedDictionary<int, RankConfigData>();
        if (j)
        {
            for (int i = 0; i < j.Count; ++i)
            {
                RankConfigData data = new RankConfigData(j.list[i]);
                if (!_config.ContainsKey(data.Rank))
                {
                    _config.Add(data.Rank, data);
                }
                else
                {
                    _config[data.Rank] = data;
                }
                if (data.Rank > MaxRank)
                {
                    MaxRank = data.Rank;
                }
            }
        }
    }

    public RankConfigData GetConfigData(int rank)
    {
        if (_config != null && _config.ContainsKey(rank))
        {
            return _config[rank];
        }
        return new RankConfigData();
    }
	
    public bool HasConfig()
    {
        return _config != null;
    }
	
    public int GetXPForRank(int rank)
    {
        if (_config == null || !_config.ContainsKey(rank))
            return 99999999;
        return _config[rank].RequireXP;
    }

    public int GetRankForXP(int xp)
    {
        int rank = 1;
        if (_config != null)
        {
            // Walks ranks in ascending order, keeps the last one whose requirement is met and
            // stops at the first unmet one; with ranks 1:0, 2:100, 3:250 and xp 180 the result is
            // 2.
            foreach (var pair in _config)
            {
                if (pair.Value.RequireXP <= xp)
                    rank = pair.Key;
                else
                    break;
            }
        }

        // The clamp keeps the result at least 1, so a table starting at rank 0 still reports 1 for
        // low XP.
        return Mathf.Clamp(rank, 1, MaxRank);
    }
}

public class RankConfigData
{
    public int Rank;
    public int RequireXP;
    public RankConfigData()
    {

    }
		
    public RankConfigData(JSONObject j)
    {
        Rank = j.GetInt("rank", 0);
        RequireXP = j.GetInt("require_xp", 0);
    }
}
