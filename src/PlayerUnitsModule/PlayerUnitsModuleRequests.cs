/*
 * Extension methods on NetworkRequestManager that start coroutines for player-unit server calls:
 * fetching the unit list, marking units as viewed, changing the battle deck, leveling up and
 * ranking up. Most of the coroutines first wait for ProfileManager to finish loading, because each
 * URL ends with the player id; MarkUnitsAsViewed does not wait. A successful response goes to the
 * caller's callback as raw text. A failure is only logged, so the callback is not invoked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Experimental.Networking;

namespace PlayerUnitsModule
{
    public static class PlayerUnitsModuleRequests
    {
        #region EXTENSIONS

        /// <summary>
        /// The manager only hosts the coroutine, so the request stops if the manager's GameObject
        /// is deactivated or destroyed.
        /// </summary>
        public static void GetPlayerUnits(this NetworkRequestManager manager, System.Action<string> callback)
        {
            manager.StartCoroutine(LoadPlayerUnits(callback));
        }

        public static void MarkPlayerUnitsViewed(this NetworkRequestManager manager, List<string> list)
        {
            manager.StartCoroutine(MarkUnitsAsViewed(list));
        }

        public static void UpdatePlayerBattleDeck(this NetworkRequestManager manager, PlayerUnit unitToAdd, PlayerUnit unitToRemove, int position, System.Action<string> callback)
        {
            manager.StartCoroutine(AddUnitToDeck(unitToAdd, unitToRemove, position, callback));
        }

        public static void UpgradePlayerUnit(this NetworkRequestManager manager, string upgradeUID, List<string> removableUIDs, List<string> removableCIDs, System.Action<string> callback)
        {
            manager.StartCoroutine(UpgradeUnit(upgradeUID, removableUIDs, removableCIDs, callback));
        }

        public static void RankUpPlayerUnit(this NetworkRequestManager manager, string upgradeUID, System.Action<string> callback)
        {
            manager.StartCoroutine(RankUpUnit(upgradeUID, callback));
        }

        #endregion

        public static IEnumerator LoadPlayerUnits(System.Action<string> callback)
        {
            // Polls once per frame until the profile is loaded; if loading never finishes, the
            // request is never sent.
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
                yield return null;

            UnityWebRequest req = UnityWebRequest.Get(NetworkRequestManager.SERVER_URL + "/player_unit/" + ProfileManager.m_PlayerId);
            yield return req.Send();

            // An error skips the callback; the request is disposed either way.
            if (req.isError)
                Debug.LogError(req.error);
            else if (callback != null)
                callback(req.downloadHandler.text);
            req.Dispose();
        }

        public static IEnumerator MarkUnitsAsViewed(List<string> list)
        {
            // Posts a JSON body of the form {"bundle": [id, ...]}; an empty list still sends an
            // empty array.
            JSONObject json = new JSONObject(JSONObject.Type.ARRAY);
            foreach (string UUID in list)
            {
                json.Add(UUID);
            }

            JSONObject root = new JSONObject(JSONObject.Type.OBJECT);
            root.AddField("bundle", json);
            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/player_unit/mark_viewed/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(root), NetworkRequestManager.GetWWWHeader(root));
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(" data returned error on saving: " + www.error);
            }
            else if (PlayerUnitsManager.RefreshNewUnitsIndicator != null)
            {
                PlayerUnitsManager.RefreshNewUnitsIndicator();
            }
        }

        public static IEnumerator AddUnitToDeck(PlayerUnit unitToAdd, PlayerUnit unitToRemove, int position, System.Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
                yield return null;

            // Sent as form fields. A missing unit is sent as an empty id rather than left out, so
            // both unit keys are always present.
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("player_id", ProfileManager.m_PlayerId);
            data.Add("position", position.ToString());

            if (unitToAdd != null)
            {
                data.Add("unit_to_add_id", unitToAdd.Id);
                // Local deck positions change here, before the request is sent, and stay changed
                // whatever the server answers; a removed unit gets -1.
                unitToAdd._battleDeckPosition = position;
            }
            else
                data.Add("unit_to_add_id", string.Empty);

            if (unitToRemove != null)
            {
                data.Add("unit_to_remove_id", unitToRemove.Id);
                unitToRemove._battleDeckPosition = -1;
            }
            else
                data.Add("unit_to_remove_id", string.Empty);

            UnityWebRequest req = UnityWebRequest.Post(NetworkRequestManager.SERVER_URL + "/update_units_to_deck/" + ProfileManager.m_PlayerId, data);
            yield return req.Send();

            if (req.isError)
                Debug.LogError(req.error);
            else if (callback != null)
                callback(req.downloadHandler.text);
            req.Dispose();
        }

        public static IEnumerator UpgradeUnit(string upgradeUID, List<string> removableUIDs, List<string> removableCIDs, System.Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
                yield return null;

            // The body carries the unit to enhance under "enhance" and the ids to destroy under
            // "destroy".
            JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
            json.AddField("enhance", upgradeUID);

            JSONObject removableUnits = new JSONObject(JSONObject.Type.ARRAY);
            
            foreach (string unitID in removableUIDs)
            {
                removableUnits.Add(unitID);
            }
            // "destroy" is always sent, an empty array when there are no ids.
            json.AddField("destroy", removableUnits);

            // The "command" field is added only when at least one command id is given.
            if (removableCIDs.Count > 0)
            {
                JSONObject removableCommands = new JSONObject(JSONObject.Type.STRING);

                foreach (string commandID in removableCIDs)
                {
                    removableCommands.Add(commandID);
                }
                json.AddField("command", removableCommands);
            }

            string LogID = "Upgrade Unit";
            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/player_unit/levelup/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(json), NetworkRequestManager.GetWWWHeader(json));
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
                Debug.LogError(LogID + " data returned error on saving: " + www.error);
            else if (callback != null)
                callback(www.text);
        }

        public static IEnumerator RankUpUnit(string upgradeUID, System.Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
                yield return null;

            // The body is a single field, {"unit": upgradeUID}; the response text goes to the
            // callback only on success.
            JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
            json.AddField("unit", upgradeUID);

            string LogID = "Rank UP Unit";
            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/player_unit/rankup/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(json), NetworkRequestManager.GetWWWHeader(json));
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
                Debug.LogError(LogID + " data returned error on saving: " + www.error);
            else if (callback != null)
                callback(www.text);
        }
    }
}
