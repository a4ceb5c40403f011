/*
 * Holds one leg of a route: its start and end ports, its distance and the ordered route points
 * along it. Points hands out a read-only view of the stored list, and FirstPoint and LastPoint
 * read through that view. SetPoints swaps in a new list after construction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Routing
{
	internal class Leg2
	{
		internal Leg2(RoutingPort start, RoutingPort end, double legDistance, List<RoutePoint> routePoints)
		{
			FromPort = start;
			ToPort = end;
			Distance = legDistance;
			points = routePoints;
		}

		public RoutingPort FromPort
		{
			get
			{
				return fromPort;
			}
			internal set
			{
				fromPort = value;
			}
		}

		public RoutingPort ToPort
		{
			get
			{
				return toPort;
			}
			internal set
			{
				toPort = value;
			}
		}

		public RoutePoint FirstPoint
		{
			get
			{
				// Enumerable.First throws on an empty list, and throws ArgumentNullException when
				// points is null, because Points then returns null.
				return this.Points.First<RoutePoint>();
			}
		}

		public RoutePoint LastPoint
		{
			get
			{
				return this.Points.Last<RoutePoint>();
			}
		}

		public double Distance
		{
			get
			{
				return distance;
			}
			internal set
			{
				distance = value;
			}
		}

		public IReadOnlyList<RoutePoint> Points
		{
			get
			{
				if (points == null)
				{
					return null;
				}
				// The wrapper does not copy the list, so a caller sees later changes to it but
				// cannot modify it through this view; each read builds a new wrapper.
				return new ReadOnlyCollection<RoutePoint>(points);
			}
		}

		internal void SetPoints(List<RoutePoint> routePoints)
		{
			points = routePoints;
		}

		private List<RoutePoint> points;

		private RoutingPort fromPort;

		private RoutingPort toPort;

		private double distance;
	}
}
