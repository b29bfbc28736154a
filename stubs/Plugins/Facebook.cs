// Stand-in for the Facebook sign-in SDK that SocialManager uses: it initialises, answers a login
// as a user who signs in, and then answers the friends query with the friends listed in
// friends.json beside this file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>
    /// Init and login call back at once, and login always succeeds whatever permissions are asked.
    /// API ignores its query and method and returns the friends.json entries, each value turned to
    /// a string, under "data", or an error before a login.
    /// </summary>
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
    }

    public static class FB
    {
        static FB() { Host.onReset += () => IsInitialized = IsLoggedIn = false; }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }

        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            onInitComplete();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            IsLoggedIn = true;
            callback(new Result { ResultDictionary = new Dictionary<string, object>() });
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            if (!IsLoggedIn)
            {
                callback(new Result { Error = "not logged in" });
                return;
            }
            List<object> friends = new List<object>();
            string path = Path.Combine(AppContext.BaseDirectory, "Plugins", "friends.json");
            foreach (JsonElement friend in JsonDocument.Parse(File.ReadAllText(path)).RootElement.EnumerateArray())
            {
                Dictionary<string, object> entry = new Dictionary<string, object>();
                foreach (JsonProperty field in friend.EnumerateObject())
                    entry[field.Name] = field.Value.ToString();
                friends.Add(entry);
            }
            callback(new Result { ResultDictionary = new Dictionary<string, object> { { "data", friends } } });
        }
    }
}
