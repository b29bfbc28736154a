/*
 * Builds the clan chat fetch and send requests as coroutines on a NetworkRequestManager, and
 * reports the raw server response text to a callback. Both extension methods only start their
 * coroutine, so the result arrives later. Each coroutine wraps its fields in a JSON object under a
 * "bundle" key and posts it to a URL ending in the player id. It passes null to the callback
 * whenever there is nothing to send or the request fails.
 */
using System;
using System.Collections;

namespace ChatModule
{
    public static class ChatModuleRequests
    {
        public static void GetChat(this NetworkRequestManager manager, string fromId, Action<string> callback)
        {
            manager.StartCoroutine(GetChatCoRoutine(fromId, callback));
        }

        public static void SendChat(this NetworkRequestManager manager, string message, Action<string> callback)
        {
            manager.StartCoroutine(SendChatCoRoutine(message, callback));
        }

        static IEnumerator GetChatCoRoutine(string fromId, Action<string> callback)
        {
            // Fetching waits frame by frame until the profile is loaded, because the clan id and
            // player id used below come from ProfileManager.
            while (ProfileManager.Instance == null || ProfileManager.Instance.Loaded == false)
            {
                yield return null;
            }
           
            // A player without a clan gets null at once and no request is made.
            if (string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                if (callback != null)
                    callback(null);
                yield break;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            bundleData.AddField("clanId", ProfileManager.m_clanId);
            // A null or empty fromId leaves this field out of the bundle entirely.
            if (string.IsNullOrEmpty(fromId) == false)
                bundleData.AddField("newThan", fromId);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            UnityEngine.WWW www = new UnityEngine.WWW(NetworkRequestManager.SERVER_URL + "/clanchat/message/get/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData));
            yield return www;
            // On a network error the callback receives null, so the caller can poll again.
            if (string.IsNullOrEmpty(www.error) == false)
            {
                Debug.LogError(www.error);
                if (callback != null)
                    callback(null);
            }
            else
            {
                if (callback != null)
                    callback(www.text);
            }
        }

        static IEnumerator SendChatCoRoutine(string message, Action<string> callback)
        {
            // Unlike fetching, sending does not wait for the profile, so it uses whatever clan and
            // player id ProfileManager holds at call time. An empty or null message returns null
            // at once without a request.
            if (string.IsNullOrEmpty(message))
            {
                if (callback != null)
                    callback(null);
                yield break;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            bundleData.AddField("clanId", ProfileManager.m_clanId);
            bundleData.AddField("message", message);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            UnityEngine.WWW www = new UnityEngine.WWW(NetworkRequestManager.SERVER_URL + "/clanchat/message/send/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData));
            yield return www;
            if (string.IsNullOrEmpty(www.error) == false)
            {
                Debug.LogError(www.error);
                if (callback != null)
                    callback(null);
            }
            else
            {
                if (callback != null)
                    callback(www.text);
            }
        }
    }
}
