/*
 * These private Polygon2 helpers find where a rhumb-line circle around a centre crosses a fixed
 * meridian, and where a rhumb offset from a point reaches a target distance along a latitude. Both
 * searches refine a guess with correction steps, clamp it to a band and return null when the step
 * cap runs out. ResolveIntersection makes a latitude guess on each side of the centre and refines
 * each one with SearchBoundary. It then keeps only the crossings whose bearing from the centre
 * passes the IsCounterClockwise test. The small nested classes hold state that LINQ predicates and
 * comparers use, and Cache holds shared delegate fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
	internal sealed partial class Polygon2
	{
		/// <summary>
		/// Searches along the given latitude for a longitude whose rhumb offset from first equals
		/// distance, moving longitude against the sign of the error on each pass. secondLatitude
		/// only feeds scale, which sets the step size. The result is null when the tolerance from
		/// Constants is never met within the iteration cap.
		/// </summary>
		private double? FindCrossingAngle(double firstLatitude, Length3 distance, double secondLatitude, double latitude, double initialLongitude)
		{
			var first = GeoCoordinate.Create2(firstLatitude, Constants.GetDouble(3378), (Phase2) Constants.GetInt(3386));
			var second = GeoCoordinate.Create2(secondLatitude, Constants.GetDouble(3390), (Phase2) Constants.GetInt(3398));
			var scale = second.Reverse((Phase2) Constants.GetInt(3402));
			var longitude = initialLongitude;

			for (var count = Constants.GetInt(3406); count < Constants.GetInt(3454); count += Constants.GetInt(3450))
			{
				var error = RhumbLine.ComputeOffset(GeoCoordinate.FromDegrees(latitude, longitude, (Phase2) Constants.GetInt(3410)), first) - distance;
				if (error.Abs() < new Length3(Constants.GetDouble(3414), (Length3.LengthUnit) Constants.GetInt(3422)))
				{
					return longitude;
				}

				var longitudeDelta = MathExtensions.ScaleUp(distance.GetMeters() * error.GetMeters() /
					(MathExtensions.ScaleDown(initialLongitude) * Math.Pow(scale.GetMeters(), Constants.GetDouble(3426))));
				longitude -= longitudeDelta;
				// The clamp band is two Constants multiples of initialLongitude, so no single step
				// can carry the search far from its start.
				longitude = MathExtensions.Clamp(longitude, initialLongitude * Constants.GetDouble(3434), initialLongitude * Constants.GetDouble(3442));
			}

			return null;
		}

		/// <summary>
		/// Refines the crossings of the meridian at longitude with the circle around centre that
		/// passes through first. The return code comes from Constants and depends on how many
		/// crossings pass the arc test. firstResult, and secondResult only when both pass, are
		/// written; every other exit leaves both refs as the caller passed them.
		/// </summary>
		private int ResolveIntersection(
			ref double firstResult,
			ref double secondResult,
			GeoCoordinate first,
			GeoCoordinate second,
			GeoCoordinate centre,
			double longitude,
			double offset,
			double reference,
			bool counterClockwise)
		{
			var radius = new RhumbLine(first, centre).Separation();
			var angle = centre.Longitude;
			// centreLongitude and the endpoint deltas later on all go through WrapNearReference
			// with the same reference, so delta, firstDelta and secondDelta are compared against
			// one base.
			var centreLongitude = WrapNearReference(angle.Degrees, reference);
			var ratio = radius / centre.Reverse((Phase2) Constants.GetInt(3458));
			var delta = offset - centreLongitude;
			// When the meridian offset is at or beyond the scaled radius, the circle cannot reach
			// it and no result is written.
			if (ratio <= Math.Abs(delta))
			{
				return Constants.GetInt(3462);
			}

			// The earlier check keeps ratio larger than the absolute delta. spread becomes the
			// latitude half-width used to seed the two searches on either side of the centre.
			var spread = Math.Sqrt(Math.Pow(ratio, Constants.GetDouble(3466)) - Math.Pow(delta, Constants.GetDouble(3474)));
			angle = centre.Latitude;
			var centreLatitude = angle.Degrees;
			var lower = SearchBoundary(centre, radius, longitude, centreLatitude - spread);
			var upper = SearchBoundary(centre, radius, longitude, centreLatitude + spread);
			// A failed refinement on either side abandons both, so a caller never gets one refined
			// crossing next to an unrefined one.
			if (!lower.HasValue || !upper.HasValue)
			{
				return Constants.GetInt(3482);
			}

			var lowerPoint = GeoCoordinate.FromDegrees(lower.Value, longitude, (Phase2) Constants.GetInt(3486));
			var upperPoint = GeoCoordinate.FromDegrees(upper.Value, longitude, (Phase2) Constants.GetInt(3490));
			var lowerMatches = IsCounterClockwise(centre, first, second, counterClockwise, lowerPoint);
			var upperMatches = IsCounterClockwise(centre, first, second, counterClockwise, upperPoint);

			if (lowerMatches & upperMatches)
			{
				angle = first.Latitude;
				var firstOffset = angle.Degrees - centreLatitude;
				angle = second.Latitude;
				var secondOffset = angle.Degrees - centreLatitude;
				var lowerOffset = lower.Value - centreLatitude;
				var upperOffset = upper.Value - centreLatitude;
				bool lowerFirst;

				// Checks whether first and second lie on the same side of the centre latitude. If
				// they do, the endpoint whose longitude offset is nearer the meridian's offset
				// decides which crossing is matched to first.
				if ((firstOffset > Constants.GetDouble(3494)) == (secondOffset > Constants.GetDouble(3502)))
				{
					angle = first.Longitude;
					var firstDelta = WrapNearReference(angle.Degrees, reference) - centreLongitude;
					angle = second.Longitude;
					var secondDelta = WrapNearReference(angle.Degrees, reference) - centreLongitude;
					if (Math.Abs(firstDelta - delta) < Math.Abs(secondDelta - delta))
					{
						lowerFirst = Math.Abs(firstOffset - lowerOffset) < Math.Abs(firstOffset - upperOffset);
					}
					else
					{
						lowerFirst = Math.Abs(firstOffset - upperOffset) < Math.Abs(firstOffset - lowerOffset);
					}
				}
				else
				{
					// When the endpoints are on opposite sides, the crossing nearer first's
					// latitude becomes firstResult.
					lowerFirst = Math.Abs(firstOffset - lowerOffset) < Math.Abs(firstOffset - upperOffset);
				}

				if (lowerFirst)
				{
					firstResult = lower.Value;
					secondResult = upper.Value;
				}
				else
				{
					firstResult = upper.Value;
					secondResult = lower.Value;
				}

				return Constants.GetInt(3510);
			}

			// Only one crossing lies on the arc, so only firstResult is written.
			if (lowerMatches)
			{
				firstResult = lower.Value;
				return Constants.GetInt(3514);
			}

			if (upperMatches)
			{
				firstResult = upper.Value;
				return Constants.GetInt(3518);
			}

			return Constants.GetInt(3522);
		}

		/// <summary>
		/// Walks latitude along a fixed meridian until the rhumb separation from centre equals
		/// radius. The step is the distance error scaled by radius over the Forward gap and divided
		/// by the point's Reverse length. below fixes the side of the centre the search stays on.
		/// </summary>
		private double? SearchBoundary(GeoCoordinate centre, Length3 radius, double longitude, double initialLatitude)
		{
			var angle = centre.Latitude;
			var centreLatitude = angle.Degrees;
			var centreForward = centre.Forward();
			var below = initialLatitude < centreLatitude;
			var latitude = initialLatitude;
			// The far bound mirrors the start away from the centre. For centre 10 and start 4,
			// below is true and lowerBound is 4 + (4 - 10) = -2.
			var lowerBound = below ? initialLatitude + (initialLatitude - centreLatitude) : (centreLatitude + initialLatitude) * Constants.GetDouble(3526);
			var upperBound = below ? (centreLatitude + initialLatitude) * Constants.GetDouble(3534) : initialLatitude + (initialLatitude - centreLatitude);

			for (var count = Constants.GetInt(3542); count < Constants.GetInt(3566); count += Constants.GetInt(3562))
			{
				var point = GeoCoordinate.FromDegrees(latitude, longitude, (Phase2) Constants.GetInt(3546));
				var error = new RhumbLine(point, centre).Separation() - radius;
				// A small distance error ends the search at the current latitude. Otherwise a
				// correction step is taken.
				if (error.Abs() < Length3.FromMeters(Constants.GetDouble(3550)))
				{
					return latitude;
				}

				var forwardDelta = point.Forward() - centreForward;
				var forwardDistance = forwardDelta.Abs();
				var step = radius * (error / forwardDistance) / point.Reverse((Phase2) Constants.GetInt(3558));
				// With a step that carries the sign of the error, a point that is too far out
				// moves toward the centre on either side, because below flips the direction.
				if (below)
				{
					latitude += step;
				}
				else
				{
					latitude -= step;
				}

				// Clamping keeps each step inside the band built for this side, so the search
				// cannot cross to the other crossing.
				latitude = MathExtensions.Clamp(latitude, lowerBound, upperBound);
			}

			return null;
		}

		/// <summary>
		/// side is 1 when point's bearing from origin falls in the half-open sweep from first's
		/// bearing to second's. When secondBearing is not above firstBearing, the sweep wraps past
		/// zero. For example, first 5.0, second 1.0 and point 0.5 gives side 1.
		/// </summary>
		private static bool IsCounterClockwise(GeoCoordinate origin, GeoCoordinate first, GeoCoordinate second, bool counterClockwise, GeoCoordinate point)
		{
			var firstLine = new RhumbLine(origin, first);
			var secondLine = new RhumbLine(origin, second);
			var pointLine = new RhumbLine(origin, point);

			var firstBearing = firstLine.Bearing.InRadians();
			var secondBearing = secondLine.Bearing.InRadians();
			var pointBearing = pointLine.Bearing.InRadians();

			int side;
			if (secondBearing > firstBearing)
			{
				side = pointBearing >= firstBearing ? (pointBearing < secondBearing ? 1 : 0) : Constants.GetInt(3574);
			}
			else
			{
				side = pointBearing >= firstBearing ? Constants.GetInt(3570) : (pointBearing < secondBearing ? 1 : 0);
			}

			return side == (counterClockwise ? 1 : 0);
		}

		/// <summary>
		/// Builds chords between the start vertices of successive edges. The modulo by count wraps
		/// the paired index back into the list, so the last edge pairs with an earlier one and
		/// closes the ring.
		/// </summary>
		private List<RhumbLine> PairAdjacentPoints()
		{
			var lines = new List<RhumbLine>();
			var count = edges.Count;

			for (var index = Constants.GetInt(3578); index < count; index += Constants.GetInt(3586))
			{
				var curve = edges[index];
				var start = curve.Start;
				curve = edges[(index + Constants.GetInt(3582)) % count];
				var end = curve.Start;
				lines.Add(new RhumbLine(start, end));
			}

			return lines;
		}

		/// <summary>
		/// Pairs a point with its EdgeKind for Interval. The setters are private, so both values
		/// are fixed once the constructor has run.
		/// </summary>
		public class Segment : Interval.IPointHolder
		{
			private GeoCoordinate point;
			private EdgeKind type;

			public Segment(GeoCoordinate val, EdgeKind t)
			{
				Point = val;
				Type = t;
			}

			public GeoCoordinate Point
			{
				get { return point; }
				private set { point = value; }
			}

			public EdgeKind Type
			{
				get { return type; }
				private set { type = value; }
			}
		}

		/// <summary>
		/// The static delegate fields sit beside one shared Handlers instance. Accept and Accept2
		/// ignore their curve and return a fixed answer from Constants.
		/// </summary>
		[Serializable]
		private sealed class Cache
		{
			public static Func<HexCoordinate, GeoCoordinate> geoPointSelector;
			public static Func<SmoothCurve, GeoCoordinate> vertexSelector;
			public static Func<SmoothCurve, bool> regionPredicate;
			public static Func<SmoothCurve, bool> acceptPredicate;
			public static Func<SmoothCurve, bool> acceptPredicate2;
			public static readonly Cache Handlers = new Cache();

			internal GeoCoordinate SelectGeoPoint(HexCoordinate coordinate)
			{
				return coordinate.ToGeoPoint();
			}

			internal GeoCoordinate SelectVertex(SmoothCurve curve)
			{
				return curve.Start;
			}

			internal bool HasRegions(SmoothCurve curve)
			{
				return curve.IsArc;
			}

			internal bool Accept(SmoothCurve curve)
			{
				return Constants.GetInt(12108) != 0;
			}

			internal bool Accept2(SmoothCurve curve)
			{
				return Constants.GetInt(12112) != 0;
			}
		}

		private sealed class TriangulationState
		{
			public int Count2;

			/// <summary>
			/// Indexes at or above the Constants threshold pass only when they are below Count2.
			/// Lower indexes get a fixed Constants answer.
			/// </summary>
			internal bool IsWithinRange(int index)
			{
				if (index >= Constants.GetInt(12116))
				{
					return index < Count2;
				}

				return Constants.GetInt(12120) != 0;
			}
		}

		private sealed class ContainsContext
		{
			public Interval outline;

			internal bool MatchesRegion(RhumbLine line)
			{
				return line.Overlaps(outline);
			}
		}

		private sealed class FlattenContext
		{
			public Interval outline;

			/// <summary>
			/// Orders vertices by the span length from outline.Start, which sorts them along the
			/// outline.
			/// </summary>
			internal int CompareVertices(GeoCoordinate first, GeoCoordinate second)
			{
				var distance = outline.Span(outline.Start, first).Separation();
				return distance.CompareTo(outline.Span(outline.Start, second).Separation());
			}
		}

		private sealed class EdgeFilter
		{
			public Polygon2 owner;

			/// <summary>
			/// A curve that is itself in owner.edges is also tested against itself.
			/// </summary>
			internal bool HasNeighbour(SmoothCurve curve)
			{
				var context = new NeighbourContext();
				context.curve = curve;
				return owner.edges.Any(context.IsNear);
			}
		}

		private sealed class NeighbourContext
		{
			public SmoothCurve curve;

			internal bool IsNear(SmoothCurve other)
			{
				var position = other.Start;
				// The within-distance result, taken as 0 or 1, is compared with a value from
				// Constants, and that value decides whether near or far counts as a match.
				return (position.IsWithinDistance(curve.Start, Length3.FromMeters(Constants.GetDouble(12124))) ? 1 : 0) == Constants.GetInt(12132);
			}
		}

		private struct ClipBounds
		{
			internal double Start;
			internal double End;
			internal double Scale;
			internal double Offset;
			internal double Lower;
			internal double Upper;
			internal double Step;
			internal double Limit;
			internal double Tolerance;
		}

		public enum EdgeKind
		{
			Minimum = 0,
			Maximum = 1
		}

		public enum PointLocation
		{
			FirstQuadrant = 0,
			SecondQuadrant = 1,
			ThirdQuadrant = 2,
			FourthQuadrant = 3
		}
	}
}
