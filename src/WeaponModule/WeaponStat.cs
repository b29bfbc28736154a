namespace WeaponModule
{
    /// <summary>
    /// Stats for one weapon, read from JSON like CharacterStat: each entry in level_stats inherits
    /// every field it omits from the entry before it.
    /// </summary>
    public class WeaponStat
    {
        public string name = string.Empty;
        public int rank = -1;
        public int level = -1;
        /// <summary>Damage of one shot.</summary>
        public float damage;
        /// <summary>Shots fired in one burst.</summary>
        public int burst_amount = 1;
        /// <summary>Seconds between bursts.</summary>
        public float fire_interval = 1.0f;
        public float range;

        public WeaponStat[] level_stats;

        public WeaponStat(JSONObject json, WeaponStat previous)
        {
            if (!json)
            {
                return;
            }
            WeaponStat p = previous ?? this;
            name = json.GetString("name", p.name);
            // Rank and level are never inherited, as in CharacterStat.
            rank = json.GetInt("rank", -1);
            level = json.GetInt("level", -1);
            damage = json.GetFloat("damage", p.damage);
            burst_amount = json.GetInt("burst_amount", p.burst_amount);
            fire_interval = json.GetFloat("fire_interval", p.fire_interval);
            range = json.GetFloat("range", p.range);

            JSONObject levelList = json.GetField("level_stats");
            if (levelList)
            {
                level_stats = new WeaponStat[levelList.Count];
                WeaponStat pstat = this;
                for (int i = 0; i < levelList.Count; ++i)
                {
                    level_stats[i] = new WeaponStat(levelList[i], pstat);
                    pstat = level_stats[i];
                }
            }
        }

        /// <summary>
        /// Highest rank first, then highest level, so the best candidate sorts to the front.
        /// </summary>
        public static int SortWeaponsByRankAndLevel(WeaponStat a, WeaponStat b)
        {
            return a.rank != b.rank ? b.rank.CompareTo(a.rank) : b.level.CompareTo(a.level);
        }

        public static implicit operator bool(WeaponStat o)
        {
            return o != null;
        }
    }
}
