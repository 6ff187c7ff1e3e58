// Stand-in for UnityEngine (math): Random (seedable, so runs are repeatable).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _rng = new System.Random(0);

        // A new engine world starts from the same seed.
        static Random() { EngineLoop.OnReset += () => InitState(0); }

        private static int _draws;

        public static void InitState(int seed) { _draws = 0; _rng = new System.Random(seed); }

        private static double Next() { _draws++; return _rng.NextDouble(); }

        /// <summary>A float in [0, 1] (both ends inclusive, as the engine does).</summary>
        public static float value => (float)Next();

        /// <summary>Float range, min and max inclusive.</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * (float)Next();

        /// <summary>Int range, max exclusive (returns min when max &lt;= min).</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return minInclusive + (int)Math.Floor(Next() * (maxExclusive - minInclusive));
        }
    }
}
