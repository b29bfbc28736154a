/*
 * Keeps the player's owned commands in a static list and refreshes it from server replies. Load,
 * deck-update, upgrade and rank-up calls go out through NetworkRequestManager, and each reply
 * comes back to an On...Loaded handler that parses the JSON and either rebuilds the whole list or
 * replaces a single entry. currentUpgrade holds the id of the command being upgraded or ranked up
 * between the request and its reply. Once the reply is handled, onCommandUpdated is raised with
 * that id and the field is cleared. The lookup and average helpers read whatever the list holds at
 * that moment, so they reflect the last completed load.
 */
using System.Collections.Generic;
using UnityEngine;

using CommandModule;

namespace PlayerCommandsModule
{
	public class PlayerCommandsManager
	{
		/// <summary>
		/// Sorted by PlayerCommand.Sort after each full rebuild; a rank-up reply replaces its entry
		/// in place without re-sorting.
		/// </summary>
		internal static List<PlayerCommand> _playerCommands = new List<PlayerCommand>();
		/// <summary>
		/// False from the moment a load or deck update is requested until
		/// LoadPlayerCommandsFromJSON finishes; it stays false if the reply never arrives or is
		/// empty.
		/// </summary>
		internal static bool playerCommandsLoaded = false;
		/// <summary>
		/// Invoked after each full rebuild of the list, and by MarkCommandsAsViewed after a
		/// successful post.
		/// </summary>
		public static System.Action RefreshNewCommandsIndicator = null;

		/// <summary>
		/// Id of the command whose upgrade or rank-up is in flight; starting a second request
		/// before the first reply arrives overwrites it, and the reply handlers reset it to empty.
		/// </summary>
		internal static string currentUpgrade = string.Empty;
		/// <summary>
		/// Receives the id of the upgraded or ranked-up command, both on success and when the reply
		/// carries "msg".
		/// </summary>
		public static System.Action<string> onCommandUpdated = null;

		internal static void LoadPlayerCommands()
		{
			playerCommandsLoaded = false;
			if (NetworkRequestManager.Instance)
				NetworkRequestManager.Instance.GetPlayerCommands(OnPlayerCommandsLoaded);
		}

		/// <summary>
		/// Either command may be null and position is the deck slot; the reply goes to
		/// OnPlayerCommandsLoaded, so a successful change rebuilds the whole list.
		/// </summary>
		internal static void UpdateBattleDeck(PlayerCommand addCommand, PlayerCommand removeCommand, int position)
		{
			playerCommandsLoaded = false;
			if (NetworkRequestManager.Instance)
				NetworkRequestManager.Instance.UpdatePlayerBattleDeck(addCommand, removeCommand, position, OnPlayerCommandsLoaded);
		}

		/// <summary>
		/// Sends a level-up of upgradeCommand that consumes the listed commands and units. Nothing
		/// is sent when the id is empty, either list is null, or both lists are empty; TrimExcess
		/// only shrinks capacity and leaves Count unchanged. The loading dialog shown here is
		/// hidden in OnPlayerCommandUpgradeLoaded.
		/// </summary>
		internal static void UpgradeCommand(string upgradeCommand, List<string> removableCommands, List<string> removableUnits)
		{
			if (string.IsNullOrEmpty(upgradeCommand) || removableCommands == null || removableUnits == null)
				return;
			removableCommands.TrimExcess();
            removableUnits.TrimExcess();
            if (removableCommands.Count == 0 && removableUnits.Count == 0)
				return;

			currentUpgrade = upgradeCommand;
            if (NetworkRequestManager.Instance)
                NetworkRequestManager.Instance.UpgradePlayerCommand(upgradeCommand, removableCommands, removableUnits, OnPlayerCommandUpgradeLoaded);

            if (GUIManager.instance)
                GUIManager.instance.ShowDialog(GUIManager.Dialog.CardUpgradeLoadingDialog, true);
        }

