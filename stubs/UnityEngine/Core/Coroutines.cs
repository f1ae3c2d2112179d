// Stand-in for the Unity engine: coroutine yield instructions and AsyncOperation.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_methodName;
        internal readonly System.Collections.Generic.Stack<IEnumerator> m_stack = new System.Collections.Generic.Stack<IEnumerator>();
        internal object m_waitingOn;
        internal int m_waitFrame;
        internal float m_resumeTime;
        internal bool m_done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_until;

        public WaitForSecondsRealtime(float time)
        {
            m_until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < m_until; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !m_predicate(); }
        }
    }

    // Completed by whoever started it (scene loads, resource loads, web requests) through Complete().
    public partial class AsyncOperation : YieldInstruction
    {
        private bool m_isDone;
        private Action<AsyncOperation> m_completed;

        public bool isDone
        {
            get { return m_isDone; }
        }

        /// <summary>
        /// This setter is public here, while Unity's progress is read-only.
        /// </summary>
        public float progress { get; set; }

        public bool allowSceneActivation { get; set; } = true;

        /// <summary>
        /// Unity's AsyncOperation has no such method. Here it finishes the operation: it sets
        /// progress to 1, runs the stored completion callback once and then clears it, and later
        /// calls do nothing.
        /// </summary>
        public void Complete()
        {
            if (m_isDone)
                return;
            m_isDone = true;
            progress = 1f;
            var c = m_completed;
            m_completed = null;
            if (c != null)
                c(this);
        }
    }
}
