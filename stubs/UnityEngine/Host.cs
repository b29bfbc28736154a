// Stand-in for the Unity player loop (UnityEngine.Host is stand-in-only API for the player program and tests)
// and for UnityEngine.Time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> s_Invokes = new List<Invocation>();
        internal static readonly List<KeyValuePair<Object, double>> s_Destroys = new List<KeyValuePair<Object, double>>();
        internal static int s_PrefabDepth;
        internal static int s_Deferring;
        internal static bool s_InFrame;

        internal class Invocation
        {
            internal MonoBehaviour m_Owner;
            internal string m_Method;
            internal double m_Time;
        }

        /// <summary>Seconds of game time per frame (Time.deltaTime).</summary>
        public static float FrameTime { get { return 1f / 30f; } }
        /// <summary>Raised by Reset so other stand-ins can clear their static state.</summary>
        public static event Action onReset;
        /// <summary>Run after LateUpdate each frame, for other stand-ins (UNet's SyncVar hooks).</summary>
        internal static event Action s_LateFrame;
        /// <summary>Live scene objects (kept ones too), not prefabs/assets.</summary>
        public static IEnumerable<GameObject> AllObjects
        {
            get
            {
                foreach (GameObject go in s_Objects.ToArray())
                    if (Object.Alive(go)) yield return go;
            }
        }

        /// <summary>Everything created inside build is an asset: no messages, not found, not in a scene.</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            s_PrefabDepth++;
            try { return build(); }
            finally { s_PrefabDepth--; }
        }

        public static void Frame()
        {
            s_InFrame = true;
            try
            {
                Time.Advance();
                foreach (MonoBehaviour mb in Behaviours())
                    if (Object.Alive(mb) && !mb.m_Started && mb.m_OnEnableSent)
                    {
                        mb.m_Started = true;
                        Messages.Send(mb, "Start", null, 0);
                    }
                // FixedUpdate and the physics step run exactly once per frame with that frame's
                // delta, whereas Unity runs them zero or more times per frame on its own fixed
                // timestep.
                foreach (MonoBehaviour mb in Behaviours()) Update(mb, "FixedUpdate");
                Physics.Step(Time.deltaTime);
                foreach (MonoBehaviour mb in Behaviours()) Update(mb, "Update");
                NavMeshAgent.StepAll(Time.deltaTime);
                RunCoroutines();
                RunInvokes();
                foreach (MonoBehaviour mb in Behaviours()) Update(mb, "LateUpdate");
                if (s_LateFrame != null) s_LateFrame();
                RunDestroys();
            }
            finally { s_InFrame = false; }
            SceneManagement.SceneManager.LoadPending();
        }

        public static void Run(float seconds)
        {
            double end = Time.s_Time + seconds - FrameTime * 0.5;
            while (Time.s_Time < end) Frame();
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            double end = Time.s_Time + maxSeconds;
            while (true)
            {
                if (condition()) return true;
                if (Time.s_Time >= end) return false;
                Frame();
            }
        }

        /// <summary>Destroys every object (kept ones too) and clears scenes, prefabs, PlayerPrefs, Time and the other stand-ins' state.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (Object.Alive(go) && go.transform.m_Parent == null) DestroyNow(go);
            s_Objects.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            s_Deferring = 0;
            s_PrefabDepth = 0;
            SceneManagement.SceneManager.Clear();
            Resources.s_Assets.Clear();
            PlayerPrefs.DeleteAll();
            Time.Clear();
            Physics.Clear();
            Shader.s_Keywords.Clear();
            if (onReset != null) onReset();
        }

        internal static void LogException(Exception e) { Debug.LogException(e); }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in s_Objects.ToArray())
                if (Object.Alive(go))
                    foreach (Component c in go.m_Components)
                        if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }

        static void Update(MonoBehaviour mb, string message)
        {
            if (Object.Alive(mb) && mb.m_Started && mb.m_OnEnableSent) Messages.Send(mb, message, null, 0);
        }

        // Sends Awake, OnEnable and OnDisable so that each component under the object matches its active/enabled state.
        internal static void Wake(Object o)
        {
            if (s_Deferring > 0 || !Object.Alive(o)) return;
            if (o is GameObject go)
            {
                if (go.m_IsAsset) return;
                bool active = go.activeInHierarchy;
                foreach (Component c in go.m_Components.ToArray()) Sync(c, active);
                foreach (Transform child in go.transform.m_Children.ToArray()) Wake(child.gameObject);
            }
            else if (o is Component c && !c.gameObject.m_IsAsset) Sync(c, c.gameObject.activeInHierarchy);
        }

        static void Sync(Component c, bool active)
        {
            if (!Object.Alive(c) || c.m_GameObject.activeInHierarchy != active) return;
            if (active && !c.m_Awoken)
            {
                c.m_Awoken = true;
                if (c is MonoBehaviour mb) Messages.Send(mb, "Awake", null, 0);
            }
            if (c is Behaviour b && Object.Alive(b))
            {
                bool want = b.m_Enabled && b.m_GameObject.activeInHierarchy;
                if (want == b.m_OnEnableSent) return;
                b.m_OnEnableSent = want;
                if (!(b is MonoBehaviour m)) return;
                if (!want && !b.m_GameObject.activeInHierarchy) m.StopAllCoroutines();
                Messages.Send(m, want ? "OnEnable" : "OnDisable", null, 0);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            GameObject owner = obj as GameObject ?? (obj as Component)?.m_GameObject;
            if (owner != null && owner.m_IsAsset) { Debug.LogError("Destroying assets is not permitted: " + obj.name); return; }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_Children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.m_Components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
                Transform t = go.transform;
                if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
                t.m_Parent = null;
                t.m_Destroyed = true;
                go.m_Destroyed = true;
                s_Objects.Remove(go);
            }
            else if (obj is Transform) DestroyNow(((Transform)obj).gameObject);
            else if (obj is Component c) DestroyComponent(c);
            else obj.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (!Object.Alive(c)) return;
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                if (mb.m_OnEnableSent) { mb.m_OnEnableSent = false; Messages.Send(mb, "OnDisable", null, 0); }
                if (mb.m_Awoken) Messages.Send(mb, "OnDestroy", null, 0);
                mb.StopAllCoroutines();
                mb.CancelInvoke();
            }
            c.m_Destroyed = true;
            c.m_GameObject.m_Components.Remove(c);
        }

        static void RunDestroys()
        {
            double now = Time.s_Time;
            foreach (var d in s_Destroys.ToArray())
                if (d.Value <= now + 1e-9)
                {
                    s_Destroys.Remove(d);
                    DestroyNow(d.Key);
                }
        }

        internal static void RunPendingDestroys()
        {
            foreach (var d in s_Destroys.ToArray())
                if (d.Key.m_DestroyPending)
                {
                    s_Destroys.Remove(d);
                    DestroyNow(d.Key);
                }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done || co.m_Frame == Time.frameCount) continue;
                if (!Object.Alive(co.m_Owner) || !co.m_Owner.gameObject.activeInHierarchy) { Stop(co); continue; }
                if (co.m_WaitFor != null && !co.m_WaitFor.m_Done) continue;
                if (co.m_WaitUntil > Time.s_Time + 1e-9) continue;
                Step(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void Stop(Coroutine co)
        {
            co.m_Done = true;
            co.m_Owner.m_Coroutines.Remove(co);
        }

        // Runs the coroutine up to its next yield and records what it waits for.
        internal static void Step(Coroutine co)
        {
            co.m_Frame = Time.frameCount;
            co.m_WaitFor = null;
            co.m_WaitUntil = 0;
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { LogException(e); Stop(co); return; }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) Stop(co);
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                // Only WaitForSeconds and a yielded Coroutine set a wait. Any other value resumes
                // at the next frame's coroutine pass, so yields that Unity resumes at end of frame
                // or after the fixed update come back one frame later here.
                if (y is WaitForSeconds w) co.m_WaitUntil = Time.s_Time + w.m_Seconds;
                else if (y is Coroutine other) co.m_WaitFor = other;
                return;
            }
        }

        static void RunInvokes()
        {
            foreach (Invocation i in s_Invokes.ToArray())
            {
                if (i.m_Time > Time.s_Time + 1e-9 || !s_Invokes.Contains(i)) continue;
                s_Invokes.Remove(i);
                if (Object.Alive(i.m_Owner)) Messages.Send(i.m_Owner, i.m_Method, null, 0);
            }
        }
    }

    public static class Time
    {
        internal static double s_Time, s_LevelLoad;

        /// <summary>
        /// deltaTime and unscaledDeltaTime are always 1/30 s, unlike Unity, so no time scale or
        /// variable frame length applies.
        /// </summary>
        public static float deltaTime { get { return Host.FrameTime; } }
        public static float unscaledDeltaTime { get { return Host.FrameTime; } }
        public static float time { get { return (float)s_Time; } }
        /// <summary>
        /// Reports game time rather than wall-clock time since start-up as in Unity, so it does not
        /// move between frames.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)s_Time; } }
        public static float timeSinceLevelLoad { get { return (float)(s_Time - s_LevelLoad); } }
        public static int frameCount { get; private set; }
        public static int renderedFrameCount { get { return frameCount; } }

        internal static void Advance()
        {
            frameCount++;
            s_Time += Host.FrameTime;
        }
        internal static void Clear()
        {
            s_Time = s_LevelLoad = 0;
            frameCount = 0;
        }
    }
}
