// Stand-in for UnityEngine.GameObject: components, activation with OnEnable/OnDisable, tags, layers, SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps components in a list with the Transform first and passes activation changes to
    /// Host.Wake. Objects made inside Host.Prefab stay out of the scene list and get no messages.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal bool m_Kept;
        readonly Transform m_Transform;

        public GameObject(string name)
        {
            this.name = name;
            m_IsAsset = Host.s_PrefabDepth > 0;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!m_IsAsset) Host.s_Objects.Add(this);
        }

        public Transform transform { get { return m_Transform; } }
        /// <summary>
        /// Any string can be set as a tag in this stub, while Unity throws when the tag is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is accepted as a layer here, while Unity rejects values outside 0 to 31 with an
        /// error.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Host.Wake(this);
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.m_GameObject = this;
            m_Components.Add(c);
            Host.Wake(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (Alive(c) && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            Collect(this, typeof(T), true, false, list);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, typeof(T), includeInactive, true, list);
            return list.Count > 0 ? list[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, typeof(T), includeInactive, true, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, Type type, bool includeInactive, bool deep, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components)
                if (Alive(c) && type.IsInstanceOfType(c)) list.Add((T)(object)c);
            if (!deep) return;
            foreach (Transform child in go.m_Transform.m_Children)
                if (Alive(child)) Collect(child.m_GameObject, type, includeInactive, true, list);
        }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in m_Components.ToArray())
                if (c is MonoBehaviour mb && Alive(mb) && Messages.Send(mb, methodName, value)) received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }
    }
}
