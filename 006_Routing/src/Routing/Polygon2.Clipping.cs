/*
 * Clips a closed ring of straight and arc edges against up to four limits, one side per pass: two
 * latitude limits (sides 0 and 1) and two longitude limits (sides 2 and 3). Each edge has an
 * out-code at the same index in a parallel list, and an edge is only re-examined on a pass whose
 * bit its code carries. Cut pieces get fresh codes from ComputeOutCode, with the side's bit
 * cleared for pieces kept inside and set for pieces on the limit. Points entering the region go
 * through AddClippedVertex, which can request a closing vertex. Each pass's output feeds the next
 * pass, and the ring collapses to an empty list once HasBoundaryEdge rejects a pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing {
	sealed partial class Polygon2 {
		/// <summary>
		/// outCodes must have one entry per edge, in the same order; edges is passed by ref because
		/// it is replaced with a new list, or with an empty one.
		/// </summary>
		void ClipPolygons(ref List<SmoothCurve> edges, List<int> outCodes, int clipMask, ClipBounds bounds) {
			if (clipMask == 0)
				return;
			// Room for two edges per input edge, since a cut edge usually becomes two pieces.
			List<SmoothCurve> clipped = new List<SmoothCurve>(2 * edges.Count);
			List<int> clippedCodes = new List<int>(2 * edges.Count);
			// Bits 1, 2, 4 and 8 select sides 0 to 3, and sides absent from clipMask are skipped.
			for (int side = 0; side < 2 * 2; side++) {
				int bit = 1 << (side & 0x1F);
				if ((clipMask & bit) == 0)
					continue;
				clipped.Clear();
				clippedCodes.Clear();
				// Set when AddClippedVertex reports that the ring needs a closing vertex after the
				// pass.
				bool closeRequired = false;
				int count = edges.Count;
				for (int index = 0; index < count; index++) {
					// The last edge pairs with the first; the next edge's start serves as this
					// edge's end point.
					int nextIndex = index == count - 1 ? 0 : index + 1;
					SmoothCurve edge = edges[index];
					int code = outCodes[index];
					if ((code & bit) == 0) {
						clipped.Add(edge);
						clippedCodes.Add(code);
						continue;
					}
					SmoothCurve nextEdge = edges[nextIndex];
					GeoCoordinate nextStart = nextEdge.Start;
					// This test is nonzero only when side 1 is the current side and the next start
					// also lies outside it, so such an edge is skipped here and never reaches the
					// upper-latitude cuts below.
					if ((code & outCodes[nextIndex] & bit & (1 << 1)) > 0)
						continue;
					GeoCoordinate start = edge.Start;
					Angle5 angle = start.Longitude;
					// Longitudes are wrapped with the tolerance before any comparison or
					// interpolation, while latitudes are used as they are.
					double longitude = WrapNearReference(angle.Degrees, bounds.Tolerance);
					angle = nextStart.Longitude;
					double nextLongitude = WrapNearReference(angle.Degrees, bounds.Tolerance);
					start = edge.Start;
					angle = start.Latitude;
					double latitude = angle.Degrees;
					angle = nextStart.Latitude;
					double nextLatitude = angle.Degrees;
					if (edge.IsArc) {
						double firstCrossing = 0.0, secondCrossing = 0.0;
						if (side < 2) {
							double limit = side == 0 ? bounds.Lower : bounds.Upper;
							double extent = side == 0 ? bounds.Step : bounds.Limit;
							// A start lying exactly on the limit does not count as kept.
							bool keepsStart = side == 0 ? (!(latitude <= limit)) == true : (!(latitude >= limit)) == true;
							int crossings = FindOffsetIntersection(out firstCrossing, out secondCrossing, edge.Start, nextStart, edge.Center, extent, limit, bounds.Tolerance, edge.IsClockwise);
							// With no crossing, the arc is copied whole if its start is kept, and
							// left out otherwise.
							if (crossings > 0) {
								GeoCoordinate entry = GeoCoordinate.FromDegrees(limit, UnwrapAngle(firstCrossing, bounds.Tolerance), Phase2.ArcEntry);
								// The start is inside, so the arc is split at the entry point and
								// its first part is flagged as inside.
								if (keepsStart) {
									clipped.Add(new SmoothCurve(edge.Center, edge.Start, entry, edge.IsClockwise));
									clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), entry) & ~bit);
									// When the count is exactly 2, only the first crossing is
									// used, and a straight piece from it to the next start carries
									// the bit.
									if (crossings == 2) {
										clipped.Add(new SmoothCurve(entry, nextStart));
										clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) | bit);
										continue;
									}
									// Otherwise a straight piece runs along the limit from entry
									// to exit, and the arc then resumes inside from exit to the
									// next start.
									GeoCoordinate exit = GeoCoordinate.FromDegrees(limit, UnwrapAngle(secondCrossing, bounds.Tolerance), Phase2.ArcExit);
									clipped.Add(new SmoothCurve(entry, exit));
									clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), exit) | bit);
									clipped.Add(new SmoothCurve(edge.Center, exit, nextStart, edge.IsClockwise));
									clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) & ~bit);
									continue;
								}
								// The start is outside, so the entry point is handed to
								// AddClippedVertex, which may ask for closing.
								if (AddClippedVertex(clipped, clippedCodes, bit, entry, bounds))
									closeRequired = true;
								if (crossings == 2) {
									clipped.Add(new SmoothCurve(edge.Center, entry, nextStart, edge.IsClockwise));
									clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) & ~bit);
									continue;
								}
								GeoCoordinate reentry = GeoCoordinate.FromDegrees(limit, UnwrapAngle(secondCrossing, bounds.Tolerance), Phase2.ArcReturn);
								clipped.Add(new SmoothCurve(edge.Center, entry, reentry, edge.IsClockwise));
								clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), reentry) & ~bit);
								clipped.Add(new SmoothCurve(reentry, nextStart));
								clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) | bit);
							}
							else if (keepsStart) {
								clipped.Add(edge);
								clippedCodes.Add(code);
							}
							continue;
						}
						// Longitudes are compared and crossed at Offset or Scale, but the new
						// points are placed at longitude End or Start.
						double wrappedLimit = side == 2 ? bounds.Offset : bounds.Scale;
						double longitudeLimit = side == 2 ? bounds.End : bounds.Start;
						bool keepsSideStart = side == 2 ? (!(longitude <= wrappedLimit)) == true : (!(longitude >= wrappedLimit)) == true;
						// Passed by ref, so both crossings start at 0.0; here they are latitudes
						// rather than longitudes.
						int sideCrossings = ResolveIntersection(ref firstCrossing, ref secondCrossing, edge.Start, nextStart, edge.Center, longitudeLimit, wrappedLimit, bounds.Tolerance, edge.IsClockwise);
						if (sideCrossings > 0) {
							GeoCoordinate sideEntry = GeoCoordinate.FromDegrees(firstCrossing, longitudeLimit, Phase2.SideArcEntry);
							if (keepsSideStart) {
								clipped.Add(new SmoothCurve(edge.Center, edge.Start, sideEntry, edge.IsClockwise));
								clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), sideEntry) & ~bit);
								if (sideCrossings == 2) {
									clipped.Add(new SmoothCurve(sideEntry, nextStart));
									clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) | bit);
									continue;
								}
								GeoCoordinate sideExit = GeoCoordinate.FromDegrees(secondCrossing, longitudeLimit, Phase2.SideArcExit);
								clipped.Add(new SmoothCurve(sideEntry, sideExit));
								clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), sideExit) | bit);
								clipped.Add(new SmoothCurve(edge.Center, sideExit, nextStart, edge.IsClockwise));
								clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) & ~bit);
								continue;
							}
							if (AddClippedVertex(clipped, clippedCodes, bit, sideEntry, bounds))
								closeRequired = true;
							if (sideCrossings == 2) {
								clipped.Add(new SmoothCurve(edge.Center, sideEntry, nextStart, edge.IsClockwise));
								clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) & ~bit);
								continue;
							}
							GeoCoordinate sideReentry = GeoCoordinate.FromDegrees(secondCrossing, longitudeLimit, Phase2.SideArcReturn);
							clipped.Add(new SmoothCurve(edge.Center, sideEntry, sideReentry, edge.IsClockwise));
							clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), sideReentry) & ~bit);
							clipped.Add(new SmoothCurve(sideReentry, nextStart));
							clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) | bit);
						}
						else if (keepsSideStart) {
							clipped.Add(edge);
							clippedCodes.Add(code);
						}
						continue;
					}
					switch (side) {
						case 0:
							// A horizontal segment cannot cross the latitude limit, so it is left
							// out of this pass's output.
							if (latitude == nextLatitude)
								continue;
							// Linear interpolation along the segment: with start (10, 20), next
							// (-10, 40) and Lower 0, the longitude is 40 + (-20)·10/20 = 30.
							double lowerLongitude = nextLongitude + (longitude - nextLongitude) * (bounds.Lower - nextLatitude) / (latitude - nextLatitude);
							GeoCoordinate lowerCut = GeoCoordinate.FromDegrees(bounds.Lower, UnwrapAngle(lowerLongitude, bounds.Tolerance), Phase2.LowerCut);
							// Start strictly above Lower: keep the part up to the cut, then flag
							// the remainder.
							if ((!(latitude <= bounds.Lower)) == true) {
								clipped.Add(new SmoothCurve(edge.Start, lowerCut));
								clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), lowerCut) & ~bit);
								clipped.Add(new SmoothCurve(lowerCut, nextStart));
								clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) | bit);
								continue;
							}
							// The start is below, so the cut becomes an entry vertex and only the
							// rest is kept.
							if (AddClippedVertex(clipped, clippedCodes, bit, lowerCut, bounds))
								closeRequired = true;
							clipped.Add(new SmoothCurve(lowerCut, nextStart));
							clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) & ~bit);
							break;
						case 1:
							if (latitude == nextLatitude)
								continue;
							double upperLongitude = nextLongitude + (longitude - nextLongitude) * (bounds.Upper - nextLatitude) / (latitude - nextLatitude);
							GeoCoordinate upperCut = GeoCoordinate.FromDegrees(bounds.Upper, UnwrapAngle(upperLongitude, bounds.Tolerance), Phase2.UpperCut);
							if ((!(latitude >= bounds.Upper)) == true) {
								clipped.Add(new SmoothCurve(edge.Start, upperCut));
								clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), upperCut) & ~bit);
								clipped.Add(new SmoothCurve(upperCut, nextStart));
								clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) | bit);
								continue;
							}
							if (AddClippedVertex(clipped, clippedCodes, bit, upperCut, bounds))
								closeRequired = true;
							clipped.Add(new SmoothCurve(upperCut, nextStart));
							clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) & ~bit);
							break;
						case 2:
							// A segment at constant longitude cannot cross the longitude limit and
							// is left out.
							if (longitude == nextLongitude)
								continue;
							// The latitude at Offset: with start (0, 10), next (20, 30) and Offset
							// 20, it is 20 + (-20)(-10)/(-20) = 10.
							GeoCoordinate offsetCut = GeoCoordinate.FromDegrees(nextLatitude + (latitude - nextLatitude) * (bounds.Offset - nextLongitude) / (longitude - nextLongitude), bounds.End, Phase2.OffsetCut);
							if ((!(longitude <= bounds.Offset)) == true) {
								clipped.Add(new SmoothCurve(edge.Start, offsetCut));
								clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), offsetCut) & ~bit);
								clipped.Add(new SmoothCurve(offsetCut, nextStart));
								clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) | bit);
								continue;
							}
							if (AddClippedVertex(clipped, clippedCodes, bit, offsetCut, bounds))
								closeRequired = true;
							clipped.Add(new SmoothCurve(offsetCut, nextStart));
							clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) & ~bit);
							break;
						case 3:
							if (longitude == nextLongitude)
								continue;
							GeoCoordinate scaleCut = GeoCoordinate.FromDegrees(nextLatitude + (latitude - nextLatitude) * (bounds.Scale - nextLongitude) / (longitude - nextLongitude), bounds.Start, Phase2.ScaleCut);
							if ((!(longitude >= bounds.Scale)) == true) {
								clipped.Add(new SmoothCurve(edge.Start, scaleCut));
								clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), scaleCut) & ~bit);
								clipped.Add(new SmoothCurve(scaleCut, nextStart));
								clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) | bit);
								continue;
							}
							if (AddClippedVertex(clipped, clippedCodes, bit, scaleCut, bounds))
								closeRequired = true;
							clipped.Add(new SmoothCurve(scaleCut, nextStart));
							clippedCodes.Add(ComputeOutCode(bounds, clipped.Last(), nextStart) & ~bit);
							break;
					}
				}
				// The closing vertex, built from the first edge's start, is added only when at
				// least three edges survived.
				if (clipped.Count >= 3) {
					if (closeRequired)
						AddClippedVertex(clipped, clippedCodes, bit, clipped.First().Start, bounds);
				}
				// If the pass leaves no edge that HasBoundaryEdge accepts, the whole ring is
				// discarded.
				if (!HasBoundaryEdge(clipped)) {
					edges = new List<SmoothCurve>();
					return;
				}
				// The lists are swapped, so the previous list becomes scratch that is cleared on
				// the next pass. The caller's original edges and outCodes lists are overwritten
				// this way if a later side runs. outCodes is not ref, so the caller never sees the
				// final codes.
				List<SmoothCurve> previousEdges = edges;
				edges = clipped;
				clipped = previousEdges;
				List<int> previousCodes = outCodes;
				outCodes = clippedCodes;
				clippedCodes = previousCodes;
			}
		}
		/// <summary>
		/// Returns true when dx3·dy2 exceeds dx2·dy3, and false for collinear points. For p1 (0,0),
		/// p2 (1,0) and p3 (0,1), the value is 0 − 1 = −1, so it returns false.
		/// </summary>
		static bool IsLeftTurn(double x1, double y1, double x2, double y2, double x3, double y3) {
			double dx2 = x2 - x1, dy2 = y2 - y1, dx3 = x3 - x1, dy3 = y3 - y1;
			return dx3 * dy2 - dx2 * dy3 > 0.0;
		}
	}
}
