/*
 * Keeps the player's owned units in a static list and refreshes it from server replies, following
 * the same pattern as PlayerCommandsManager. Requests go out through NetworkRequestManager, and
 * each reply lands in an On...Loaded handler that either rebuilds the whole list from a JSON array
 * or replaces one unit after a rank-up. currentUpgrade carries the id of the unit being upgraded
 * from request to reply; onUnitUpdated is raised with it and it is then cleared. A level-up can
 * consume commands as well as units, so its reply also triggers a reload of the command list.
 */
using System.Collections.Generic;
using UnityEngine;

using CharacterModule;

namespace PlayerUnitsModule
{
    public class PlayerUnitsManager
    {
        /// <summary>
        /// Ordered by PlayerUnit.Sort, highest rank and level first, after each full rebuild; units
        /// replaced by a rank-up keep their old slot.
        /// </summary>
        internal static List<PlayerUnit> _playerunits = new List<PlayerUnit>();
        /// <summary>
        /// Cleared when a load or deck change starts, and set only once the list has been rebuilt.
        /// </summary>
        internal static bool playerUnitsLoaded = false;
        public static System.Action RefreshNewUnitsIndicator = null;

        /// <summary>
        /// A single shared slot: starting a second upgrade or rank-up before the first reply
        /// arrives replaces this id.
        /// </summary>
        internal static string currentUpgrade = string.Empty;
        public static System.Action<string> onUnitUpdated = null;

        internal static void LoadPlayerUnits()
        {
            playerUnitsLoaded = false;
            if (NetworkRequestManager.Instance)
                NetworkRequestManager.Instance.GetPlayerUnits(OnPlayerUnitsLoaded);
        }

        /// <summary>
        /// Either unit may be null; the reply replaces the whole unit list via OnPlayerUnitsLoaded.
        /// </summary>
        internal static void UpdateBattleDeck(PlayerUnit addUnit, PlayerUnit removeUnit, int position)
        {
            playerUnitsLoaded = false;
            if (NetworkRequestManager.Instance)
                NetworkRequestManager.Instance.UpdatePlayerBattleDeck(addUnit, removeUnit, position, OnPlayerUnitsLoaded);
        }

        /// <summary>
        /// Returns without a request or dialog when the id is empty, a list is null, or neither
        /// list names anything to consume. Otherwise the id is stored for the reply handlers, and
        /// the loading dialog stays up until OnPlayerUnitUpgradeLoaded hides it.
        /// </summary>
        internal static void UpgradeUnit(string upgradeUnit, List<string> removableUnits, List<string> removableCommands)
        {
            if (string.IsNullOrEmpty(upgradeUnit) || removableUnits == null || removableCommands == null)
                return;
            removableUnits.TrimExcess();
            removableCommands.TrimExcess();
            if (removableUnits.Count == 0 && removableCommands.Count == 0)
                return;
            
            currentUpgrade = upgradeUnit;
            if (NetworkRequestManager.Instance)
                NetworkRequestManager.Instance.UpgradePlayerUnit(upgradeUnit, removableUnits, removableCommands, OnPlayerUnitUpgradeLoaded);

            if (GUIManager.instance)
                GUIManager.instance.ShowDialog(GUIManager.Dialog.CardUpgradeLoadingDialog, true);
        }

        /// <summary>
        /// A rank-up consumes nothing, so only the id is checked.
        /// </summary>
        internal static void RankUpUnit(string upgradeUnit)
        {
            if (string.IsNullOrEmpty(upgradeUnit))
                return;
            currentUpgrade = upgradeUnit;
            if (NetworkRequestManager.Instance)
                NetworkRequestManager.Instance.RankUpPlayerUnit(upgradeUnit, OnPlayerUnitRankUpLoaded);

            if (GUIManager.instance)
                GUIManager.instance.ShowDialog(GUIManager.Dialog.CardUpgradeLoadingDialog, true);
        }

        /// <summary>
        /// Hides the dialog whatever the reply held; an empty body skips parsing and leaves
        /// currentUpgrade set.
        /// </summary>
        internal static void OnPlayerUnitRankUpLoaded(string data)
        {
            if (!string.IsNullOrEmpty(data))
                LoadUnitRankUpFromJSON(new JSONObject(data));

            if (GUIManager.instance)
                GUIManager.instance.HideDialog(GUIManager.Dialog.CardUpgradeLoadingDialog);
        }

        /// <summary>
        /// A "msg" field marks a refused request: onUnitUpdated still fires with the requested id,
        /// and no unit changes.
        /// </summary>
        protected static void LoadUnitRankUpFromJSON(JSONObject obj)
        {
            if (obj == null || obj.HasField("msg"))
            {
                if (onUnitUpdated != null)
                    onUnitUpdated(currentUpgrade);
                currentUpgrade = string.Empty;
                return;
            }

            // Uses the reply's _id when present. The first unit with that id is replaced by one
            // parsed from the reply, with the id forced back on; the list is not re-sorted.
            currentUpgrade = obj.GetString("_id", currentUpgrade);
            for (int i = 0; i < _playerunits.Count; i++)
            {
                PlayerUnit unit = _playerunits[i];
                if (unit == null || unit.Id != currentUpgrade)
                    continue;

                _playerunits[i] = new PlayerUnit(obj) { _id = currentUpgrade };
                break;
            }

            if (onUnitUpdated != null)
                onUnitUpdated(currentUpgrade);
            currentUpgrade = string.Empty;
        }

