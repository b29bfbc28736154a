/*
 * Holds one building's read-only tuning values parsed from a JSON object. Each field takes its
 * JSON key if present, otherwise the value from previous, otherwise its own default.
 */
using UnityEngine;
using WeaponModule;

namespace BuildingModule
{
    public class BuildingStat
    {
        /// <summary>
        /// Matched by BuildingManager against the runtime class name of a Building.
        /// </summary>
        public string Type
        {
            get { return _type; }
        }
        public string Name
        {
            get { return _name; }
        }
        public string Description
        {
            get { return _description; }
        }
        public float MaxHealth
        {
            get { return _maxHealth; }
        }
        public string Weapon
        {
            get { return _weapon; }
        }
        public int Rank
        {
            get { return _rank; }
        }
        public int Level
        {
            get { return _level; }
        }

        private string _type = string.Empty;
        private string _name = string.Empty;
        private string _description = string.Empty;
        private float _maxHealth = 10000f;
        private string _weapon = string.Empty;
        private int _rank = 1;
        private int _level = 1;

        internal BuildingStat(JSONObject stat, BuildingStat previous)
        {
            // A null object keeps every default, such as 10000 max health and rank and level 1.
            if (!stat)
                return;

            _type = stat.GetString("type", previous ? previous._type : _type);
            _name = stat.GetString("name", previous ? previous._name : _name);
            _description = stat.GetString("description", previous ? previous._description : _description);
            _maxHealth = stat.GetFloat("max_health", previous ? previous._maxHealth : _maxHealth);
            _weapon = stat.GetString("weapon", previous ? previous._weapon : _weapon);
            _rank = stat.GetInt("rank", previous ? previous._rank : _rank);
            _level = stat.GetInt("level", previous ? previous._level : _level);
        }

        /// <summary>
        /// Lets callers test a BuildingStat with if (stats) or the ?: operator; true for any
        /// non-null instance.
        /// </summary>
        public static implicit operator bool(BuildingStat o)
        {
            return o != null;
        }
    }
}
