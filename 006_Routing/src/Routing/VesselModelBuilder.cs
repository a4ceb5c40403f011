using LORVETRO.NorreDor.Data;
using LORVETRO.NorreDor.VesselBuilder;

namespace Routing
{
	/// <summary>
	/// Facade Class for creating a default vessel instance.
	/// </summary>
	static class VesselModelBuilder
	{
		/// <summary>
		/// Creates a default vessel instance that can be used for costing estimation without
		/// having to create the vessel hull
		/// </summary>
		/// <param name="vesselType">Type of the vessel used</param>
		/// <param name="iMONUmber">IMO Number</param>
		/// <param name="vesselName">The name of the vessel</param>
		/// <param name="lbp">Hull Length between Perpendiculars</param>
		/// <param name="breadth">Hull Breadth</param>
		/// <param name="summerDraught">Hull Summer Draught</param>
		/// <param name="displacementVolumeAtSummerDraught">Hull displacement volume at Summer Draught</param>
		/// <param name="ballastSpFuel">Speed and fuel data for the ballast condition</param>
		/// <param name="ladenSpeedFuel">Speed and fuel data for the laden condition</param>
		/// <returns></returns>
		public static VesselModel BuildVesselModelFromCode(
			StageCode vesselType, string iMONUmber, string vesselName, double lbp, double breadth, 
			double summerDraught, double displacementVolumeAtSummerDraught, 
			FuelSpeedParameters ballastSpFuel = null, FuelSpeedParameters ladenSpeedFuel = null)
		{
			// The enum value is cast straight to the type ID, so StageCode values must match the
			// IDs used by the type switches in the engine and Isherwood mappings.
			var result = BuildVesselModel(new VesselType { ID = (int)vesselType },
				iMONUmber, vesselName, lbp, breadth, summerDraught, displacementVolumeAtSummerDraught,
				ballastSpFuel, ladenSpeedFuel);
			return result;
		}

		/// <summary>
		/// Creates a default vessel instance that can be used for costing estimation without
		/// having to create the vessel hull
		/// </summary>
		/// <param name="vesselType">Type of the vessel used</param>
		/// <param name="iMONUmber">IMO Number</param>
		/// <param name="vesselName">The name of the vessel</param>
		/// <param name="lbp">Hull Length between Perpendiculars</param>
		/// <param name="breadth">Hull Breadth</param>
		/// <param name="summerDraught">Hull Summer Draught</param>
		/// <param name="displacementVolumeAtSummerDraught">Hull displacement volume at Summer Draught</param>
		/// <param name="ballastSpFuel">Speed and fuel data for the ballast condition</param>
		/// <param name="ladenSpeedFuel">Speed and fuel data for the laden condition</param>
		/// <returns></returns>
		public static VesselModel BuildVesselModel(
			VesselType vesselType, string iMONUmber, string vesselName, double lbp, double breadth,
			double summerDraught, double displacementVolumeAtSummerDraught, 
			FuelSpeedParameters ballastSpFuel = null, FuelSpeedParameters ladenSpeedFuel = null)
		{
			// A null type is rejected here because the hull, engine and Isherwood steps all read
			// vesselType.ID.
			if (vesselType == null)
				throw new VesselBuilderException("No vesseltype provided");

			// Any validation failure is rewrapped so callers only need to catch
			// VesselBuilderException; the original is kept as the inner exception.
			try
			{
				DimensionValidator.ValidateDimensions(lbp, breadth, summerDraught, displacementVolumeAtSummerDraught);
			}
			catch (System.Exception ex)
			{
				throw new VesselBuilderException("Bad imput for hull: " + ex.Message, ex);
			}

			// The vessel must exist before the propulsion step, which reads vessel.Type and writes
			// vessel.Propeller onto it.
			var vessel = new VesselModel()
			{
				Type = vesselType,
				IMONumber = iMONUmber,
				Name = vesselName
			};

			// Hull Builder
			vessel.Hull = HullFactory.CreateHull(vesselType, lbp, breadth, summerDraught,
				displacementVolumeAtSummerDraught, ballastSpFuel, ladenSpeedFuel);

			// power plant builder
			vessel.PropulsionPlants = PropulsionPlantFactory.CreatePropulsionPlants(vessel, lbp, breadth, summerDraught,
				displacementVolumeAtSummerDraught, ballastSpFuel, ladenSpeedFuel);

			// Set last; it depends only on the type ID and is independent of the hull and plant.
			vessel.IsherwoodShipType = BuildIsherwoodShipType(vesselType);

			return vessel;
		}

		/// <summary>
		/// Determines the Isherwood ship type
		/// </summary>
		/// <param name="vesselType">The vessel type</param>
		/// <returns></returns>
		static IsherwoodShipType BuildIsherwoodShipType(VesselType vesselType)
		{
			// IDs 1 and 6 share Isherwood type 6, IDs 2, 7 and 8 map to 1, IDs 3, 4 and 5 map to
			// 4, and any other ID, including unknown ones, falls back to type 2.
			switch (vesselType.ID)
			{
				case 1:
					return new IsherwoodShipType() { ID = 6, Name = "Liquid Tanker" };
				case 2:
				case 7:
				case 8:
					return new IsherwoodShipType() { ID = 1, Name = "Dry Bulk Cargo" };
				case 3:
				case 4:
				case 5:
					return new IsherwoodShipType() { ID = 4, Name = "RoRo Cargo Vessels" };
				case 6:
					return new IsherwoodShipType() { ID = 6, Name = "Liquid Tanker" };
				default:
					return new IsherwoodShipType() { ID = 2, Name = "Full Hold Containership" };
			}

		}

		/// <summary>
		/// Clones First Level data of the vessel
		/// </summary>
		/// <param name="vessel"></param>
		/// <returns></returns>
		public static VesselModel CloneVesselModel(Vessel vessel)
		{
			// A null source gives a null clone rather than an exception.
			if (vessel == null)
				return null;

			// Hull, type and propulsion plants are copied into new objects, but IsherwoodShipType
			// is assigned by reference, so the clone shares it with the source.
			var clone = new VesselModel()
			{
				Hull = HullFactory.CloneHull(vessel.Hull),
				ID = vessel.ID,
				IMONumber = vessel.IMONumber,
				IsherwoodShipType = vessel.IsherwoodShipType,
				Name = vessel.Name,
				TorsionmeterInstallDate = vessel.TorsionmeterInstallDate,
				Type = new VesselType()
				{
					ID = vessel.Type.ID,
					Name = vessel.Type.Name
				},
				PropulsionPlants = PropulsionPlantFactory.ClonePropulsionPlants(vessel)
			};

			return clone;
		}
	}
}
