// Stand-in for the Unity engine (UnityEngine.Component, Behaviour, MonoBehaviour): the component
// side of lookups and messages, enabling, coroutines and Invoke.
using System;
using System.Collections;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name
        {
            get { return m_gameObject != null ? m_gameObject.name : base.name; }
            set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; }
        }
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
        public bool CompareTag(string tag) { return m_gameObject.CompareTag(tag); }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return m_gameObject.GetComponents(type); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public Component GetComponentInChildren(Type type) { return m_gameObject.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type) { return m_gameObject.GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return m_gameObject.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
        /// <summary>
        /// includeInactive reaches GameObject.GetComponentsInParent, which ignores it and returns
        /// components of inactive parents as well; Unity leaves those out when it is false.
        /// </summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
        /// <summary>
        /// Even with the default RequireReceiver, no error is logged when nothing answers, because
        /// the GameObject stub asks each level with DontRequireReceiver; Unity logs an error in
        /// that case.
        /// </summary>
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_gameObject.SendMessageUpwards(methodName, value, options); }
        public void BroadcastMessage(string methodName) { m_gameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { m_gameObject.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, parameter, options); }
    }

    public partial class Behaviour : Component
    {
        [SerializeField] internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                World.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }
    }

    public partial class MonoBehaviour : Behaviour
    {
        public bool useGUILayout = true;

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return World.StartCoroutine(this, routine); }
        public Coroutine StartCoroutine_Auto(IEnumerator routine) { return World.StartCoroutine(this, routine); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            object routine = World.CallMethod(this, methodName, value);
            return World.StartCoroutine(this, routine as IEnumerator, methodName);
        }
        public void StopCoroutine(string methodName) { World.StopCoroutines(this, c => c.methodName == methodName); }
        public void StopCoroutine(IEnumerator routine) { World.StopCoroutines(this, c => c.routine == routine); }
        public void StopCoroutine(Coroutine routine) { World.StopCoroutines(this, c => c == routine); }
        public void StopAllCoroutines() { World.StopCoroutines(this, c => true); }

        public void Invoke(string methodName, float time) { World.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { World.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { World.invokes.RemoveAll(i => i.owner == this); }
        public void CancelInvoke(string methodName) { World.invokes.RemoveAll(i => i.owner == this && i.methodName == methodName); }
        public bool IsInvoking() { return World.invokes.Exists(i => i.owner == this); }
        public bool IsInvoking(string methodName) { return World.invokes.Exists(i => i.owner == this && i.methodName == methodName); }
    }
}
