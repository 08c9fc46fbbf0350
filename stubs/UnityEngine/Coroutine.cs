// Stand-in for the Unity engine's coroutines and yield instructions (Coroutine, WaitForSeconds,
// WaitForEndOfFrame, WaitForFixedUpdate, AsyncOperation).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Something a coroutine can wait on until it is done (an AsyncOperation, a WWW).</summary>
    internal interface IEngineWait
    {
        bool isDone { get; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction, IEngineWait
    {
        internal enum Wait { Frame, EndOfFrame, FixedUpdate, Nested }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal bool done;
        internal Wait wait;
        internal int frame;
        internal float resumeAt;
        internal IEngineWait waitOn;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
        }

        /// <summary>
        /// Unity's Coroutine has no public isDone; this stub adds one that reports the done flag,
        /// so a coroutine can be waited on like an AsyncOperation.
        /// </summary>
        public bool isDone { get { return done; } }

        /// <summary>Reads what the routine yielded; returns false when it must wait, true to go on at once.</summary>
        internal bool SetWait(object current)
        {
            wait = Wait.Frame;
            frame = Time.frameCount;
            resumeAt = 0f;
            waitOn = null;
            if (current == null) return false;
            var seconds = current as WaitForSeconds;
            if (seconds != null) { resumeAt = Time.time + seconds.m_seconds; frame = -1; return false; }
            if (current is WaitForEndOfFrame) { wait = Wait.EndOfFrame; return false; }
            if (current is WaitForFixedUpdate) { wait = Wait.FixedUpdate; return false; }
            var nested = current as IEnumerator;
            if (nested != null) current = World.Nested(this, nested);
            var co = current as Coroutine;
            if (co != null)
            {
                if (co.done) return true;
                wait = Wait.Nested;
                co.waiters.Add(this);
                return false;
            }
            var op = current as IEngineWait;
            if (op != null)
            {
                if (op.isDone) return true;
                waitOn = op;
                frame = -1;
                return false;
            }
            return false;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public partial class AsyncOperation : YieldInstruction, IEngineWait
    {
        internal bool m_done;
        internal float m_progress;
        public bool allowSceneActivation = true;
        public int priority;
        public bool isDone { get { return m_done; } }
        public float progress { get { return m_progress; } }
    }
}
