/*
 * A persistent singleton that loads weapon stat tables from the server, falling back to a bundled
 * "weapons" text resource, and answers lookups by weapon name, rank and level. It also hands out
 * copies of weapon prefabs by name and plays muzzle-flash particles. The static weaponStatsLoaded
 * flag keeps stats from loading more than once per run, and GetWeaponStats returns null until a
 * table has been parsed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;


namespace WeaponModule
{
    public class WeaponManager : MonoBehaviour
    {
        #region Singleton

        private static WeaponManager _instance;
        public static WeaponManager instance { get { return _instance; } }

        #endregion

        public ParticleSystem[] muzzleflash;
        internal static bool weaponStatsLoaded = false;
        public List<Weapon> weapons;
        public WeaponStatArray weaponStats = null;
        /// <summary>
        /// Scratch list reused by GetWeaponStats to avoid allocating on each call; its contents
        /// only mean something during that call.
        /// </summary>
        List<WeaponStat> tmpList = new List<WeaponStat>(4);

        public void ShowMuzzleFlash(Vector3 position, Quaternion rotation, Vector3 velocity, int size)
        {
            if (muzzleflash == null)
            {
                return;
            }

            // size indexes the muzzleflash array directly; an out-of-range size shows nothing.
            if (size < 0 || size >= muzzleflash.Length)
            {
                return;
            }

            ParticleSystem fx = muzzleflash[size];
            fx.transform.position = position;
            fx.transform.rotation = rotation;

            // The root effect and every nested particle system each emit one particle, so nested
            // emitters fire together.
            ParticleSystem[] childEmitters = fx.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < childEmitters.Length; i++)
            {
                childEmitters[i].Emit(1);
            }
        }

        void Awake()
        {
            // A later instance destroys its whole GameObject, which keeps the first instance as
            // the singleton.
            if (_instance)
            {
                Destroy(this.gameObject);
                return;
            }

            _instance = this;
            ToolKit.DontDestroyOnLoad(gameObject);
        }

        void OnDestroy()
        {
            // Clears the static only when it points to this object, so destroying a duplicate does
            // not unset the real instance.
            if (_instance == this)
            {
                _instance = null;
            }
        }

        public void Start()
        {
            if (!weaponStatsLoaded)
            {
                StartCoroutine(LoadWeaponData());
            }
        }

        IEnumerator LoadWeaponData()
        {
            // load remote
            weaponStatsLoaded = false;
            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/weapon/");
            yield return www;

            string data;
            // After a network error the bundled resource is used. If that is missing too, loading
            // stops with weaponStatsLoaded still false, so a manager started later tries again.
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError("Weapon data returned error: " + www.error);
                TextAsset jsonFile = Resources.Load<TextAsset>("weapons");
                if (jsonFile == null)
                {
                    Debug.LogError("Local weapon data not found");
                    yield break;
                }
                data = jsonFile.text;
            }
            else
            {
                data = www.text;
            }

            if (string.IsNullOrEmpty(data))
            {
                Debug.LogError("null weapon data received");
            }

            JSONObject json = new JSONObject(data);
            if (json)
            {
                weaponStats = new WeaponStatArray(json);
            }
            // Set even when the parsed JSONObject converts to false; in that case weaponStats
            // keeps its previous value.
            weaponStatsLoaded = true;
        }

        /// <summary>
        /// Scans each entry with the given name, and each of its level_stats, for an exact rank and
        /// level match, which is returned at once. Other entries whose rank and level are both at
        /// or below the request become candidates, and the first one after sorting with
        /// WeaponStat.SortWeaponsByRankAndLevel is returned; with no candidates the result is null.
        /// For example, a request for rank 2, level 3 keeps entries (1,1) and (2,2) but not (3,1).
        /// </summary>
        public WeaponStat GetWeaponStats(string name, int rank, int level)
        {
            if (weaponStats == null)
            {
                return null;
            }

            tmpList.Clear();

            for (int i = 0, iMax = weaponStats.weapons.Length; i < iMax; i++)
            {
                WeaponStat w = weaponStats.weapons[i];
                if (!w)
                {
                    continue;
                }

                if (w.name != name)
                {
                    continue;
                }

                // Entries with rank or level of 0 or less are never matched, but their level_stats
                // are still searched.
                if (w.rank > 0 && w.level > 0)
                {
                    if (w.rank == rank && w.level == level)
                    {
                        return w;
                    }

                    if (w.rank <= rank && w.level <= level)
                    {
                        // add to potential list
                        tmpList.Add(w);
                    }
                }

                // for each level stats
                for (int j = 0, jMax = w.level_stats == null ? 0 : w.level_stats.Length; j < jMax; j++)
                {
                    WeaponStat levelStat = w.level_stats[j];
                    if (!levelStat)
                    {
                        continue;
                    }
                    if (levelStat.rank > 0 && levelStat.level > 0)
                    {
                        if (levelStat.rank == rank && levelStat.level == level)
                        {
                            return levelStat;
                        }

                        if (levelStat.rank <= rank && levelStat.level <= level)
                        {
                            // add to potential list
                            tmpList.Add(levelStat);
                        }
                    }
                }
            }

            if (tmpList.Count == 0)
            {
                return null;
            }

            if (tmpList.Count > 1)
            {
                // sort
                tmpList.Sort(WeaponStat.SortWeaponsByRankAndLevel);
            }

            return tmpList[0];
        }


        internal Weapon GetWeapon(string name)
        {
            if (weapons != null)
            {
                for (int i = 0; i < weapons.Count; i++)
                {
                    Weapon w = weapons[i];
                    // Returns a fresh instantiated copy of the first matching prefab, not the
                    // prefab itself; null when no weapon has that name.
                    if (w && w.weaponName == name)
                    {
                        // clone now
                        return Instantiate<Weapon>(w);
                    }
                }
            }
            return null;
        }
    }
}
