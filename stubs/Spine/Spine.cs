// Stand-in for the Spine runtime (Spine): skeleton data with an animation of 1 s for every name, and an
// animation state that keeps each track's entry and raises its Complete at the end of each play of the animation
// (once for a non-looping one). Time is given by SkeletonGraphic each frame.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class Animation
    {
        internal Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }

        public float Duration { get; set; }
    }

    public class SkeletonData
    {
        private readonly Dictionary<string, Animation> m_Animations = new Dictionary<string, Animation>();

        /// <summary>Any name is found: the art is not here, so each animation is a 1 s placeholder.</summary>
        public Animation FindAnimation(string animationName)
        {
            Animation animation;
            if (!m_Animations.TryGetValue(animationName, out animation))
            {
                animation = new Animation(animationName, 1f);
                m_Animations[animationName] = animation;
            }
            return animation;
        }
    }

    public class Skeleton
    {
        internal Skeleton(SkeletonData data)
        {
            Data = data;
        }

        public SkeletonData Data { get; private set; }

        public void SetToSetupPose()
        {
        }
    }

    public class TrackEntry
    {
        internal Animation m_Animation;
        internal bool m_Loop;
        internal float m_Time;
        internal int m_Completions;
        internal int m_Frame;

        public Animation Animation
        {
            get { return m_Animation; }
        }

        public bool Loop
        {
            get { return m_Loop; }
        }

        public event AnimationState.TrackEntryDelegate Complete;

        internal void OnComplete()
        {
            Complete?.Invoke(this);
        }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        private const float Epsilon = 0.0001f;
        private readonly SkeletonData m_Data;
        private readonly Dictionary<int, TrackEntry> m_Tracks = new Dictionary<int, TrackEntry>();

        internal AnimationState(SkeletonData data)
        {
            m_Data = data;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry
            {
                m_Animation = m_Data.FindAnimation(animationName),
                m_Loop = loop,
                m_Frame = Time.frameCount,
            };
            m_Tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>The entry playing on the track, or null.</summary>
        public TrackEntry GetCurrent(int trackIndex)
        {
            TrackEntry entry;
            return m_Tracks.TryGetValue(trackIndex, out entry) ? entry : null;
        }

        public void ClearTracks()
        {
            m_Tracks.Clear();
        }

        /// <summary>Advances the tracks; an entry set this frame starts counting next frame.</summary>
        internal void Update(float delta)
        {
            foreach (TrackEntry entry in new List<TrackEntry>(m_Tracks.Values))
            {
                if (entry.m_Frame == Time.frameCount)
                {
                    continue;
                }
                entry.m_Time += delta;
                float duration = entry.m_Animation.Duration;
                int plays = duration <= 0 ? 1 : (int)((entry.m_Time + Epsilon) / duration);
                if (!entry.m_Loop)
                {
                    plays = System.Math.Min(plays, 1);
                }
                while (entry.m_Completions < plays)
                {
                    entry.m_Completions++;
                    try
                    {
                        entry.OnComplete();
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
