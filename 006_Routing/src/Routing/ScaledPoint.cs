/*
 * Keeps a coordinate pair as fixed-point integers: the double constructor converts each value from
 * the given unit, clamps it, multiplies by CoordinateConverter.Scale and truncates into rawX and
 * rawY, while X and Y divide back by Scale.
 */
using System;
using System.Globalization;

namespace Routing
{
	internal struct ScaledPoint
	{
		private int rawX;

		private int rawY;

		public ScaledPoint(double x, double y, Phase2 unit)
		{
			this = default(ScaledPoint);
			// The int cast truncates toward zero, so detail finer than 1/Scale is lost; if Scale
			// were 1000, 1.23456 would store 1234 and read back as 1.234.
			rawX = (int)(MathExtensions.Clamp(Angle5.ConvertFromUnit(unit, x), Numbers.GetDouble(4123), Numbers.GetDouble(4131)) * CoordinateConverter.Scale);
			rawY = (int)(MathExtensions.Clamp(Angle5.ConvertFromUnit(unit, y), Numbers.GetDouble(4139), Numbers.GetDouble(4147)) * CoordinateConverter.Scale);
		}

		/// <summary>
		/// Takes values that are already scaled, with no unit conversion or clamping.
		/// </summary>
		public ScaledPoint(int rawX, int rawY)
		{
			this = default(ScaledPoint);
			this.rawX = rawX;
			this.rawY = rawY;
		}

		public double X
		{
			get
			{
				return (double)rawX / (double)CoordinateConverter.Scale;
			}
		}

		public double Y
		{
			get
			{
				return (double)rawY / (double)CoordinateConverter.Scale;
			}
		}

		public int RawX
		{
			get
			{
				return rawX;
			}
		}

		public int RawY
		{
			get
			{
				return rawY;
			}
		}

		// The first value is the projected northing and the second the easting; the planners read
		// them under these names.
		public double Northing => X;

		public double Easting => Y;

		public double MercatorY => X;

		/// <summary>
		/// Row and RawLongitude return the unscaled raw fields, not the X and Y values.
		/// </summary>
		public int Row => rawX;

		public int RawLongitude => rawY;

		public override string ToString()
		{
			double value = X;
			string text = value.ToString(StringHeap.ReadString(1593), (IFormatProvider)CultureInfo.InvariantCulture);
			string separator = StringHeap.ReadString(473);
			value = Y;
			return text + separator + value.ToString(StringHeap.ReadString(1593), (IFormatProvider)CultureInfo.InvariantCulture);
		}
	}
}
