namespace CommandModule
{
    /// <summary>
    /// Stats for one command (ability), read from JSON like CharacterStat: each entry in
    /// level_stats inherits every field it omits from the entry before it.
    /// </summary>
    public class CommandStat
    {
        internal CommandManager.CommandTypes CommandType { get; private set; }
        internal string Name { get; private set; } = string.Empty;
        internal string Description { get; private set; } = string.Empty;
        internal int Rank { get; private set; } = -1;
        internal int Level { get; private set; } = -1;
        internal int RequiredXP { get; private set; } = 1000;
        internal int FuseXP { get; private set; }
        internal int FuseCost { get; private set; }
        internal int DeployCost { get; private set; } = -1;
        internal float DeployDelay { get; private set; }
        internal float Cooldown { get; private set; }
        internal float Duration { get; private set; }
        internal int NumberOfAgents { get; private set; } = 1;
        internal int DamageOfAgents { get; private set; }
        internal float CommandRadius { get; private set; }
        internal float RadiusOfAgents { get; private set; }

        internal CommandStat[] level_stats;

        internal CommandStat(JSONObject stat) : this(stat, null)
        {
        }

        CommandStat(JSONObject stat, CommandStat previous)
        {
            if (!stat)
            {
                return;
            }
            CommandStat p = previous ?? this;
            CommandType = stat.GetEnum<CommandManager.CommandTypes>("command_type", p.CommandType);
            Name = stat.GetString("name", p.Name);
            Description = stat.GetString("description", p.Description);
            // Rank and level are never inherited, as in CharacterStat.
            Rank = stat.GetInt("rank", -1);
            Level = stat.GetInt("level", -1);
            RequiredXP = stat.GetInt("xp_required", p.RequiredXP);
            FuseXP = stat.GetInt("fuse_xp", p.FuseXP);
            FuseCost = stat.GetInt("fuse_cost", p.FuseCost);
            DeployCost = stat.GetInt("deploy_cost", p.DeployCost);
            DeployDelay = stat.GetFloat("deploy_delay", p.DeployDelay);
            Cooldown = stat.GetFloat("cooldown", p.Cooldown);
            Duration = stat.GetFloat("duration", p.Duration);
            NumberOfAgents = stat.GetInt("number_of_agents", p.NumberOfAgents);
            DamageOfAgents = stat.GetInt("damage_of_agents", p.DamageOfAgents);
            CommandRadius = stat.GetFloat("command_radius", p.CommandRadius);
            RadiusOfAgents = stat.GetFloat("radius_of_agents", p.RadiusOfAgents);

            JSONObject la = stat.GetField("level_stats");
            if (la)
            {
                level_stats = new CommandStat[la.Count];
                CommandStat pstat = this;
                for (int i = 0; i < la.Count; ++i)
                {
                    level_stats[i] = new CommandStat(la[i], pstat);
                    pstat = level_stats[i];
                }
            }
        }

        public static implicit operator bool(CommandStat o)
        {
            return o != null;
        }
    }
}
