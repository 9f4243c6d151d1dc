// Stand-in for the Spine runtime (Spine.Unity): SkeletonGraphic, the UI component that plays a skeleton. It
// holds a placeholder skeleton and an AnimationState, and advances the state by Time.deltaTime in its Update.
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonGraphic : MaskableGraphic
    {
        private Skeleton m_Skeleton;
        private AnimationState m_State;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return m_Skeleton;
            }
        }

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return m_State;
            }
        }

        public SkeletonData SkeletonData
        {
            get { return Skeleton.Data; }
        }

        /// <summary>Makes the skeleton and state; with overwrite, afresh even when they exist.</summary>
        public void Initialize(bool overwrite)
        {
            if (m_State != null && !overwrite)
            {
                return;
            }
            m_Skeleton = new Skeleton(new SkeletonData());
            m_State = new AnimationState(m_Skeleton.Data);
        }

        private void Update()
        {
            if (m_State != null)
            {
                m_State.Update(Time.deltaTime);
            }
        }
    }
}
