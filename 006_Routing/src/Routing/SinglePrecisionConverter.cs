/*
 * Lets PlanarPointOps work on FloatPoint by converting between double coordinates and its Single
 * fields.
 */
using System;
using System.Runtime.InteropServices;

namespace Routing
{
	[ComVisible(false)]
	internal sealed class SinglePrecisionConverter : PlanarPointOps<FloatPoint>
	{
		// ReSharper disable once EmptyConstructor
		public SinglePrecisionConverter()
		{
			/* Do Nothing */
		}

		protected override FloatPoint FromCoordinates(Double x, Double y)
		{
			// The casts to Single lose precision, so a round trip may not give back the same
			// doubles.
			return new FloatPoint((Single) x, (Single) y);
		}

		protected override(Double x, Double y) ToCoordinates
			([Flag] in FloatPoint point)
		{
			return ((Double) point.X, (Double) point.Y);
		}
	}
}
