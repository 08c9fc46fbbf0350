// Stand-in for the Unity engine's player loop: the objects of the running world, the life cycle
// messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke,
// destruction at the end of the frame and level loads. Driven by UnityEngine.Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>An engine component that runs a step each frame while it is enabled on an active object
    /// (animations, audio sources, particles).</summary>
    internal interface IEngineTick
    {
        void Tick();
    }

    internal static class World
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static List<KeyValuePair<float, Object>> delayedDestroys = new List<KeyValuePair<float, Object>>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<InvokeEntry> invokes = new List<InvokeEntry>();
        internal static List<Action> endOfFrame = new List<Action>();
        internal static HashSet<Behaviour> awoken = new HashSet<Behaviour>();
        internal static HashSet<Behaviour> started = new HashSet<Behaviour>();
        internal static HashSet<Behaviour> enabledSent = new HashSet<Behaviour>();

        internal class InvokeEntry
        {
            public MonoBehaviour owner;
            public string methodName;
            public float time;
            public float repeat;
        }

        internal static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) if (!go.m_destroyed) DestroyNow(go);
            objects.Clear();
            destroyQueue.Clear();
            delayedDestroys.Clear();
            coroutines.Clear();
            invokes.Clear();
            endOfFrame.Clear();
            awoken.Clear();
            started.Clear();
            enabledSent.Clear();
            Input.Reset();
        }

        // ---- messages by name -------------------------------------------------------------
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) { found = m; break; }
                }
            }
            s_methods[key] = found;
            return found;
        }

        internal static object CallMethod(object target, string name, object arg)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            object[] args = m.GetParameters().Length == 0 ? null : new object[] { ConvertArg(arg, m.GetParameters()[0].ParameterType) };
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        static object ConvertArg(object arg, Type type)
        {
            if (arg == null || type.IsInstanceOfType(arg)) return arg;
            if (type.IsEnum) return Enum.ToObject(type, arg);
            if (arg is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) return Convert.ChangeType(arg, type);
            return arg;
        }

        internal static bool CallMessage(Component c, string name, object arg)
        {
            if (FindMethod(c.GetType(), name) == null) return false;
            CallMethod(c, name, arg);
            return true;
        }

        /// <summary>The class of that full name, in any loaded assembly, that derives from the base type.</summary>
        internal static Type FindType(string name, Type baseType)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(name, false);
                if (t != null && baseType.IsAssignableFrom(t)) return t;
            }
            return null;
        }

        // ---- life cycle -------------------------------------------------------------------
        internal static void ComponentAdded(Component c)
        {
            var b = c as Behaviour;
            if (b != null && c.m_gameObject.activeInHierarchy) Wake(b);
        }

        static void Wake(Behaviour b)
        {
            if (b.m_destroyed) return;
            if (awoken.Add(b) && b is MonoBehaviour) CallMessage(b, "Awake", null);
            if (b.m_destroyed || !b.m_enabled || !b.m_gameObject.activeInHierarchy) return;
            if (enabledSent.Add(b) && b is MonoBehaviour) CallMessage(b, "OnEnable", null);
        }

        static void Sleep(Behaviour b)
        {
            if (enabledSent.Remove(b) && b is MonoBehaviour) CallMessage(b, "OnDisable", null);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.m_gameObject.activeInHierarchy) return;
            if (b.m_enabled) Wake(b);
            else Sleep(b);
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.GetComponentsInChildren(typeof(Behaviour), true))
            {
                var b = (Behaviour)c;
                if (nowActive) { if (b.m_gameObject.activeInHierarchy) Wake(b); }
                else
                {
                    Sleep(b);
                    coroutines.RemoveAll(co => co.owner == b && Finish(co));
                }
            }
        }

        internal static void AwakeCloned(GameObject clone)
        {
            if (!clone.activeInHierarchy) return;
            foreach (Component c in clone.GetComponentsInChildren(typeof(Behaviour), false)) Wake((Behaviour)c);
        }

        /// <summary>Enabled on an active object that is not waiting to be destroyed at the end of the frame.</summary>
        static bool Alive(Behaviour b)
        {
            return !b.m_destroyed && b.m_enabled && b.m_gameObject.activeInHierarchy && !destroyQueue.Contains(b) && !destroyQueue.Contains(b.m_gameObject);
        }

        static List<Behaviour> ActiveBehaviours()
        {
            var list = new List<Behaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components.ToArray())
                {
                    var b = c as MonoBehaviour;
                    if (b != null && Alive(b) && awoken.Contains(b)) list.Add(b);
                }
            }
            return list;
        }

        internal static void RunStarts()
        {
            foreach (Behaviour b in ActiveBehaviours())
                if (Alive(b) && started.Add(b)) CallMessage(b, "Start", null);
        }

        internal static void Frame()
        {
            Input.BeginFrame();
            RunStarts();
            // No FixedUpdate message is sent, and fixed-update waits resume once per frame; Unity
            // calls FixedUpdate zero or more times a frame on a fixed time step.
            ResumeCoroutines(Coroutine.Wait.FixedUpdate);
            foreach (Behaviour b in ActiveBehaviours())
                if (Alive(b) && started.Contains(b)) CallMessage(b, "Update", null);
            RunInvokes();
            ResumeCoroutines(Coroutine.Wait.Frame);
            TickEngineComponents();
            RunStarts();
            foreach (Behaviour b in ActiveBehaviours())
                if (Alive(b) && started.Contains(b)) CallMessage(b, "LateUpdate", null);
            ResumeCoroutines(Coroutine.Wait.EndOfFrame);
            Action[] actions = endOfFrame.ToArray();
            endOfFrame.Clear();
            foreach (Action a in actions) a();
            ProcessDestroys();
        }

        /// <summary>Steps the engine's own components (animations, audio, particles) after Update, as the engine
        /// evaluates them before LateUpdate.</summary>
        static void TickEngineComponents()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components.ToArray())
                {
                    var tick = c as IEngineTick;
                    if (tick == null || c.m_destroyed) continue;
                    var b = c as Behaviour;
                    if (b == null || b.m_enabled) tick.Tick();
                }
            }
        }

        internal static void SendToAll(string message, object arg)
        {
            foreach (Behaviour b in ActiveBehaviours()) CallMessage(b, message, arg);
        }

        // ---- destruction ------------------------------------------------------------------
        internal static void DestroyLater(Object obj, float t)
        {
            delayedDestroys.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
        }

        static void ProcessDestroys()
        {
            for (int ii = delayedDestroys.Count - 1; ii >= 0; --ii)
            {
                if (delayedDestroys[ii].Key <= Time.time)
                {
                    destroyQueue.Add(delayedDestroys[ii].Value);
                    delayedDestroys.RemoveAt(ii);
                }
            }
            while (destroyQueue.Count > 0)
            {
                Object[] queue = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in queue) DestroyNow(o);
            }
        }

        /// <summary>
        /// A destroyed object's behaviours all hear OnDisable and OnDestroy while their siblings and
        /// children still stand; only then is everything marked destroyed.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            var go = obj as GameObject;
            var comp = obj as Component;
            // Destroying a Transform takes its whole object here, whereas Unity refuses and logs
            // an error asking for the game object to be destroyed instead.
            if (comp is Transform) go = comp.gameObject;
            if (go != null)
            {
                foreach (Component c in go.GetComponentsInChildren(typeof(Behaviour), true)) Retire((Behaviour)c);
                Bury(go);
                Transform p = go.transform.parent;
                if (p != null) p.RemoveChild(go.transform);
            }
            else if (comp != null)
            {
                if (comp is Behaviour) Retire((Behaviour)comp);
                comp.m_destroyed = true;
                comp.gameObject.m_components.Remove(comp);
            }
            else obj.m_destroyed = true;
        }

        static void Retire(Behaviour b)
        {
            Sleep(b);
            if (awoken.Contains(b) && b is MonoBehaviour) CallMessage(b, "OnDestroy", null);
            awoken.Remove(b);
            started.Remove(b);
            coroutines.RemoveAll(co => ReferenceEquals(co.owner, b) && Finish(co));
            invokes.RemoveAll(i => ReferenceEquals(i.owner, b));
        }

        static void Bury(GameObject go)
        {
            foreach (Transform child in go.transform.Children()) Bury(child.gameObject);
            foreach (Component c in go.m_components) c.m_destroyed = true;
            go.m_destroyed = true;
            objects.Remove(go);
        }

        // ---- coroutines -------------------------------------------------------------------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName = null)
        {
            if (routine == null) return null;
            if (!owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            coroutines.RemoveAll(co => ReferenceEquals(co.owner, owner) && match(co) && Finish(co));
        }

        static bool Finish(Coroutine co)
        {
            co.done = true;
            foreach (Coroutine w in co.waiters.ToArray()) if (!w.done) Advance(w);
            co.waiters.Clear();
            return true;
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                bool more;
                try
                {
                    more = co.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (!more)
                {
                    coroutines.Remove(co);
                    Finish(co);
                    return;
                }
                if (!co.SetWait(co.routine.Current)) return;
            }
        }

        internal static Coroutine Nested(Coroutine parent, IEnumerator routine)
        {
            return StartCoroutine(parent.owner, routine);
        }

        static void ResumeCoroutines(Coroutine.Wait phase)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.wait != phase) continue;
                if (phase == Coroutine.Wait.Frame && co.frame >= Time.frameCount) continue;
                if (co.resumeAt > Time.time && co.waitOn == null) continue;
                if (co.waitOn != null && !co.waitOn.isDone) continue;
                Advance(co);
            }
        }

        // ---- Invoke -----------------------------------------------------------------------
        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, methodName = methodName, time = Time.time + time, repeat = repeat });
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry i in invokes.ToArray())
            {
                if (i.time > Time.time || !invokes.Contains(i)) continue;
                if (Object.IsNull(i.owner)) { invokes.Remove(i); continue; }
                if (i.repeat >= 0f) i.time += Math.Max(i.repeat, 0.0001f);
                else invokes.Remove(i);
                // As in Unity, an invoke runs on an inactive object too (deactivation stops coroutines, not invokes).
                CallMethod(i.owner, i.methodName, null);
            }
        }

        // ---- lookups and copies -----------------------------------------------------------
        internal static List<Object> FindAll(Type type)
        {
            var list = new List<Object>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) list.Add(go);
                foreach (Component c in go.m_components)
                {
                    if (!c.m_destroyed && type.IsInstanceOfType(c) && (!(c is Behaviour) || ((Behaviour)c).m_enabled)) list.Add(c);
                }
            }
            return list;
        }

        internal static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            clone.m_activeSelf = false;
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.layer = source.layer;
            clone.tag = source.tag;
            clone.transform.SetParent(parent, false);
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            clone.transform.localScale = source.transform.localScale;
            var pairs = new List<KeyValuePair<Component, Component>>();
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_gameObject = clone;
                clone.m_components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.transform.Children()) CloneHierarchy(child.gameObject, clone.transform, map);
            if (parent == null)
            {
                foreach (var pair in AllPairs(map)) CopyFields(pair.Key, pair.Value, map);
                SetActiveQuiet(map);
            }
            return clone;
        }

        static IEnumerable<KeyValuePair<Object, Object>> AllPairs(Dictionary<Object, Object> map)
        {
            foreach (var pair in map) if (pair.Key is Component && !(pair.Key is Transform)) yield return pair;
        }

        static void SetActiveQuiet(Dictionary<Object, Object> map)
        {
            foreach (var pair in map)
            {
                var src = pair.Key as GameObject;
                if (src != null) ((GameObject)pair.Value).m_activeSelf = src.m_activeSelf;
            }
        }

        static void CopyFields(Object source, Object target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f)) continue;
                    object value;
                    if (CloneValue(f.GetValue(source), f.FieldType, map, 0, out value)) f.SetValue(target, value);
                }
            }
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static bool CloneValue(object v, Type type, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = v;
            // A null field of a Serializable class stays null in the copy, while Unity's copy
            // holds a new empty instance there.
            if (v == null || v is string || type.IsPrimitive || type.IsEnum || v.GetType().IsValueType) return true;
            var uo = v as Object;
            if (uo != null) { Object mapped; if (map.TryGetValue(uo, out mapped)) result = mapped; return true; }
            // Values at depth 7 or more (a field's own value being depth 0) keep what the new
            // object already has; Unity's serializer goes ten levels deep.
            if (depth > 6) return false;
            var array = v as Array;
            if (array != null)
            {
                Type et = type.IsArray ? type.GetElementType() : typeof(object);
                Array copy = Array.CreateInstance(v.GetType().GetElementType(), array.Length);
                for (int ii = 0; ii < array.Length; ++ii)
                {
                    object item;
                    if (CloneValue(array.GetValue(ii), et, map, depth + 1, out item)) copy.SetValue(item, ii);
                }
                result = copy;
                return true;
            }
            Type vt = v.GetType();
            // Lists of lists are copied here as well, though Unity's serializer does not carry
            // nested lists.
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(vt);
                Type et = vt.GetGenericArguments()[0];
                foreach (object o in (IList)v)
                {
                    object item;
                    CloneValue(o, et, map, depth + 1, out item);
                    list.Add(item);
                }
                result = list;
                return true;
            }
            if (vt.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(vt) && vt.Namespace != "System.Collections")
            {
                object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
                for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object item;
                        if (CloneValue(f.GetValue(v), f.FieldType, map, depth + 1, out item)) f.SetValue(copy, item);
                    }
                }
                result = copy;
                return true;
            }
            return false;
        }
    }
}
