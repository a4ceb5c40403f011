/*
 * Describes a propulsion train: its gear ratio, propellers, diesel engine models, combinator curve
 * and the plants it belongs to. Equality depends only on ID.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data {
	[Serializable]
	[ComVisible(false)]
	public class PropulsionTrain : IEquatable<PropulsionTrain> {
		/// <summary>
		/// Only Propellers and DieselEngineModels are created here; PropulsionPlants stays null
		/// until it is assigned.
		/// </summary>
		public PropulsionTrain() {
			Propellers = new System.Collections.ObjectModel.Collection<Propeller>();
			DieselEngineModels = new System.Collections.ObjectModel.Collection<DieselEngineModel>();
		}

		[XmlElement("Id")]
		public int ID { get; set; }

		public double? GearRatio { get; set; }

		public string Name { get; set; }

		public int AverageShaftGeneratorLoad { get; set; }

		public virtual System.Collections.ObjectModel.Collection<PropulsionPlant> PropulsionPlants { get; set; }

		public virtual System.Collections.ObjectModel.Collection<Propeller> Propellers { get; set; }

		public virtual System.Collections.ObjectModel.Collection<DieselEngineModel> DieselEngineModels { get; set; }

		/// <summary>
		/// Matches on ID alone; a null argument gives false.
		/// </summary>
		public bool Equals(PropulsionTrain other) {
			return ID == other?.ID;
		}

		public virtual CombinatorCurve CombinatorCurve { get; set; }
	}
}
