// Stand-in for the Unity engine (UnityEngine.Object): names, identity, the destroyed-is-null rule,
// Instantiate, Destroy, DontDestroyOnLoad and the object searches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }

    public partial class Object
    {
        static int s_nextId;
        int m_id = ++s_nextId;
        string m_name = "";
        internal bool m_destroyed;
        public HideFlags hideFlags;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int GetInstanceID() { return m_id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && m_destroyed); }
        public override int GetHashCode() { return m_id; }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) World.DestroyLater(obj, t);
            else World.destroyQueue.Add(obj);
        }
        public static void DestroyImmediate(Object obj) { World.DestroyNow(obj); }
        public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
        public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go != null) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
        }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (go == null && comp == null) return CloneAsset(original);
            GameObject source = go ?? comp.gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = World.CloneHierarchy(source, null, map);
            clone.name = source.name + "(Clone)";
            World.AwakeCloned(clone);
            return go != null ? (Object)clone : map[comp];
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            // The clone is awoken inside Instantiate before this position and rotation are set, so
            // Awake sees the original's placement, while Unity places the clone before its Awake
            // runs.
            Object o = Instantiate(original);
            Transform t = o is GameObject ? ((GameObject)o).transform : ((Component)o).transform;
            t.position = position;
            t.rotation = rotation;
            return o;
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)original.MemberwiseClone();
            copy.m_destroyed = false;
            copy.m_id = ++s_nextId;
            copy.m_name = original.name + "(Clone)";
            return copy;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in World.FindAll(type)) return o;
            return null;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type type) { return World.FindAll(type).ToArray(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return World.FindAll(typeof(T)).ConvertAll(o => (T)o).ToArray(); }
    }
}
