namespace Routing
{
    /// <summary>
    /// Common type independent methods.
    /// </summary>
    internal static class MathExtensions2
    {
        /// <summary>
        /// Return the square of the number.
        /// </summary>
        /// <param name="v">Value to square</param>
        /// <returns>Value squared, or null if v is null.</returns>
        public static double? Square(double? v)
        {
            var s = v;
            var t = v;
            // s and t are the same value, so one null check decides the result.
            if (!s.HasValue || !t.HasValue)
                return null;
            return s.Value * t.Value;
        }

        /// <summary>
        /// Return the square of the number.
        /// </summary>
        /// <param name="v">Value to square</param>
        /// <returns>Value squared.</returns>
        public static double Square(double v)
        {
            return v * v;
        }

        /// <summary>
        /// Converts radians into degrees.
        /// </summary>
        /// <param name="v">Radians value.</param>
        /// <returns>Value in degrees.</returns>
        public static double ToDegrees(double v)
        {
            return v * (180.0 / System.Math.PI);
        }

        /// <summary>
        /// Converts radians into degrees.
        /// </summary>
        /// <param name="v">Radians value. Can be null.</param>
        /// <returns>Degress value from the given nullable. Returns NaN if v is null.</returns>
        public static double ToDegrees(double? v)
        {
            // A null input becomes NaN, and NaN passes through the conversion.
            return ToDegrees(v.GetValueOrDefault(double.NaN));
        }

        /// <summary>
        /// Converts degrees into radians.
        /// </summary>
        /// <param name="v">Value in degrees.</param>
        /// <returns>Value in radians.</returns>
        public static double ToRadians(double v)
        {
            return v * (System.Math.PI / 180.0);
        }

        /// <summary>
        /// Converts degrees into radians.
        /// </summary>
        /// <param name="v">Value in degrees. Can be null.</param>
        /// <returns>Value in radians. Retsurns NaN if v is null.</returns>
        public static double ToRadians(double? v)
        {
            return ToRadians(v.GetValueOrDefault(double.NaN));
        }

        /// <summary>
        /// Normalizes the specified value to +/- PI.
        /// </summary>
        /// <param name="v">Value to normalize to +/- PI.</param>
        /// <returns>v normalized to +/- PI.</returns>
        public static double WrapCentered(double v)
        {
            // Subtracts whole turns of 2π so the result lies in [-π, π). For example, 4 rad
            // becomes 4 - 2π ≈ -2.283 rad, and π maps to -π.
            return v - System.Math.Floor(v * (1.0 / (System.Math.PI * 2.0)) + 0.5) * (System.Math.PI * 2.0);
        }

        /// <summary>
        /// Normalizes the specified value to +/- PI.
        /// </summary>
        /// <param name="v">Value to normalize to +/- PI.  Can be null.</param>
        /// <returns>v normalized to +/- PI. Returns NaN if v is null.</returns>
        public static double WrapCentered(double? v)
        {
            return WrapCentered(v.GetValueOrDefault(double.NaN));
        }

        /// <summary>
        /// Normalizes the specified value to the range of 0.0 to 1.0.
        /// </summary>
        /// <param name="v">Value to normalize to from 0.0 to 1.0.</param>
        /// <returns>v normalized to from 0.0 to 1.0.</returns>
        public static double WrapUnit(double v)
        {
            // The % operator keeps the sign of the dividend, so negative remainders are shifted up
            // by one. The second check covers tiny negatives where v + 1 rounds to exactly 1.0.
            // For example, -1e-17 + 1 gives 1.0, which is turned into 0.
            v = v % 1.0;
            if (v < 0.0)
            {
                v += 1.0;
                if (v >= 1.0)
                    v -= 1.0;
            }

            return v;
        }

        /// <summary>
        /// Normalizes the specified value to the range of 0.0 to 1.0.
        /// </summary>
        /// <param name="v">Value to normalize to from 0.0 to 1.0.  Can be null.</param>
        /// <returns>v normalized to from 0.0 to 1.0. Returns NaN if v is null.</returns>
        public static double WrapUnit(double? v)
        {
            return WrapUnit(v.GetValueOrDefault(double.NaN));
        }

        /// <summary>
        /// Normalizes the specified value to the range of 0.0 to 360.0.
        /// </summary>
        /// <param name="v">Value to normalize to from 0.0 to 360.0.</param>
        /// <returns>v normalized to from 0.0 to 360.0.</returns>
        public static double WrapDegrees(double v)
        {
            // Same rule with a period of 360. For example, -30 becomes 330, and 725 becomes 5.
            v = v % 360.0;
            if (v < 0.0)
            {
                v += 360.0;
                if (v >= 360.0)
                    v -= 360.0;
            }

            return v;
        }

        /// <summary>
        /// Normalizes the specified value to the range of 0.0 to 360.0.
        /// </summary>
        /// <param name="v">Value to normalize to from 0.0 to 360.0.  Can be null.</param>
        /// <returns>v normalized to from 0.0 to 360.0. Returns NaN if v is null.</returns>
        public static double WrapDegrees(double? v)
        {
            return WrapDegrees(v.GetValueOrDefault(double.NaN));
        }

