// Stand-in for the engine's Random: int ranges exclude max, float ranges and value include both ends.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly object s_Lock = new object();
        static System.Random s_Rng = new System.Random();

        public static void InitState(int seed)
        {
            lock (s_Lock) s_Rng = new System.Random(seed);
        }

        // A float in [0, 1], both ends included.
        public static float value
        {
            get
            {
                int n;
                lock (s_Lock) n = s_Rng.Next(0, (1 << 24) + 1);
                return n / (float)(1 << 24);
            }
        }

        // min + (max - min) * value: both ends included; min may be above max.
        public static float Range(float min, float max)
        {
            float t = value;
            return min + (max - min) * t;
        }

        // [min, max) when min < max, (max, min] when min > max, min when they are equal.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            long span = Math.Abs((long)max - min);
            long offset;
            lock (s_Lock) offset = s_Rng.NextInt64(span);
            return min < max ? (int)(min + offset) : (int)(min - offset);
        }

        // A point inside or on the circle of radius 1.
        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    float px = value * 2f - 1f;
                    float py = value * 2f - 1f;
                    if (px * px + py * py <= 1f) return new Vector2(px, py);
                }
            }
        }
    }
}
