// Stand-in for the DOTween library (DG.Tweening): the settings and control extensions, the Transform shortcuts
// and the UI module shortcuts the game calls. A tween reads its start value when it starts (after its delay).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Append(t);
            return s;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.m_OnComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.m_OnUpdate = action;
            return t;
        }

        /// <summary>Called with the index of the waypoint just reached; 0 is the start.</summary>
        public static T OnWaypointChange<T>(this T t, TweenCallback<int> action) where T : Tween
        {
            if (t is Tweener tweener)
            {
                tweener.m_OnWaypointChange = action;
            }
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            t.m_AutoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.m_Delay = delay;
            return t;
        }

        /// <summary>Accepted and ignored: tweens run linearly.</summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            return SetLoops(t, loops, t.m_LoopType);
        }

        /// <summary>-1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.m_Loops = loops < 0 ? -1 : Math.Max(1, loops);
            t.m_LoopType = loopType;
            return t;
        }

        /// <summary>The duration given becomes a speed in units a second.</summary>
        public static T SetSpeedBased<T>(this T t) where T : Tween
        {
            t.m_SpeedBased = true;
            return t;
        }

        /// <summary>With isIndependentUpdate the tween runs on unscaled time.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.m_Unscaled = isIndependentUpdate;
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>With complete, the tween first jumps to its end and fires OnComplete (not for infinite loops).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            t.Kill(complete);
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.m_Playing = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            t.m_Playing = true;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        /// <summary>
        /// This stub ignores snapping here and in the other move shortcuts. In DOTween, snapping
        /// set to true rounds the tweened values to whole numbers as they change.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, duration, () => target.position, v => target.position = v, endValue);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, duration, () => target.localPosition, v => target.localPosition = v, endValue);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, duration, 0, endValue);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, duration, 1, endValue);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, duration, () => target.localScale, v => target.localScale = v, endValue);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>Turns the Euler angles straight to the end value (as FastBeyond360 does).</summary>
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, duration, t =>
            {
                Vector3 start = target.eulerAngles;
                return p => target.eulerAngles = Vector3.Lerp(start, endValue, p);
            });
        }

        /// <summary>
        /// Moves through the waypoints in order at an even speed, on straight segments whatever the path type.
        /// The start position is waypoint 0 (added when it is not the first point given); OnWaypointChange gets
        /// the index of each waypoint reached.
        /// </summary>
        public static TweenerCore<Vector3, Path, PathOptions> DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            // This stub never reads pathMode, resolution or gizmoColor. In DOTween, resolution
            // sets how finely a CatmullRom path is sampled, and gizmoColor tints the path drawn in
            // the editor.
            Vector3[] given = (Vector3[])path.Clone();
            return new TweenerCore<Vector3, Path, PathOptions>(target, duration, t =>
            {
                var wps = new List<Vector3>();
                Vector3 start = target.localPosition;
                if (given.Length == 0 || given[0] != start)
                {
                    wps.Add(start);
                }
                wps.AddRange(given);
                int last = wps.Count - 1;
                var reach = new float[wps.Count];
                for (int i = 1; i < wps.Count; i++)
                {
                    reach[i] = reach[i - 1] + Vector3.Distance(wps[i - 1], wps[i]);
                }
                t.m_Length = reach[last];
                int current = -1;
                return p =>
                {
                    float d = p * reach[last];
                    int index = 0;
                    if (p >= 1f)
                    {
                        index = last;
                    }
                    else if (p > 0f)
                    {
                        while (index < last && reach[index + 1] <= d)
                        {
                            index++;
                        }
                    }
                    float segment = index < last ? reach[index + 1] - reach[index] : 0f;
                    target.localPosition = segment > 0 ? Vector3.Lerp(wps[index], wps[index + 1], (d - reach[index]) / segment) : wps[index];
                    if (index != current)
                    {
                        // Going forward, every waypoint passed is reported; a restart reports only the new one.
                        int from = index > current ? current + 1 : index;
                        current = index;
                        for (int i = from; i <= index; i++)
                        {
                            t.FireWaypoint(i);
                        }
                    }
                };
            });
        }

        private static TweenerCore<Vector3, Vector3, VectorOptions> Vector(Transform target, float duration, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue)
        {
            return new TweenerCore<Vector3, Vector3, VectorOptions>(target, duration, t =>
            {
                Vector3 start = getter();
                t.m_Length = Vector3.Distance(start, endValue);
                return p => setter(Vector3.Lerp(start, endValue, p));
            });
        }

        /// <summary>Tweens one axis of the local position, leaving the others as they are.</summary>
        private static TweenerCore<Vector3, Vector3, VectorOptions> Axis(Transform target, float duration, int axis, float endValue)
        {
            return new TweenerCore<Vector3, Vector3, VectorOptions>(target, duration, t =>
            {
                float start = axis == 0 ? target.localPosition.x : target.localPosition.y;
                t.m_Length = Math.Abs(endValue - start);
                return p =>
                {
                    Vector3 v = target.localPosition;
                    float value = start + (endValue - start) * p;
                    if (axis == 0)
                    {
                        v.x = value;
                    }
                    else
                    {
                        v.y = value;
                    }
                    target.localPosition = v;
                };
            });
        }
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            return Fade(target, endValue, duration);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration)
        {
            return Fade(target, endValue, duration);
        }

        /// <summary>
        /// Writes the end text over the text there was, a share of its characters at a time; what is left of the
        /// old text shrinks away.
        /// </summary>
        public static TweenerCore<string, string, StringOptions> DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            // This stub ignores richTextEnabled, scrambleMode and scrambleChars. In DOTween,
            // richTextEnabled keeps rich text tags whole while the text is written out, and a
            // scramble mode fills the unwritten part with random characters.
            string end = endValue ?? "";
            return new TweenerCore<string, string, StringOptions>(target, duration, t =>
            {
                string start = target.text ?? "";
                t.m_Length = end.Length;
                return p =>
                {
                    int count = (int)Math.Round(end.Length * p);
                    string rest = "";
                    if (count < end.Length && count < start.Length)
                    {
                        int keep = start.Length > end.Length ? start.Length - (int)(start.Length * ((float)count / end.Length)) : start.Length - count;
                        rest = start.Substring(count, keep);
                    }
                    target.text = end.Substring(0, count) + rest;
                };
            });
        }

        private static TweenerCore<Color, Color, ColorOptions> Fade(Graphic target, float endValue, float duration)
        {
            TweenerCore<Color, Color, ColorOptions> tween = DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration);
            tween.m_Target = target;
            return tween;
        }
    }
}