		/// <summary>
		/// Same flow as UpgradeCommand but with nothing consumed; the reply goes to
		/// OnPlayerCommandRankUpLoaded.
		/// </summary>
		internal static void RankUpCommand(string upgradeCommand)
		{
            if (string.IsNullOrEmpty(upgradeCommand))
				return;
            currentUpgrade = upgradeCommand;
            if (NetworkRequestManager.Instance)
                NetworkRequestManager.Instance.RankUpPlayerCommand(upgradeCommand, OnPlayerCommandRankUpLoaded);

            if (GUIManager.instance)
                GUIManager.instance.ShowDialog(GUIManager.Dialog.CardUpgradeLoadingDialog, true);
        }

        /// <summary>
        /// The dialog is hidden even when the reply body is empty, in which case the list and
        /// currentUpgrade are left unchanged.
        /// </summary>
        internal static void OnPlayerCommandRankUpLoaded(string data)
        {
            if (!string.IsNullOrEmpty(data))
				LoadCommandRankFromJSON(new JSONObject(data));

            if (GUIManager.instance)
                GUIManager.instance.HideDialog(GUIManager.Dialog.CardUpgradeLoadingDialog);
        }

        /// <summary>
        /// A reply carrying a "msg" field is treated as a failure: listeners are still told which
        /// command was involved, but no entry changes.
        /// </summary>
        protected static void LoadCommandRankFromJSON(JSONObject obj)
        {
            if (obj == null || obj.HasField("msg"))
            {
                if (onCommandUpdated != null)
                    onCommandUpdated(currentUpgrade);
                currentUpgrade = string.Empty;
                return;
            }

            // The reply's _id takes precedence over the requested id when present. Only the first
            // matching entry is swapped for a new PlayerCommand built from the reply, with the id
            // forced back on; if none matches, the list stays as it is.
            currentUpgrade = obj.GetString("_id", currentUpgrade);
            for (int i = 0; i < _playerCommands.Count; i++)
            {
                PlayerCommand command = _playerCommands[i];
                if (command == null || command.Id != currentUpgrade)
                    continue;

                _playerCommands[i] = new PlayerCommand(obj) { _id = currentUpgrade };
                break;
            }

            if (onCommandUpdated != null)
                onCommandUpdated(currentUpgrade);
            currentUpgrade = string.Empty;
        }

        /// <summary>
        /// Units are reloaded after the command reply is handled because the upgrade may have
        /// consumed units.
        /// </summary>
        internal static void OnPlayerCommandUpgradeLoaded(string data)
        {
            if (!string.IsNullOrEmpty(data))
                LoadCommandUpgradeFromJSON(new JSONObject(data));

            PlayerUnitsModule.PlayerUnitsManager.LoadPlayerUnits();

            if (GUIManager.instance)
                GUIManager.instance.HideDialog(GUIManager.Dialog.CardUpgradeLoadingDialog);
        }

        protected static void LoadCommandUpgradeFromJSON(JSONObject obj)
        {
            if (obj == null || obj.HasField("msg"))
            {
                if (onCommandUpdated != null)
                    onCommandUpdated(currentUpgrade);
                currentUpgrade = string.Empty;
                return;
            }

            // Gold keeps its current value when the reply has no gold field. A "units" field that
            // is an object or array replaces the entire command list through
            // LoadPlayerCommandsFromJSON.
            ProfileManager.m_PlayerGold = obj.GetInt("gold", ProfileManager.m_PlayerGold);

            JSONObject field = obj.GetField("units");
            if (field != null && field.isContainer)
                LoadPlayerCommandsFromJSON(field);

            if (onCommandUpdated != null)
                onCommandUpdated(currentUpgrade);
            currentUpgrade = string.Empty;
        }

        /// <summary>
        /// An empty body is ignored, which leaves playerCommandsLoaded false.
        /// </summary>
        internal static void OnPlayerCommandsLoaded(string data)
		{
			if (string.IsNullOrEmpty(data))
				return;
			LoadPlayerCommandsFromJSON(new JSONObject(data));
		}

