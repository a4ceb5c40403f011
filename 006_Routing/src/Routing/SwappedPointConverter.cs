/*
 * Lets PlanarPointOps work on HexCoordinate by building it with its own factory and reading it
 * back through its longitude and latitude.
 */
using System;
using System.Runtime.InteropServices;

namespace Routing
{
	[ComVisible(false)]
	internal sealed class SwappedPointConverter : PlanarPointOps<HexCoordinate> 
	{		
		// ReSharper disable once EmptyConstructor
		public SwappedPointConverter()
		{
			/* Do Nothing */
		}

		public static readonly SwappedPointConverter
		Instance = new SwappedPointConverter();
		protected override HexCoordinate FromCoordinates
			(Double x, Double y)
		{
			// The arguments go in as (y, x). ToCoordinates returns (Longitude, Latitude), so both
			// must agree for a round trip to hold.
			return HexCoordinate.FromCoordinates(y, x);
		}

		protected override(Double x, Double y) ToCoordinates
			([Flag] in HexCoordinate point)
		{
			return (point.Longitude, point.Latitude);
		}
	}
}
