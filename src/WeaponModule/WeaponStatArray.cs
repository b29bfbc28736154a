/*
 * Wraps parsed weapon JSON, turning each element into one WeaponStat with no parent; when the
 * JSONObject converts to false, weapons stays null.
 */
using UnityEngine;

namespace WeaponModule
{
    public class WeaponStatArray
    {
        public WeaponStat[] weapons;

        public WeaponStatArray(JSONObject json)
        {
            if (!json)
            {
                return;
            }
            weapons = new WeaponStat[json.Count];

            for (int i = 0; i < json.Count; i++)
            {
                weapons[i] = new WeaponStat(json[i], null);
            }
        }
    }
}
