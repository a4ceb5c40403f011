using LORVETRO.NorreDor.Data;

namespace Routing
{
	/// <summary>
	/// Propeller Building Class.
	/// </summary>
	static class PropellerFactory
	{
		/// <summary>
		/// Build Propeller model from the original propeller
		/// </summary>
		/// <param name="propeller">The propeller to clone</param>
		/// <returns></returns>
		internal static Propeller ClonePropeller(Propeller propeller)
		{
			// A null propeller Type on the source throws here.
			return new Propeller
			{
				Type = new PropellerType()
				{
					ID = propeller.Type.ID,
					Name = propeller.Type.Name
				},
				Diameter = propeller.Diameter,
				ExpandedBladeAreaRatio = propeller.ExpandedBladeAreaRatio,
				NumberOfBlades = propeller.NumberOfBlades,
				Pitch = propeller.Pitch,
				Name = propeller.Name,
				ReynoldsNumber075R = propeller.ReynoldsNumber075R
			};
		}

		/// <summary>
		/// Builds the Default propeller for the given summer draught
		/// </summary>
		internal static Propeller CreateDefaultPropeller(double summerDraught)
		{
			// For example, a draught of 10 gives a diameter of 7 and a pitch of 6.65.
			var propeller = new Propeller
			{
				Name = "Base Propeller",
				Type = new PropellerType {ID = 1, Name = "Fixed Pitch "},
				Diameter = 0.7 * summerDraught,
				ExpandedBladeAreaRatio = 0.6, // Expanded Blade Area Ratio
				NumberOfBlades = 4 // N Number of blades				
			};

			// Pitch is set after the initializer because it depends on the diameter computed
			// there.
			propeller.Pitch = 0.95 * propeller.Diameter; // pitch

			return propeller;

		}
	}
}
