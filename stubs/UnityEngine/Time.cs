// Stand-in for the Unity engine (UnityEngine): Time. A frame is a fixed 1/30 s, never the wall clock, so
// every run repeats; scaled time follows timeScale.
namespace UnityEngine
{
    public static class Time
    {
        public const float FrameLength = 1f / 30f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedDeltaTime { get; set; } = FrameLength;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = FrameLength;
            unscaledTime += FrameLength;
            realtimeSinceStartup += FrameLength;
            deltaTime = FrameLength * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
