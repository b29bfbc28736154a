/*
 * Adds a GetBuildingStats extension to NetworkRequestManager that runs a coroutine on it, sending
 * a GET to SERVER_URL plus "/building" and passing the response text to the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Experimental.Networking;

namespace BuildingModule
{
    public static class BuildingModuleRequest
    {
        public static void GetBuildingStats(this NetworkRequestManager manager, Action<string> callback)
        {
            manager.StartCoroutine(LoadBuildingStats(callback));
        }

        public static IEnumerator LoadBuildingStats(Action<string> callback)
        {
            UnityWebRequest req = UnityWebRequest.Get(NetworkRequestManager.SERVER_URL + "/building");
            yield return req.Send();

            // On an error the callback is never called, so the caller's loaded flag stays unset.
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
