/*
 * Holds one character's stats read from JSON. Each value comes from its JSON key; when the key is
 * absent, it comes from a previous stat, or from the field's initializer if there is none. The
 * constructor calls itself for each entry of the "level_stats" array, and each level inherits from
 * the level before it, so a level entry only needs the values that change. Sound clip arrays are
 * loaded through Resources while the stat is built, and the three sound getters later pick one
 * clip at random. Stat values are exposed only through internal getters, and an implicit bool
 * conversion lets callers test an instance for null.
 */
using UnityEngine;

namespace CharacterModule
{
    public class CharacterStat
    {
        #region MemberVariable
        /// <summary>
        /// These initializers are the fallbacks for a stat built with no previous stat. They also
        /// stay unchanged when the JSON passed to the constructor converts to false.
        /// </summary>
        private string _name = string.Empty;
        private string _description = string.Empty;
        private float _deployDelay = 0.0f;
        private int _deployCost = -1;
        private CharacterManager.CharacterTypes _type;
        private int _unitCount = 1;
        /// <summary>
        /// _rank and _level start at -1 and, unlike most fields, are never inherited from a
        /// previous stat.
        /// </summary>
        private int _rank = -1;
        private int _level = -1;
        private float _maxHealth = 100.0f;
        private int _fuseExp;
        private int _fuseCost;

        private int _requiredExp = 1000;

        private float _movementSpeed = 5.0f;
        private float _movementSpeedWhileShooting;
        private float _accelerationSpeed = 15.0f;
        private float _decelerationSpeed = 60.0f;
        private float _rotationSpeed = 45.0f;
        private float _rotationAccelerationSpeed = 45.0f;
        private float _startDelay = 0.0f;
        private float _agentRadius = 0.5f;
        private string _weapon = "MG42";

        /// <summary>
        /// Each sound array is either loaded from this stat's own JSON or, when its key is missing,
        /// set to the very same array instance the previous stat holds. A root stat whose JSON
        /// lacks the key leaves the array null.
        /// </summary>
        internal AudioClip[] idleSoundClips;
        internal AudioClip[] moveSoundClips;
        internal AudioClip[] deploySoundClips;

