/*
 * Offers two static numeric helpers: a lookup for the powers of two that fit in a positive int,
 * and a float comparison.
 */
using System;

namespace JaldeNia.Math
{
    public sealed class MathHelpers
    {
        #region Private fields

        /// <summary>
        /// Built once when the class is first used; entry n holds 2 to the power n, for n from 0 to
        /// 30.
        /// </summary>
        private static int[] _powersOfTwo = InitializePowersOfTwo();

        #endregion

        #region Private methods

        private static int[] InitializePowersOfTwo()
        {
            return new[]
                {
                    1,
                    2,
                    4,
                    8,
                    16,
                    32,
                    64,
                    128,
                    256,
                    512,
                    1024,
                    2048,
                    4096,
                    8192,
                    16384,
                    32768,
                    65536,
                    131072,
                    262144,
                    524288,
                    1048576,
                    2097152,
                    4194304,
                    8388608,
                    16777216,
                    33554432,
                    67108864,
                    134217728,
                    268435456,
                    536870912,
                    1073741824
                };
        }

        #endregion

        #region Public static methods

        public static int PowerOfTwo(int power)
        {
            // 2^31 exceeds int.MaxValue, so only 0 to 30 are valid; for example, PowerOfTwo(10)
            // returns 1024.
            if (power >= 31 || power < 0)
                throw new ArgumentOutOfRangeException("power");
            return _powersOfTwo[power];
        }

        public static bool FloatEqual(float value1, float value2)
        {
            // float.Epsilon is the smallest positive float, so this is true only for equal values
            // or for values that differ by that tiniest step.
            return System.Math.Abs(value1 - value2) <= float.Epsilon;
        }
        #endregion
    }
}
