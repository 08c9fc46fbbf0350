// Stand-in for the Unity engine's legacy animation (Animation, AnimationState, AnimationClip, AnimationEvent):
// clips play by name, their states' time and weight advance with game time each frame, a clip stops at its end
// unless it loops, and the clip's events call methods by name. Nothing is sampled onto bones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    /// <summary>A handle on engine-side state (the base of AnimationState).</summary>
    public class TrackedReference
    {
        public static implicit operator bool(TrackedReference exists) { return !ReferenceEquals(exists, null); }
    }

    public partial class AnimationClip : Object
    {
        [SerializeField] float m_length;
        [SerializeField] List<AnimationEvent> m_events = new List<AnimationEvent>();
        public WrapMode wrapMode = WrapMode.Default;

        /// <summary>Duration in seconds. No curves are held, so a host that builds a clip sets it here.</summary>
        public float length { get { return m_length; } set { m_length = Math.Max(0f, value); } }
        public AnimationEvent[] events { get { return m_events.ToArray(); } }
        public void AddEvent(AnimationEvent evt) { m_events.Add(evt); m_events.Sort((a, b) => a.time.CompareTo(b.time)); }
    }

    /// <summary>A call by name at a time of a clip; the method gets the parameter that fits its signature.</summary>
    [Serializable]
    public sealed class AnimationEvent
    {
        public string functionName = "";
        public float time;
        public int intParameter;
        public float floatParameter;
        public string stringParameter = "";
        public Object objectReferenceParameter;
        public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;
    }

    public sealed class AnimationState : TrackedReference
    {
        readonly Animation m_owner;
        readonly List<Transform> m_mixing = new List<Transform>();
        internal float m_targetWeight, m_fadeSpeed;
        float m_time;
        bool m_fresh;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            m_owner = owner;
            this.clip = clip;
            this.name = name;
            wrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : owner.wrapMode;
            speed = 1f;
        }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public int layer { get; set; }
        public float speed { get; set; }
        public WrapMode wrapMode { get; set; }
        public float weight { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float time { get { return m_time; } set { m_time = value; } }
        public float normalizedTime
        {
            get { return length > 0f ? m_time / length : 0f; }
            set { m_time = value * length; }
        }

        /// <summary>An enabled state plays: its time advances each frame while the Animation is enabled.</summary>
        public bool enabled { get; set; }

        public void AddMixingTransform(Transform mix, bool recursive) { if (!m_mixing.Contains(mix)) m_mixing.Add(mix); }
        public void RemoveMixingTransform(Transform mix) { m_mixing.Remove(mix); }

        internal void Start(float fromWeight, float targetWeight, float fadeLength)
        {
            enabled = true;
            m_fresh = true;
            weight = fromWeight;
            FadeTo(targetWeight, fadeLength);
        }

        internal void FadeTo(float target, float fadeLength)
        {
            m_targetWeight = target;
            if (fadeLength <= 0f) { weight = target; m_fadeSpeed = 0f; }
            else m_fadeSpeed = Math.Abs(target - weight) / fadeLength;
        }

        internal void Stop()
        {
            enabled = false;
            m_time = 0f;
            weight = 0f;
            m_fadeSpeed = 0f;
        }

        /// <summary>Advances the state by a frame of game time; events passed on the way are sent to the owner.</summary>
        internal void Advance(float delta)
        {
            if (m_fadeSpeed > 0f)
            {
                weight = Mathf.MoveTowards(weight, m_targetWeight, m_fadeSpeed * delta);
                if (weight == m_targetWeight) m_fadeSpeed = 0f;
            }
            float from = m_time;
            m_time += delta * speed;
            // The first step of a started state also sends the events at its start time.
            m_owner.FireEvents(this, m_fresh ? from - 1e-6f : from, m_time);
            m_fresh = false;
            WrapMode mode = wrapMode == WrapMode.Default ? WrapMode.Once : wrapMode;
            if (mode == WrapMode.Once && m_time >= length && speed >= 0f) Stop();
        }
    }

    public partial class Animation : Behaviour, IEnumerable, IEngineTick
    {
        [SerializeField] AnimationClip m_clip;
        [SerializeField] List<AnimationClip> m_clips = new List<AnimationClip>();
        [SerializeField] List<string> m_clipNames = new List<string>();
        [SerializeField] WrapMode m_wrapMode = WrapMode.Default;
        public bool playAutomatically = true;
        List<AnimationState> m_states;
        bool m_autoPlayed;

        /// <summary>The default clip, played by Play() and, with playAutomatically, when the object starts.</summary>
        public AnimationClip clip
        {
            get { return m_clip; }
            set { m_clip = value; if (value != null && this[value.name] == null) AddClip(value, value.name); }
        }

        /// <summary>Sets the wrap mode of every state, and of the states of clips added afterwards.</summary>
        public WrapMode wrapMode
        {
            get { return m_wrapMode; }
            set { m_wrapMode = value; foreach (AnimationState s in States()) s.wrapMode = value; }
        }

        List<AnimationState> States()
        {
            if (m_states == null)
            {
                m_states = new List<AnimationState>();
                for (int ii = 0; ii < m_clips.Count; ++ii)
                    if (m_clips[ii] != null) m_states.Add(new AnimationState(this, m_clips[ii], m_clipNames[ii]));
            }
            return m_states;
        }

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in States()) if (s.name == name) return s;
                return null;
            }
        }
        public IEnumerator GetEnumerator() { return States().ToArray().GetEnumerator(); }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            List<AnimationState> states = States();
            int index = m_clipNames.IndexOf(newName);
            if (index >= 0) { m_clips[index] = clip; m_clipNames[index] = newName; }
            else { m_clips.Add(clip); m_clipNames.Add(newName); }
            var state = new AnimationState(this, clip, newName);
            int old = states.FindIndex(s => s.name == newName);
            if (old >= 0) states[old] = state;
            else states.Add(state);
        }

        public bool isPlaying { get { return States().Exists(s => s.enabled); } }
        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.enabled;
        }

        public bool Play() { return m_clip != null && Play(m_clip.name); }

        /// <summary>Starts the named state at full weight and stops the others on its layer; a state that is
        /// already playing goes on from where it is.</summary>
        public bool Play(string animation)
        {
            AnimationState state = Find(animation);
            if (state == null) return false;
            foreach (AnimationState s in States())
                if (s != state && s.layer == state.layer) s.Stop();
            if (state.enabled) state.FadeTo(1f, 0f);
            else state.Start(1f, 1f, 0f);
            return true;
        }

        /// <summary>Moves the state's weight towards the target over the fade time without stopping others; a
        /// state that was not playing starts from weight 0.</summary>
        public void Blend(string animation, float targetWeight, float fadeLength)
        {
            AnimationState state = Find(animation);
            if (state == null) return;
            if (state.enabled) state.FadeTo(targetWeight, fadeLength);
            else state.Start(0f, targetWeight, fadeLength);
        }

        public void Stop() { foreach (AnimationState s in States()) s.Stop(); }
        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null) s.Stop();
        }

        AnimationState Find(string name)
        {
            AnimationState state = this[name];
            if (state == null)
                Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found! (" + this.name + ")");
            return state;
        }

        void IEngineTick.Tick()
        {
            if (!m_autoPlayed)
            {
                m_autoPlayed = true;
                if (playAutomatically && m_clip != null && !isPlaying) Play();
            }
            float delta = Time.deltaTime;
            foreach (AnimationState s in States().ToArray()) if (s.enabled) s.Advance(delta);
        }

        /// <summary>Sends the events of the state's clip whose time lies in (from, to], looping clips once per pass.</summary>
        internal void FireEvents(AnimationState state, float from, float to)
        {
            AnimationClip c = state.clip;
            if (c == null || to <= from) return;
            AnimationEvent[] events = c.events;
            if (events.Length == 0) return;
            WrapMode mode = state.wrapMode == WrapMode.Default ? WrapMode.Once : state.wrapMode;
            bool repeats = (mode == WrapMode.Loop || mode == WrapMode.PingPong) && c.length > 0f;
            float cycleStart = repeats ? (float)Math.Floor(from / c.length) * c.length : 0f;
            for (; cycleStart <= to; cycleStart += c.length)
            {
                foreach (AnimationEvent e in events)
                {
                    float at = cycleStart + e.time;
                    if (at > from && at <= to) SendEvent(e);
                }
                if (!repeats) break;
            }
        }

        void SendEvent(AnimationEvent e)
        {
            bool received = false;
            foreach (Component comp in gameObject.m_components.ToArray())
            {
                if (!(comp is MonoBehaviour) || comp.m_destroyed) continue;
                MethodInfo m = World.FindMethod(comp.GetType(), e.functionName);
                if (m == null) continue;
                received = true;
                ParameterInfo[] ps = m.GetParameters();
                object arg = null;
                if (ps.Length == 1)
                {
                    Type t = ps[0].ParameterType;
                    if (t == typeof(AnimationEvent)) arg = e;
                    else if (t == typeof(string)) arg = e.stringParameter;
                    else if (t == typeof(float)) arg = e.floatParameter;
                    else if (t == typeof(int) || t.IsEnum) arg = e.intParameter;
                    else if (typeof(Object).IsAssignableFrom(t)) arg = e.objectReferenceParameter;
                }
                World.CallMethod(comp, e.functionName, arg);
            }
            if (!received && e.messageOptions == SendMessageOptions.RequireReceiver)
                Debug.LogError("AnimationEvent '" + e.functionName + "' has no receiver! (" + name + ")");
        }
    }
}
