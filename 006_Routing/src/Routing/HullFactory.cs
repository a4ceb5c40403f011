using System;
using System.Collections.ObjectModel;
using LORVETRO.NorreDor.Data;

namespace Routing
{
	/// <summary>
	/// The Hull Building Class.
	/// </summary>
	static class HullFactory
	{
		/// <summary>
		/// Builds a basic Hull based on the given vessel type.
		/// </summary>
		/// <param name="vesselType">The vessel Type of the hull</param>
		/// <param name="lbp">Hull Length between Perpendiculars</param>
		/// <param name="breadth">Hull Breadth</param>
		/// <param name="summerDraught">Hull Summer Draught</param>
		/// <param name="displacementVolumeAtSummerDraught">Hull displacement volume at Summer Draught</param>
		/// <param name="ballastSpFuel">Speed and fuel data for the ballast condition</param>
		/// <param name="ladenSpeedFuel">Speed and fuel data for the laden condition</param>
		/// <returns></returns>
		internal static Hull CreateHull(VesselType vesselType,  double lbp, 
			double breadth, double summerDraught, 
			double displacementVolumeAtSummerDraught, FuelSpeedParameters ballastSpFuel, FuelSpeedParameters ladenSpeedFuel)
		{
			// HydroData starts empty rather than null, so later code can add to it directly.
			var hull = new Hull()
			{
				Name = String.Empty,
				LengthBetweenPerpendiculars = lbp,
				Breadth = breadth,
				SummerDraught = summerDraught,
				DisplacementVolumeAtSummerDraught = displacementVolumeAtSummerDraught,
				HullType = BuildDefaultHullType(vesselType),
                HydroData = new Collection<HydroData>()
			};

			if (ballastSpFuel != null)
			{
				// The parameter objects passed in are mutated and attached by reference, so the
				// caller's instances now carry the hull ID.
				ballastSpFuel.Id = hull.ID;
				hull.BallastParameters = ballastSpFuel;
			}


			if (ladenSpeedFuel != null)
			{
				ladenSpeedFuel.Id = hull.ID;
				hull.LadenParameters = ladenSpeedFuel;
			}

			return hull;
		}

		/// <summary>
		/// Build Hull model from original Hull
		/// </summary>
		/// <param name="hull">The hull to clone</param>
		/// <returns></returns>
		internal static Hull CloneHull(Hull hull)
		{
			// Name, ID and HydroData contents are not copied, and a null HullType on the source
			// throws here.
			var clone = new Hull()
			{
				LengthBetweenPerpendiculars = hull.LengthBetweenPerpendiculars,
				Breadth = hull.Breadth,
				SummerDraught = hull.SummerDraught,
				DisplacementVolumeAtSummerDraught = hull.DisplacementVolumeAtSummerDraught,
				HullType = new HullType()
				{
					ID = hull.HullType.ID,
					Name = hull.HullType.Name
				},
                HydroData = new Collection<HydroData>()
			};

			// sub structures
			if (hull.BallastParameters != null)
				clone.BallastParameters  = new FuelSpeedParameters()
                {
                    Id = hull.BallastParameters.Id,
                    CalmWaterSpeed = hull.BallastParameters.CalmWaterSpeed,
                    FuelConsumptionCalmWaterSpeed = hull.BallastParameters.FuelConsumptionCalmWaterSpeed
                };

			if (hull.LadenParameters != null)
				clone.LadenParameters = new FuelSpeedParameters()
				{
					Id = hull.LadenParameters.Id,
					CalmWaterSpeed = hull.LadenParameters.CalmWaterSpeed,
					FuelConsumptionCalmWaterSpeed = hull.LadenParameters.FuelConsumptionCalmWaterSpeed
				};

			return clone;
		}

		/// <summary>
		/// Builds the default Hull Type
		/// </summary>
		/// <param name="vesselType">The vessel type used</param>
		/// <returns></returns>
		static HullType BuildDefaultHullType(VesselType vesselType)
		{
			// Every vessel type currently gets the same hull type, ID 1.
			switch (vesselType.ID)
			{
				default:
					return new HullType() { ID = 1, Name = "Hull model" };
			}
		}
	}
}
