/*
 * Estimates a position at a given time from time-ordered fixes by walking the great-circle arc
 * between the fixes around that time by the elapsed fraction. When no later fix exists,
 * InterpolateWithGap instead projects forward from the last two fixes at their speed, capped by a
 * maximum gap. Fewer than two fixes, or no earlier fix, yields an empty point.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using GaldaNia.Web.APIData;

namespace Routing {
    static class PointInterpolator {
        public static InterpolatedPoint InterpolateAt(IEnumerable<Fix> fixes, DateTime time) {
            if (fixes.Count() < 2) return InterpolatedPoint.CreateEmpty();
            // Because before must be strictly earlier, a time equal to a fix makes that fix the
            // far end, giving fraction 1.
            Fix before = fixes.LastOrDefault(fix => fix.Time < time);
            Fix after = fixes.FirstOrDefault(fix => fix.Time >= time);
            if (before == null || after == null) return InterpolatedPoint.CreateEmpty();
            return InterpolateBetween(time, before, after);
        }

        public static InterpolatedPoint InterpolateWithGap(IEnumerable<Fix> fixes, DateTime time, TimeSpan maxGap) {
            if (fixes.Count() < 2) return InterpolatedPoint.CreateEmpty();
            // With the inclusive bound on before, a time equal to a fix gives fraction 0, and any
            // time at or past the last fix goes to Extrapolate.
            var before = fixes.LastOrDefault(fix => fix.Time <= time);
            var after = fixes.FirstOrDefault(fix => fix.Time > time);
            if (before == null) return InterpolatedPoint.CreateEmpty();
            if (after == null) return Extrapolate(fixes, time, maxGap);
            return InterpolateBetween(time, before, after);
        }

        private static InterpolatedPoint InterpolateBetween(DateTime t, Fix a, Fix b) {
            GreatCircleArc arc = CreateArc(a, b);
            // Example: fixes at 10:00 and 10:10 with t at 10:04 give fraction 0.4, so the point
            // lies 40% of the arc length along its start bearing.
            Double fraction = GetFraction(a.Time, b.Time, t);
            Length2 distance = Length2.Multiply(arc.GetLength(), fraction);
            var g = new GreatCircleArc(arc.Start, arc.StartBearing, distance).End;
            return InterpolatedPoint.CreateInterpolated(g.Latitude.Degrees, g.Longitude.Degrees, t);
        }

        private static InterpolatedPoint Extrapolate(IEnumerable<Fix> fixes, DateTime t, TimeSpan tDel) {
            Fix last = fixes.Last();
            Fix previous = fixes.ElementAt(fixes.Count() - 2);
            GreatCircleArc arc = CreateArc(previous, last);
            Angle3 speed = GetAngularSpeed(arc.GetLength(), last.Time - previous.Time);
            var gap = t - last.Time;
            // Example: last fix at 10:00 with a maxGap of five minutes; t at 10:03 gives a Leading
            // point three minutes ahead, while t at 10:08 is capped to a Trailing point stamped
            // 10:05.
            if (gap <= tDel) {
                var pl = GetDistance(speed, gap);
                var g = new GreatCircleArc(arc.End, arc.EndBearing, pl).End;
                return InterpolatedPoint.CreateLeading(g.Latitude.Degrees, g.Longitude.Degrees, t);
            } else {
                DateTime t1 = last.Time + tDel;
                var pl = GetDistance(speed, tDel);
                var g = new GreatCircleArc(arc.End, arc.EndBearing, pl).End;
                return InterpolatedPoint.CreateTrailing(g.Latitude.Degrees, g.Longitude.Degrees, t1);
            }
        }

        private static GreatCircleArc CreateArc(Fix a, Fix b) {
            var p1 = Coordinate3.FromAngles(a.Lat, a.Lon, Severity2.None);
            var p2 = Coordinate3.FromAngles(b.Lat, b.Lon, Severity2.None);
            return new GreatCircleArc(p1, p2);
        }

        private static double GetFraction(DateTime a, DateTime b, DateTime c) {
            if (b < a) throw new ArgumentException("b must be greater than or equal to a");
            if (b < c || a > c) throw new ArgumentException("time is not within bounds");
            TimeSpan span = b - a;
            double total = span.TotalMilliseconds;
            span = c - a;
            return span.TotalMilliseconds / total;
        }

        private static Angle3 GetAngularSpeed(Length2 distance, TimeSpan elapsed) {
            return Angle3.FromDegrees(distance.Value / elapsed.TotalSeconds);
        }

        private static Length2 GetDistance(Angle3 speed, TimeSpan elapsed) {
            return Length2.FromNullable(speed.Degrees * elapsed.TotalSeconds);
        }
    }
}
