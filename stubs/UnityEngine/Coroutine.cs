// Stand-in for the Unity engine (UnityEngine): coroutines and the things a coroutine can yield.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>As in Unity, a custom yield instruction is an enumerator that keeps the coroutine waiting.</summary>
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

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_Until;

        public WaitForSecondsRealtime(float time)
        {
            m_Until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < m_Until; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !m_Predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return m_Predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool m_IsDone;

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public float progress
        {
            // Progress jumps straight from 0 to 1 here, while Unity reports fractional values as
            // the operation proceeds.
            get { return m_IsDone ? 1f : 0f; }
        }
    }

    /// <summary>
    /// A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested, and the outer one waits
    /// for it) and what the top one waits for.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_WaitFrame;
        internal float m_WaitUntil;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Root = routine;
            m_MethodName = methodName;
            m_Stack.Push(routine);
        }

        /// <summary>Whether what the coroutine waits for has come, in the given phase of the frame.</summary>
        internal bool Ready(Engine.Phase phase)
        {
            object wait = m_Wait;
            if (wait is WaitForFixedUpdate)
            {
                return phase == Engine.Phase.FixedUpdate && Time.frameCount > m_WaitFrame;
            }
            if (wait is WaitForEndOfFrame)
            {
                return phase == Engine.Phase.EndOfFrame && Time.frameCount >= m_WaitFrame;
            }
            if (phase != Engine.Phase.Update)
            {
                return false;
            }
            if (wait is WaitForSeconds)
            {
                return Time.time >= m_WaitUntil;
            }
            if (wait is Coroutine other)
            {
                return other.m_Done;
            }
            if (wait is AsyncOperation op)
            {
                return op.isDone;
            }
            return Time.frameCount > m_WaitFrame;
        }

        /// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
        internal void Step()
        {
            IEnumerator fresh = null;
            while (!m_Done)
            {
                IEnumerator top = m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    m_Done = true;
                    return;
                }
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0)
                    {
                        m_Done = true;
                    }
                    else if (top == fresh)
                    {
                        // As in Unity, a nested routine that ends without yielding lets the outer one go on at
                        // the next frame.
                        Wait(null);
                        return;
                    }
                    continue;
                }
                fresh = null;
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    if (nested is CustomYieldInstruction custom && !custom.keepWaiting)
                    {
                        continue;
                    }
                    m_Stack.Push(nested);
                    fresh = nested;
                    if (nested is CustomYieldInstruction)
                    {
                        Wait(null);
                        return;
                    }
                    continue;
                }
                if (current is Coroutine other && other.m_Done)
                {
                    continue;
                }
                Wait(current);
                return;
            }
        }

        private void Wait(object current)
        {
            m_Wait = current;
            m_WaitFrame = Time.frameCount;
            if (current is WaitForSeconds seconds)
            {
                m_WaitUntil = Time.time + seconds.m_Seconds;
            }
        }
    }
}
