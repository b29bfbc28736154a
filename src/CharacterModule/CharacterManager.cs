/*
 * Holds unit stats fetched from the server and picks the entry for a unit type, rank and level.
 * LoadUnitStats clears the loaded flag and starts the request, and OnUnitStatsLoaded replaces the
 * list with the parsed reply. GetCharacterStats searches each top-level entry and its level_stats
 * entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CharacterModule
{
    public class CharacterManager
    {
        public enum CharacterTypes
        {
            NONE,

            LIGHT_INFANTRY,
            HEAVY_INFANTRY,
            MORTAR,

            BAZOOKA,
            M4_SHERMAN,


            PARATROOPER,
            RANGER,
            SNIPER,

            HEAVY_MG,
            JEEP_MG,
            JEEP_FLAMETHROWER,
            LAST_ITEM
        }

        internal static List<CharacterStat> _characterStats = new List<CharacterStat>();
        internal static bool characterStatsLoaded = false;

        static List<CharacterStat> tmpList = new List<CharacterStat>();

        internal static void LoadUnitStats()
        {
            characterStatsLoaded = false;

            if (NetworkRequestManager.Instance)
                NetworkRequestManager.Instance.GetCharacterStats(OnUnitStatsLoaded);
        }

        internal static void OnUnitStatsLoaded(string data)
        {
            // Set even when the reply is empty, leaving the earlier list in place.
            characterStatsLoaded = true;

            if (string.IsNullOrEmpty(data))
                return;

            JSONObject json = new JSONObject(data);
            if (json)
            {
                _characterStats.Clear();
                for (int i = 0, count = json.Count; i < count; i++)
                {
                    CharacterStat stat = new CharacterStat(json[i], null);
                    _characterStats.Add(stat);
                }
            }
        }
            
        /// <summary>
        /// An exact rank and level match is returned at once. Otherwise entries with both rank and
        /// level at or below the request are collected and the last one collected wins, following
        /// list order rather than highest values: for rank 2 level 3, entries (1,1), (2,2) and
        /// (1,5) give (2,2). Entries with rank or level of 0 or less are never chosen.
        /// </summary>
        internal static CharacterStat GetCharacterStats(CharacterTypes type, int rank = 1, int level = 1)
        {
            if (_characterStats == null)
                return null;

            // tmpList is a static scratch list reused across calls, so it is emptied first.
            tmpList.Clear();
            for (int i = 0, count = _characterStats.Count; i < count; i++)
            {
                CharacterStat o = _characterStats[i];
                if (!o)
                    continue;

                if (o.CharacterType != type)
                    continue;

                if(o.Rank > 0 && o.Level > 0)
                {
                    if(o.Rank == rank && o.Level == level)
                        return o;
                    else if(o.Rank <= rank && o.Level <= level)
                        tmpList.Add(o);
                }

                int levelCount = o.level_stats == null ? 0 : o.level_stats.Length;
                for (int j = 0; j < levelCount; j++)
                {
                    CharacterStat stat = o.level_stats[j];
                    if (!stat)
                        continue;

                    if (stat.Rank > 0 && stat.Level > 0)
                    {
                        if (stat.Rank == rank && stat.Level == level)
                            return stat;
                        else if (stat.Rank <= rank && stat.Level <= level)
                            tmpList.Add(stat);
                    }
                }
            }

            if (tmpList.Count == 0)
                return null;

            return tmpList[tmpList.Count - 1];
        }
    }
}