        /// <summary>
        /// Normalizes the specified value to the range of (0.0) to (d).
        /// d should be a positive number.
        /// </summary>
        /// <param name="x">Value to normalize.</param>
        /// <param name="d">MUST be a positive number.  The value to normalize to.</param>
        /// <returns>x normalized between 0.0 and d</returns>
        public static double WrapPeriod(double x, double d)
        {
            // d must be positive. With d = 0 the remainder is NaN, and a negative d does not give
            // a value in [0, d).
            x = x % d;
            if (x < 0.0)
            {
                x += d;
                if (x >= d)
                    x -= d;
            }

            return x;
        }

        /// <summary>
        /// Normalizes the specified value to the range of (0.0) to (d).
        /// d should be a positive number.
        /// </summary>
        /// <param name="x">Value to normalize. Can be null.</param>
        /// <param name="d">MUST be a positive number.  The value to normalize to.</param>
        /// <returns>x normalized between 0.0 and d. Returns NaN if x is null.</returns>
        public static double WrapPeriod(double? x, double d)
        {
            return WrapPeriod(x.GetValueOrDefault(double.NaN), d);
        }

        /// <summary>
        /// Constrains the given value between min and max.
        /// Returns min if value is less than min, returns max if value is greater than max.
        /// </summary>
        /// <param name="v">value to constrain</param>
        /// <param name="min">minimum to check against</param>
        /// <param name="max">maximum to check against</param>
        /// <returns>min if value is less than min, max if value is greater than max, otherwise value.</returns>
        public static T Clamp<T>(this T v, T min, T max) where T : System.IComparable<T>
        {
            // This version tests min first, while the typed overloads below test max first. When
            // min exceeds max, this one returns min and they return max.
            if (v.CompareTo(min) < 0)
                return min;
            else if (v.CompareTo(max) > 0)
                return max;
            return v;
        }

		/// <summary>
		/// NaN fails both comparisons and is returned unchanged.
		/// </summary>
		public static double Clamp ( this double value, double min, double max ) {
			if (value>max)
				return max;
			if (value<min)
				return min;
			return value;
		}

		public static int Clamp ( this int value, int min, int max ) {
			if (value>max)
				return max;
			if (value<min)
				return min;
			return value;
		}

		public static float Clamp ( this float value, float min, float max ) {
			if (value>max)
				return max;
			if (value<min)
				return min;
			return value;
		}

		public static long Clamp ( this long value, long min, long max ) {
			if (value>max)
				return max;
			if (value<min)
				return min;
			return value;
		}

        /// <summary>
        /// Returns the minimum value, or NaN if no values are given.
        /// </summary>
        /// <param name="set"></param>
        /// <returns></returns>
        public static double Minimum ( params double[] set )
        {
            // An empty set returns NaN. Math.Min propagates NaN, so any NaN element makes the
            // result NaN.
            double rv = double.NaN;
            for (int i = 0; i < set.Length; i++)
            {
                if (i == 0)
                    rv = set[i];
                else rv = System.Math.Min(rv, set[i]);
            }
            return rv;
        }

        /// <summary>
        /// Returns the minimum value, or NaN if no values are given.
        /// </summary>
        /// <param name="set"></param>
        /// <returns></returns>
        public static float Minimum ( params float[] set ) {
            // Same rules as the double version, using float NaN.
            float rv = float.NaN;
            for ( int i = 0; i < set.Length; i++ ) {
                if ( i == 0 )
                    rv = set[ i ];
                else rv = System.Math.Min ( rv, set[ i ] );
            }
            return rv;
        }

        /// <summary>
        /// Returns the maximum value, or NaN if no values are given.
        /// </summary>
        /// <param name="set"></param>
        /// <returns></returns>
        public static double Maximum ( params double[] set ) {
            // An empty set returns NaN, and any NaN element makes the result NaN.
            double rv = double.NaN;
            for ( int i = 0; i < set.Length; i++ ) {
                if ( i == 0 )
                    rv = set[ i ];
                else rv = System.Math.Max ( rv, set[ i ] );
            }
            return rv;
        }

        /// <summary>
        /// Returns the maximum value, or NaN if no values are given.
        /// </summary>
        /// <param name="set"></param>
        /// <returns></returns>
        public static float Maximum ( params float[] set ) {
            float rv = float.NaN;
            for ( int i = 0; i < set.Length; i++ ) {
                if ( i == 0 )
                    rv = set[ i ];
                else rv = System.Math.Max ( rv, set[ i ] );
            }
            return rv;
        }

        /// <summary>
        /// Returns the closest integer to the given double.
        /// This method does not use the system provided functionality in order to ensure that this functionality operates consistently between all supported platforms.
        /// </summary>
        /// <param name="d">Value to round.</param>
        /// <returns>d rounded to the closet integer.</returns>
        public static int RoundToInt(double d)
        {
            // Halves round away from zero: 2.5 gives 3 and -2.5 gives -3. The cast truncates
            // toward zero after the 0.5 offset. Values outside the int range are not checked.
            if (d >= 0.0)
                return (int)(d + 0.5);
            return -(int)(-d + 0.5);
        }

        /// <summary>
        /// When no unit is given, Severity2.None is used.
        /// </summary>
        public static Angle4 ToAngle(this double value, Severity2 unit = Severity2.None)
        {
            return new Angle4(value, unit);
        }
    }
}
