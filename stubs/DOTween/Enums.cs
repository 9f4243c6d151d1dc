// Stand-in for the DOTween library (DG.Tweening): the enums and callback delegates the game uses. Ease is
// accepted and ignored: every tween runs linearly in time.
namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    public enum Ease
    {
        Unset,
        Linear,
        InOutQuad,
        OutBack,
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
    }

    public enum PathType
    {
        Linear,
        CatmullRom,
    }

    public enum PathMode
    {
        Ignore,
        Full3D,
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360,
    }

    public enum ScrambleMode
    {
        None,
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options
{
    public struct ColorOptions
    {
    }

    public struct FloatOptions
    {
    }

    public struct PathOptions
    {
    }

    public struct QuaternionOptions
    {
    }

    public struct StringOptions
    {
    }

    public struct VectorOptions
    {
    }
}
