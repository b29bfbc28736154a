// Stand-in for Unity's scene loading (UnityEngine.SceneManagement.SceneManager, scenes built by registered builders),
// Resources (assets registered by path), Application, PlayerPrefs, SystemInfo, Screen, Input, Debug and the
// crash reporting plug-in (UnityEngine.CrashLog).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        class Entry { internal int m_Index; internal string m_Name; internal Action m_Build; }
        static readonly List<Entry> s_Scenes = new List<Entry>();
        static Entry s_Pending;
        static bool s_Loading;

        /// <summary>Registers the builder that creates the objects of a scene (stand-in API).</summary>
        public static void Register(int buildIndex, string name, Action build)
        {
            s_Scenes.RemoveAll(e => e.m_Index == buildIndex || e.m_Name == name);
            s_Scenes.Add(new Entry { m_Index = buildIndex, m_Name = name, m_Build = build });
        }

        public static void LoadScene(string sceneName) { Load(s_Scenes.Find(e => e.m_Name == sceneName), sceneName); }
        public static void LoadScene(int sceneBuildIndex) { Load(s_Scenes.Find(e => e.m_Index == sceneBuildIndex), "#" + sceneBuildIndex); }

        // Inside a frame the load happens when the frame ends, as in Unity; outside one it happens at once.
        static void Load(Entry entry, string what)
        {
            if (entry == null) { Debug.LogError("Scene '" + what + "' couldn't be loaded because it has not been registered"); return; }
            s_Pending = entry;
            if (!Host.s_InFrame && !s_Loading) LoadPending();
        }

        internal static void LoadPending()
        {
            while (s_Pending != null && !s_Loading)
            {
                Entry entry = s_Pending;
                s_Pending = null;
                s_Loading = true;
                try
                {
                    Host.RunPendingDestroys();
                    foreach (GameObject go in Host.AllObjects)
                        if (go.transform.m_Parent == null && !go.m_Kept) Host.DestroyNow(go);
                    Time.s_LevelLoad = Time.s_Time;
                    Host.s_Deferring++;
                    try { entry.m_Build(); }
                    catch (Exception e) { Host.LogException(e); }
                    finally { Host.s_Deferring--; }
                    foreach (GameObject go in Host.AllObjects)
                        if (go.transform.m_Parent == null) Host.Wake(go);
                    foreach (GameObject go in Host.AllObjects)
                        if (go.activeInHierarchy)
                            foreach (Component c in go.m_Components.ToArray())
                                if (c is MonoBehaviour mb && Object.Alive(mb) && mb.m_Awoken) Messages.Send(mb, "OnLevelWasLoaded", entry.m_Index, 1);
                }
                finally { s_Loading = false; }
            }
        }

        internal static void Clear()
        {
            s_Scenes.Clear();
            s_Pending = null;
            s_Loading = false;
        }
    }
}

namespace UnityEngine.CrashLog
{
    public static class CrashReporting
    {
        public static string cloudProjectId { get; private set; }
        /// <summary>
        /// Only stores the id, unlike Unity's crash reporting plug-in, which also starts collecting
        /// crash reports when it is initialised.
        /// </summary>
        public static void Init(string cloudProjectId) { CrashReporting.cloudProjectId = cloudProjectId; }
    }
}

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        /// <summary>Makes Resources.Load(path) return the asset (stand-in API).</summary>
        public static void Register(string path, Object asset) { s_Assets[path] = asset; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            if (path == null || !s_Assets.TryGetValue(path, out asset) || !Object.Alive(asset)) return null;
            if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
            return null;
        }
    }

    public static class Application
    {
        public static string bundleIdentifier { get; set; } = "com.DefaultCompany.Game";
        public static string productName { get; set; } = "Game";
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only logs the URL, unlike Unity, which opens it with the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
        /// <summary>A phone on a network.</summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
    }

    /// <summary>
    /// Unity's enum also has ReachableViaCarrierDataNetwork, and this stub has only these two
    /// members.
    /// </summary>
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        public static bool HasKey(string key) { return s_Values.ContainsKey(key); }
        public static void SetString(string key, string value) { s_Values[key] = value; }
        public static void SetInt(string key, int value) { s_Values[key] = value; }
        public static string GetString(string key, string defaultValue) { object v; return s_Values.TryGetValue(key, out v) && v is string s ? s : defaultValue; }
        public static void DeleteAll() { s_Values.Clear(); }
        /// <summary>
        /// Does nothing, so the values stay in memory for the life of the process. Unity's Save
        /// writes them to disk.
        /// </summary>
        public static void Save() { }
    }

    public static class SystemInfo
    {
        /// <summary>Settable by the player program; defaults to an id derived from the machine name.</summary>
        public static string deviceUniqueIdentifier { get; set; } =
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
        public static string deviceName { get; set; } = Environment.MachineName;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720, unlike Unity, which reports the real screen or window size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public enum KeyCode
    {
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    public static class Input
    {
        /// <summary>
        /// Always false, unlike Unity, which reports whether the key went down this frame.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return false; }
    }

    public static class Debug
    {
        public static void Log(object message) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogException(Exception exception) { Write("Exception", exception); }
        static void Write(string type, object message) { Console.Error.WriteLine("[" + type + "] " + (message ?? "Null")); }
    }
}
