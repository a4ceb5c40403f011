/*
 * One point of a propeller's open-water data: advance ratio with its thrust and torque
 * coefficients at a given pitch-to-diameter ratio.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public class PropellerOpenwaterData
	{
		public PropellerOpenwaterData() { }
		[XmlElement("Id")]
		public int ID { get; set; }

		public double AdvanceRatio { get; set; }

		public double ThrustCoefficient { get; set; }

		public double TorqueCoefficient { get; set; }

		public double PitchDiameterRatio { get; set; }

		/// <summary>
		/// Left out of XML, so serializing a point does not recurse back into its propeller.
		/// </summary>
		[XmlIgnore]
		public virtual Propeller Propeller { get; set; }

	}
}
