// Stand-in for the Unity engine (UnityEngine.GameObject): components, activation, tags, lookups
// and messages by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_dontDestroyOnLoad;
        readonly Transform m_transform;
        public int layer;
        public bool isStatic;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            World.objects.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted as a tag here, and CompareTag only compares strings; Unity
        /// rejects a tag that is not defined in the project's tag list.
        /// </summary>
        public string tag { get { return m_tag; } set { m_tag = value; } }
        public bool CompareTag(string tag) { return m_tag == tag; }

        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get { return m_activeSelf && !m_destroyed && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); }
        }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy) World.ActivationChanged(this, !was);
        }
        public void SetActiveRecursively(bool value)
        {
            SetActive(value);
            foreach (Transform child in m_transform.Children()) child.gameObject.SetActiveRecursively(value);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(string className)
        {
            Type t = World.FindType(className, typeof(Component));
            if (t == null) { Debug.LogError("AddComponent: no script named " + className); return null; }
            return AddComponent(t);
        }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return m_transform;
            // The components a class requires ([RequireComponent]) are added first, when missing.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            World.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components) if (!c.m_destroyed && c is T) return (T)(object)c;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in m_components) if (!c.m_destroyed && c.GetType().Name == type) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_components) if (!c.m_destroyed && c is T) list.Add((T)(object)c);
            return list.ToArray();
        }
        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (Component c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }
        public Component GetComponentInChildren(Type type)
        {
            Component[] all = GetComponentsInChildren(type, false);
            return all.Length > 0 ? all[0] : null;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (Component c in GetComponentsInChildren(typeof(Component), includeInactive)) if (c is T) list.Add((T)(object)c);
            return list.ToArray();
        }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(this, type, includeInactive, list);
            return list.ToArray();
        }
        static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents(type));
            foreach (Transform child in go.transform.Children()) CollectInChildren(child.gameObject, type, includeInactive, list);
        }
        /// <summary>
        /// There is no activity check, so a component on an inactive object or parent is returned
        /// here, whereas Unity finds components only on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
        /// <summary>
        /// includeInactive is ignored, so components of inactive objects and parents are always
        /// included; Unity leaves them out when it is false.
        /// </summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = m_transform; t != null; t = t.parent) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in m_components.ToArray())
                if (c is MonoBehaviour && !c.m_destroyed) received |= World.CallMessage(c, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // options is ignored and each level is asked with DontRequireReceiver, so no error is
            // ever logged; Unity logs one under RequireReceiver when no object on the path
            // answers.
            for (Transform t = m_transform; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }
        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        /// <summary>
        /// Each object gets the message with DontRequireReceiver and options is only passed down,
        /// so nothing is logged when no object in the hierarchy answers; Unity logs an error under
        /// RequireReceiver.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            foreach (Transform child in m_transform.Children()) child.gameObject.BroadcastMessage(methodName, parameter, options);
        }

        public static GameObject Find(string name)
        {
            string[] path = name.TrimStart('/').Split('/');
            foreach (GameObject go in World.objects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy || go.name != path[path.Length - 1]) continue;
                Transform t = go.transform;
                bool match = true;
                for (int ii = path.Length - 2; ii >= 0 && match; --ii)
                {
                    t = t.parent;
                    match = t != null && t.name == path[ii];
                }
                if (match && (!name.StartsWith("/") || t.parent == null)) return go;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }
        /// <summary>
        /// A tag that is not defined just finds nothing here (an empty array, or null from
        /// FindGameObjectWithTag), unlike Unity, which throws a UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return World.objects.FindAll(go => !go.m_destroyed && go.activeInHierarchy && go.m_tag == tag).ToArray();
        }
    }
}
