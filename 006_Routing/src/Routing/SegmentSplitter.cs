/*
 * Halves the path between two points at the GeodesicLine midpoint while that midpoint lies farther
 * than the tolerance from the GreatCircleArc midpoint, and returns the points in order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
	internal class SegmentSplitter
	{
		private static void Split(
				List<GeoPoint> points,
				GeoPoint from,
				GeoPoint to,
				Length2 tolerance
			)
		{
			var line = new GeodesicLine(
				from.ToCoordinate3(),
				to.ToCoordinate3()
			);

			var arc = new GreatCircleArc(
				from.ToCoordinate3(),
				to.ToCoordinate3()
			);

			if (Length2.IsGreaterThan
			    (
				    new GeodesicLine(
					    line.Midpoint(),
					    arc.Midpoint()
				    ).GetLength()
				    ,
				    tolerance)
			   )
			{
				var middle = new GeoPoint(line.Midpoint());
				Split(points, from, middle, tolerance);
				Split(points, middle, to, tolerance);
			}
			else
			{
				// Only the end point is added here; SimplifyPath adds from, and left halves
				// recurse first, so the points stay ordered without duplicates.
				points.Add(to);
			}
		}

		public static List<GeoPoint>
		SimplifyPath(
				GeoPoint from,
				GeoPoint to,
				Length2 tolerance
			)
		{
			var points = new List<GeoPoint> { from };
			Split(points, from, to, tolerance);
			return points;
		}
	}
}
