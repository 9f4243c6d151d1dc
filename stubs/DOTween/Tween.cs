// Stand-in for the DOTween library (DG.Tweening): Tween, Tweener, TweenerCore and Sequence. A tween waits out
// its delay, then runs its loops linearly in time (Restart or Yoyo) and fires OnUpdate each step, OnComplete
// once after the last loop (never for infinite loops), OnWaypointChange on paths.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        /// <summary>Slack for float sums of frame times, so 30 frames of 1/30 s make a full second.</summary>
        internal const float Epsilon = 0.0001f;

        internal object m_Target;
        internal float m_Duration;
        internal float m_Delay;
        internal float m_DelayElapsed;
        internal int m_Loops = 1;
        internal LoopType m_LoopType;
        internal bool m_Unscaled;
        internal bool m_SpeedBased;
        internal bool m_AutoKill = true;
        internal bool m_Playing = true;
        internal bool m_Alive = true;
        internal bool m_Started;
        internal bool m_Complete;
        /// <summary>Time played since the start (after the delay), over all loops.</summary>
        internal float m_Position;
        internal int m_CreatedFrame;
        /// <summary>Distance covered, for speed-based tweens (set by Startup).</summary>
        internal float m_Length;
        internal TweenCallback m_OnComplete;
        internal TweenCallback m_OnUpdate;

        internal Tween(object target, float duration)
        {
            m_Target = target;
            m_Duration = duration;
            m_CreatedFrame = Time.frameCount;
            TweenManager.Add(this);
        }

        internal float FullDuration
        {
            get { return m_Loops < 0 ? float.PositiveInfinity : m_Duration * m_Loops; }
        }

        /// <summary>Reads the start values; called once, when the tween first plays after its delay.</summary>
        internal abstract void Startup();

        /// <summary>Sets the value at a point (0 to 1) of one loop.</summary>
        internal abstract void Apply(float t);

        /// <summary>One step of a playing tween that is not inside a sequence.</summary>
        internal void Update(float deltaTime)
        {
            if (!m_Playing)
            {
                return;
            }
            if (m_DelayElapsed < m_Delay)
            {
                m_DelayElapsed += deltaTime;
                if (m_DelayElapsed < m_Delay - Epsilon)
                {
                    return;
                }
                deltaTime = Math.Max(0f, m_DelayElapsed - m_Delay);
                m_DelayElapsed = m_Delay;
            }
            Goto(m_Position + deltaTime);
            if (m_Complete && m_AutoKill)
            {
                m_Alive = false;
            }
        }

        /// <summary>Moves to a time since the start, applying the value and firing the callbacks crossed.</summary>
        internal void Goto(float position)
        {
            if (!m_Started)
            {
                m_Started = true;
                Startup();
                if (m_SpeedBased)
                {
                    m_Duration = m_Duration > 0 ? m_Length / m_Duration : 0f;
                }
            }
            m_Position = Math.Max(0f, m_Loops < 0 ? position : Math.Min(position, FullDuration));
            int loop;
            float t;
            if (m_Duration <= 0)
            {
                loop = Math.Max(0, m_Loops - 1);
                t = 1f;
            }
            else
            {
                loop = (int)Math.Floor((m_Position + Epsilon) / m_Duration);
                t = Mathf.Clamp01((m_Position - loop * m_Duration) / m_Duration);
                if (loop > 0 && m_Position - loop * m_Duration <= Epsilon)
                {
                    // Right at the end of a loop the value is that loop's end, as in DOTween.
                    loop--;
                    t = 1f;
                }
                if (m_Loops > 0 && loop >= m_Loops)
                {
                    loop = m_Loops - 1;
                    t = 1f;
                }
            }
            if (m_LoopType == LoopType.Yoyo && loop % 2 == 1)
            {
                t = 1f - t;
            }
            Apply(t);
            bool wasComplete = m_Complete;
            m_Complete = m_Loops > 0 && (m_Duration <= 0 || m_Position >= FullDuration - Epsilon);
            Fire(m_OnUpdate);
            if (m_Alive && m_Complete && !wasComplete)
            {
                Fire(m_OnComplete);
            }
        }

        internal void Kill(bool complete)
        {
            if (!m_Alive)
            {
                return;
            }
            if (complete && !m_Complete && m_Loops > 0)
            {
                m_DelayElapsed = m_Delay;
                Goto(FullDuration);
            }
            m_Alive = false;
        }

        /// <summary>Runs a callback; what it throws is logged and the tweens go on.</summary>
        internal static void Fire(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        private readonly Func<Tweener, Action<float>> m_Startup;
        private Action<float> m_Apply;
        internal TweenCallback<int> m_OnWaypointChange;

        /// <summary>startup reads the start values and returns what sets the value at a point of a loop.</summary>
        internal Tweener(object target, float duration, Func<Tweener, Action<float>> startup) : base(target, duration)
        {
            m_Startup = startup;
        }

        internal override void Startup()
        {
            m_Apply = m_Startup(this);
        }

        internal override void Apply(float t)
        {
            m_Apply(t);
        }

        internal void FireWaypoint(int index)
        {
            if (m_OnWaypointChange == null)
            {
                return;
            }
            try
            {
                m_OnWaypointChange(index);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> m_Children = new List<Tween>();
        private readonly List<float> m_Starts = new List<float>();
        private float m_Last;

        internal Sequence() : base(null, 0f)
        {
        }

        /// <summary>Puts a tween at the end of the sequence (after its own delay); the sequence then plays it.</summary>
        internal void Append(Tween tween)
        {
            TweenManager.Remove(tween);
            if (tween.m_Loops < 0)
            {
                tween.m_Loops = 1;
            }
            float start = m_Duration + tween.m_Delay;
            m_Children.Add(tween);
            m_Starts.Add(start);
            m_Duration = Math.Max(m_Duration, start + tween.FullDuration);
        }

        internal override void Startup()
        {
        }

        internal override void Apply(float t)
        {
            // A tween starts (reads its start values) when the sequence first reaches it; going back, the
            // later tweens rewind first.
            float position = t * m_Duration;
            bool back = position < m_Last;
            m_Last = position;
            for (int n = 0; n < m_Children.Count; n++)
            {
                int i = back ? m_Children.Count - 1 - n : n;
                Tween child = m_Children[i];
                if (position >= m_Starts[i] - Epsilon || child.m_Position > 0)
                {
                    child.Goto(position - m_Starts[i]);
                }
            }
        }
    }
}

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal TweenerCore(object target, float duration, Func<Tweener, Action<float>> startup) : base(target, duration, startup)
        {
        }
    }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    public class Path
    {
    }
}
