/*
 * Adds a GetCharacterStats extension to NetworkRequestManager that runs a coroutine on it, sending
 * a GET to SERVER_URL plus "/unitstats" and passing the response text to the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Experimental.Networking;

namespace CharacterModule
{
    public static class CharacterModuleRequests
    {
        public static void GetCharacterStats(this NetworkRequestManager manager, Action<string> callback)
        {
            manager.StartCoroutine(LoadCharacterStats(callback));
        }

        public static IEnumerator LoadCharacterStats(Action<string> callback)
        {
            UnityWebRequest req = UnityWebRequest.Get(NetworkRequestManager.SERVER_URL + "/unitstats");
            yield return req.Send();

            // On an error the request is disposed without calling the callback.
            if (req.isError)
            {
                Debug.LogError(req.error);
                req.Dispose();
                yield break;
            }

            callback(req.downloadHandler.text);
            req.Dispose();
        }
    }
}
