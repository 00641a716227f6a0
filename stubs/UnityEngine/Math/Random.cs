// Stand-in for UnityEngine.Random: seeded pseudo-random numbers (float Range inclusive, int Range max exclusive).
// Re-seeded to a fixed seed whenever the engine stand-in resets, so runs are reproducible.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private const int DefaultSeed = 12345;
        private static System.Random s_Rng = new System.Random(DefaultSeed);

        static Random()
        {
            Engine.Resetting += () => s_Rng = new System.Random(DefaultSeed);
        }

        // Uniform in [0, 1], both ends included.
        public static float value => (float)(s_Rng.Next(0, int.MaxValue) / (double)(int.MaxValue - 1));

        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;

        // [min, max) when min < max; (max, min] when min > max; min when equal.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return s_Rng.Next(minInclusive, maxExclusive);
            if (minInclusive > maxExclusive) return minInclusive - s_Rng.Next(0, minInclusive - maxExclusive);
            return minInclusive;
        }
    }
}
