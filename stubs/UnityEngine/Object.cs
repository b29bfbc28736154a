// Stand-in for UnityEngine.Object (identity, == null after Destroy, Destroy/Instantiate/Find) and the
// inspector attributes the game's scripts carry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal int m_InstanceID = --s_NextId;
        internal bool m_Destroyed;
        internal bool m_DestroyPending;
        string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return m_InstanceID; }
        public override bool Equals(object other)
        {
            if (other == null) return !Alive(this);
            return other is Object o && this == o;
        }

        internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.m_Destroyed; }
        public static implicit operator bool(Object exists) { return Alive(exists); }
        public static bool operator ==(Object x, Object y)
        {
            if (ReferenceEquals(x, null)) return !Alive(y);
            if (ReferenceEquals(y, null)) return !Alive(x);
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj) || obj.m_DestroyPending) return;
            if (t <= 0f) obj.m_DestroyPending = true;
            Host.s_Destroys.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + Math.Max(0f, t)));
        }
        public static void DestroyImmediate(Object obj) { Host.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_Kept = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static Object Instantiate(Object original) { return Clone(original, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, t => { t.position = position; t.rotation = rotation; });
        }
        static Object Clone(Object original, Action<Transform> place)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only GameObjects and components can be copied here, and any other Object fails this
            // cast with InvalidCastException; Unity's Instantiate also clones other Objects, such
            // as a ScriptableObject.
            GameObject go = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = Cloner.Clone(go, map);
            clone.name = go.name + "(Clone)";
            if (place != null) place(clone.transform);
            Host.Wake(clone);
            return original is Component ? map[original] : clone;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in Find(typeof(T))) return (T)o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object o in Find(typeof(T))) list.Add((T)o);
            return list.ToArray();
        }
        static IEnumerable<Object> Find(Type type)
        {
            foreach (GameObject go in Host.AllObjects)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_Components.ToArray())
                    if (Alive(c) && type.IsInstanceOfType(c)) yield return c;
            }
        }
    }

    // Copies a GameObject hierarchy as Unity's Instantiate does: engine state, then the components' fields, with
    // references (and arrays/lists of them) into the source hierarchy re-pointed to the copies.
    static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static GameObject Clone(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject root = Copy(src, null, map);
            root.transform.m_LocalPosition = src.transform.position;
            root.transform.m_LocalRotation = src.transform.rotation;
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, (Component)pair.Value, map);
                    ((Component)pair.Value).CopyFrom(c);
                }
            return root;
        }

        static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            Transform st = src.transform, t = go.transform;
            map[st] = t;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            if (parent != null) { t.m_Parent = parent; parent.m_Children.Add(t); }
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || !Object.Alive(c)) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                go.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in st.m_Children)
                if (Object.Alive(child)) Copy(child.gameObject, t, map);
            return go;
        }

        // A script's public and [SerializeField] fields; every field of the stand-ins' own components, whose
        // properties Unity serializes natively.
        static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] result;
            if (s_Fields.TryGetValue(type, out result)) return result;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false) || t.Assembly == typeof(Object).Assembly) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType)) list.Add(f);
            s_Fields[type] = result = list.ToArray();
            return result;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                object v = f.GetValue(src);
                bool copied;
                object nv = Map(v, map, 0, out copied);
                if (copied) f.SetValue(dst, nv);
            }
        }

        // copied = false leaves the new object's own (constructor) value, as Unity does for what it does not serialize.
        static object Map(object v, Dictionary<Object, Object> map, int depth, out bool copied)
        {
            copied = true;
            // A null field stays null in the copy; Unity's serializer turns a null serialized
            // array, list or [Serializable] class field into an empty array, list or new instance.
            if (v == null) return null;
            if (v is Object o)
            {
                Object r;
                return map.TryGetValue(o, out r) ? r : o;
            }
            Type vt = v.GetType();
            if (vt.IsValueType || v is string) return v;
            // An element that is itself an array or list is copied as well, although Unity's
            // serializer does not serialize nested arrays or lists.
            if (v is Array a)
            {
                Array na = Array.CreateInstance(vt.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    bool c;
                    object e = a.GetValue(i), ne = Map(e, map, depth + 1, out c);
                    na.SetValue(c ? ne : e, i);
                }
                return na;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(vt);
                foreach (object e in (IList)v)
                {
                    bool c;
                    object ne = Map(e, map, depth + 1, out c);
                    nl.Add(c ? ne : e);
                }
                return nl;
            }
            if (vt.IsDefined(typeof(SerializableAttribute), false) && depth < 8 && (vt.Namespace == null || !vt.Namespace.StartsWith("System")) && vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object n = Activator.CreateInstance(vt, true);
                foreach (FieldInfo f in Fields(vt))
                {
                    bool c;
                    object fv = Map(f.GetValue(v), map, depth + 1, out c);
                    if (c) f.SetValue(n, fv);
                }
                return n;
            }
            copied = false;
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute { }
    /// <summary>
    /// These constructors drop their text; Unity's HeaderAttribute and TooltipAttribute keep it in
    /// a public header or tooltip field.
    /// </summary>
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public class SpaceAttribute : PropertyAttribute { }
    public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
}
