/*
 * Holds one owned unit parsed from a server record, exposing read-only properties over internal
 * fields that the managers set directly. Sort orders units for display, and the implicit bool
 * conversion lets callers write if (unit) as a null check.
 */
using UnityEngine;

using CharacterModule;

namespace PlayerUnitsModule
{
    public class PlayerUnit
    {
        internal string _id = string.Empty;
        internal int _rank = 1;
        internal int _level = 1;
        internal int _experience = 0;
        /// <summary>
        /// -1 means the unit is not in the battle deck.
        /// </summary>
        internal int _battleDeckPosition = -1;
        internal CharacterManager.CharacterTypes _type;
        internal bool _new;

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
        public CharacterManager.CharacterTypes Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Fixed placeholder unit with id "TutorialUnit" at rank 1 and level 1, outside the deck.
        /// </summary>
        internal PlayerUnit(CharacterManager.CharacterTypes type)
        {
            _id = "TutorialUnit";
            _rank = 1;
            _level = 1;
            _experience = 0;
            _battleDeckPosition = -1;
            _type = type;
        }

        internal PlayerUnit(JSONObject data)
        {
            // Null or non-container data leaves every field at its default. Otherwise rank and
            // level are clamped to at least 1 and experience to at least 0.
            if (!data)
                return;
            if (!data.isContainer)
                return;
            
            _id = data.GetString("_id", _id);
            _rank = Mathf.Max(1, data.GetInt("rank", 1));
            _level = Mathf.Max(1, data.GetInt("level", 1));
            _experience = Mathf.Max(0, data.GetInt("experience", 0));
            _battleDeckPosition = data.GetInt("battle_deck_position", -1);
            _type = data.GetEnum<CharacterManager.CharacterTypes>("unit_type", CharacterManager.CharacterTypes.NONE);
            _new = data.GetBool("is_new", false);
        }

        /// <summary>
        /// Orders by higher rank first, then higher level, then ascending type; a rank 2 level 1
        /// unit comes before a rank 1 level 5 one.
        /// </summary>
        public static int Sort(PlayerUnit a, PlayerUnit b)
        {
            if (a._rank != b._rank)
                return b._rank.CompareTo(a._rank);
            else if (a._level != b._level)
                return b._level.CompareTo(a._level);
            else
                return a._type.CompareTo(b._type);
        }

        public static implicit operator bool(PlayerUnit o)
        {
            return (o != null);
        }
    }
}
