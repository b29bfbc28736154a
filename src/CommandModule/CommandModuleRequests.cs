/*
 * Fetches the command stats list with a plain GET and hands the response text to the callback. On
 * error it only logs, so the callback is not called. The request is disposed after either outcome.
 */
using System.Collections;
using UnityEngine.Experimental.Networking;
using System;

namespace CommandModule
{
    public static class CommandModuleRequests
    {
        public static void GetCommandStats(this NetworkRequestManager manager, Action<string> callback)
        {
            manager.StartCoroutine(LoadCommandStats(callback));
        }

        public static IEnumerator LoadCommandStats(Action<string> callback)
        {
            UnityWebRequest req = UnityWebRequest.Get(NetworkRequestManager.SERVER_URL + "/commandstats");
            yield return req.Send();
            if (req.isError)
            {
                Debug.LogError(req.error);
            }
            else
            {
                callback(req.downloadHandler.text);
            }
            req.Dispose();
        }
    }
}
