/*
 * Stores power in kilowatts and converts to brake horsepower when needed. Unit decides which of
 * the two Value reads and writes and which label ToString prints.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[Serializable]
	[ComVisible(false)]
	public class Power
	{
		/// <summary>
		/// This factor converts kilowatts to brake horsepower: 100 kW gives about 134.1 BHP.
		/// BhpToKw divides by it.
		/// </summary>
		private const double HpConstMultiplier = 1.341022088843807574179e+0; 

		public Power() {
			KW = null;
			Unit = PowerUnit.KW;
		}

		public double? KW { get; set; }

		[XmlIgnore]
		public double? Bhp {
			get { return KwToBhp(KW); }
			set { KW = BhpToKw(value); }
		}

		public static double? KwToBhp(double? value) {
			return value * HpConstMultiplier;
		}

		public static double? BhpToKw(double? value) {
			return value / HpConstMultiplier;
		}


		public override string ToString() {
			if (!Value.HasValue)
				return string.Empty;
			// Prints the value in the current unit, for example "100 kW".
			return string.Format("{0} {1}", Value.Value, UnitString);
		}

		public PowerUnit Unit { get; set; }

		[XmlIgnore]
		public string UnitString {
			get {
				switch (Unit) {
					case PowerUnit.KW:
						return "kW";
					default:
						// Any unit other than KW is labelled BHP.
						return "BHP";
				}
			}

			set {
				switch (value) {
					case "BHP":
						Unit = PowerUnit.Bhp;
						break;
					case "kW":
						Unit = PowerUnit.KW;
						break;
					// A string that is not recognised switches the unit to Bhp.
					default:
						Unit = PowerUnit.Bhp;
						break;
				}
			}
		}

		[XmlIgnore]
		public double? Value {
			get {
				switch (Unit) {
					case PowerUnit.KW:
						return KW;
					case PowerUnit.Bhp:
						return Bhp;
				}

				// A Unit value not listed above falls back to kilowatts.
				return KW;
			}
			set {
				switch (Unit) {
					case PowerUnit.KW:
						KW = value;
						break;
					case PowerUnit.Bhp:
						Bhp = value;
						break;
					default:
						KW = value;
						break;
				}
			}
		}

		/// <summary>
		/// The unit is copied first so that the value that follows is converted the right way. If
		/// the order were reversed, the value would be stored as though it were in the old unit.
		/// </summary>
		public void Assign(Power power) {
			UnitString = power.UnitString;
			Value = power.Value;
		}

		public Power Clone() {
			var clone = new Power();
			clone.Assign(this);
			return clone;
		}
	}
}