		/// <summary>
		/// Clears the list first, so a null object yields an empty list that is still marked
		/// loaded. Each child of obj becomes one PlayerCommand. The list is then sorted and the
		/// new-commands indicator refreshed before the flag is set.
		/// </summary>
		internal static void LoadPlayerCommandsFromJSON(JSONObject obj)
		{
			_playerCommands.Clear();
			if (obj)
			{
				for (int i = 0; i < obj.Count; i++)
				{
					PlayerCommand command = new PlayerCommand(obj[i]);
					_playerCommands.Add(command);
				}
			}
			_playerCommands.Sort(PlayerCommand.Sort);

			if (RefreshNewCommandsIndicator != null)
				RefreshNewCommandsIndicator();

			playerCommandsLoaded = true;
		}

		/// <summary>
		/// Linear search for the first entry with the given id; null when absent.
		/// </summary>
		internal static PlayerCommand GetPlayerCommand(string commandID)
		{
			for (int i = 0; i < _playerCommands.Count; i++)
			{
				PlayerCommand command = _playerCommands[i];
				if (command != null && command.Id == commandID)
					return command;
			}
			return null;
		}

        /// <summary>
        /// Rounded mean rank of all non-null commands, or 1 when there are none. Ranks 1, 2, 2 give
        /// 5 / 3 = 1.67, returned as 2. Mathf.RoundToInt sends a .5 to the even neighbour, so ranks
        /// 2 and 3 give 2.
        /// </summary>
        internal static int GetAverageRank()
        {
            int rankTotal = 0;
            int count = 0;
            for (int i = 0; i < _playerCommands.Count; i++)
            {
                PlayerCommand command = _playerCommands[i];
                if (command != null)
                {
                    rankTotal += command.Rank;
                    count++;
                }
            }
            if (count > 0)
                return Mathf.RoundToInt((float)rankTotal / (float)count);
            return 1;
        }
        /// <summary>
        /// Same averaging, but only over commands of the given rank; returns 1 when no command has
        /// that rank.
        /// </summary>
        internal static int GetAverageLevel(int rank)
        {
            int levelTotal = 0;
            int count = 0;
            for (int i = 0; i < _playerCommands.Count; i++)
            {
                PlayerCommand command = _playerCommands[i];
                if (command != null && command.Rank == rank)
                {
                    levelTotal += command.Level;
                    count++;
                }
            }
            if (count > 0)
                return Mathf.RoundToInt((float)levelTotal / (float)count);
            return 1;
        }

        /// <summary>
        /// Returns the first match in list order, which after a full load is the PlayerCommand.Sort
        /// order.
        /// </summary>
        internal static PlayerCommand GetPlayerCommand(CommandManager.CommandTypes type)
        {
            for (int i = 0; i < _playerCommands.Count; i++)
            {
                PlayerCommand command = _playerCommands[i];
                if (command != null && command.Type == type)
                    return command;
            }
            return null;
        }

		/// <summary>
		/// A _battleDeckPosition of -1 marks a command outside the battle deck, which is the value
		/// set when a command is removed from it.
		/// </summary>
		internal static PlayerCommand GetPlayerCommandInBattle(CommandManager.CommandTypes type)
		{
			for (int i = 0; i < _playerCommands.Count; i++)
			{
				PlayerCommand command = _playerCommands[i];
				if (command != null && command.Type == type && command._battleDeckPosition != -1)
					return command;
			}
			return null;
		}

        /// <summary>
        /// Builds a sprite name from the enum name, so a type named X gives "CommandIcon_X".
        /// </summary>
        public static string GetCardSprite(CommandManager.CommandTypes type)
		{
			return "CommandIcon_" + type.ToString();
		}

		/// <summary>
		/// Uses the same "TypeIcon_" prefix as PlayerUnitsManager.GetUnitInsigniaSprite, so a
		/// command type and a unit type with the same enum name resolve to the same sprite name.
		/// </summary>
		public static string GetCommandInsigniaSprite(CommandManager.CommandTypes type)
		{
			return "TypeIcon_" + type.ToString();
		}

		/// <summary>
		/// Returns a fixed placeholder text when no stats exist for that type, rank and level.
		/// </summary>
		public static string GetCommandDescription(CommandManager.CommandTypes type, int rank, int level)
		{
			CommandStat stat = CommandManager.GetCommandStats(type, rank, level); 	
			return (!stat) ? "(no description)" : stat.Description;
		}
	}
}
