/*
 * Holds one player's command record (id, rank, level, experience, battle-deck slot and command
 * type), readable outside the assembly only through getters. A record is built either from a
 * command type with fixed defaults or from a JSON object with clamped values. Sort ranks records
 * for ordering, and the bool conversion lets a reference be tested directly for null.
 */
using System;
using System.Linq;
using System.Text;
using CommandModule;
using UnityEngine;

namespace PlayerCommandsModule
{
    public class PlayerCommand
    {
        /// <summary>
        /// Players unique id (Key)
        /// </summary>
        internal string _id = string.Empty;
        internal int _rank = 1;
        internal int _level = 1;
        internal int _experience = 0;
        /// <summary>
        /// Both constructors fall back to -1 when no position is supplied.
        /// </summary>
        internal int _battleDeckPosition = -1;
        internal bool _new;

        internal CommandManager.CommandTypes _type;
        #region Properties
        public string Id
        {
            get { return _id; }
        }
        public int Rank
        {
            get { return _rank; }
        }
        public int Level
        {
            get { return _level; }
        }
        public int Experience
        {
            get { return _experience; }
        }
        public int BattleDeckPosition
        {
            get { return _battleDeckPosition; }
        }
        public CommandManager.CommandTypes Type
        {
            get { return _type; }
        }
        #endregion

        #region Constructor
        internal PlayerCommand(CommandManager.CommandTypes type)
        {
            _id = "TutorialCommand";
            _rank = 1;
            _level = 1;
            _experience = 0;
            _battleDeckPosition = -1;
            _type = type;
        }

        /// <summary>
        /// A null or non-container input returns early, so every field keeps its initializer value:
        /// empty id, rank 1, level 1, experience 0, position -1.
        /// </summary>
        internal PlayerCommand(JSONObject data)
        {
            if (!data)
                return;

            if (!data.isContainer)
                return;

            _id = data.GetString("_id", _id);
            _rank = Mathf.Max(1, data.GetInt("rank", 1));
            _level = Mathf.Max(1, data.GetInt("level", 1));
            _experience = Mathf.Max(0, data.GetInt("experience", 0));
            // Unlike rank, level and experience, the deck position is taken as read without
            // clamping.
            _battleDeckPosition = data.GetInt("battle_deck_position", -1);
            _type = data.GetEnum<CommandManager.CommandTypes>("command_type", CommandManager.CommandTypes.NONE);
            _new = data.GetBool("is_new", false);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Rank and level sort descending, type ascending: rank 3 against rank 2 gives
        /// 2.CompareTo(3), negative, so the rank 3 record comes first.
        /// </summary>
        public static int Sort(PlayerCommand a, PlayerCommand b)
        {
            if (a._rank != b._rank)
                return b._rank.CompareTo(a._rank);

            if (a._level != b._level)
                return b._level.CompareTo(a._level);

            return a._type.CompareTo(b._type);
        }
        #endregion

        #region Interfaces
        public static implicit operator bool(PlayerCommand o)
        {
            return o != null;
        }
        #endregion
    }
}
