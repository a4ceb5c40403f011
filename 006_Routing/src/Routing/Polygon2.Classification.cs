/*
 * Polygon2 keeps an ordered list of SmoothCurve edges, each either a straight piece or an arc with
 * a center and turning direction, plus a LatLngRect bounds that grows as edges are added.
 * AddTriangles builds those edges from a ring of points, rounding marked corners into arcs when
 * TryTraceOutline finds a pivot. Classify counts where the edges cross the point's isometric
 * latitude, left and right of its wrapped longitude, and decides from those counts. The Overlaps
 * overloads build on Classify, the bounds and the Segments list, while Split and CollectVertices
 * test a cutting rectangle or an Interval against the same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
	internal sealed partial class Polygon2
	{

		#region Properties

		/// <summary>
		/// The selector is stored in Cache on first read so later reads reuse it; Select is
		/// deferred, so the sequence reflects edges when it is enumerated.
		/// </summary>
		public IEnumerable<GeoCoordinate> Vertices
		{
			get
			{
				if (Cache.vertexSelector == null)
					Cache.vertexSelector = Cache.Handlers.SelectVertex;
				return edges.Select(Cache.vertexSelector);
			}
		}

		public IEnumerable<SmoothCurve> Edges
		{
			get { return edges; }
		}

		public LatLngRect Bounds
		{
			get { return bounds; }
		}

		/// <summary>
		/// Uses the same cached-delegate pattern as Vertices; Any stops at the first edge that
		/// matches.
		/// </summary>
		public bool HasCurves
		{
			get
			{
				if (Cache.regionPredicate == null)
					Cache.regionPredicate = Cache.Handlers.HasRegions;
				return edges.Any(Cache.regionPredicate);
			}
		}

		/// <summary>
		/// ContainsOutline and CollectVertices both read this list instead of walking edges.
		/// </summary>
		public List<RhumbLine> Segments
		{
			get { return lazySegments.Value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// When index next is a corner, one arc from points[i] to points[after] replaces both legs,
		/// or two straight edges pass through the corner if no pivot is found; otherwise a single
		/// straight edge runs to next. Only each edge's end point is added to bounds, since its
		/// start is the previous edge's end.
		/// </summary>
		private void AddTriangles(IList<GeoCoordinate> points, IList<int> corners)
		{
			TriangulationState state = new TriangulationState();
			state.Count2 = points.Count;
			// The point count is reduced when the first and last points are near each other;
			// the loop below wraps its index back to the start for the closing edge.
			if (state.Count2 > Constants.GetInt(1542) && AreNear(points[Constants.GetInt(1546)], points[state.Count2 - Constants.GetInt(1550)], Forward))
				state.Count2 -= Constants.GetInt(1554);

			// Duplicate corner indices collapse in the set, and any index rejected by
			// state.IsWithinRange never counts as a corner.
			HashSet<int> cornerSet = new HashSet<int>(corners.Where(state.IsWithinRange));
			for (int i = Constants.GetInt(1558); i < state.Count2; i += Constants.GetInt(1586))
			{
				// A corner never starts an edge: the edge before it already reached past it to the
				// following point.
				if (cornerSet.Contains(i))
					continue;

				int next = i == state.Count2 - Constants.GetInt(1562) ? Constants.GetInt(1570) : i + Constants.GetInt(1566);
				if (cornerSet.Contains(next))
				{
					int after = next == state.Count2 - Constants.GetInt(1574) ? Constants.GetInt(1582) : next + Constants.GetInt(1578);
					GeoCoordinate start = points[i];
					GeoCoordinate corner = points[next];
					GeoCoordinate end = points[after];
					GeoCoordinate pivot;
					bool clockwise;
					// When this succeeds the corner point itself is never added to bounds, only
					// the arc's end.
					if (TryTraceOutline(out pivot, out clockwise, start, corner, end))
					{
						edges.Add(new SmoothCurve(pivot, start, end, clockwise));
						bounds = bounds.Union(new HexCoordinate(end));
					}
					else
					{
						edges.Add(new SmoothCurve(start, corner));
						bounds = bounds.Union(new HexCoordinate(corner));
						edges.Add(new SmoothCurve(corner, end));
						bounds = bounds.Union(new HexCoordinate(end));
					}
				}
				else
				{
					GeoCoordinate nextPoint = points[next];
					edges.Add(new SmoothCurve(points[i], nextPoint));
					bounds = bounds.Union(new HexCoordinate(nextPoint));
				}
			}
		}

		/// <summary>
		/// The count of pieces returned by Subtract selects the case, and each outcome is reported
		/// as a fixed code from Constants. In the two-piece case, if the first piece cannot be
		/// built, the second piece is placed in first.
		/// </summary>
		public int Split(out Polygon2 first, out Polygon2 second, LatLngRect cut)
		{
			first = new Polygon2();
			second = new Polygon2();
			LatLngRect firstPart, secondPart;
			// Subtract takes the bounds by reference, so Bounds is read only after this call.
			int parts = cut.Subtract(out firstPart, out secondPart, in bounds);
			LatLngRect own = Bounds;
			// The longitude passed to TryCreateFromLink is the center of the bounds read after
			// Subtract.
			double longitude = own.Center.Longitude;
			switch (parts)
			{
				case 0:
					return Constants.GetInt(1590);
				case 1:
					own = Bounds;
					// When the cut holds the whole bounds, first refers to this same instance
					// rather than a new polygon.
					if (cut.Contains(ref own))
					{
						first = this;
						return Constants.GetInt(1594);
					}
					if (!TryCreateFromLink(out first, firstPart, longitude))
						return Constants.GetInt(1598);
					return Constants.GetInt(1602);
				case 2:
					if (TryCreateFromLink(out first, firstPart, longitude))
					{
						if (!TryCreateFromLink(out second, secondPart, longitude))
							return Constants.GetInt(1606);
						return Constants.GetInt(1610);
					}
					if (!TryCreateFromLink(out first, secondPart, longitude))
						return Constants.GetInt(1614);
					return Constants.GetInt(1618);
				// Any other piece count from Subtract throws an ArithmeticException instead of
				// returning a code.
				default:
					throw new ArithmeticException(Messages.GetString(108));
			}
		}

		/// <summary>
		/// Rejects early on too few points, on any single leg whose longitude span reaches a limit,
		/// on a total span above MaxExtent, or on latitudes beyond plus or minus SlopeLimit; only
		/// rings passing all of these reach IsClockwise.
		/// </summary>
		public static bool IsDegenerate(List<GeoCoordinate> points)
		{
			int count = points.Count;
			if (count < Constants.GetInt(1622))
				return Constants.GetInt(1626) != 0;

			LatLngRect extent = default(LatLngRect);
			for (int i = Constants.GetInt(1630); i < count; i += Constants.GetInt(1654))
			{
				// At the lowest index the ternary substitutes count for i, so previous wraps to
				// the tail and the closing leg is measured too.
				int previous = (i > Constants.GetInt(1634) ? i : count) - Constants.GetInt(1638);
				LatLngRect leg = new LatLngRect(points[previous], points[i]);
				if (leg.LongitudeSpan.Degrees >= Constants.GetDouble(1642))
					return Constants.GetInt(1650) != 0;
				extent = extent.Union(ref leg);
			}

			if (extent.LongitudeSpan.Degrees > MaxExtent)
				return Constants.GetInt(1658) != 0;
			if (extent.NorthDegrees > SlopeLimit)
				return Constants.GetInt(1662) != 0;
			if (extent.SouthDegrees < -SlopeLimit)
				return Constants.GetInt(1666) != 0;

			double centerLon = extent.Center.Longitude;
			// The reference longitude sits at one of two offsets from the center, chosen by the
			// side of a threshold the center falls on.
			double reference = centerLon + (centerLon >= Constants.GetDouble(1670) ? Constants.GetDouble(1686) : Constants.GetDouble(1678));
			return IsClockwise(points, reference);
		}

		public bool Overlaps(GeoCoordinate point)
		{
			return (Classify(point) == (PointLocation)Constants.GetInt(1694) ? 1 : 0) == Constants.GetInt(1698);
		}

		public bool Overlaps(Interval interval)
		{
			if (!HasCurves)
				return ContainsOutline(interval);
			return ContainsRecursive(interval);
		}

		/// <summary>
		/// ContainsContext holds the interval so MatchesRegion can be handed to Any as a method
		/// group.
		/// </summary>
		private bool ContainsOutline(Interval interval)
		{
			ContainsContext context = new ContainsContext();
			context.outline = interval;
			LatLngRect own = Bounds;
			LatLngRect other = context.outline.BoundingRect;
			if (!own.Overlaps(ref other))
				return Constants.GetInt(1702) != 0;
			if (Overlaps(context.outline.Start) || Overlaps(context.outline.End))
				return Constants.GetInt(1706) != 0;
			return Segments.Any(context.MatchesRegion);
		}

		/// <summary>
		/// Pieces at or above the Origin separation are split into children; the right child is
		/// tried only when the left one fails, and recursion ends once a piece falls below Origin.
		/// </summary>
		private bool ContainsRecursive(Interval interval)
		{
			LatLngRect own = Bounds;
			LatLngRect other = interval.BoundingRect;
			if (!own.Overlaps(ref other))
				return Constants.GetInt(1710) != 0;
			if (Overlaps(interval.Start) || Overlaps(interval.End))
				return Constants.GetInt(1714) != 0;
			if (interval.Separation() >= Origin)
			{
				if (!ContainsRecursive(interval.LeftChild()))
					return ContainsRecursive(interval.RightChild());
				return Constants.GetInt(1718) != 0;
			}
			return Constants.GetInt(1722) != 0;
		}

		public PointLocation Classify(GeoCoordinate point)
		{
			// Invalid points and points outside bounds return a fixed location without scanning
			// edges.
			if (!point.IsValid || !bounds.Overlaps(new HexCoordinate(point)))
				return (PointLocation)Constants.GetInt(1726);

			double latitude = point.Latitude.Degrees;
			double mercator = point.IsometricLatitude.Degrees;
			// Wrapping near centerLongitude keeps the point and edge longitudes in one continuous
			// range, so crossings compare correctly across the antimeridian.
			double longitude = WrapNearReference(point.Longitude.Degrees, centerLongitude);
			int leftCrossings = Constants.GetInt(1730);
			int rightCrossings = Constants.GetInt(1734);

			for (int count = edges.Count, m = Constants.GetInt(1738); m < count; m += Constants.GetInt(1846))
			{
				SmoothCurve edge = edges[m];
				GeoCoordinate start = edge.Start;
				// A point within tolerance of an edge's start in latitude and in longitude gap,
				// measured the short way around, returns its own location at once.
				if (Math.Abs(latitude - start.Latitude.Degrees) < Constants.GetDouble(1742))
				{
					double gap = Math.Abs(longitude - start.Longitude.Degrees);
					if (gap > Constants.GetDouble(1750))
						gap = Constants.GetDouble(1758) - gap;
					if (gap < Constants.GetDouble(1766))
						return (PointLocation)Constants.GetInt(1774);
				}

				// Each pass tests the edge that ends at edges[m].Start, wrapping to the last edge
				// when m is at its low end.
				int previousIndex = (m > Constants.GetInt(1778) ? m : count) - Constants.GetInt(1782);
				SmoothCurve previous = edges[previousIndex];
				if (previous.IsArc)
				{
					double firstCrossing, secondCrossing;
					// An arc may cross the latitude more than once, and each crossing is counted
					// left or right of the point on its own.
					int hits = FindOffsetIntersection(out firstCrossing, out secondCrossing, previous.Start, start, previous.Center, latitude, mercator, centerLongitude, previous.IsClockwise);
					if (hits > Constants.GetInt(1786))
					{
						if (hits >= Constants.GetInt(1790))
						{
							if (firstCrossing < longitude)
								leftCrossings += Constants.GetInt(1794);
							else
								rightCrossings += Constants.GetInt(1798);
						}
						if (hits == Constants.GetInt(1802))
						{
							if (secondCrossing < longitude)
								leftCrossings += Constants.GetInt(1806);
							else
								rightCrossings += Constants.GetInt(1810);
						}
					}
				}
				else
				{
					double fromY = previous.Start.IsometricLatitude.Degrees;
					double toY = start.IsometricLatitude.Degrees;
					// The strict greater-than and less-than tests are compared separately, so an
					// endpoint lying exactly on mercator affects only one of the two flags.
					bool spansAbove = (fromY > mercator == toY > mercator ? 1 : 0) == Constants.GetInt(1814);
					bool spansBelow = (fromY < mercator == toY < mercator ? 1 : 0) == Constants.GetInt(1818);
					if (spansAbove | spansBelow)
					{
						double fromX = WrapNearReference(previous.Start.Longitude.Degrees, centerLongitude);
						double toX = WrapNearReference(start.Longitude.Degrees, centerLongitude);
						double rise = toY - fromY;
						// Comparing lhs with rhs checks which side of the line the point lies on
						// without dividing by rise; a negative rise flips that inequality, hence
						// the two branches. Straight edges are therefore linear in isometric
						// latitude and longitude.
						double lhs = (mercator - fromY) * (toX - fromX);
						double rhs = (longitude - fromX) * rise;
						if (rise >= Constants.GetDouble(1822))
						{
							if (spansAbove && lhs > rhs)
								rightCrossings += Constants.GetInt(1830);
							if (spansBelow && lhs < rhs)
								leftCrossings += Constants.GetInt(1834);
						}
						else
						{
							if (spansAbove && lhs < rhs)
								rightCrossings += Constants.GetInt(1838);
							if (spansBelow && lhs > rhs)
								leftCrossings += Constants.GetInt(1842);
						}
					}
				}
			}

			// Left and right counts, masked by constants, are compared first, and right alone
			// decides between the two remaining outcomes.
			if ((leftCrossings & Constants.GetInt(1850)) != (rightCrossings & Constants.GetInt(1854)))
				return (PointLocation)Constants.GetInt(1858);
			if ((rightCrossings & Constants.GetInt(1862)) == Constants.GetInt(1866))
				return (PointLocation)Constants.GetInt(1870);
			return (PointLocation)Constants.GetInt(1874);
		}

		public IEnumerable<GeoCoordinate> CollectVertices(Interval interval)
		{
			FlattenContext context = new FlattenContext();
			context.outline = interval;
			List<GeoCoordinate> vertices = new List<GeoCoordinate>();
			foreach (RhumbLine segment in Segments)
				vertices.AddRange(context.outline.CommonPoints(segment));

			// Intersection points from all segments are sorted by context.CompareVertices before
			// neighbours are compared.
			vertices.Sort(context.CompareVertices);
			for (int i = Constants.GetInt(1878); i < vertices.Count; i += Constants.GetInt(1890))
			{
				GeoCoordinate previous = vertices[i - Constants.GetInt(1882)];
				// After RemoveAt the list shifts down, so i is stepped back and the element that
				// moved into place is tested against the same predecessor.
				if (!previous.IsWithinDistance(vertices[i], splitAxis))
				{
					vertices.RemoveAt(i);
					i -= Constants.GetInt(1886);
				}
			}
			return vertices;
		}

		#endregion
	}
}
