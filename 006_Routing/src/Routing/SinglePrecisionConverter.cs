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

		protected override FloatPoint FromCoordinates(Double a, Double b)
		{
			// Narrowing to Single can lose precision or overflow to infinity for large
			// coordinates.
			return new FloatPoint((Single) a, (Single) b);
		}

		protected override(Double x, Double y) ToCoordinates
			([Flag] in FloatPoint a)
		{
			// Widening from Single to Double is exact.
			return ((Double) a.X, (Double) a.Y);
		}
	}
}
