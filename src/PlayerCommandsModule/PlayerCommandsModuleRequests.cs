using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Networking;

using CharacterModule;

namespace PlayerCommandsModule
{
    public static class PlayerCommandsModuleRequests
    {
        // -------------------------------------------------------
        // PUBLIC METHODS
        // -------------------------------------------------------
        public static void GetPlayerCommands(this NetworkRequestManager manager, System.Action<string> callback)
        {
            manager.StartCoroutine(LoadPlayerCommands(callback));
        }

        public static void MarkPlayerCommandsViewed(this NetworkRequestManager manager, List<string> list)
        {
            manager.StartCoroutine(MarkCommandsAsViewed(list));
        }

        public static void UpdatePlayerBattleDeck(this NetworkRequestManager manager, PlayerCommand commandToAdd, PlayerCommand commandToRemove, int position, System.Action<string> callback)
        {
            manager.StartCoroutine(AddCommandToDeck(commandToAdd, commandToRemove, position, callback));
        }

        public static void UpgradePlayerCommand(this NetworkRequestManager manager, string upgradeCID, List<string> removableCIDs, List<string> removableUIDs, System.Action<string> callback)
        {
            manager.StartCoroutine(UpgradeCommand(upgradeCID, removableCIDs, removableUIDs, callback));
        }

        public static void RankUpPlayerCommand(this NetworkRequestManager manager, string upgradeCID, System.Action<string> callback)
        {
            manager.StartCoroutine(RankUpCommand(upgradeCID, callback));
        }

        // -------------------------------------------------------
        // COROUTINES
        // -------------------------------------------------------
        public static IEnumerator LoadPlayerCommands(System.Action<string> callback)
        {
            // Polls once per frame until the profile exists and reports Loaded.
            while (ProfileManager.Instance == null || ProfileManager.Instance.Loaded == false)
                yield return null;

            // get request
            UnityWebRequest req = UnityWebRequest.Get(NetworkRequestManager.SERVER_URL + "/player_command/" + ProfileManager.m_PlayerId);
            // Yielding on Send suspends the coroutine until the response or an error arrives.
            yield return req.Send();

            if (req.isError)
                Debug.LogError(req.error);
            else if (callback != null)
                callback(req.downloadHandler.text);
            // Disposed on both paths, after the callback has run.
            req.Dispose();
        }

        public static IEnumerator MarkCommandsAsViewed(List<string> list)
        {
            // Builds {"bundle": [ids]} from the given command ids; a null list would make the
            // foreach throw.
            JSONObject json = new JSONObject(JSONObject.Type.ARRAY);
            foreach (string s in list)
                json.Add(s);
            JSONObject root = new JSONObject(JSONObject.Type.OBJECT);
            root.AddField("bundle", json);

            // Does not wait for ProfileManager, so it uses whatever m_PlayerId holds at the time
            // of the call.
            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/player_command/mark_viewed/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(root), NetworkRequestManager.GetWWWHeader(root));
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
                Debug.LogError(" data returned error on saving: " + www.error);
            else if (PlayerCommandsManager.RefreshNewCommandsIndicator != null)
                PlayerCommandsManager.RefreshNewCommandsIndicator();
        }

        public static IEnumerator AddCommandToDeck(PlayerCommand commandToAdd, PlayerCommand commandToRemove, int position, System.Action<string> callback)
        {
            while (ProfileManager.Instance == null || ProfileManager.Instance.Loaded == false)
                yield return null;

            //Then pack up all bundled data
            Dictionary<string, string> data = new Dictionary<string, string>();
            // Sent as form fields, and a missing command is sent as an empty id so the server
            // always receives both keys. For example, swapping command A out of slot 2 for command
            // B sends position "2", command_to_add_id B and command_to_remove_id A.
            data.Add("player_id", ProfileManager.m_PlayerId);
            data.Add("position", position.ToString());
            if (commandToAdd != null)
            {
                data.Add("command_to_add_id", commandToAdd.Id);
                // The local objects' deck positions change before the request is sent, so
                // GetPlayerCommandInBattle sees the new deck at once; the reply handler later
                // rebuilds the list from the server's data.
                commandToAdd._battleDeckPosition = position;
            }
            else
                data.Add("command_to_add_id", string.Empty);
            if (commandToRemove != null)
            {
                data.Add("command_to_remove_id", commandToRemove.Id);
                commandToRemove._battleDeckPosition = -1;
            }
            else
                data.Add("command_to_remove_id", string.Empty);

            //Setup and send request
            UnityWebRequest req = UnityWebRequest.Post(NetworkRequestManager.SERVER_URL + "/update_commands_to_deck/" + ProfileManager.m_PlayerId, data);
            yield return req.Send();

            if (req.isError)
                Debug.LogError(req.error);
            else if (callback != null)
                callback(req.downloadHandler.text);
            req.Dispose();
        }

        /// <summary>
        /// Builds the level-up body: "enhance" holds the command being levelled and "destroy" the
        /// sacrificed command ids. Both lists must be non-null, which
        /// PlayerCommandsManager.UpgradeCommand checks before calling.
        /// </summary>
        public static IEnumerator UpgradeCommand(string upgradeCID, List<string> removableCIDs, List<string> removableUIDs, System.Action<string> callback)
        {
            while (ProfileManager.Instance == null || ProfileManager.Instance.Loaded == false)
                yield return null;

            //Then pack up all bundled data into JSONObject
            JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
            json.AddField("enhance", upgradeCID);

            // "destroy" is always sent, an empty array when no commands are sacrificed.
            JSONObject removableCommands = new JSONObject(JSONObject.Type.ARRAY);
            foreach (string commandID in removableCIDs)
                removableCommands.Add(commandID);
            json.AddField("destroy", removableCommands);

            // Unlike "destroy", the "unit" field is left out entirely when no unit ids are given.
            if (removableUIDs.Count > 0)
            {
                JSONObject removableUnits = new JSONObject(JSONObject.Type.STRING);
                foreach (string unitID in removableUIDs)
                    removableUnits.Add(unitID);
                json.AddField("unit", removableUnits);
            }

            //Setup and send request
            string LogID = "Upgrade Command";

            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/player_command/levelup/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(json), NetworkRequestManager.GetWWWHeader(json));
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
                Debug.LogError(LogID + " data returned error on saving: " + www.error);
            else if (callback != null)
                callback(www.text);
        }

        /// <summary>
        /// Sends only the command id under "command"; LoadCommandRankFromJSON swaps the reply into
        /// the list as the updated command.
        /// </summary>
        public static IEnumerator RankUpCommand(string upgradeCID, System.Action<string> callback)
        {
            while (ProfileManager.Instance == null || ProfileManager.Instance.Loaded == false)
                yield return null;

            //Then pack up all bundled data into JSONObject
            JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
            json.AddField("command", upgradeCID);

            //Setup and send request
            string LogID = "Rank UP Command";

            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/player_command/rankup/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(json), NetworkRequestManager.GetWWWHeader(json));
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
                Debug.LogError(LogID + " data returned error on saving: " + www.error);
            else if (callback != null)
                callback(www.text);
        }
    }
}
