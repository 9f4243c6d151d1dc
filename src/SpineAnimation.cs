//***********************************************************
//功能: spine动画播放
//***********************************************************
using UnityEngine;
using Spine.Unity;

public class SpineAnimation : MonoBehaviour
{
    [SerializeField]
    private SkeletonGraphic skeletonGraphic;

    /// <summary>
    /// Falls back to a SkeletonGraphic on this object when none is assigned; if there is none, Play
    /// does nothing.
    /// </summary>
    private void Awake()
    {
        if(skeletonGraphic == null)
        {
            skeletonGraphic = GetComponent<SkeletonGraphic>();
        }
    }

    /// <summary>
    /// Plays on track 0; with hasExitTime false, the skeleton returns to setup pose and all tracks
    /// are cleared first, so the new animation starts without blending from the current one.
    /// </summary>
    public void Play(string animationName, bool loop, bool hasExitTime = true)
    {
        if (skeletonGraphic)
        {
            if (!hasExitTime)
            {
                skeletonGraphic.Skeleton.SetToSetupPose();
                skeletonGraphic.AnimationState.ClearTracks();
            }
            skeletonGraphic.AnimationState.SetAnimation(0, animationName, loop);
        }
    }

    /// <summary>
    /// Same on a chosen track, but hasExitTime false still clears every track, not only trackIndex.
    /// </summary>
    public void Play(int trackIndex, string animationName, bool loop, bool hasExitTime = true)
    {
        if (skeletonGraphic)
        {
            if (!hasExitTime)
            {
                skeletonGraphic.Skeleton.SetToSetupPose();
                skeletonGraphic.AnimationState.ClearTracks();
            }
            skeletonGraphic.AnimationState.SetAnimation(trackIndex, animationName, loop);
        }
    }
}
