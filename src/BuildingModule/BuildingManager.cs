/*
 * Keeps the building stats fetched from the server and looks entries up by type name.
 * LoadBuildingStats clears the loaded flag and starts the request, OnBuildingStatsLoaded parses
 * the reply and sets the flag, and GetBuildingStats refuses lookups until then.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BuildingModule
{
    public class BuildingManager : MonoBehaviour
    {
        internal static List<BuildingStat> _buildingStats = new List<BuildingStat>();
        internal static bool buildingStatsLoaded = false;

        internal static void LoadBuildingStats()
        {
            // The flag stays false if there is no NetworkRequestManager or the request fails,
            // since the callback then never runs.
            buildingStatsLoaded = false;

            if (NetworkRequestManager.Instance)
                NetworkRequestManager.Instance.GetBuildingStats(OnBuildingStatsLoaded);
        }

        internal static void OnBuildingStatsLoaded(string data)
        {
            // Marked loaded even for an empty or error reply, in which case the previous list is
            // kept.
            buildingStatsLoaded = true;

            if (string.IsNullOrEmpty(data))
                return;

            JSONObject json = new JSONObject(data);
            if (json)
            {
                if(json.HasField("error"))
                {
                    Debug.LogError(json.GetField("error").ToString());
                    return;
                }

                _buildingStats.Clear();
                // The reply is read as an array; each element becomes one BuildingStat with no
                // previous entry.
                for (int i = 0, count = json.Count; i < count; i++)
                {
                    BuildingStat stat = new BuildingStat(json[i], null);
                    _buildingStats.Add(stat);
                }
            }
        }

        internal static BuildingStat GetBuildingStats(string type)
        {
            if(!buildingStatsLoaded)
            {
                Debug.LogError("Building stats not loaded yet");
                return null;
            }

            if (_buildingStats == null)
                return null;

            for (int i = 0, count = _buildingStats.Count; i < count; i++)
            {
                BuildingStat o = _buildingStats[i];
                if (o.Type == type)
                    return o;
            }

            return null;
        }
    }
}
