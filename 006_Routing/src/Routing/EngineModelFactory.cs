using LORVETRO.NorreDor.Data;
using System.Linq;
using System;
using System.Collections.ObjectModel;

namespace Routing
{
	/// <summary>
	/// Class to build a Diesel Engine Model
	/// </summary>
	static class EngineModelFactory
	{
		/// <summary>
		/// Builds a basic Diesel Engine based on the provided hull input
		/// </summary>
		/// <param name="vesselType">The vessel model we are using</param>
		/// <param name="lbp">Hull Length between Perpendiculars</param>
		/// <param name="breadth">Hull Breadth</param>
		/// <param name="summerDraught">Hull Summer Draught</param>
		/// <param name="displacementVolumeAtSummerDraught">Hull displacement volume at Summer Draught</param>
		/// <returns></returns>
		internal static DieselEngineModel EstimateEngineModel(VesselType vesselType, double lbp, double breadth,
			double summerDraught, double displacementVolumeAtSummerDraught)
		{
			// The MCR and CSR are only set below; a type ID not covered by the switch leaves
			// constant at 0, so the power comes out as 0.
			var absorbtionPowerAtTwoThirdsCSR = new DieselEngineModel();

			double constant = 0;
			double engCSR = 0;

			switch (vesselType.ID)
			{
				case 1: // tanker
					// For lbp of 150 the constant is 2.3489 - 1.395 = 0.9539; from 200 upward it
					// is fixed at 0.32.
					constant = lbp < 200 ? 2.3489 - 0.0093 * lbp : 0.32;
					engCSR = 0.858844464974427;
					break;
				case 2: // dry bulk
					constant = 1.2;
					engCSR = 0.900172117039587;
					break;
				case 3: // container
					constant = 2 - 0.0039 * lbp;
					engCSR = 0.864217782419522;
					break;
				case 4: // ro-ro
				case 5: // a-ro-ro
					constant = (lbp < 200) ? 2.9 : 2.2;
					engCSR = 0.9;
					break;
				case 6: // chemical tanker
					if (lbp < 133)
						constant = 2.5;
					else if (lbp < 219)
						constant = 0.65;
					else
						constant = 0.4131 - 0.0006 * lbp;

					engCSR = 0.879124189334942;
					break;
				case 7: // combined carrier
					constant = (lbp < 200) ? 2 : 1.2;
					engCSR = 0.881844201271049;
					break;
				case 8: // gas carrier
					constant = 1.5;
					engCSR = 1;
					break;
			}

			absorbtionPowerAtTwoThirdsCSR.Name = "Base Engine";

			// Summer draught must be non-zero, which the dimension check ensures. For example,
			// with lbp 100, draught 10 and volume 5000, the result is 1700 + 500 = 2200.
			var volumeParam = 1.7 * lbp * summerDraught + displacementVolumeAtSummerDraught / summerDraught;
			// Power scales with lbp to the power 1.5; with the example above and a constant of
			// 1.2, this gives 1.2 * 2200 * 1000 = 2,640,000.
			absorbtionPowerAtTwoThirdsCSR.MCR = constant * volumeParam * Math.Pow(lbp, 1.5);
			absorbtionPowerAtTwoThirdsCSR.CSR = engCSR * absorbtionPowerAtTwoThirdsCSR.MCR;

			return absorbtionPowerAtTwoThirdsCSR;
		}


		/// <summary>
		/// Builds the basic Diesel Engine based on the provided vessel type and the given speeds and fuel consumptions
		/// for ballast and for Laden condition.
		/// </summary>
		/// <param name="vesselType"> The vessel type we are using.</param>
		/// <param name="ballastSpFuel">Speed and fuel data for the ballast condition</param>
		/// <param name="ladenSpeedFuel">Speed and fuel data for the laden condition</param>
		/// <returns></returns>
		internal static DieselEngineModel CreateFromFuelSpeed(VesselType vesselType, FuelSpeedParameters ballastSpFuel, FuelSpeedParameters ladenSpeedFuel)
		{
			// At least one set is required, because the consumption below falls back from laden to
			// ballast.
			if (ballastSpFuel == null && ladenSpeedFuel == null)
				throw new ArgumentException("Both Ballast or Laden parameters have not been provided");

			var absorbtionPowerAtTwoThirdsCSR = new DieselEngineModel
			{
				Name = "Diesel Engine Model"
			};

			double engCSR = 0;

			// Unknown type IDs leave engCSR at 0, which makes the MCR division below infinite.
			switch (vesselType.ID)
			{
				case 1: // tanker
					engCSR = 0.858844464974427;
					break;
				case 2: // dry bulk
					engCSR = 0.900172117039587;
					break;
				case 3: // container
					engCSR = 0.864217782419522;
					break;
				case 4: // ro-ro
				case 5: // a-ro-ro
					engCSR = 0.9;
					break;
				case 6: // chemical tanker
					engCSR = 0.876560278057446;
					break;
				case 7: // combined carrier
					engCSR = 0.881844201271049;
					break;
				case 8: // gas carrier
					engCSR = 1;
					break;
			}

			// load the ballast consumption on 75% MCR
			double consumptionOnCSR = (ladenSpeedFuel?.FuelConsumptionCalmWaterSpeed ?? ballastSpFuel.FuelConsumptionCalmWaterSpeed/0.75) * 43000000;
			// Half of the fuel energy is taken as shaft power and stored as CSR; MCR is then CSR
			// divided by the type ratio, so MCR is at least CSR whenever the ratio is 1 or less.
			double mcr = 0.5 * consumptionOnCSR;
			double engMcr = mcr/engCSR; // estimates the engine MCR


			absorbtionPowerAtTwoThirdsCSR.MCR = engMcr;
			absorbtionPowerAtTwoThirdsCSR.CSR = mcr;

			return absorbtionPowerAtTwoThirdsCSR;
		}


		/// <summary>
		/// Clones a given Diesel Engine model
		/// </summary>
		/// <param name="model">The Diesel Engine to be builded</param>
		/// <returns></returns>
		internal static DieselEngineModel CloneEngineModel(DieselEngineModel model)
		{
			// Details are copied into new objects; a null Details collection on the source throws
			// here.
			return new DieselEngineModel()
			{
				Name = model.Name,
				MCR = model.MCR,
				CSR = model.CSR,
				Description = model.Description,
				ID = model.ID,
                MinContinuousRaiting = model.MinContinuousRaiting,
				Details = new Collection<DieselEngineDetail>(model.Details.Select(q => new DieselEngineDetail()
				{
					ID = q.ID,
					Power = q.Power,
					FuelPumpIndex = q.FuelPumpIndex,
					SFOC = q.SFOC,
					TCRPM = q.TCRPM
				}).ToList())
			};
		}
	}
}
