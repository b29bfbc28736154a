/*
 * Keeps a static cache of command stats fetched from the server and answers lookups by command
 * type, rank and level. LoadCommandStats clears the loaded flag and starts the request.
 * OnCommandStatsLoaded receives the text, sets the flag and rebuilds the cache. GetCommandStats
 * scans each cached entry together with its nested level_stats.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CommandModule
{
    public class CommandManager
    {
        public enum CommandTypes
        {
            NONE,
            NAVAL_BOMBARDMENT,
            MINES,
            STUN,
            MISSILE_STRIKE,
            LAST_ITEM
        }

        internal static List<CommandStat> _commandStats = new List<CommandStat>();
        internal static bool commandStatsLoaded = false;

        internal static void LoadCommandStats()
        {
            // The flag stays false if there is no NetworkRequestManager, or if the request fails,
            // since the callback is then not called.
            commandStatsLoaded = false;
            if (NetworkRequestManager.Instance)
            {
                CommandModuleRequests.GetCommandStats(NetworkRequestManager.Instance, OnCommandStatsLoaded);
            }
        }

        internal static void OnCommandStatsLoaded(string data)
        {
            // Set before the empty check, so an empty reply still marks loading as done while
            // leaving any earlier cache in place.
            commandStatsLoaded = true;
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            JSONObject commandStats = new JSONObject(data);

            if (commandStats)
            {
                // The cache is cleared only after the reply is non-empty and the parsed object
                // tests true, so otherwise the previous entries stay.
                _commandStats.Clear();
                for (int i = 0; i < commandStats.Count; i++)
                {
                    CommandStat command = new CommandStat(commandStats[i]);
                    _commandStats.Add(command);
                }
            }
        }

        private static List<CommandStat> tmpList = new List<CommandStat>();

        internal static CommandStat GetCommandStats(CommandTypes type, int rank = 1, int level = 1)
        {
            if (_commandStats == null)
            {
                return null;
            }

            // tmpList is shared by all calls and cleared here, so it only holds candidates from
            // the current lookup.
            tmpList.Clear();
            for (int i = 0, imax = _commandStats.Count; i < imax; i++)
            {
                CommandStat command = _commandStats[i];
                if (!command)
                {
                    continue;
                }

                if (command.CommandType != type)
                {
                    continue;
                }

                // Entries with a rank or level of zero or less are never matched or used as a
                // fallback.
                if (command.Rank > 0 && command.Level > 0)
                {
                    if (command.Rank == rank && command.Level == level)
                    {
                        //we found it, return it
                        return command;
                    }
                    else if (command.Rank <= rank && command.Level <= level)
                    {
                        tmpList.Add(command);
                    }
                }

                for (int j = 0, jmax = (command.level_stats == null) ? 0 : command.level_stats.Length; j < jmax; j++)
                {
                    CommandStat stats = command.level_stats[j];
                    if (!stats)
                    {
                        continue;
                    }

                    if (stats.Rank > 0 && stats.Level > 0)
                    {
                        if (stats.Rank == rank && stats.Level == level)
                        {
                            //we found it, return it
                            return stats;
                        }
                        else if (stats.Rank <= rank && stats.Level <= level)
                        {
                            tmpList.Add(stats);
                        }
                    }
                }
            }

            if (tmpList.Count == 0)
            {
                return null;
            }

            // With no exact match, the fallback is the last candidate added, not the highest. For
            // cached (rank, level) pairs (1,1), (1,2), (2,1) and a request for rank 2 level 2, all
            // three qualify and (2,1) is returned.
            return tmpList[tmpList.Count - 1];
        }

    }
}
