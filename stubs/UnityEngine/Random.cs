// Stand-in for the Unity engine (UnityEngine): UnityEngine.Random, seeded with a fixed value at each start
// (EngineHost.Reset) so every run repeats.
namespace UnityEngine
{
    public static class Random
    {
        internal static System.Random Generator = new System.Random(12345);

        // The int form excludes max; min when the range is empty.
        public static int Range(int min, int max) => min < max ? Generator.Next(min, max) : min;

        // The float form includes both ends.
        public static float Range(float min, float max) =>
            min + (max - min) * (Generator.Next(0, (1 << 24) + 1) / (float)(1 << 24));
    }
}
