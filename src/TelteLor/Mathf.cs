/*
 * Provides random numbers from one shared generator, plus small clamp, rounding and min/max
 * helpers on float and int.
 */
using System;

namespace TelteLor
{
    public static class Mathf
    {
        /// <summary>
        /// Shared by every call, so successive draws come from one sequence. The sequence is seeded
        /// from a new GUID's hash, which makes it differ between runs.
        /// </summary>
        static Random random;
        static Mathf()
        {
            random = new Random(Guid.NewGuid().GetHashCode());
        }
        /// <summary>
        /// 返回一个范围内的随机数
        /// [min, max)
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static int RandomRange(int min, int max)
        {
            // Random.Next excludes max: RandomRange(1, 4) yields 1, 2 or 3. Equal bounds return
            // min, and min greater than max throws ArgumentOutOfRangeException.
            return random.Next(min, max);
        }
        /// <summary>
        /// 返回一个范围内的随机数
        /// [min, max)
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static float RandomRange(float min, float max)
        {
            // NextDouble lies in [0, 1) and is scaled into the range: with min 2, max 5 and a draw
            // of 0.5, the result is 0.5 * 3 + 2 = 3.5.
            double result = random.NextDouble() * (max - min) + min;
            return (float)result;
        }
        /// <summary>
        /// 0-1
        /// </summary>
        public static float RandomValue => RandomRange(0F, 1F);

        public static float Clamp(float t, float min, float max)
        {
            // Values below min return min first; otherwise values above max return max.
            return t < min ? min : t > max ? max : t;
        }

        /// <summary>
        /// Only a fractional part strictly above 0.5 rounds up: 2.6 gives 3, while 2.5 gives 2.
        /// </summary>
        public static float Round(float v) => v % 1 > 0.5 ? (int)v + 1 : (int)v;
        public static float Max(float a, float b) => a < b ? b : a;
        public static float Min(float a, float b) => a > b ? b : a;
        public static int Max(int a, int b) => a < b ? b : a;
        public static int Min(int a, int b) => a > b ? b : a;
    }
}
