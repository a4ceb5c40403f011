/*
 * Turns sequences of RoutePoint into thinned point lists and into projected, clipped and
 * simplified HexCoordinate polylines. The Scale overloads rebuild a voyage leg by leg and keep
 * only some points, folding the distance of each dropped point into the next kept one.
 * SplitByDistance breaks a point stream into sections at IsFixed points and simplifies each
 * section through SimplifySection. ChunkSegments turns consecutive points into curves, clips them
 * through a projection, unprojects the result, splits it into runs with GroupRuns and simplifies
 * each run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal static class RouteExtensions
    {
        /// <summary>
        /// Only Legs are rebuilt; TotalDistance and ZoneDistances are passed through unchanged.
        /// </summary>
        public static Voyage2 Scale(this Voyage2 @this, double scaleFactor)
        {
            var totalDist = @this.TotalDistance;
            var chunks = @this.Legs.Select(x => x.Scale(scaleFactor)).ToList();

            return new Voyage2(totalDist, chunks, @this.ZoneDistances);
        }

        public static Voyage2 Scale(this Voyage2 @this)
        {
            var totalDist = @this.TotalDistance;
            // Same as the overload above, but the scale factor is a value read from EmbeddedData2.
            var chunks = @this.Legs.Select(x => x.Scale(EmbeddedData2.ReadDouble(3096))).ToList();

            return new Voyage2(totalDist, chunks, @this.ZoneDistances);
        }

        public static Leg2 Scale(this Leg2 @this, double scaleFactor)
        {
            return new Leg2(@this.FromPort, @this.ToPort, @this.Distance, @this.Points.Scale(scaleFactor).ToList());
        }

        public static IEnumerable<RoutePoint> Scale(this IEnumerable<RoutePoint> @this, double scaleFactor)
        {
            RoutePoint lastYielded = null;
            RoutePoint last = null;
            // dist sums DistanceToPrevious since the last yielded point, so each yielded point
            // carries the distance it covers.
            double dist = EmbeddedData2.ReadDouble(3124);

            foreach (var p in @this)
            {
                last = p;
                dist += p.DistanceToPrevious;
                // A point is kept if it is the first one, has IsFixed set, or the summed distance
                // exceeds scaleFactor; any other point is skipped and its distance is carried
                // forward.
                if (lastYielded != null && !isNotCourseChange(p) && !(dist > scaleFactor))
                    continue;

                lastYielded = p;
                yield return new RoutePoint(p, dist);
                dist = EmbeddedData2.ReadDouble(3148);
            }

            // The final point is always emitted, carrying the distance summed since the last
            // yielded point.
            if (last != null && !ReferenceEquals(lastYielded, last))
                yield return new RoutePoint(last, dist);
        }

        public static IEnumerable<RoutePoint> SplitByDistance(this IEnumerable<RoutePoint> pts, double maxLength_NM)
        {
            double tolerance = (Length3.Zero * maxLength_NM) / Length3.Minimum;
            var toleranceSquared = tolerance * tolerance;
            var section = new List<RoutePoint>();

            foreach (var p in pts)
            {
                // The section is empty only on the first point, which is yielded directly and then
                // also starts the first section.
                if (!section.Any())
                {
                    yield return p;
                }
                else if (isNotCourseChange(p))
                {
                    // An IsFixed point closes the current section and, through the Add at the
                    // bottom of the loop, also opens the next one. The Skip count decides how many
                    // leading points of each simplified section are dropped, and the first of them
                    // is the point that closed the previous section.
                    section.Add(p);
                    foreach (var q in SimplifySection(section, toleranceSquared).Skip(EmbeddedData2.ReadInt32(3224)))
                        yield return q;
                    section = new List<RoutePoint>();
                }

                section.Add(p);
            }

            foreach (var q in SimplifySection(section, toleranceSquared).Skip(EmbeddedData2.ReadInt32(3244)))
                yield return q;
        }

        private static IEnumerable<RoutePoint> SimplifySection(IList<RoutePoint> pp, double tolerance)
        {
            // Short sections come back unchanged, without their distances rebuilt.
            if (pp.Count <= EmbeddedData2.ReadInt32(1290))
                return pp;
            var result = new List<RoutePoint>();

            double dist = EmbeddedData2.ReadDouble(1294);
            // The tolerance passed here is the squared value from SplitByDistance. A dropped point
            // adds its DistanceToPrevious to dist, and the next kept point takes that sum on top
            // of its own distance. For example, dropping a point of 2 before a kept point of 3
            // gives the kept point 5 plus the starting value.
            LineSimplifier.ClassifyPoints(pp,
                p => GeoCoordinate.Create2(p.LatGeodetic, p.Longitude, (Phase2)EmbeddedData2.ReadInt32(3104)).ToVector3(),
                tolerance,
                p =>
                {
                    result.Add(new RoutePoint(p, p.DistanceToPrevious + dist));
                    dist = EmbeddedData2.ReadDouble(3292);
                },
                p => { dist += p.DistanceToPrevious; });
            return result;
        }

        static bool isNotCourseChange(RoutePoint prev)
        {
            return prev.IsFixed;
        }

        public static IEnumerable<IReadOnlyList<HexCoordinate>> ChunkSegments(IEnumerable<RoutePoint> pts)
        {
            var maxLength = Length3.Minimum * EmbeddedData2.ReadDouble(3320);
            var transformedPts = new List<Interval>();
            var ps = pts.ToArray();

            // Each curve goes from a point to its successor. Its type comes from the successor's
            // GreatCircleToPrevious flag. With fewer than two points no curves are built.
            for (int i = 0; i < ps.Count() - 1; i++)
            {
                var point1Ll = GeoCoordinate.Create2(ps[i].LatGeodetic, ps[i].Longitude, (Phase2)EmbeddedData2.ReadInt32(3332));
                var point2Ll = GeoCoordinate.Create2(ps[i + 1].LatGeodetic, ps[i + 1].Longitude, (Phase2)EmbeddedData2.ReadInt32(3344));

                if (ps[i + 1].GreatCircleToPrevious)
                    transformedPts.Add(new GeodesicCurve(point1Ll, point2Ll));
                else
                    transformedPts.Add(new RhumbLine(point1Ll, point2Ll));
            }

            // The projection's kind, view size and fitted rectangle all come from EmbeddedData2.
            var projection = ProjectionFactory.Create((DisplayKind)EmbeddedData2.ReadInt32(3360));
            projection.ViewSize = new IntVector(EmbeddedData2.ReadInt32(3364), EmbeddedData2.ReadInt32(3368));
            projection.FitTo(new LatLngRect(EmbeddedData2.ReadDouble(3372), EmbeddedData2.ReadDouble(3380), EmbeddedData2.ReadDouble(3388), EmbeddedData2.ReadDouble(3396), (Phase2)EmbeddedData2.ReadInt32(3404)));

            PolylineSet x;
            ((ILegacyReader)projection).TryClipEdges(out x, transformedPts);

            foreach (var ptList in x.Lines)
            {
                var result = new List<HexCoordinate>();

                foreach (var f in ptList)
                {
                    var pt = f;
                    HexCoordinate p1;
                    // Points that fail to unproject are left out of the line.
                    if (((ILegacyReader)projection).TryUnproject(out p1, ref pt))
                        result.Add(p1);
                }

                var exponent = Math.Pow(maxLength / Length3.Minimum, EmbeddedData2.ReadDouble(3412));
                var simplified = GroupRuns(result)
                    .Select(run => LineSimplifier.Simplify(run, h => h.ToGeoPoint().ToVector3(), exponent))
                    .SelectMany(run => run)
                    .ToList();
                yield return simplified.AsReadOnly();
            }
        }

        /// <summary>
        /// Keeps the running minimum and maximum longitude of the current group. When the
        /// IEEERemainder of their spread passes the threshold, the group so far is emitted and a
        /// new group is started with the current point.
        /// </summary>
        private static IEnumerable<IEnumerable<HexCoordinate>> GroupRuns(IEnumerable<HexCoordinate> pts)
        {
            double min = EmbeddedData2.ReadDouble(3468);
            double max = EmbeddedData2.ReadDouble(3476);
            var group = new List<HexCoordinate>();

            foreach (var p in pts)
            {
                var value = p.LongitudeDegrees;
                if (value < min)
                    min = value;
                if (value > max)
                    max = value;

                if (Math.IEEERemainder(Math.Abs(max - min), EmbeddedData2.ReadDouble(3488)) > EmbeddedData2.ReadDouble(3496))
                {
                    yield return group;
                    min = value;
                    max = value;
                    group = new List<HexCoordinate>();
                }

                group.Add(p);
            }

            if (group.Any())
                yield return group;
        }
    }
}
