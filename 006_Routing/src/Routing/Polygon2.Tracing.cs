/*
 * Traces and clips outlines for a partial Polygon2. TryTraceOutline repeatedly calls
 * TryIntersectEdges, which intersects lines drawn perpendicular to two edges of a triangle in a
 * flat degree plane around a reference point. Between passes it compares the rhumb-line distances
 * from that intersection to the three original points and moves the working points by each point's
 * deviation from the mean distance. TryCreateFromLink clips the polygon's edges against a
 * rectangle. It builds a ClipBounds, gives each edge an out code, merges neighbouring edges that
 * share outside bits, and then clips and unwraps the kept edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
	internal sealed partial class Polygon2
	{
		private bool TryTraceOutline(out GeoCoordinate result, out bool leftTurn, GeoCoordinate first, GeoCoordinate second, GeoCoordinate third)
		{
			// The out parameter gets its default before any early return, so every exit leaves it
			// assigned.
			leftTurn = (Constants.GetInt(2290) != 0);
			GeoCoordinate vertexA = first;
			GeoCoordinate vertexB = second;
			GeoCoordinate vertexC = third;
			// The union of the three pairwise rectangles bounds the triangle. Its centre becomes
			// the origin of the local plane, so the later coordinate differences stay small.
			LatLngRect bounds = new LatLngRect(new HexCoordinate(vertexA), new HexCoordinate(vertexB));
			LatLngRect other = new LatLngRect(new HexCoordinate(vertexB), new HexCoordinate(vertexC));
			bounds = bounds.Union(ref other);
			other = new LatLngRect(new HexCoordinate(vertexC), new HexCoordinate(vertexA));
			bounds = bounds.Union(ref other);
			HexCoordinate center = bounds.Center;
			GeoCoordinate centerPoint = center.ToGeoPoint();
			Angle5 angle = centerPoint.Longitude;
			double referenceLongitude = angle.Degrees;
			center = bounds.Center;
			centerPoint = center.ToGeoPoint();
			angle = centerPoint.Latitude;
			double referenceLatitude = angle.Degrees;
			GeoCoordinate pointA = first;
			GeoCoordinate pointB = second;
			GeoCoordinate pointC = third;
			// The start, limit and step of this loop are all constants, so the number of
			// refinement passes is fixed.
			for (int i = Constants.GetInt(2294); i < Constants.GetInt(2358); i += Constants.GetInt(2354))
			{
				if (!TryIntersectEdges(out result, ref leftTurn, pointA, pointB, pointC, referenceLongitude, referenceLatitude))
				{
					return Constants.GetInt(2298) != 0;
				}
				// Distances are always measured to the original first, second and third points,
				// while only the working points A, B and C move.
				RhumbLine lineA = new RhumbLine(result, first);
				RhumbLine lineB = new RhumbLine(result, second);
				RhumbLine lineC = new RhumbLine(result, third);
				Length3 meanDistance = (lineA.Distance() + lineB.Distance() + lineC.Distance()) / Constants.GetDouble(2302);
				// A mean distance below epsilon means the three points nearly coincide with the
				// result, which ends the trace at once.
				if (meanDistance < epsilon)
				{
					return Constants.GetInt(2310) != 0;
				}
				Length3 deltaA = lineA.Distance() - meanDistance;
				Length3 deltaB = lineB.Distance() - meanDistance;
				Length3 deltaC = lineC.Distance() - meanDistance;
				// The summed absolute deviation is checked against a tolerance chosen by pass
				// index. Passes below the first threshold use one value, passes below the second
				// use another, and later passes use a third.
				if (deltaA.Abs() + deltaB.Abs() + deltaC.Abs() > new Length3(i < Constants.GetInt(2314) ? Constants.GetDouble(2338) : ((i < Constants.GetInt(2318)) ? Constants.GetDouble(2330) : Constants.GetDouble(2322)), (Length3.LengthUnit)Constants.GetInt(2346)))
				{
					return Constants.GetInt(2350) != 0;
				}
				// Each working point moves along the bearing from the result to its original
				// point, by that point's signed deviation from the mean.
				pointA = new RhumbLine(pointA, lineA.Bearing, deltaA).End;
				pointB = new RhumbLine(pointB, lineB.Bearing, deltaB).End;
				pointC = new RhumbLine(pointC, lineC.Bearing, deltaC).End;
			}
			// This is reached only when every pass finished without an early return, and it
			// replaces the result with a fixed coordinate.
			result = GeoCoordinate.Create2(Constants.GetDouble(2362), Constants.GetDouble(2370), (Phase2)Constants.GetInt(2378));
			return Constants.GetInt(2382) != 0;
		}

		private static bool TryIntersectEdges(out GeoCoordinate result, ref bool leftTurn, GeoCoordinate first, GeoCoordinate second, GeoCoordinate third, double referenceLongitude, double referenceLatitude)
		{
			// The result is preset so that the degenerate branches that return without setting it
			// still leave a defined value.
			result = GeoCoordinate.Create2(Constants.GetDouble(2386), Constants.GetDouble(2394), (Phase2)Constants.GetInt(2402));
			RhumbLine firstEdge = new RhumbLine(first, second);
			// This point lies along the first edge's course at a constant fraction of the edge's
			// length. The second edge's point is built the same way.
			GeoCoordinate firstMidpoint = new RhumbLine(firstEdge.Start, firstEdge.Course, firstEdge.Distance() * Constants.GetDouble(2406)).End;
			RhumbLine secondEdge = new RhumbLine(second, third);
			GeoCoordinate secondMidpoint = new RhumbLine(secondEdge.Start, secondEdge.Course, secondEdge.Distance() * Constants.GetDouble(2414)).End;
			Angle5 angle = first.Longitude;
			// Longitudes are wrapped near the reference before subtraction, so points on either
			// side of the antimeridian get nearby x values.
			double firstX = WrapNearReference(angle.Degrees, referenceLongitude) - referenceLongitude;
			angle = first.Latitude;
			double firstY = angle.Degrees - referenceLatitude;
			angle = second.Longitude;
			double secondX = WrapNearReference(angle.Degrees, referenceLongitude) - referenceLongitude;
			angle = second.Latitude;
			double secondY = angle.Degrees - referenceLatitude;
			angle = third.Longitude;
			double thirdX = WrapNearReference(angle.Degrees, referenceLongitude) - referenceLongitude;
			angle = third.Latitude;
			double thirdY = angle.Degrees - referenceLatitude;
			angle = firstMidpoint.Longitude;
			double firstMidX = WrapNearReference(angle.Degrees, referenceLongitude) - referenceLongitude;
			angle = firstMidpoint.Latitude;
			double firstMidY = angle.Degrees - referenceLatitude;
			angle = secondMidpoint.Longitude;
			double secondMidX = WrapNearReference(angle.Degrees, referenceLongitude) - referenceLongitude;
			angle = secondMidpoint.Latitude;
			double secondMidY = angle.Degrees - referenceLatitude;
			// This is the cross product of the edge vectors taken from the second point. For
			// (0,0),(1,0),(0,1) it is (−1)(1)−(−1)(0) = −1. For the collinear points
			// (0,0),(1,0),(2,0) it is 0 and the degenerate branch runs.
			double determinant = (firstX - secondX) * (thirdY - secondY) - (thirdX - secondX) * (firstY - secondY);
			if (Math.Abs(determinant) < Constants.GetDouble(2422))
			{
				// For a near-collinear triangle, edges longer than Forward are rejected. If only
				// one edge is too long, the point on the other edge is used. If neither is too
				// long, the first-to-third span decides.
				if (firstEdge.Distance() > Forward && secondEdge.Distance() > Forward)
				{
					return Constants.GetInt(2430) != 0;
				}
				if (firstEdge.Distance() > Forward)
				{
					result = secondMidpoint;
					return Constants.GetInt(2434) != 0;
				}
				if (secondEdge.Distance() > Forward)
				{
					result = firstMidpoint;
					return Constants.GetInt(2438) != 0;
				}
				if (new RhumbLine(first, third).Distance() > Forward)
				{
					result = firstMidpoint;
					return Constants.GetInt(2442) != 0;
				}
				return Constants.GetInt(2446) != 0;
			}
			else
			{
				// This x is where the line through firstMid perpendicular to the first edge meets
				// the line through secondMid perpendicular to the second edge, solved with the
				// determinant as divisor.
				double x = ((firstX - secondX) * (thirdY - secondY) * firstMidX - (secondX - thirdX) * (secondY - firstY) * secondMidX + (secondMidY - firstMidY) * (secondY - firstY) * (thirdY - secondY)) / determinant;
				double y;
				// y is taken from whichever perpendicular line has the larger y span in its edge,
				// which avoids dividing by a y difference near zero.
				if (Math.Abs(secondY - firstY) > Math.Abs(thirdY - secondY))
				{
					y = (firstX - secondX) / (secondY - firstY) * (x - firstMidX) + firstMidY;
				}
				else
				{
					y = (secondX - thirdX) / (thirdY - secondY) * (x - secondMidX) + secondMidY;
				}
				// Intersections too far from the reference in either axis are rejected, as happens
				// with nearly parallel edges.
				if (Math.Abs(x) > Constants.GetDouble(2450) || Math.Abs(y) > Constants.GetDouble(2458))
				{
					return Constants.GetInt(2466) != 0;
				}
				// The offsets are converted back to absolute degrees, and the longitude is passed
				// through UnwrapAngle around the reference.
				result = GeoCoordinate.Create2(y + referenceLatitude, UnwrapAngle(x + referenceLongitude, referenceLongitude), (Phase2)Constants.GetInt(2470));
				leftTurn = IsLeftTurn(firstX, firstY, secondX, secondY, thirdX, thirdY);
				return Constants.GetInt(2474) != 0;
			}
		}

		private bool TryCreateFromLink(out Polygon2 result, LatLngRect rect, double referenceLongitude)
		{
			// The result defaults to a new empty polygon, so an early return never hands back an
			// unset value.
			result = new Polygon2();
			LatLngRect bounds = Bounds;
			if (!rect.Overlaps(ref bounds))
			{
				return Constants.GetInt(2478) != 0;
			}
			Polygon2.ClipBounds options = default(Polygon2.ClipBounds);
			// Rectangle limits are converted from stored units to degrees. The Scale and Offset
			// fields receive the west and east longitudes wrapped near the reference.
			options.Start = (double)rect.West / CoordinateConverter.UnitsPerDegree;
			options.End = (double)rect.East / CoordinateConverter.UnitsPerDegree;
			options.Scale = WrapNearReference(options.Start, referenceLongitude);
			options.Offset = WrapNearReference(options.End, referenceLongitude);
			options.Step = (double)rect.South / CoordinateConverter.UnitsPerDegree;
			options.Limit = (double)rect.North / CoordinateConverter.UnitsPerDegree;
			HexCoordinate corner = rect.SouthWest;
			GeoCoordinate cornerPoint = corner.ToGeoPoint();
			// Lower and Upper hold the isometric latitudes of the south-west and north-east
			// corners.
			Angle5 angle = cornerPoint.IsometricLatitude;
			options.Lower = angle.Degrees;
			corner = rect.NorthEast;
			cornerPoint = corner.ToGeoPoint();
			angle = cornerPoint.IsometricLatitude;
			options.Upper = angle.Degrees;
			options.Tolerance = referenceLongitude;
			int count = this.edges.Count;
			List<SmoothCurve> kept = new List<SmoothCurve>();
			List<int> outCodes = new List<int>();
			for (int i = Constants.GetInt(2482); i < count; i += Constants.GetInt(2526))
			{
				int index = (i == count - Constants.GetInt(2486)) ? Constants.GetInt(2494) : (i + Constants.GetInt(2490));
				SmoothCurve edge = this.edges[i];
				SmoothCurve next = this.edges[index];
				GeoCoordinate nextStart = next.Start;
				// Each edge's out code is computed against the clip bounds, with the next edge's
				// start serving as the edge's end point.
				int code = ComputeOutCode(options, edge, nextStart);
				if (kept.Count > Constants.GetInt(2498))
				{
					// When this code shares masked outside bits with the last kept code and the
					// last kept edge starts within a small angular separation of this edge's end,
					// the edge is dropped. Only the last kept code is recomputed against the new
					// end.
					if ((code & outCodes.Last<int>() & Constants.GetInt(2502)) != 0)
					{
						next = kept.Last<SmoothCurve>();
						if (AngularSeparation(next.Start, nextStart, referenceLongitude) < Constants.GetDouble(2506))
						{
							outCodes[outCodes.Count - Constants.GetInt(2514)] = ComputeOutCode(options, kept.Last<SmoothCurve>(), nextStart);
							continue;
						}
					}
				}
				// An edge whose code has the masked bits set is replaced by a plain SmoothCurve
				// from its start to the next start.
				if ((code & Constants.GetInt(2518)) > Constants.GetInt(2522))
				{
					kept.Add(new SmoothCurve(edge.Start, nextStart));
					outCodes.Add(ComputeOutCode(options, kept.Last<SmoothCurve>(), nextStart));
				}
				else
				{
					kept.Add(edge);
					outCodes.Add(code);
				}
			}
			// This repeats the merge across the ring's seam. The last kept edge moves into the
			// first slot, its code is recomputed, and the tail entries are removed from both
			// lists.
			if (kept.Count > Constants.GetInt(2530) && (outCodes.First<int>() & outCodes.Last<int>() & Constants.GetInt(2534)) != 0)
			{
				SmoothCurve curve = kept.Last<SmoothCurve>();
				GeoCoordinate lastStart = curve.Start;
				curve = kept[Constants.GetInt(2538)];
				if (AngularSeparation(lastStart, curve.Start, referenceLongitude) < Constants.GetDouble(2542))
				{
					kept[Constants.GetInt(2550)] = kept.Last<SmoothCurve>();
					List<int> codes = outCodes;
					int index2 = Constants.GetInt(2554);
					Polygon2.ClipBounds options2 = options;
					SmoothCurve firstCurve = kept.First<SmoothCurve>();
					curve = kept[Constants.GetInt(2558)];
					codes[index2] = ComputeOutCode(options2, firstCurve, curve.Start);
					kept.RemoveAt(kept.Count - Constants.GetInt(2562));
					outCodes.RemoveAt(outCodes.Count - Constants.GetInt(2566));
				}
			}
			if (!HasBoundaryEdge(kept))
			{
				return Constants.GetInt(2570) != 0;
			}
			int anyCode = Constants.GetInt(2574);
			int allCode = Constants.GetInt(2578);
			int keptCount = kept.Count;
			// anyCode collects every side crossed by any edge, and allCode keeps only the sides
			// shared by all edges. A masked bit common to all edges places the whole polygon
			// outside on one side.
			for (int i = Constants.GetInt(2582); i < keptCount; i += Constants.GetInt(2586))
			{
				anyCode |= outCodes[i];
				allCode &= outCodes[i];
			}
			if ((allCode & Constants.GetInt(2590)) > Constants.GetInt(2594))
			{
				return Constants.GetInt(2598) != 0;
			}
			if (anyCode == 0)
			{
				// With no outside bits at all, the polygon itself is returned, not a clipped copy.
				result = this;
				return Constants.GetInt(2602) != 0;
			}
			// ClipPolygons replaces the kept list through ref, so the boundary check that follows
			// sees the clipped edges.
			ClipPolygons(ref kept, outCodes, anyCode, options);
			if (!HasBoundaryEdge(kept))
			{
				return Constants.GetInt(2606) != 0;
			}
			// The unwrap reference is shifted by a constant, subtracted for references above a
			// threshold and added otherwise.
			result = Unwrap(kept, (referenceLongitude > Constants.GetDouble(2610)) ? (referenceLongitude - Constants.GetDouble(2626)) : (referenceLongitude + Constants.GetDouble(2618)));
			return Constants.GetInt(2634) != 0;
		}
	}
}