        internal static void OnPlayerUnitUpgradeLoaded(string data)
        {
            if (!string.IsNullOrEmpty(data))
                LoadUnitUpgradeFromJSON(new JSONObject(data));

            // Runs after every upgrade reply, since sacrificed commands disappear from the
            // server's command list.
            PlayerCommandsModule.PlayerCommandsManager.LoadPlayerCommands();

            if (GUIManager.instance)
                GUIManager.instance.HideDialog(GUIManager.Dialog.CardUpgradeLoadingDialog);
        }

        protected static void LoadUnitUpgradeFromJSON(JSONObject obj)
        {
            if (obj == null || obj.HasField("msg"))
            {
                if (onUnitUpdated != null)
                    onUnitUpdated(currentUpgrade);
                currentUpgrade = string.Empty;
                return;
            }

            // Gold keeps its old value if the reply omits it. A container "units" field rebuilds
            // the full unit list; otherwise the list is left as it was.
            ProfileManager.m_PlayerGold = obj.GetInt("gold", ProfileManager.m_PlayerGold);

            JSONObject field = obj.GetField("units");
            if (field != null && field.isContainer)
                LoadPlayerUnitsFromJSON(field);

            if (onUnitUpdated != null)
                onUnitUpdated(currentUpgrade);
            currentUpgrade = string.Empty;
        }

        /// <summary>
        /// Empty replies are dropped without touching the list or the loaded flag.
        /// </summary>
        internal static void OnPlayerUnitsLoaded(string data)
		{
			if (string.IsNullOrEmpty(data))
				return;
			LoadPlayerUnitsFromJSON(new JSONObject(data));
		}

		/// <summary>
		/// Rebuilds from scratch: each child of obj becomes a PlayerUnit, so a null obj gives an
		/// empty but loaded list. The indicator refresh runs before the loaded flag is set.
		/// </summary>
		internal static void LoadPlayerUnitsFromJSON(JSONObject obj)
		{
			_playerunits.Clear();
			if (obj)
			{
				for (int i = 0; i < obj.Count; i++)
				{
					PlayerUnit unit = new PlayerUnit(obj[i]);
					_playerunits.Add(unit);
				}
			}
            _playerunits.Sort(PlayerUnit.Sort);

			if (RefreshNewUnitsIndicator != null)
				RefreshNewUnitsIndicator();

			playerUnitsLoaded = true;
		}

		/// <summary>
		/// Returns the first unit with the id, or null.
		/// </summary>
		internal static PlayerUnit GetPlayerUnit(string unitID)
		{
			for (int i = 0; i < _playerunits.Count; i++)
			{
				PlayerUnit unit = _playerunits[i];
				if (unit != null && unit.Id == unitID)
					return unit;
			}
			return null;
		}

        /// <summary>
        /// Mean rank over non-null units, rounded with Mathf.RoundToInt; ranks 3, 3, 4 give 3.33
        /// and return 3. An empty list returns 1.
        /// </summary>
        internal static int GetAverageUnitRank()
        {
            int rankTotal = 0;
            int count = 0;
            for (int i = 0; i < _playerunits.Count; i++)
            {
                PlayerUnit unit = _playerunits[i];
                if (unit != null)
                {
                    rankTotal += unit.Rank;
                    count++;
                }
            }
            if (count > 0)
                return Mathf.RoundToInt((float)rankTotal / (float)count);
            return 1;
        }

        /// <summary>
        /// Averages levels only among units of the given rank. For example, levels 4 and 7 at that
        /// rank give 5.5, which rounds to the even 6; if no unit has that rank, the method returns
        /// 1.
        /// </summary>
        internal static int GetAverageUnitLevel(int rank)
        {
            int levelTotal = 0;
            int count = 0;
            for (int i = 0; i < _playerunits.Count; i++)
            {
                PlayerUnit unit = _playerunits[i];
                if (unit != null && unit.Rank == rank)
                {
                    levelTotal += unit.Level;
                    count++;
                }
            }
            if (count > 0)
                return Mathf.RoundToInt((float)levelTotal / (float)count);
            return 1;
        }

        /// <summary>
        /// Returns the first unit of that type in list order, which after a full load is the one
        /// with the highest rank and level.
        /// </summary>
        internal static PlayerUnit GetPlayerUnit(CharacterManager.CharacterTypes type)
        {
            for (int i = 0; i < _playerunits.Count; i++)
            {
                PlayerUnit unit = _playerunits[i];
                if (unit != null && unit.Type == type)
                    return unit;
            }
            return null;
        }

        /// <summary>
        /// Skips units whose _battleDeckPosition is -1, the not-in-deck marker.
        /// </summary>
        internal static PlayerUnit GetPlayerUnitInBattle(CharacterManager.CharacterTypes type)
		{
			for (int i = 0; i < _playerunits.Count; i++)
			{
				PlayerUnit unit = _playerunits[i];
				if (unit != null && unit.Type == type && unit._battleDeckPosition != -1)
					return unit;
			}
			return null;
		}

		/// <summary>
		/// The sprite name is "UnitIcon_" followed by the enum name.
		/// </summary>
		public static string GetCardSprite(CharacterManager.CharacterTypes type)
		{
			return "UnitIcon_" + type.ToString();
		}

		public static string GetUnitInsigniaSprite(CharacterManager.CharacterTypes type)
		{
			return "TypeIcon_" + type.ToString();
		}

		/// <summary>
		/// Gives "(no description)" when the stats lookup for that type, rank and level returns
		/// nothing.
		/// </summary>
		public static string GetUnitDescription(CharacterManager.CharacterTypes type, int rank, int level)
		{
			CharacterStat stat = CharacterManager.GetCharacterStats(type, rank, level); 	
			return (!stat) ? "(no description)" : stat.Description;
		}
    }
}
