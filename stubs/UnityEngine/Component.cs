// Stand-in for UnityEngine.Component (Unity engine): a part of a GameObject; lookups forward to the GameObject.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken;
        internal bool m_enabledCalled;
        internal bool m_started;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject?.transform; } }
        public override string name { get { return m_gameObject != null ? m_gameObject.name : base.name; } set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; } }
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
        /// <summary>
        /// Here this returns GetComponent&lt;Camera&gt;(), whereas in current Unity this property
        /// is obsolete and cannot be used.
        /// </summary>
        public Camera camera { get { return GetComponent<Camera>(); } }
        /// <summary>
        /// This is a plain string comparison, so a tag that is not defined just gives false here,
        /// whereas Unity reports an undefined tag as an error.
        /// </summary>
        public bool CompareTag(string t) { return m_gameObject.tag == t; }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return m_gameObject.GetComponents(type); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type) { return m_gameObject.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_gameObject.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
        public Component GetComponentInParent(Type type) { return m_gameObject.GetComponentInParent(type); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_gameObject.BroadcastMessage(methodName, parameter, options); }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_gameObject.SendMessageUpwards(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set { if (m_enabled == value) return; m_enabled = value; Engine.Refresh(this); }
        }
        public bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }
    }
}
