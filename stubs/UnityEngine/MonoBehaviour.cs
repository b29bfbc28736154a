// Stand-in for UnityEngine.MonoBehaviour (message methods found by name, coroutines, Invoke) and the yield
// instructions Coroutine, WaitForSeconds and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>
    /// An empty marker in this stub, unlike Unity's AsyncOperation, which reports isDone, progress
    /// and allowSceneActivation.
    /// </summary>
    public class AsyncOperation : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal double m_WaitUntil;
        internal Coroutine m_WaitFor;
        internal int m_Frame;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();


        public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }
        public Coroutine StartCoroutine(string methodName)
        {
            var routine = Messages.Call(this, methodName, null, 0) as IEnumerator;
            if (routine == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return StartCoroutine(routine, methodName);
        }
        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = this, m_Routine = routine, m_MethodName = methodName, m_Frame = Time.frameCount };
            co.m_Stack.Push(routine);
            m_Coroutines.Add(co);
            Host.s_Coroutines.Add(co);
            Host.Step(co);
            return co;
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in m_Coroutines.ToArray()) if (co.m_Routine == routine) Host.Stop(co);
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this) Host.Stop(routine);
        }
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in m_Coroutines.ToArray()) if (co.m_MethodName == methodName) Host.Stop(co);
        }
        /// <summary>
        /// Internal in this stub, so game code cannot call it, while Unity's StopAllCoroutines is
        /// public.
        /// </summary>
        internal void StopAllCoroutines()
        {
            foreach (Coroutine co in m_Coroutines.ToArray()) Host.Stop(co);
        }

        public void Invoke(string methodName, float time)
        {
            Host.s_Invokes.Add(new Host.Invocation { m_Owner = this, m_Method = methodName, m_Time = Time.s_Time + Math.Max(0f, time) });
        }
        /// <summary>
        /// This parameterless CancelInvoke is internal here too, unlike Unity, where it is public
        /// and cancels every pending Invoke on the behaviour.
        /// </summary>
        internal void CancelInvoke() { Host.s_Invokes.RemoveAll(i => i.m_Owner == this); }
        public void CancelInvoke(string methodName) { Host.s_Invokes.RemoveAll(i => i.m_Owner == this && i.m_Method == methodName); }

    }

    // Finds message methods by name (private and inherited ones too) and calls them, logging what they throw.
    static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argc)
        {
            MethodInfo m;
            var key = (type, name, argc);
            if (s_Cache.TryGetValue(key, out m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && !mi.ContainsGenericParameters && mi.GetParameters().Length == argc) { m = mi; break; }
            if (m == null && argc == 1) m = Find(type, name, 0);
            s_Cache[key] = m;
            return m;
        }

        // Calls the method; a returned IEnumerator is left to the caller.
        internal static object Call(MonoBehaviour mb, string name, object arg, int argc)
        {
            MethodInfo m = Find(mb.GetType(), name, argc);
            if (m == null) return null;
            try { return m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Host.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Host.LogException(e); }
            return null;
        }

        // A message as Unity sends it: a returned IEnumerator runs as a coroutine.
        internal static bool Send(MonoBehaviour mb, string name, object arg = null, int argc = 1)
        {
            MethodInfo m = Find(mb.GetType(), name, argc);
            if (m == null) return false;
            object r = Call(mb, name, arg, argc);
            if (r is IEnumerator e && Object.Alive(mb) && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            return true;
        }
    }
}
