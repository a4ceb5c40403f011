/*
 * Builds a closed polygon around a rhumb-line route, with its sides placed at a distance derived
 * from the requested width. BuildPath chooses the line to cover and places a candidate at each
 * end: a point on the line plus two side points. subdivide then recursively inserts candidates
 * between the two ends, appending to a shared list so the list stays ordered from start to end.
 * The ring runs along one side in route order, optionally arcs around the end, returns along the
 * other side in reverse, and optionally arcs around the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal static class RouteBuilder2
    {
        /// <summary>
        /// Number of bearing increments used by arcAround. It also divides the arc step angle and
        /// sizes the point list capacity in BuildPath.
        /// </summary>
        private static readonly int arcSteps = Constants.GetInt(300);

        public static Polygon2 BuildPath(RhumbLine route, Length3 width, Visibility2 visibility)
        {
            // Distance from the line at which side points are placed. It is also the length by
            // which the route is extended below.
            Length3 offset = width / Constants.GetDouble(0);
            RhumbLine core;
            // For this visibility value, the covered line is the route lengthened at both ends by
            // offset. 'before' is projected from the start on the incremented initial bearing, and
            // 'after' continues past the end on the final bearing.
            if ((int)visibility == Constants.GetInt(8))
            {
                GeoCoordinate start = route.Start;
                Angle2 bearing = route.InitialBearing;
                GeoCoordinate before = new RhumbLine(start, bearing.Increment(), offset).End;
                GeoCoordinate after = new RhumbLine(route.End, route.FinalBearing, offset).End;
                core = new RhumbLine(before, after);
                Length3 coreLength = core.Distance();
                // When the lengthened line's distance matches this configured value, no corridor
                // is traced and a rectangle around the start, sized by offset, is returned
                // instead.
                if (coreLength.GetMeters() == Constants.GetDouble(12))
                {
                    return Polygon2.FromBounds(new LatLngRect(new HexCoordinate(route.Start), offset));
                }
            }
            else
            {
                core = route;
            }
            List<Candidate> solutions = new List<Candidate>();
            // The end candidate is only tried after the start candidate succeeds. If either fails,
            // the count check below decides the result from whatever solutions holds.
            Candidate firstSolution = findReversedCandidate(core, offset);
            Candidate nextSolution;
            if (firstSolution.Second.IsValid)
            {
                solutions.Add(firstSolution);
                nextSolution = findCandidate(core, offset);
                if (nextSolution.Second.IsValid)
                {
                    // subdivide appends the intermediate candidates and then nextSolution, so the
                    // list runs start, middles, end.
                    subdivide(solutions, nextSolution, offset);
                }
            }

            // Too few candidates to outline an area yield an empty polygon.
            if (solutions.Count < Constants.GetInt(20))
            {
                return new Polygon2(new List<GeoCoordinate>());
            }
            List<GeoCoordinate> steps = new List<GeoCoordinate>(solutions.Count * Constants.GetInt(24) + ((int)visibility == Constants.GetInt(28) ? arcSteps * Constants.GetInt(36) : Constants.GetInt(32)));
            steps.AddRange(solutions.Select(s => s.Second));
            if ((int)visibility == Constants.GetInt(40))
            {
                steps.AddRange(arcAround(solutions.Last().Second, core.End));
            }

            // The second side is walked backwards so the ring heads back toward the start along
            // the opposite side.
            steps.AddRange(solutions.Select(s => s.Third).Reverse());
            if ((int)visibility == Constants.GetInt(44))
            {
                steps.AddRange(arcAround(solutions.First().Third, core.Start));
            }

            return new Polygon2(steps);
        }

        /// <summary>
        /// Yields points on a circle around center whose radius is the distance from center to
        /// from. The bearing is advanced before each point, so from itself is never yielded. The
        /// sequence is lazy and is produced as AddRange consumes it.
        /// </summary>
        private static IEnumerable<GeoCoordinate> arcAround(GeoCoordinate from, GeoCoordinate center)
        {
            RhumbLine radius = new RhumbLine(center, from);
            Length3 distance = radius.Distance();
            Angle2 bearing = radius.InitialBearing;
            Angle2 step = new Angle2(Constants.GetDouble(11840) / arcSteps, (Phase2)Constants.GetInt(11848));
            for (int k = Constants.GetInt(11852); k < arcSteps; k += Constants.GetInt(11868))
            {
                bearing = Angle2.Add(bearing, step);
                yield return new RhumbLine(center, bearing, distance).End;
            }
        }

        private static Candidate findCandidate(RhumbLine line, Length3 offset)
        {
            GeoCoordinate end = line.End;
            Angle5 latitude = end.Latitude;
            // The reference point sits at the end's longitude, on one of two configured latitudes
            // chosen by comparing the end's latitude with a threshold.
            double poleLatitude = latitude.Degrees > Constants.GetDouble(52) ? Constants.GetDouble(68) : Constants.GetDouble(60);
            end = line.End;
            Angle5 longitude = end.Longitude;
            GeoCoordinate pole = GeoCoordinate.Create2(poleLatitude, longitude.Degrees, (Phase2)Constants.GetInt(76));
            end = line.End;
            // If only the start is near the reference point, the line is shortened by offset on
            // each pass. This stops once the end is within offset of that point or the length no
            // longer exceeds offset plus a margin. 'line' is a local parameter, so the caller's
            // route is unchanged.
            if (!end.IsWithinDistance(pole, offset))
            {
                GeoCoordinate start = line.Start;
                if (start.IsWithinDistance(pole, offset))
                {
                    while (!line.End.IsWithinDistance(pole, offset) && line.Distance() > offset + Length3.FromMeters(Constants.GetDouble(80)))
                    {
                        line = new RhumbLine(line.Start, line.InitialBearing, line.Distance() - offset);
                    }
                }
            }
            end = line.End;
            // If the end is still outside, offset is raised to a floor proportional to the
            // latitude gap to the reference point. offset is only ever raised here, and the change
            // stays local to this call.
            if (!end.IsWithinDistance(pole, offset))
            {
                double poleLatitudeDegrees = pole.Latitude.Degrees;
                double latitudeGap = Math.Abs(poleLatitudeDegrees - line.End.Latitude.Degrees);
                Length3 poleDistance = new Length3(latitudeGap * Constants.GetDouble(88), (Length3.LengthUnit)Constants.GetInt(96));
                Length3 minimumOffset = Constants.GetDouble(100) * poleDistance * Constants.GetDouble(108);
                if (offset < minimumOffset)
                {
                    offset = minimumOffset;
                }
            }
            Angle2 leftBearing = Angle2.Subtract(line.FinalBearing, Angle2.FromRadians(Constants.GetDouble(116)));
            RhumbLine left = new RhumbLine(line.End, leftBearing, offset);
            // An invalid projection is retried with lengths divided by a constant on each pass.
            // The loop ends on the first valid line, or once the trial length is above a fixed
            // meter limit, in which case left stays invalid.
            if (!left.IsValid)
            {
                Length3 shorter = offset / Constants.GetDouble(124);
                while (true)
                {
                    left = new RhumbLine(line.End, leftBearing, shorter);
                    if (left.IsValid)
                    {
                        break;
                    }
                    if (shorter > Length3.FromMeters(Constants.GetDouble(132)))
                    {
                        break;
                    }
                    shorter = shorter / Constants.GetDouble(140);
                }
            }
            Angle2 rightBearing = Angle2.Add(line.FinalBearing, new Angle2(Constants.GetDouble(148), (Phase2)Constants.GetInt(156)));
            RhumbLine right = new RhumbLine(line.End, rightBearing, offset);
            // Same retry scheme as for the left side.
            if (!right.IsValid)
            {
                Length3 shorter = offset / Constants.GetDouble(160);
                while (true)
                {
                    right = new RhumbLine(line.End, rightBearing, shorter);
                    if (right.IsValid)
                    {
                        break;
                    }
                    if (shorter > Length3.FromMeters(Constants.GetDouble(168)))
                    {
                        break;
                    }
                    shorter = shorter / Constants.GetDouble(176);
                }
            }
            // A side that stays invalid is replaced by the end point itself, so one usable side is
            // enough. An empty Candidate signals failure.
            if (left.IsValid || right.IsValid)
            {
                return new Candidate(line.End, left.IsValid ? left.End : line.End, right.IsValid ? right.End : line.End);
            }
            return new Candidate();
        }

        private static Candidate findReversedCandidate(RhumbLine line, Length3 offset)
        {
            // Searching from end to start places the candidate at the route's start, but with its
            // sides mirrored. SwapTail restores the same side order that forward candidates have.
            Candidate candidate = findCandidate(new RhumbLine(line.End, line.Start), offset);
            candidate.SwapTail();
            return candidate;
        }

        /// <summary>
        /// Recursion continues only while the measured deviation stays within offset times the
        /// latitude factor and within a fixed meter limit. Each call ends by appending its
        /// nextSolution.
        /// </summary>
        private static void subdivide(List<Candidate> solutions, Candidate nextSolution, Length3 offset)
        {
            RhumbLine span = new RhumbLine(solutions.Last().First, nextSolution.First);
            RhumbLine half = new RhumbLine(span.Start, span.Midpoint());
            // middle sits at the end of the first half, which is normally the span's midpoint.
            Candidate middle = findCandidate(half, offset);
            Length3 deviation;
            // Short spans use offset as their deviation and very long spans use NaN. Spans in
            // between are measured geometrically.
            if (span.Distance() < new Length3(Constants.GetDouble(184), (Length3.LengthUnit)Constants.GetInt(192)))
            {
                deviation = offset;
            }
            else if (span.Distance() > new Length3(Constants.GetDouble(196), (Length3.LengthUnit)Constants.GetInt(204)))
            {
                deviation = Length3.NaN;
            }
            else
            {
                // The deviation is the component, perpendicular to the route, of the distance from
                // middle's side point to the midpoint of the side segment that joins the previous
                // side point to it. It is that distance times the sine of the bearing difference;
                // for example, 100 m at a 30° difference gives 50 m. Abs makes either side count
                // the same.
                RhumbLine sideSpan = new RhumbLine(solutions.Last().Second, middle.Second);
                RhumbLine sideHalf = new RhumbLine(sideSpan.Start, sideSpan.Midpoint());
                RhumbLine toMidpoint = new RhumbLine(middle.Second, sideHalf.End);
                Length3 midpointDistance = toMidpoint.Distance();
                Angle2 angle = Angle2.Subtract(toMidpoint.InitialBearing, half.FinalBearing);
                Length3 signedDeviation = midpointDistance * angle.Sine();
                deviation = signedDeviation.Abs();
            }
            Angle5 latitude = middle.First.Latitude;
            double absoluteLatitude = Math.Abs(latitude.Degrees);
            // The factor is one constant below a lower latitude bound and another above an upper
            // bound, interpolated linearly in between. Using absolute latitude treats both
            // hemispheres alike.
            double factor = absoluteLatitude < Constants.GetDouble(208) ? Constants.GetDouble(264) : absoluteLatitude > Constants.GetDouble(216) ? Constants.GetDouble(256) : (absoluteLatitude - Constants.GetDouble(224)) * Constants.GetDouble(232) / Constants.GetDouble(240) + Constants.GetDouble(248);
            // Past the tolerance, recursion stops. middle is kept only when its deviation is also
            // under a larger multiple of the tolerance and under an absolute meter cap, and
            // nextSolution is always appended.
            if (deviation > offset * factor || deviation > Length3.FromMeters(Constants.GetDouble(272)))
            {
                if (deviation < offset * factor * Constants.GetDouble(280))
                {
                    if (deviation < Length3.FromMeters(Constants.GetDouble(288)))
                    {
                        solutions.Add(middle);
                    }
                }
                solutions.Add(nextSolution);
                return;
            }
            // The first call ends by appending middle, so the second call's solutions.Last() is
            // middle and it covers the span from middle to nextSolution.
            subdivide(solutions, middle, offset);
            subdivide(solutions, nextSolution, offset);
        }

        /// <summary>
        /// Pairs each element with its successor; for example, a, b, c gives (a, b) and (b, c).
        /// Empty or single-element input yields nothing. The enumerator is disposed when iteration
        /// finishes or is abandoned.
        /// </summary>
        public static IEnumerable<(T, T)> Pairwise<T>(this IEnumerable<T> source)
        {
            using (IEnumerator<T> enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    yield break;
                }
                T previous = enumerator.Current;
                while (enumerator.MoveNext())
                {
                    T current = enumerator.Current;
                    yield return (previous, current);
                    previous = current;
                }
            }
        }

        /// <summary>
        /// One cross-section of the corridor. First is the point on the line, and Second and Third
        /// are the side points from the subtracted and added bearings. The parameterless
        /// constructor leaves all fields at their defaults and marks a failed search.
        /// </summary>
        private class Candidate
        {
            internal GeoCoordinate Second;
            internal GeoCoordinate First;
            internal GeoCoordinate Third;

            internal Candidate(GeoCoordinate first, GeoCoordinate second, GeoCoordinate third)
            {
                First = first;
                Second = second;
                Third = third;
            }

            internal Candidate()
            {
            }

            internal void SwapTail()
            {
                GeoCoordinate second = Second;
                Second = Third;
                Third = second;
            }
        }
    }
}
