/*
 * Turns a great-circle leg into a spherical polygon corridor whose half-width is half the given
 * width. BuildRoute finds perpendicular side points at both ends through FindSides and
 * ReverseSides, then lets AddSegment recursively insert midpoints wherever the straight side edge
 * strays too far from the true offset. It then walks the Entry side forward and the Exit side
 * back, adding semicircular caps from ArcAround in Complete mode. Pairwise and SampleArc are
 * standalone sequence helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal static class RouteBuilder3
    {
        /// <summary>
        /// With 20 subdivisions, each semicircular cap advances the bearing by 180/20 = 9 degrees.
        /// </summary>
        private static readonly int Subdivisions = 20;

        public static SphericalPolygon BuildRoute(GreatCircleArc arc, Length2 width, Phase3 mode)
        {
            var offset = Length2.Divide(width, 2d);
            GreatCircleArc route;
            // In Active mode the leg is lengthened by half the width past both endpoints, so the
            // corridor covers the ends without caps.
            if (mode == Phase3.Active)
            {
                var start = arc.Start;
                var bearing = arc.StartBearing;
                var extendedStart = new GreatCircleArc(start, bearing.Opposite(), offset).End;
                var extendedEnd = new GreatCircleArc(arc.End, arc.FinalBearing, offset).End;
                route = new GreatCircleArc(extendedStart, extendedEnd);
                var length = route.GetLength();
                // A zero-length extended route has no bearing to offset from, so a box around the
                // start point stands in for the corridor.
                if (length.Value == 0d)
                    return SphericalPolygon.FromBounds(new GeoBox(new GeoPoint(arc.Start), offset));
            }
            else
            {
                route = arc;
            }

            var pairs = new List<CoordinatePair>();
            // Side points are found at the start first, then at the end, and AddSegment fills the
            // gap between them, so pairs stays ordered from start to end.
            var first = ReverseSides(route, offset);
            if (first.Entry.IsValid)
            {
                pairs.Add(first);
                var last = FindSides(route, offset);
                if (last.Entry.IsValid)
                    AddSegment(pairs, last, offset);
            }

            // A corridor needs side points at both ends, so fewer than two pairs yields an empty
            // polygon.
            if (pairs.Count < 2)
                return new SphericalPolygon(new List<Coordinate3>());

            // The capacity is only a hint; each cap actually adds 19 points.
            var points = new List<Coordinate3>(pairs.Count * 2 + (mode == Phase3.Complete ? Subdivisions * 2 : 0));
            points.AddRange(pairs.Select(pair => pair.Entry));
            if (mode == Phase3.Complete)
                points.AddRange(ArcAround(pairs.Last().Entry, route.End));
            // Exit points are reversed so the outline runs out along one side and back along the
            // other.
            points.AddRange(pairs.Select(pair => pair.Exit).Reverse());
            if (mode == Phase3.Complete)
                points.AddRange(ArcAround(pairs.First().Exit, route.Start));
            return new SphericalPolygon(points);
        }

        /// <summary>
        /// This yields the 19 points strictly between the start point and its opposite on a circle
        /// around the center. The endpoints are left out because the neighbouring side points
        /// already supply them.
        /// </summary>
        private static IEnumerable<Coordinate3> ArcAround(Coordinate3 start, Coordinate3 center)
        {
            var radial = new GreatCircleArc(center, start);
            var radius = radial.GetLength();
            var bearing = radial.StartBearing;
            var step = new Angle(180d / Subdivisions, Severity2.None);
            for (var i = 1; i < Subdivisions; i++)
            {
                bearing = Angle.Add(bearing, step);
                yield return new GreatCircleArc(center, bearing, radius).End;
            }
        }

        /// <summary>
        /// Returns the end of the arc with points offset perpendicular to its final bearing. Entry
        /// is the point at -90 degrees and Exit the one at +90. Near a pole the arc is shortened
        /// and the offset clamped, and any side that stays invalid collapses onto the end point.
        /// </summary>
        private static CoordinatePair FindSides(GreatCircleArc arc, Length2 offset)
        {
            var latitude = arc.End.Latitude;
            // A latitude of exactly 0 selects the south pole.
            var poleLatitude = latitude.Degrees > 0d ? 90d : -90d;
            var longitude = arc.End.Longitude;
            var pole = Coordinate3.FromAngles(poleLatitude, longitude.Degrees, Severity2.None);
            if (!arc.End.IsFartherThan(pole, offset) && arc.Start.IsFartherThan(pole, offset))
            {
                // Pulls the end back by one offset per pass until it clears the pole radius,
                // stopping before the arc gets shorter than offset plus 1.
                while (!arc.End.IsFartherThan(pole, offset) &&
                       Length2.IsGreaterThan(arc.GetLength(), Length2.Add(offset, Length2.FromNullable(1d))))
                    arc = new GreatCircleArc(arc.Start, arc.StartBearing, Length2.Subtract(arc.GetLength(), offset));
            }

            if (!arc.End.IsFartherThan(pole, offset))
            {
                var degreesToPole = Math.Abs(pole.Latitude.Degrees - arc.End.Latitude.Degrees);
                var distanceToPole = new Length2(degreesToPole * 60d, Length2.LengthUnit.NauticalMiles);
                // The offset is capped at 0.99·π times the end's distance to the pole. For
                // example, at latitude 89.5 the distance is 0.5·60 = 30 NM, giving a cap of about
                // 93.3 NM.
                var limit = Length2.Multiply(Length2.Multiply(Math.PI, distanceToPole), 0.99);
                if (Length2.IsGreaterThan(offset, limit))
                    offset = limit;
            }

            var leftBearing = Angle.Subtract(arc.FinalBearing, Angle.FromDegrees(90d));
            var left = new GreatCircleArc(arc.End, leftBearing, offset);
            // An invalid side arc is retried at half length, and halved again, until it becomes
            // valid or falls below 1.
            if (!left.IsValid)
            {
                var reduced = Length2.Divide(offset, 2d);
                while (true)
                {
                    left = new GreatCircleArc(arc.End, leftBearing, reduced);
                    if (left.IsValid)
                        break;
                    if (Length2.IsLessThan(reduced, Length2.FromNullable(1d)))
                        break;
                    reduced = Length2.Divide(reduced, 2d);
                }
            }

            var rightBearing = Angle.Add(arc.FinalBearing, new Angle(90d, Severity2.None));
            var right = new GreatCircleArc(arc.End, rightBearing, offset);
            if (!right.IsValid)
            {
                var reduced = Length2.Divide(offset, 2d);
                while (true)
                {
                    right = new GreatCircleArc(arc.End, rightBearing, reduced);
                    if (right.IsValid)
                        break;
                    if (Length2.IsLessThan(reduced, Length2.FromNullable(1d)))
                        break;
                    reduced = Length2.Divide(reduced, 2d);
                }
            }

            if (left.IsValid || right.IsValid)
                return new CoordinatePair(arc.End, new Tuple<Coordinate3, Coordinate3>(
                    left.IsValid ? left.End : arc.End,
                    right.IsValid ? right.End : arc.End));
            // An empty pair signals failure; callers detect it by checking Entry.IsValid.
            return new CoordinatePair();
        }

        /// <summary>
        /// Reversing the arc puts the start at the end, and the swap restores Entry and Exit to the
        /// forward direction's sides.
        /// </summary>
        private static CoordinatePair ReverseSides(GreatCircleArc arc, Length2 offset)
        {
            var pair = FindSides(new GreatCircleArc(arc.End, arc.Start), offset);
            pair.Swap();
            return pair;
        }

        /// <summary>
        /// Side points are taken at the chord midpoint. If the Entry side's straight edge deviates
        /// within tolerance, the midpoint (when not negligible) and next are appended. Otherwise
        /// each half is refined in order, so the first call leaves the midpoint last for the
        /// second.
        /// </summary>
        private static void AddSegment(List<CoordinatePair> pairs, CoordinatePair next, Length2 offset)
        {
            var chord = new GreatCircleArc(pairs.Last().Origin, next.Origin);
            var half = new GreatCircleArc(chord.Start, chord.Midpoint());
            var middle = FindSides(half, offset);
            Length2 deviation;
            if (Length2.IsGreaterThan(chord.GetLength(), new Length2(2000d, Length2.LengthUnit.NauticalMiles)))
            {
                // Chords over 2000 NM are always split unless the offset is tiny.
                deviation = offset;
            }
            else if (Length2.IsLessThan(chord.GetLength(), new Length2(1d, Length2.LengthUnit.NauticalMiles)))
            {
                deviation = Length2.Zero;
            }
            else
            {
                var sideChord = new GreatCircleArc(pairs.Last().Entry, middle.Entry);
                var sideHalf = new GreatCircleArc(sideChord.Start, sideChord.Midpoint());
                // The cross-route component of the vector from the middle Entry to the midpoint of
                // the straight Entry edge measures how far that edge bows away.
                var toMiddle = new GreatCircleArc(middle.Entry, sideHalf.End);
                var length = toMiddle.GetLength();
                var angle = Angle.Subtract(toMiddle.StartBearing, half.FinalBearing);
                var offsetAcross = Length2.Multiply(length, angle.GetSine());
                deviation = offsetAcross.Abs();
            }

            var latitude = Math.Abs(middle.Origin.Latitude.Degrees);
            // Tolerance grows linearly from 0.02 below 80 degrees latitude to 0.2 above 89.5. At
            // 85 degrees it is 5·0.18/9.5 + 0.02 ≈ 0.115.
            var tolerance = latitude < 80d ? 0.02 : latitude > 89.5 ? 0.2 : (latitude - 80d) * (0.2 - 0.02) / 9.5 + 0.02;
            if (Length2.IsLessThan(deviation, Length2.Multiply(offset, tolerance)) ||
                Length2.IsLessThan(deviation, Length2.FromNullable(0.5)))
            {
                // Take offset 100 at latitude 50, so the threshold is 2. A deviation of 1.5 is
                // accepted and still adds the middle, since it exceeds 0.2 and 0.1, while a
                // deviation of 3 recurses.
                if (Length2.IsGreaterThan(deviation, Length2.Multiply(Length2.Multiply(offset, tolerance), 0.1)) &&
                    Length2.IsGreaterThan(deviation, Length2.FromNullable(0.1)))
                    pairs.Add(middle);
                pairs.Add(next);
                return;
            }

            AddSegment(pairs, middle, offset);
            AddSegment(pairs, next, offset);
        }

        /// <summary>
        /// Yields consecutive overlapping pairs, so a, b, c gives (a,b) and (b,c). Fewer than two
        /// items yields nothing.
        /// </summary>
        public static IEnumerable<Tuple<T, T>> Pairwise<T>(this IEnumerable<T> source)
        {
            using (var enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                    yield break;
                var previous = enumerator.Current;
                while (enumerator.MoveNext())
                {
                    var current = enumerator.Current;
                    yield return Tuple.Create(previous, current);
                    previous = current;
                }
            }
        }

        /// <summary>
        /// Yields the start, then points at whole multiples of step measured from the start along
        /// its initial bearing, then the end. For example, length 25 and step 10 gives start, 10,
        /// 20, end. An exact multiple makes the last sample coincide with the end.
        /// </summary>
        public static IEnumerable<GeoPoint> SampleArc(GeoPoint start, GeoPoint end, Length2 step)
        {
            yield return start;
            var arc = new GreatCircleArc(start.ToCoordinate3(), end.ToCoordinate3());
            var bearing = arc.StartBearing;
            var count = (int)Length2.Divide(arc.GetLength(), step);
            var current = start.ToCoordinate3();
            for (var i = 0; i < count; i++)
            {
                current = new GreatCircleArc(start.ToCoordinate3(), bearing, Length2.Multiply(step, i + 1d)).End;
                yield return new GeoPoint(current);
            }

            yield return end;
        }

        /// <summary>
        /// Holds the centre-line point with its two perpendicular side points. The parameterless
        /// constructor leaves all three at their defaults to mean not found.
        /// </summary>
        private class CoordinatePair
        {
            internal Coordinate3 Entry;
            internal Coordinate3 Origin;
            internal Coordinate3 Exit;

            internal CoordinatePair(Coordinate3 origin, Tuple<Coordinate3, Coordinate3> sides)
            {
                Origin = origin;
                Entry = sides.Item1;
                Exit = sides.Item2;
            }

            internal CoordinatePair()
            {
            }

            internal void Swap()
            {
                var entry = Entry;
                Entry = Exit;
                Exit = entry;
            }
        }
    }
}