        /// <summary>
        /// Per-level stats built from the "level_stats" JSON array. It stays null when that key is
        /// absent and is never inherited from a previous stat.
        /// </summary>
        internal CharacterStat[] level_stats;
        #endregion
        /// <summary>
        /// Builds the stat from the given JSON, using previous as the fallback for every inherited
        /// key. When previous is null, the field initializers serve instead. For example, if the
        /// base JSON sets movement_speed to 6 and level_stats[0] omits it, that level also gets 6.
        /// </summary>
        internal CharacterStat(JSONObject stat, CharacterStat previous)
        {
            if (stat)
            {
                _type = stat.GetEnum<CharacterManager.CharacterTypes>("unit_type", previous == null ? _type : previous._type);
                _name = stat.GetString("name", previous == null ? _name : previous._name);
                _description = stat.GetString("description", previous == null ? _description : previous._description);
                _deployCost = stat.GetInt("deploy_cost", previous == null ? _deployCost : previous._deployCost);
                _deployDelay = stat.GetFloat("deploy_delay", previous == null ? _deployDelay : previous._deployDelay);
                _startDelay = stat.GetFloat("start_delay", previous == null ? _startDelay : previous._startDelay);
                _unitCount = stat.GetInt("unit_count", previous == null ? _unitCount : previous._unitCount);
                // Rank and level fall back to -1 whatever previous holds, so each level entry has
                // to carry its own rank and level values.
                _rank = stat.GetInt("rank", -1);
                _level = stat.GetInt("level", -1);
                _maxHealth = stat.GetFloat("max_health", previous == null ? _maxHealth : previous._maxHealth);
                _fuseExp = stat.GetInt("fuse_xp", previous == null ? _fuseExp : previous._fuseExp);
                _fuseCost = stat.GetInt("fuse_cost", previous == null ? _fuseCost : previous._fuseCost);

                _requiredExp = stat.GetInt("xp_required", previous == null ? _requiredExp : previous._requiredExp);

                _movementSpeed = stat.GetFloat("movement_speed", previous == null ? _movementSpeed : previous._movementSpeed);
                _movementSpeedWhileShooting = stat.GetFloat("movement_speed_while_shooting", previous == null ? _movementSpeedWhileShooting : previous._movementSpeedWhileShooting);
                _accelerationSpeed = stat.GetFloat("acceleration_speed", previous == null ? _accelerationSpeed : previous._accelerationSpeed);
                _decelerationSpeed = stat.GetFloat("deceleration_speed", previous == null ? _decelerationSpeed : previous._decelerationSpeed);
                _rotationSpeed = stat.GetFloat("rotation_speed", previous == null ? _rotationSpeed : previous._rotationSpeed);
                _rotationAccelerationSpeed = stat.GetFloat("rotation_acceleration_speed", previous == null ? _rotationAccelerationSpeed : previous._rotationAccelerationSpeed);
                _agentRadius = stat.GetFloat("agent_radius", previous == null ? _agentRadius : previous._agentRadius);
                _weapon = stat.GetString("weapon", previous == null ? _weapon : previous._weapon);

                // Each clip path is loaded with Resources.Load, which yields null for a path it
                // cannot find, so entries in these arrays can be null even when the array itself
                // is not.
                JSONObject soundList = stat.GetField("idle_sounds");
                if (soundList)
                {
                    idleSoundClips = new AudioClip[soundList.Count];
                    for (int i = 0; i < idleSoundClips.Length; ++i)
                    {
                        idleSoundClips[i] = Resources.Load<AudioClip>(soundList[i].str);
                    }
                }
                else if (previous != null)
                {
                    idleSoundClips = previous.idleSoundClips;
                }
                soundList = stat.GetField("move_sounds");
                if (soundList)
                {
                    moveSoundClips = new AudioClip[soundList.Count];
                    for (int i = 0; i < moveSoundClips.Length; ++i)
                    {
                        moveSoundClips[i] = Resources.Load<AudioClip>(soundList[i].str);
                    }
                }
                else if (previous != null)
                {
                    moveSoundClips = previous.moveSoundClips;
                }
                soundList = stat.GetField("deploy_sounds");
                if (soundList)
                {
                    deploySoundClips = new AudioClip[soundList.Count];
                    for (int i = 0; i < deploySoundClips.Length; ++i)
                    {
                        deploySoundClips[i] = Resources.Load<AudioClip>(soundList[i].str);
                    }
                }
                else if (previous != null)
                {
                    deploySoundClips = previous.deploySoundClips;
                }

                JSONObject levelList = stat.GetField("level_stats");

                if (levelList)
                {
                    level_stats = new CharacterStat[levelList.Count];

                    // pstat walks the chain: level 0 inherits from this base stat, level 1 from
                    // level 0, and so on. With a base movement_speed of 5 and levels that set 6,
                    // nothing, then 7, the levels get 6, 6 and 7.
                    CharacterStat pstat = this;

                    for (int i = 0, count = levelList.Count; i < count; ++i)
                    {
                        // The constructor is recursive, so a level entry that has its own
                        // "level_stats" key builds a nested array of its own. Those nested levels
                        // chain from that level entry.
                        CharacterStat nstat = new CharacterStat(levelList[i], pstat);
                        level_stats[i] = nstat;
                        pstat = nstat;
                    }
                }
            }
        }
        #region Getter
        internal CharacterManager.CharacterTypes CharacterType
        {
            get
            {
                return _type;
            }
        }
        internal int Deploycost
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
        internal int UnitCount
        {
            get
            {
                return _unitCount;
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
        internal float MaxHealth
        {
            get
            {
                return _maxHealth;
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
        internal int RequiredXP
        {
            get
            {
                return _requiredExp;
            }
        }
        internal float MovementSpeed
        {
            get
            {
                return _movementSpeed;
            }
        }
        internal float MovementSpeedWhileShooting
        {
            get
            {
                return _movementSpeedWhileShooting;
            }
        }
        internal float AccelerationSpeed
        {
            get
            {
                return _accelerationSpeed;
            }
        }
        internal float DecelerationSpeed
        {
            get
            {
                return _decelerationSpeed;
            }
        }
        internal float RotationSpeed
        {
            get
            {
                return _rotationSpeed;
            }
        }
        internal float RotationAccelerationSpeed
        {
            get
            {
                return _rotationAccelerationSpeed;
            }
        }
        internal float AgentRadius
        {
            get
            {
                return _agentRadius;
            }
        }
        internal string Weapon
        {
            get
            {
                return _weapon;
            }
        }
        internal float StartDelay
        {
            get
            {
                return _startDelay;
            }
        }
        #endregion
        /// <summary>
        /// Returns a uniformly random clip. The int overload of Random.Range excludes its upper
        /// bound, so the index runs from 0 to Length - 1. A null or empty array gives null, which
        /// callers must handle.
        /// </summary>
        internal AudioClip GetIdleSoundClip()
        {
            if (idleSoundClips == null || idleSoundClips.Length == 0)
                return null;

            int index = Random.Range(0, idleSoundClips.Length);
            return idleSoundClips[index];
        }

        /// <summary>
        /// Uses the same random selection and null rule as GetIdleSoundClip, applied to the move
        /// clips.
        /// </summary>
        internal AudioClip GetMoveSoundClip()
        {
            if (moveSoundClips == null || moveSoundClips.Length == 0)
                return null;

            int index = Random.Range(0, moveSoundClips.Length);
            return moveSoundClips[index];
        }

        /// <summary>
        /// Uses the same random selection and null rule as GetIdleSoundClip, applied to the deploy
        /// clips.
        /// </summary>
        internal AudioClip GetDeploySoundClip()
        {
            if (deploySoundClips == null || deploySoundClips.Length == 0)
                return null;

            int index = Random.Range(0, deploySoundClips.Length);
            return deploySoundClips[index];
        }
        
        /// <summary>
        /// Lets callers write if (stat) to test for a missing instance. It reports only whether the
        /// reference is non-null.
        /// </summary>
        public static implicit operator bool(CharacterStat o)
        {
            return o != null;
        }
    }
}
