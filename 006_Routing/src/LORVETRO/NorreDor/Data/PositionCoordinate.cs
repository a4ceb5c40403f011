/*
 * Stores one angular coordinate as a single signed, nullable Radians value and works out degrees,
 * whole degree, minutes and whole minute from it on each read. The Degrees, Degree and Minutes
 * setters combine the new part with the other part as it is currently derived from Radians, then
 * apply the sign from RadSign. Setting one part therefore depends on what was set before.
 * Subclasses supply Sign and MaxDegree. Two equality rules exist: Equals(other) compares formatted
 * text, while the comparer methods compare Radians exactly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[Serializable]
	[ComVisible(false)]
	public abstract class PositionCoordinate : IEqualityComparer<PositionCoordinate>
	{
		protected const uint MaxMinute = 59;
		protected const uint MaxSecond = 59;
		protected const double MaxMinutes = 59.999;
		/// <summary>
		/// DegreesToRadians divides by this constant and RadiansToDegrees multiplies by it; both
		/// pass null through.
		/// </summary>
		private const double RTD = 57.29577951308232; //(180/pi);


		[XmlIgnore]
		public abstract string Sign { get; set; }

		protected uint MaxDegree { get; set; }

		protected string SignVal { get; set; }

		protected PositionCoordinate() { }

		/// <summary>
		/// With a nonzero Radians, returns its sign, so the setters keep the current hemisphere.
		/// When Radians is zero or null there is no sign to read, so it returns -1 if SignVal
		/// equals either of two resource strings and 1 otherwise.
		/// </summary>
		protected int RadSign() {
			if ((Radians == 0) || (Radians == null)) {
				if ((SignVal == Routing.ResourceStrings.GetString(2789)) || (SignVal == Routing.ResourceStrings.GetString(109621)))
					return -1;
				else
					return 1;
			}
			else
				return Math.Sign((double)Radians);
		}

		/// <summary>
		/// Pads the whole degree to two digits and prints minutes with three decimals using English
		/// number format, so the decimal mark is a dot. For example, 12.5 degrees gives "12 30.000"
		/// followed by Sign.
		/// </summary>
		public override string ToString() {
			if (Degrees == null)
				return "";

			var ci = new CultureInfo("en", false);
			return Degree?.ToString("00") + " " + Minutes?.ToString("00.000", ci.NumberFormat) + Sign;
		}

		[XmlIgnore]
		public double? Degrees {
			// Returns the absolute value rounded to 6 decimals, so the sign is kept only in
			// Radians and Sign.
			get {
				if (Radians != null)
					return Math.Round(Math.Abs((double)RadiansToDegrees(Radians)), 6);
				return null;
			}

			set {
				if (value == null) {
					// A null value drops the degree part and keeps only the minutes, as a fraction
					// of a degree.
					Radians = Minutes == null ? null : DegreesToRadians(Minutes / 60) * RadSign();
					return;
				}

				if (value > MaxDegree) {
					value = MaxDegree;
				}

				// A whole number keeps the current minutes, while a fractional value replaces both
				// parts. With Minutes 30, setting 12 gives 12.5 degrees, but setting 12.25 gives
				// 12.25.
				var d = Minute != null && value % 1 == 0 ? DegreesToRadians(value + (Minutes / 60)) : DegreesToRadians(value);
				Radians = d * RadSign();
			}
		}

		[XmlIgnore]
		public uint? Degree {
			get {
				return Degrees != null ? (uint?)Math.Floor((double)Degrees) : null;
			}

			set {
				if (value == MaxDegree) {
					value = MaxDegree;
				}

				double? rad;
				if (value == null)
					rad = Minutes == null ? null : DegreesToRadians(Minutes / 60) * RadSign();
				else {
					var rad1 = Minutes != null ? DegreesToRadians(value + (Minutes / 60)) : DegreesToRadians(value);
					rad = rad1 * RadSign();
				}
				Radians = rad;

				// At the maximum degree the minutes are reset to zero, so the stored value cannot
				// go past the maximum.
				if (Degree == MaxDegree) {
					Minutes = 0;
				}
			}
		}

		[XmlIgnore]
		public double? Minutes {
			get {
				if (Radians == null)
					return null;

				// Takes the fractional part of the degrees times 60. For example, 12.5 degrees
				// gives 30.
				var m = Math.Abs(((double)RadiansToDegrees(Radians) - Math.Truncate((double)RadiansToDegrees(Radians))) * 60);
				// para nao arredondar valores próximos de 59.999 para 60.
				if (Math.Abs(Math.Round(m, 6) - 60) < double.Epsilon)
					return 0;
				return Math.Round(m, 6);
			}
			set {
				if (value == null) {
					Radians = Degrees == null ? null : DegreesToRadians(Degrees) * RadSign();
					return;
				}

				// Values above 59.999 are clamped rather than rolled over into the next degree.
				if (value > MaxMinutes) {
					value = MaxMinutes;
				}

				// When the degree is at its maximum, any nonzero minutes are rejected.
				if (Degree == MaxDegree && (value != 0))
					throw new Exception();

				var rad = Degree != null ? DegreesToRadians((value / 60) + Degree) : DegreesToRadians(value / 60);

				Radians = rad * RadSign();
			}
		}

		[XmlIgnore]
		public uint? Minute {
			get {
				return Minutes != null ? (uint?)Math.Floor((double)Minutes) : null;
			}
		}

		/// <summary>
		/// This is the only stored value; every other angle property reads from it or writes to it.
		/// </summary>
		public double? Radians { get; set; }

		/// <summary>
		/// Unlike Degrees, this value is signed and unrounded.
		/// </summary>
		public double? DegreesDecimal {
			get { return RadiansToDegrees(Radians); }
			set { Radians = DegreesToRadians(value); }
		}

		public static double? RadiansToDegrees(double? radians) {
			return RTD * radians;
		}

		public static double? DegreesToRadians(double? degrees) {
			return degrees / RTD;
		}

		/// <summary>
		/// Two coordinates count as equal when their text from ToString matches. Values that differ
		/// by less than the printed precision, or that share the same Sign text, therefore compare
		/// equal.
		/// </summary>
		public bool Equals(PositionCoordinate other) {
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			return ToString() == other.ToString();
		}

		/// <summary>
		/// Compares the exact Radians values, which is stricter than the ToString-based Equals
		/// above.
		/// </summary>
		public bool Equals(PositionCoordinate x, PositionCoordinate y) {
			if ((x == null) && (y == null))
				return true;

			if ((x == null) || (y == null))
				return false;

			return x.Radians.Equals(y.Radians);
		}

		public int GetHashCode(PositionCoordinate obj) {
			return obj.Radians.GetHashCode();
		}
	}
}
