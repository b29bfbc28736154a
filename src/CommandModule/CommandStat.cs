/*
 * Parses one command's stats from a JSONObject and builds a chain of per-level CommandStat objects
 * from its level_stats array. Each level entry is built with the previous entry as its fallback
 * source, so a field a level omits takes the previous level's value. The first level falls back to
 * the top-level stat itself. Getters are read-only, and the implicit bool conversion lets callers
 * test a stat with a plain if, as the constructor does with JSONObject.
 */
namespace CommandModule
{
    /// <summary>
    /// Stats for one command (ability), read from JSON like CharacterStat: each entry in
    /// level_stats inherits every field it omits from the entry before it.
    /// </summary>
    public class CommandStat
    {
        #region MemberVariable
        private CommandManager.CommandTypes _type;
        private string _name = string.Empty;
        private string _description = string.Empty;
        /// <summary>
        /// -1 means rank or level is absent. Since these two are never inherited, any level entry
        /// without them keeps -1.
        /// </summary>
        private int _rank = -1;
        private int _level = -1;
        /// <summary>
        /// Initializers are the values used only when there is no previous entry and the key is
        /// missing, e.g. 1000 required XP and one agent.
        /// </summary>
        private int _requiredExp = 1000;
        private int _fuseExp;
        private int _fuseCost;
        private int _deployCost = -1;
        private float _deployDelay = 0.0f;
        private float _cooldown = 0.0f;
        private float _duration = 0.0f;
        private int _numberOfAgents = 1;
        private int _damageOfAgents;
        private float _commandRadius = 0.0f;
        private float _radiusOfAgents = 0.0f;

        /// <summary>
        /// Stays null when the JSON has no level_stats field. Otherwise it holds one entry per
        /// array element, in order.
        /// </summary>
        internal CommandStat[] level_stats;
        #endregion
        /// <summary>
        /// The top-level entry has no previous, so a missing field keeps its initializer.
        /// </summary>
        internal CommandStat(JSONObject stat) : this(stat, null)
        {
        }

        CommandStat(JSONObject stat, CommandStat previous)
        {
            // When stat converts to false, every field keeps its initializer and level_stats stays
            // null.
            if (stat)
            {
                // Each read uses the same fallback: the previous entry's value if there is one,
                // else this object's initializer. For example, if the top level sets cooldown 2.5,
                // a level omitting it gets 2.5, the next setting 3 gets 3, and the one after
                // omitting it gets 3.
                _type = stat.GetEnum<CommandManager.CommandTypes>("command_type", previous == null ? _type : previous._type);
                _name = stat.GetString("name", previous == null ? _name : previous._name);
                _description = stat.GetString("description", previous == null ? _description : previous._description);
                // Rank and level are never inherited, as in CharacterStat.
                _rank = stat.GetInt("rank", -1);
                _level = stat.GetInt("level", -1);
                _requiredExp = stat.GetInt("xp_required", previous == null ? _requiredExp : previous._requiredExp);
                _fuseExp = stat.GetInt("fuse_xp", previous == null ? _fuseExp : previous._fuseExp);
                _fuseCost = stat.GetInt("fuse_cost", previous == null ? _fuseCost : previous._fuseCost);
                _deployCost = stat.GetInt("deploy_cost", previous == null ? _deployCost : previous._deployCost);
                _deployDelay = stat.GetFloat("deploy_delay", previous == null ? _deployDelay : previous._deployDelay);
                _cooldown = stat.GetFloat("cooldown", previous == null ? _cooldown : previous._cooldown);
                _duration = stat.GetFloat("duration", previous == null ? _duration : previous._duration);
                _numberOfAgents = stat.GetInt("number_of_agents", previous == null ? _numberOfAgents : previous._numberOfAgents);
                _damageOfAgents = stat.GetInt("damage_of_agents", previous == null ? _damageOfAgents : previous._damageOfAgents);
                _commandRadius = stat.GetFloat("command_radius", previous == null ? _commandRadius : previous._commandRadius);
                _radiusOfAgents = stat.GetFloat("radius_of_agents", previous == null ? _radiusOfAgents : previous._radiusOfAgents);

                // Read only after all fields above are assigned, because the first level copies
                // its fallbacks from this object.
                JSONObject levelList = stat.GetField("level_stats");
                if (levelList)
                {
                    level_stats = new CommandStat[levelList.Count];
                    // pstat advances through the chain, so level i inherits from level i-1 and
                    // level 0 inherits from the top-level stat.
                    CommandStat pstat = this;
                    for (int i = 0, count = levelList.Count; i < count; ++i)
                    {
                        // A level entry holding its own level_stats builds a nested chain the same
                        // way, through this constructor.
                        CommandStat nstat = new CommandStat(levelList[i], pstat);
                        level_stats[i] = nstat;
                        pstat = nstat;
                    }
                }
            }
        }
        #region Getter
        internal CommandManager.CommandTypes CommandType
        {
            get
            {
                return _type;
            }
        }
        internal string Name
        {
            get
            {
                return _name;
            }
        }
        internal string Description
        {
            get
            {
                return _description;
            }
        }
        internal int Rank
        {
            get
            {
                return _rank;
            }
        }
        internal int Level
        {
            get
            {
                return _level;
            }
        }
        internal int RequiredXP
        {
            get
            {
                return _requiredExp;
            }
        }
        internal int FuseXP
        {
            get
            {
                return _fuseExp;
            }
        }
        internal int FuseCost
        {
            get
            {
                return _fuseCost;
            }
        }
        internal int DeployCost
        {
            get
            {
                return _deployCost;
            }
        }
        internal float DeployDelay
        {
            get
            {
                return _deployDelay;
            }
        }
        internal float Cooldown
        {
            get
            {
                return _cooldown;
            }
        }
        internal float Duration
        {
            get
            {
                return _duration;
            }
        }
        internal int NumberOfAgents
        {
            get
            {
                return _numberOfAgents;
            }
        }
        internal int DamageOfAgents
        {
            get
            {
                return _damageOfAgents;
            }
        }
        internal float CommandRadius
        {
            get
            {
                return _commandRadius;
            }
        }
        internal float RadiusOfAgents
        {
            get
            {
                return _radiusOfAgents;
            }
        }
        #endregion

        /// <summary>
        /// A plain null test, so a missing stat reads as false in conditions.
        /// </summary>
        public static implicit operator bool(CommandStat o)
        {
            return o != null;
        }
    }
}
