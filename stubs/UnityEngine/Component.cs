// Stand-in for UnityEngine.Component and UnityEngine.Behaviour: a part of a GameObject, enabled/disabled with OnEnable/OnDisable.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Setting enabled to a new value passes the change to Host.Wake, which sends Awake, OnEnable
    /// or OnDisable straight away; setting the same value again sends nothing.
    /// </summary>
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
        // Instantiate: engine state that the field copy leaves out.
        internal virtual void CopyFrom(Component source) { }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool m_OnEnableSent;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Host.Wake(this);
            }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject.activeInHierarchy; } }
    }
}
