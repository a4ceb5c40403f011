/*
 * Describes a propeller: its geometry, its open-water data, its type and the propulsion trains
 * that use it. The ID is written to XML as "Id".
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public class Propeller
	{
		public Propeller() { }

		/// <summary>
		/// Starts as an empty collection, so rows can be added without a null check.
		/// </summary>
		public virtual System.Collections.ObjectModel.Collection<PropellerOpenwaterData> PropellerData { get; set; } = new System.Collections.ObjectModel.Collection<PropellerOpenwaterData>();

		[XmlElement("Id")]
		public int ID { get; set; }

		public string Name { get; set; }

		public int NumberOfBlades { get; set; }

		public double ExpandedBladeAreaRatio { get; set; }

		public double Pitch { get; set; }

		public double Diameter { get; set; }

		[XmlElement("ReynoldsNo075R")]
		public double? ReynoldsNumber075R { get; set; }

		public double? ChordLength075R1 { get; set; }

		public double? BladeThickness075R1 { get; set; }

		public string Description { get; set; }

		public virtual PropellerType Type { get; set; }

		/// <summary>
		/// Left out of XML; this navigation back to the trains is not serialized.
		/// </summary>
		[XmlIgnore]
		public virtual ICollection<PropulsionTrain> PropulsionTrains { get; set; }
	}
}
