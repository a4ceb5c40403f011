/*
 * Groups propulsion trains into a plant that belongs to a vessel, with a flag marking the default
 * plant. Equality depends only on ID.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[Serializable]
	[ComVisible(false)]
	public class PropulsionPlant : IEquatable<PropulsionPlant>
	{
		public PropulsionPlant() {
			// Starts with an empty train collection so trains can be added at once.
			PropulsionTrains = new System.Collections.ObjectModel.Collection<PropulsionTrain>();
		}

		[XmlElement("Id")]
		public int ID { get; set; }

		public string Name { get; set; }

		public bool IsDefault { get; set; }

		public Int32? TrainsControlMechanism { get; set; }

		[XmlIgnore]
		public virtual Vessel Vessel { get; set; }

		public virtual System.Collections.ObjectModel.Collection<PropulsionTrain> PropulsionTrains { get; set; }


		/// <summary>
		/// Matches on ID alone, so two plants with the same ID are equal even if their other fields
		/// differ. A null argument gives false.
		/// </summary>
		public bool Equals(PropulsionPlant other) {
			return ID == other?.ID;
		}
	}
}
