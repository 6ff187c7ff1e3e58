// Stand-in for UnityEngine (math): Random (seedable, so runs are repeatable).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _rng = new System.Random(0);

        // A new engine world starts from the same seed.
        static Random() { EngineLoop.OnReset += () => InitState(0); }

        public struct State { public int seed; public int draws; }
        private static int _seed;
        private static int _draws;

        public static void InitState(int seed) { _seed = seed; _draws = 0; _rng = new System.Random(seed); }

        public static State state
        {
            get => new State { seed = _seed, draws = _draws };
            set { InitState(value.seed); for (int i = 0; i < value.draws; i++) Next(); }
        }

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

        public static Vector2 insideUnitCircle
        {
            get
            {
                double a = Next() * 2.0 * Math.PI, r = Math.Sqrt(Next());
                return new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = Next() * 2.0 - 1.0, a = Next() * 2.0 * Math.PI, r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)), (float)z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(Next(), 1.0 / 3.0);

        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));

        public static Color ColorHSV() => Color.HSVToRGB(value, value, value);
    }
}
