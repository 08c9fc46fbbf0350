// Stand-in for the Unity engine's input (Input, Touch, TouchPhase, KeyCode): there is no device, so there are
// no touches, keys, mouse presses or axis values unless a host or test feeds them through the Feed* methods.
// What is fed between frames is what the next frame reads.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276
    }

    public struct Touch
    {
        public int fingerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public Vector2 deltaPosition { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    public static class Input
    {
        class Finger
        {
            public int id;
            public Vector2 position, lastPosition;
            public bool began, up;
        }

        static readonly List<Finger> s_fingers = new List<Finger>();
        static readonly List<Touch> s_touches = new List<Touch>();
        static readonly List<Action> s_pending = new List<Action>();
        static readonly HashSet<KeyCode> s_keysUp = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static readonly bool[] s_mouseButtons = new bool[3];
        static Vector3 s_mousePosition;

        public static bool multiTouchEnabled = true;

        // ---- what the game reads -----------------------------------------------------------
        public static int touchCount { get { return s_touches.Count; } }
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_touches.Count) throw new ArgumentException("Index out of bounds.");
            return s_touches[index];
        }
        public static Vector3 mousePosition { get { return s_mousePosition; } }
        public static bool GetMouseButton(int button) { return button >= 0 && button < s_mouseButtons.Length && s_mouseButtons[button]; }
        /// <summary>True during the frame after the key was released.</summary>
        public static bool GetKeyUp(KeyCode key) { return s_keysUp.Contains(key); }
        public static float GetAxis(string axisName) { float v; return s_axes.TryGetValue(axisName, out v) ? v : 0f; }

        // ---- what a host or test feeds (applied at the start of the next frame) -------------
        /// <summary>A finger touches the screen at a pixel position: Began in the next frame, then Stationary
        /// or Moved until FeedTouchUp.</summary>
        public static void FeedTouchDown(int fingerId, Vector2 position)
        {
            Pending(() =>
            {
                s_fingers.RemoveAll(f => f.id == fingerId);
                s_fingers.Add(new Finger { id = fingerId, position = position, lastPosition = position, began = true });
            });
        }
        public static void FeedTouchMove(int fingerId, Vector2 position)
        {
            Pending(() => { foreach (Finger f in s_fingers) if (f.id == fingerId) f.position = position; });
        }
        /// <summary>The finger leaves the screen: Ended in the next frame, gone after it.</summary>
        public static void FeedTouchUp(int fingerId)
        {
            Pending(() => { foreach (Finger f in s_fingers) if (f.id == fingerId) f.up = true; });
        }
        public static void FeedMousePosition(Vector3 position) { Pending(() => s_mousePosition = position); }
        public static void FeedMouseButton(int button, bool down) { Pending(() => s_mouseButtons[button] = down); }
        /// <summary>A key is released: GetKeyUp(key) is true during the next frame.</summary>
        public static void FeedKeyUp(KeyCode key) { Pending(() => s_keysUp.Add(key)); }
        /// <summary>An axis (a stick) holds the value, -1..1, until fed again.</summary>
        public static void FeedAxis(string axisName, float value) { Pending(() => s_axes[axisName] = Mathf.Clamp(value, -1f, 1f)); }

        static void Pending(Action a) { lock (s_pending) s_pending.Add(a); }

        // ---- the frame ---------------------------------------------------------------------
        internal static void BeginFrame()
        {
            s_keysUp.Clear();
            s_fingers.RemoveAll(f => f.up && !f.began && s_touches.Exists(t => t.fingerId == f.id && t.phase == TouchPhase.Ended));
            foreach (Finger f in s_fingers) f.lastPosition = f.position;
            Action[] pending;
            lock (s_pending) { pending = s_pending.ToArray(); s_pending.Clear(); }
            foreach (Action a in pending) a();
            s_touches.Clear();
            foreach (Finger f in s_fingers)
            {
                TouchPhase phase = f.began ? TouchPhase.Began : f.up ? TouchPhase.Ended : f.position != f.lastPosition ? TouchPhase.Moved : TouchPhase.Stationary;
                s_touches.Add(new Touch
                {
                    fingerId = f.id,
                    position = f.position,
                    deltaPosition = f.began ? Vector2.zero : f.position - f.lastPosition,
                    phase = phase
                });
                f.began = false;
            }
        }

        internal static void Reset()
        {
            s_fingers.Clear();
            s_touches.Clear();
            lock (s_pending) s_pending.Clear();
            s_keysUp.Clear();
            s_axes.Clear();
            Array.Clear(s_mouseButtons, 0, s_mouseButtons.Length);
            s_mousePosition = Vector3.zero;
            multiTouchEnabled = true;
        }
    }
}
