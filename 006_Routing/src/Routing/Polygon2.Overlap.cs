/*
 * Extends Polygon2 with tests of the polygon against an interval and against another polygon, all
 * reading the shared edges list. ClipSegments gathers vertices along an interval, gets a flag for
 * each stretch from ComputeInsideFlags, drops vertices whose flag matches an earlier one, and
 * turns the rest into Segments. ComputeInsideFlags classifies midpoints through Classify and
 * ValidateLocation, and looks up matching edges within the axis distance. IsEquivalentTo compares
 * edge rings under a rotation. Overlaps rejects by bounds, checks crossings through ShareEdge,
 * then samples the vertices of both rings with shrinking strides.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal sealed partial class Polygon2
    {
        /// <summary>
        /// Splits an interval into segments that lie inside or outside the polygon.
        /// </summary>
        /// <param name="interval">The interval to split.</param>
        /// <returns>The segments of the interval.</returns>
        public IEnumerable<Segment> ClipSegments(Interval interval)
        {
            // Materializing the vertices into a list lets the loop below remove entries by index,
            // in step with the flag list.
            var vertices = CollectVertices(interval).ToList();

            if (!vertices.Any())
            {
                // An interval that yields no vertices produces no segments, and this return keeps
                // the indexing of vertices further down from running on an empty list.
                return Enumerable.Empty<Segment>();
            }

            var insideFlags = ComputeInsideFlags(interval, vertices);
            for (var i = Constants.GetInt(1894); i < insideFlags.Count; i += Constants.GetInt(1906))
            {
                // When a flag equals the earlier flag it is compared with, the vertex and the flag
                // at the same index are removed together so the two lists stay index-aligned.
                // Moving i back means the element that shifted into position i is checked as well.
                if (insideFlags[i - Constants.GetInt(1898)] == insideFlags[i])
                {
                    vertices.RemoveAt(i);
                    insideFlags.RemoveAt(i);
                    i -= Constants.GetInt(1902);
                }
            }

            // If any flags survive, each kept vertex becomes the start of a segment whose EdgeKind
            // is chosen from its flag; otherwise the fallback below picks one kind for the whole
            // interval.
            if (insideFlags.Any())
            {
                var segments = new List<Segment>();

                for (var i = Constants.GetInt(1910); i < insideFlags.Count; i += Constants.GetInt(1922))
                {
                    segments.Add(new Segment(vertices[i], (EdgeKind)(insideFlags[i]
                                                                         ? Constants.GetInt(1918)
                                                                         : Constants.GetInt(1914))));
                }

                // The final segment is anchored on the last vertex and takes its kind from the
                // last flag, so the last vertex is always represented.
                segments.Add(new Segment(vertices.Last(), (EdgeKind)(insideFlags.Last()
                                                                         ? Constants.GetInt(1930)
                                                                         : Constants.GetInt(1926))));
                return segments;
            }

            // With no flags left, the kind comes from whichever interval endpoint lies closer to
            // its chosen vertex. The separations to Start and to End are compared, and a tie goes
            // to End.
            var startSeparation = interval.Span(vertices[Constants.GetInt(1934)], interval.Start).Separation();
            var endSeparation = interval.Span(vertices[Constants.GetInt(1938)], interval.End).Separation();
            EdgeKind kind;
            if (startSeparation < endSeparation)
            {
                // The result of Classify is compared with a single location code: only that code
                // maps to one EdgeKind, and every other location maps to the other.
                kind = (EdgeKind)((int)Classify(interval.Start) == Constants.GetInt(1942)
                                      ? Constants.GetInt(1950)
                                      : Constants.GetInt(1946));
            }
            else
            {
                kind = (EdgeKind)((int)Classify(interval.End) == Constants.GetInt(1954)
                                      ? Constants.GetInt(1962)
                                      : Constants.GetInt(1958));
            }

            return new List<Segment>() { new Segment(vertices[Constants.GetInt(1966)], kind) };
        }

        /// <summary>
        /// For each vertex paired with an earlier one, classifies the interval midpoint between
        /// them. If ValidateLocation accepts that location, a second point is checked halfway
        /// between the earlier vertex and that midpoint, and the flag then depends on a matching
        /// polygon edge. Otherwise the flag comes straight from the location code.
        /// </summary>
        private List<bool> ComputeInsideFlags(Interval interval, List<GeoCoordinate> vertices)
        {
            var flags = new List<bool>();

            for (var i = Constants.GetInt(1970); i < vertices.Count; i += Constants.GetInt(2062))
            {
                var step = interval.MidpointOf(vertices[i - Constants.GetInt(1974)], vertices[i]);
                var location = Classify(step);
                if (ValidateLocation(location))
                {
                    var midpoint = interval.Span(vertices[i - Constants.GetInt(1978)], step).Mid();
                    // If this second check is rejected, no flag is added for this vertex.
                    if (ValidateLocation(Classify(midpoint)))
                    {
                        var found = Constants.GetInt(1982);
                        // Searches for an edge whose start and the next edge's start match the
                        // vertex pair within the axis distance, in either order, with the modulo
                        // wrapping the last edge onto the first. If no edge matches, found keeps
                        // its initial value.
                        for (var k = Constants.GetInt(1986); k < edges.Count; k += Constants.GetInt(2018))
                        {
                            var first = edges[k].Start;
                            var second = edges[(k + Constants.GetInt(1990)) % edges.Count].Start;

                            int forward;
                            if (!first.IsWithinDistance(vertices[i - Constants.GetInt(1994)], axis))
                            {
                                forward = (second.IsWithinDistance(vertices[i], axis) ? 1 : 0) == Constants.GetInt(1998) ? 1 : 0;
                            }
                            else
                            {
                                forward = Constants.GetInt(2002);
                            }

                            var backward = (first.IsWithinDistance(vertices[i], axis)
                                                ? Constants.GetInt(2014)
                                                : (second.IsWithinDistance(vertices[i - Constants.GetInt(2006)], axis) ? 1 : 0) == Constants.GetInt(2010) ? 1 : 0) != 0;

                            if (forward != 0 || backward)
                            {
                                found = k;
                                break;
                            }
                        }

                        // With no matching edge the flag is a fixed value. With a match, it
                        // depends only on whether that edge's rhumb-line bearing differs from a
                        // fixed angle.
                        if (found == Constants.GetInt(2022))
                        {
                            flags.Add(Constants.GetInt(2026) != 0);
                        }
                        else
                        {
                            var from = edges[found].Start;
                            var to = edges[(found + Constants.GetInt(2030)) % edges.Count].Start;
                            if (new RhumbLine(from, to).Bearing != Angle2.FromRadians(Constants.GetDouble(2034)))
                            {
                                flags.Add(Constants.GetInt(2042) != 0);
                            }
                            else
                            {
                                flags.Add(Constants.GetInt(2046) != 0);
                            }
                        }
                    }
                }
                else if ((int)location == Constants.GetInt(2050))
                {
                    // A location that ValidateLocation does not accept becomes a flag by
                    // comparison with one location code.
                    flags.Add(Constants.GetInt(2054) != 0);
                }
                else
                {
                    flags.Add(Constants.GetInt(2058) != 0);
                }
            }

            return flags;
        }

        /// <summary>
        /// Maps a PointLocation to a boolean by range. Values from zero up to one bound give one
        /// result, values in a second range give another, and anything else throws with a formatted
        /// message. The second range is tested as value minus its start, so its upper bound is that
        /// start plus the width constant.
        /// </summary>
        public static bool ValidateLocation(PointLocation location)
        {
            var value = (int)location;
            if (value >= 0 && value <= Constants.GetInt(2066))
            {
                return Constants.GetInt(2082) != 0;
            }

            if (value >= Constants.GetInt(2070) && value - Constants.GetInt(2070) <= Constants.GetInt(2074))
            {
                return Constants.GetInt(2078) != 0;
            }

            throw new Exception(string.Format(Messages.Get(221), location));
        }

        /// <summary>
        /// Checks whether another polygon has the same edges within a tolerance.
        /// </summary>
        /// <param name="other">The polygon to compare with.</param>
        /// <param name="tolerance">The allowed distance between matching points.</param>
        /// <returns>True if the polygons are equivalent.</returns>
        public bool IsEquivalentTo(Polygon2 other, Length3 tolerance)
        {
            var ownEdges = edges;
            var otherEdges = other.edges;
            // Rings with different edge counts end the comparison at once.
            if (otherEdges.Count != ownEdges.Count)
            {
                return Constants.GetInt(2086) != 0;
            }

            // Tries rotation offsets i: other's edges are matched against own edges shifted by i
            // with modulo wrap, so the same ring started at a different vertex can still compare
            // equal.
            for (int count = ownEdges.Count, i = Constants.GetInt(2090); i < count; i += Constants.GetInt(2114))
            {
                var start = otherEdges[i].Start;
                // The first offset for which this IsWithinDistance check is false triggers a full
                // comparison and a return, so later offsets are never tried. If no offset triggers
                // it, the final return applies.
                if (!start.IsWithinDistance(ownEdges[Constants.GetInt(2094)].Start, tolerance))
                {
                    for (var k = Constants.GetInt(2098); k < count; k += Constants.GetInt(2106))
                    {
                        if (!ownEdges[k].IsSameAs(otherEdges[(i + k) % count], tolerance))
                        {
                            return Constants.GetInt(2102) != 0;
                        }
                    }

                    return Constants.GetInt(2110) != 0;
                }
            }

            return Constants.GetInt(2118) != 0;
        }

        /// <summary>
        /// Checks whether this polygon overlaps another polygon.
        /// </summary>
        /// <param name="other">The polygon to check against.</param>
        /// <returns>True if the polygons overlap.</returns>
        public bool Overlaps(Polygon2 other)
        {
            // When both polygons have a given width, or both have a given latitude size, the
            // result is decided before any edge work.
            if ((Bounds.Width == Constants.GetDouble(2122) && other.Bounds.Width == Constants.GetDouble(2130)) ||
                (Bounds.LatitudeSize == Constants.GetDouble(2138) && other.Bounds.LatitudeSize == Constants.GetDouble(2146)))
            {
                return Constants.GetInt(2154) != 0;
            }

            var ownBounds = Bounds;
            var otherBounds = other.Bounds;
            // Disjoint bounding boxes decide the result without touching edges.
            if (!ownBounds.Intersects2(in otherBounds))
            {
                return Constants.GetInt(2158) != 0;
            }

            // ShareEdge looks for crossings between edges of the two rings.
            if (ShareEdge(this, other))
            {
                return Constants.GetInt(2162) != 0;
            }

            var first = this;
            var second = other;
            var firstCount = first.edges.Count;
            var secondCount = second.edges.Count;
            // Each stride starts from a fraction of the edge count. After each full pass the
            // stride shrinks, so later passes sample vertices more finely.
            var firstStride = firstCount / Constants.GetInt(2166) + Constants.GetInt(2170);
            var secondStride = secondCount / Constants.GetInt(2174) + Constants.GetInt(2178);
            // Cache.Handlers.Accept and Accept2 set each edge's starting visited flag, and the
            // visited lists keep any vertex from being classified twice.
            var firstVisited = first.edges.Select(Cache.Handlers.Accept).ToList();
            var secondVisited = second.edges.Select(Cache.Handlers.Accept2).ToList();
            var firstInside = Constants.GetInt(2182) != 0;
            var secondInside = Constants.GetInt(2186) != 0;
            var firstIndex = Constants.GetInt(2190);
            var secondIndex = Constants.GetInt(2194);

            while (true)
            {
                if (firstStride != 0 && !firstVisited[firstIndex])
                {
                    // A vertex of the first ring is classified against the second polygon. One
                    // location code decides the result at once. Another marks firstInside, unless
                    // the second ring has already reported that state, in which case the method
                    // returns.
                    var location = second.Classify(first.edges[firstIndex].Start);
                    if ((int)location == Constants.GetInt(2198))
                    {
                        return Constants.GetInt(2206) != 0;
                    }

                    if ((int)location == Constants.GetInt(2202))
                    {
                        if (secondInside)
                        {
                            return Constants.GetInt(2210) != 0;
                        }

                        firstInside = Constants.GetInt(2214) != 0;
                    }

                    firstVisited[firstIndex] = Constants.GetInt(2218) != 0;
                }

                if (secondStride != 0 && !secondVisited[secondIndex])
                {
                    // This mirrors the step above for the second ring. Together, firstInside and
                    // secondInside end the search once both rings report that state.
                    var location = first.Classify(second.edges[secondIndex].Start);
                    if ((int)location == Constants.GetInt(2222))
                    {
                        return Constants.GetInt(2230) != 0;
                    }

                    if ((int)location == Constants.GetInt(2226))
                    {
                        if (firstInside)
                        {
                            return Constants.GetInt(2234) != 0;
                        }

                        secondInside = Constants.GetInt(2238) != 0;
                    }

                    secondVisited[secondIndex] = Constants.GetInt(2242) != 0;
                }

                firstIndex += firstStride;
                if (firstIndex >= firstCount)
                {
                    // Wrapping subtracts the ring size and adds part of the stride, so the next
                    // pass starts at an offset between the earlier samples.
                    firstIndex += firstStride / Constants.GetInt(2246) - firstCount;
                    firstStride = (firstStride + Constants.GetInt(2250)) / Constants.GetInt(2254);
                    // The loop ends only when both strides are zero; a ring whose stride has
                    // reached zero is skipped by the checks above.
                    if (secondStride == 0 && firstStride == 0)
                    {
                        break;
                    }
                }

                secondIndex += secondStride;
                if (secondIndex >= secondCount)
                {
                    secondIndex += secondStride / Constants.GetInt(2258) - secondCount;
                    secondStride = (secondStride + Constants.GetInt(2262)) / Constants.GetInt(2266);
                    if (secondStride == 0 && firstStride == 0)
                    {
                        break;
                    }
                }
            }

            return Constants.GetInt(2270) != 0;
        }

        private bool ShareEdge(Polygon2 first, Polygon2 second)
        {
            var tolerance = Length3.FromMeters(Constants.GetDouble(2274));
            // BlockCursor pairs edges of both rings, starting from their first edges, and Next
            // returns null when the pairs run out. First() throws on an empty edge list, so both
            // polygons need at least one edge.
            var cursor = new BlockCursor(first.edges, first.edges.First().Start, second.edges, second.edges.First().Start);

            for (var segment = cursor.Next(); segment != null; segment = cursor.Next())
            {
                // Each pair is given as a curve plus its end point, and DoCurvesIntersect tests
                // the two for a crossing before the endpoint check.
                if (SmoothCurve.DoCurvesIntersect(segment.FirstCurve, segment.FirstEnd, segment.SecondCurve, segment.SecondEnd))
                {
                    // A crossing counts only when all four endpoint pairings lie beyond the
                    // tolerance (IsWithinDistance is true then), so edges that meet at a shared
                    // vertex, such as a side both polygons share end to end, do not count.
                    if (segment.FirstCurve.Start.IsWithinDistance(segment.SecondCurve.Start, tolerance) &&
                        segment.FirstEnd.IsWithinDistance(segment.SecondCurve.Start, tolerance) &&
                        segment.FirstCurve.Start.IsWithinDistance(segment.SecondEnd, tolerance) &&
                        segment.FirstEnd.IsWithinDistance(segment.SecondEnd, tolerance))
                    {
                        return Constants.GetInt(2282) != 0;
                    }
                }
            }

            return Constants.GetInt(2286) != 0;
        }

        private bool ContainsAnyVertex(Polygon2 first, Polygon2 second)
        {
            var filter = new EdgeFilter();
            filter.owner = second;
            // EdgeFilter carries the second polygon as owner, and HasNeighbour is applied to the
            // first polygon's edges; Any stops at the first edge that passes.
            return first.edges.Any(filter.HasNeighbour);
        }
    }
}
