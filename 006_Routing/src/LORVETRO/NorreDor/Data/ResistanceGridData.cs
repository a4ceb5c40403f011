/*
 * Holds the results at one point of a ResistanceGrid: total resistance and its coefficients,
 * Froude number, propulsion factors, propeller power, a range flag and displacement.
 */
using System;
using System.Runtime.InteropServices;
namespace LORVETRO.NorreDor.Data
{
	[Serializable]
	[ComVisible(false)]
	public class ResistanceGridData
	{
		public ResistanceGridData() { }

		/// <summary>
		/// The key is a long here, and it has no XmlElement mapping.
		/// </summary>
		public long Id { get; set; }

		public double TotalResistance { get; set; }

		public double AllowanceCoefficient { get; set; }

		public double ResiduaryCoefficient { get; set; }

		public double OnePlusFormfactor { get; set; }

		public double FroudeNumber { get; set; }

		public double Wake { get; set; }

		public double ThrustDeduction { get; set; }

		public double RelativeRotativeEfficiency { get; set; }

		public double PropellerPower { get; set; }

		/// <summary>
		/// any interpolated values exists
		/// </summary>
		public bool IsWithinRange { get; set; }

		/// <summary>
		/// the effective displacement
		/// </summary>
		public double Displacement { get; set; }
	}
}
