/*
 * Lets PlanarPointOps work on Vector2D2 by turning a pair of doubles into a point and back,
 * keeping X and Y in the same order.
 */
using System;
using System.Runtime.InteropServices;

namespace Routing
{
	[ComVisible(false)]
	internal sealed class Point2DConverter : PlanarPointOps<Vector2D2> 
	{		
		// ReSharper disable once EmptyConstructor
		public Point2DConverter()
		{
			/* Do Nothing */
		}

		/// <summary>
		/// A single shared instance, created when the class is first used.
		/// </summary>
		public static readonly Point2DConverter
			Instance = new Point2DConverter();
		protected override Vector2D2 FromCoordinates
			(Double x, Double y)
		{
			return new Vector2D2(x, y);
		}

		protected override(Double x, Double y) ToCoordinates
			([Flag] in Vector2D2 point)
		{
			return (point.X, point.Y);
		}
	}
}
