using System;

namespace Routing
{
	/// <summary>
	/// Various checking methods for the Vessel builder
	/// </summary>
	static class DimensionValidator
	{
		/// <summary>
		/// Checks the hull parameters and validates the input.
		/// It throws an exception if it finds an error
		/// </summary>
		/// <param name="lbp">Hull Length between Perpendiculars</param>
		/// <param name="breadth">Hull Breadth</param>
		/// <param name="summerDraught">Hull Summer Draught</param>
		/// <param name="displacementVolumeAtSummerDraught">Hull displacement volume at Summer Draught</param>
		internal static void ValidateDimensions(double lbp, double breadth, double summerDraught, double displacementVolumeAtSummerDraught)
		{
			// Non-positive values are rejected first, so later divisions by draught cannot hit
			// zero.
			if (lbp <= 0 || breadth <= 0 || summerDraught <= 0 || displacementVolumeAtSummerDraught <= 0)
				throw new ArgumentException("There are parameters that are zero or less than zero for the hull. " +						
					"This is not acceptable for building a hull");

			// The length must be at least the breadth; equal values are allowed.
			if (lbp < breadth)
				throw new ArgumentException("The length between the perpendiculars is before the breadth");

			// The displacement volume cannot exceed the enclosing box; for example, 100 x 20 x 10
			// gives a limit of 20,000.
			if (displacementVolumeAtSummerDraught > lbp*breadth*summerDraught)
				throw new ArgumentException("The volume of displacement is greater than the volume of a box enclosing the hull." +
				                            "This is schematically incorrect.");
		}
	}
}
