// Stand-in for the DOTween library (DG.Tweening): the DOTween static class, and the runner that advances the
// live tweens each frame from a hidden "[DOTween]" object (made again when a scene reset destroyed it). A tween
// starts moving the frame after it was made; one whose target object was destroyed is killed without callbacks,
// as DOTween's safe mode does.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float, float, FloatOptions>(null, duration, t =>
            {
                float start = getter();
                return p => setter(start + (endValue - start) * p);
            });
        }

        /// <summary>Tweens only the alpha of the colour the getter gives at the start.</summary>
        public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return new TweenerCore<Color, Color, ColorOptions>(null, duration, t =>
            {
                Color start = getter();
                return p => setter(new Color(start.r, start.g, start.b, start.a + (endValue - start.a) * p));
            });
        }

        /// <summary>Kills the live tweens of a target; with complete, they first jump to their end.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween t in TweenManager.Live())
            {
                if (Equals(t.m_Target, targetOrId) && t.m_Alive)
                {
                    t.Kill(complete);
                    count++;
                }
            }
            return count;
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            foreach (Tween t in TweenManager.Live())
            {
                if (Equals(t.m_Target, targetOrId) && t.m_Alive && (!t.m_Complete || !t.m_AutoKill) && (!alsoCheckIfIsPlaying || t.m_Playing))
                {
                    return true;
                }
            }
            return false;
        }
    }

    internal static class TweenManager
    {
        private static readonly List<Tween> s_Tweens = new List<Tween>();
        private static TweenRunner s_Runner;

        internal static void Add(Tween tween)
        {
            if (s_Runner == null)
            {
                var go = new GameObject("[DOTween]");
                s_Runner = go.AddComponent<TweenRunner>();
            }
            s_Tweens.Add(tween);
        }

        internal static void Remove(Tween tween)
        {
            s_Tweens.Remove(tween);
        }

        internal static Tween[] Live()
        {
            return s_Tweens.ToArray();
        }

        internal static void Update()
        {
            foreach (Tween t in s_Tweens.ToArray())
            {
                if (!t.m_Alive || t.m_CreatedFrame == Time.frameCount)
                {
                    continue;
                }
                if (t.m_Target is UnityEngine.Object o && o == null)
                {
                    t.m_Alive = false;
                    continue;
                }
                try
                {
                    t.Update(t.m_Unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    // As in safe mode: a tween whose update throws is logged and killed.
                    Debug.LogException(e);
                    t.m_Alive = false;
                }
            }
            s_Tweens.RemoveAll(t => !t.m_Alive);
        }

        /// <summary>The runner was destroyed (the scene was reset): its tweens go with it.</summary>
        internal static void Clear(TweenRunner runner)
        {
            if (runner != s_Runner)
            {
                return;
            }
            foreach (Tween t in s_Tweens)
            {
                t.m_Alive = false;
            }
            s_Tweens.Clear();
            s_Runner = null;
        }
    }

    internal sealed class TweenRunner : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update();
        }

        private void OnDestroy()
        {
            TweenManager.Clear(this);
        }
    }
}
