/*
 * Numeric helpers for routing math: squaring, scaling by a fixed factor, wrapping values into a
 * periodic range, clamping, min/max over argument lists, rounding to int, and wrapping a double
 * into an Angle5. The nullable overloads each delegate to their non-nullable twin, putting a
 * fallback value from Numbers in place of null. Every constant comes from Numbers lookups, so the
 * factors, offsets and moduli live there and none are fixed in this file.
 */
using System;
namespace Routing
{
    internal static class MathExtensions
    {
        /// <summary>
        /// Null in gives null out. A value with content returns its square, so 3 gives 9.
        /// </summary>
        public static double? Square(double? value)
        {
            {
                double? left = value;
                double? right = value;
                // The non-short-circuit & tests both copies. Since both hold the same input, this
                // is simply a null check on value.
                if (!(left.HasValue & right.HasValue))
                {
                    return null;
                }
                return left.GetValueOrDefault() * right.GetValueOrDefault();
            }
        }
        public static double Square(double value)
        {
            return value * value;
        }
        /// <summary>
        /// Multiplies by a single factor from Numbers. ScaleDown has the same shape with its own
        /// factor.
        /// </summary>
        public static double ScaleUp(double value)
        {
            return value * Numbers.GetDouble(3215);
        }
        /// <summary>
        /// A null input is replaced by a Numbers fallback before scaling, so this overload never
        /// returns null.
        /// </summary>
        public static double ScaleUp(double? value)
        {
            return ScaleUp(value.GetValueOrDefault(Numbers.GetDouble(3223)));
        }
        public static double ScaleDown(double value)
        {
            return value * Numbers.GetDouble(3231);
        }
        public static double ScaleDown(double? value)
        {
            return ScaleDown(value.GetValueOrDefault(Numbers.GetDouble(3239)));
        }
        public static double WrapToRange(double value)
        {
            // Subtracts a whole number of steps, taken as the floor of a scaled and offset value,
            // to fold the input into one period. All three constants come from Numbers.
            return value - Math.Floor(value * Numbers.GetDouble(3247) + Numbers.GetDouble(3255)) * Numbers.GetDouble(3263);
        }
        public static double WrapToRange(double? value)
        {
            return WrapToRange(value.GetValueOrDefault(Numbers.GetDouble(3271)));
        }
        public static double NormalizeRadians(double value)
        {
            // C# % keeps the dividend's sign, so a negative input stays negative here. For
            // example, -370 % 360 is -10, which the branch below shifts up.
            value %= Numbers.GetDouble(3279);
            if (value < Numbers.GetDouble(3287))
            {
                value += Numbers.GetDouble(3295);
                // In floating point, adding the period to a tiny negative remainder can round to
                // exactly the period. This check pulls such a result back down.
                if (value >= Numbers.GetDouble(3303))
                {
                    value -= Numbers.GetDouble(3311);
                }
            }
            return value;
        }
        public static double NormalizeRadians(double? value)
        {
            return NormalizeRadians(value.GetValueOrDefault(Numbers.GetDouble(3319)));
        }
        public static double NormalizeDegrees(double value)
        {
            value %= Numbers.GetDouble(3327);
            if (value < Numbers.GetDouble(3335))
            {
                value += Numbers.GetDouble(3343);
                if (value >= Numbers.GetDouble(3351))
                {
                    value -= Numbers.GetDouble(3359);
                }
            }
            return value;
        }
        public static double NormalizeDegrees(double? value)
        {
            return NormalizeDegrees(value.GetValueOrDefault(Numbers.GetDouble(3367)));
        }
        public static double WrapToModulus(double value, double modulus)
        {
            // Works like the Normalize methods but with a caller-chosen modulus. For example, -370
            // with modulus 360 gives -10, then 350 after one modulus is added.
            value %= modulus;
            if (value < Numbers.GetDouble(3375))
            {
                value += modulus;
                // Guards the rounding case where a tiny negative remainder plus modulus equals
                // modulus. This keeps the result strictly below modulus.
                if (value >= modulus)
                {
                    value -= modulus;
                }
            }
            return value;
        }
        public static double WrapToModulus(double? value, double modulus)
        {
            return WrapToModulus(value.GetValueOrDefault(Numbers.GetDouble(3383)), modulus);
        }
        /// <summary>
        /// max is tested before min, so an inverted range gives mixed results. With min 10 and max
        /// 5, a value of 7 returns 5 and 3 returns 10. A NaN input fails both tests and is returned
        /// unchanged.
        /// </summary>
        public static double Clamp(this double value, double min, double max)
        {
            if (value > max)
            {
                return max;
            }
            if (value < min)
            {
                return min;
            }
            return value;
        }
        public static int Clamp(this int value, int min, int max)
        {
            if (value > max)
            {
                return max;
            }
            if (value < min)
            {
                return min;
            }
            return value;
        }
        public static float Clamp(this float value, float min, float max)
        {
            if (value > max)
            {
                return max;
            }
            if (value < min)
            {
                return min;
            }
            return value;
        }
        public static long Clamp(this long value, long min, long max)
        {
            if (value > max)
            {
                return max;
            }
            if (value < min)
            {
                return min;
            }
            return value;
        }
        public static double MinOf(params double[] values)
        {
            // The seed from Numbers is returned when the loop runs no iterations, such as for an
            // empty array.
            double result = Numbers.GetDouble(3399);
            for (int i = Numbers.GetInt(3407); i < values.Length; i += Numbers.GetInt(3411))
            {
                // Index 0 replaces the seed rather than being compared with it, so the seed cannot
                // win over real elements. Math.Min passes a NaN element through to the result.
                if (i == 0)
                {
                    result = values[i];
                    continue;
                }
                result = Math.Min(result, values[i]);
            }
            return result;
        }
        public static float MinOf(params float[] values)
        {
            float result = Numbers.GetFloat(3415);
            int i = Numbers.GetInt(3419);
            while (i < values.Length)
            {
                if (i == 0)
                {
                    result = values[i];
                }
                else
                {
                    result = Math.Min(result, values[i]);
                }
                i += Numbers.GetInt(3423);
            }
            return result;
        }
        /// <summary>
        /// Mirrors MinOf, using a while loop and Math.Max instead.
        /// </summary>
        public static double MaxOf(params double[] values)
        {
            double result = Numbers.GetDouble(3427);
            int i = Numbers.GetInt(3435);
            while (i < values.Length)
            {
                if (i == 0)
                {
                    result = values[i];
                }
                else
                {
                    result = Math.Max(result, values[i]);
                }
                i += Numbers.GetInt(3439);
            }
            return result;
        }
        public static float MaxOf(params float[] values)
        {
            float result = Numbers.GetFloat(3443);
            for (int i = Numbers.GetInt(3447); i < values.Length; i += Numbers.GetInt(3451))
            {
                if (i == 0)
                {
                    result = values[i];
                    continue;
                }
                result = Math.Max(result, values[i]);
            }
            return result;
        }
        /// <summary>
        /// The int cast truncates toward zero, so each sign is handled on its own side of the
        /// threshold.
        /// </summary>
        public static int RoundToInt(double value)
        {
            if (value >= Numbers.GetDouble(3455))
            {
                return (int)(value + Numbers.GetDouble(3463));
            }
            // Negates the input so the offset and truncation act on a positive number, then
            // negates back. This mirrors the positive branch.
            return -(int)(-value + Numbers.GetDouble(3471));
        }
        /// <summary>
        /// Extension wrapper that pairs the value with a Phase2 mode in a new Angle5. The mode
        /// defaults to Phase2.Initial when omitted.
        /// </summary>
        public static Angle5 WithMode(this double value, Phase2 mode = Phase2.Initial)
        {
            return new Angle5(value, mode);
        }
    }
}
