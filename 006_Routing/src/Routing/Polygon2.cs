using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal sealed partial class Polygon2
    {
        private readonly Lazy<List<RhumbLine>> lazySegments;

        private readonly List<SmoothCurve> edges;

        private LatLngRect bounds;

        private readonly double centerLongitude;

        public Polygon2(IList<GeoCoordinate> a)
            : this()
        {
            AddPoints(a);
            centerLongitude = bounds.Center.Longitude;
        }

        public Polygon2(IList<GeoCoordinate> a, IList<int> b)
            : this()
        {
            AddTriangles(a, b);
            centerLongitude = bounds.Center.Longitude;
        }

        public Polygon2(List<SmoothCurve> a)
            : this()
        {
            edges = a;
            // Without a boundary edge the bounds stay empty and the centre longitude stays at
            // zero.
            if (!HasBoundaryEdge(edges))
            {
                return;
            }

            int b = edges.Count;
            for (int c = 0; c < b; c += 1)
            {
                // Each edge is sampled up to the start of the next edge, with the last edge
                // wrapping to the first, so the bounds cover the closed outline.
                SmoothCurve d = edges[c == b - 1 ? 0 : c + 1];
                GeoCoordinate e = d.Start;
                d = edges[c];
                LatLngRect i = d.SampleTo(e);
                bounds = bounds.Union(ref i);
            }

            centerLongitude = bounds.Center.Longitude;
        }

        private readonly Length3 splitAxis =
            Length3.Minimum;

        private readonly Length3 axis =
            Length3.FromMeters(0.1);

        private Polygon2()
        {
            centerLongitude = 0;
            edges = new List<SmoothCurve>();
            bounds = LatLngRect.Empty;
            lazySegments = new Lazy<List<RhumbLine>>(PairAdjacentPoints);
        }

        private static readonly Length3 Origin =
            Length3.FromMeters(0.01);

        private static readonly Length3 epsilon =
            new Length3(0.001, Length3.LengthUnit.NauticalMile);

        private static readonly Length3 Forward =
            new Length3(0.01, Length3.LengthUnit.NauticalMile);

        private static readonly double MaxExtent = 1e-3;

        private static readonly double SlopeLimit = 5e-1;

        public static Polygon2 FromBounds(LatLngRect a)
        {
            double b = a.Center.Longitude;
            // The bounds centre is moved a full turn (above 180 goes down by 360, otherwise up by
            // 360) and used as the reference longitude for unwrapping the corners.
            double c = b + (b > 180.0 ? -3.6e2 : 3.6e2);
            return Unwrap(a.Vertices.ToList(), c);
        }

        public static Polygon2 Unwrap(IList<SmoothCurve> a,
            double b)
        {
            // The reference is pulled 1e-7 degrees toward zero, so a point exactly 180 degrees
            // from it still compares within range and is not shifted.
            double c = b > 0.0 ? b - 1e-7 : b + 1e-7;
            var d = new List<SmoothCurve>();

            int e = a.Count;
            for (int i = 0; i < e; i += 1)
            {
                // A start that is not valid marks a stopover, which cannot be unwrapped, so the
                // whole call fails.
                if (!a[i].Start.IsValid)
                {
                    throw new ArgumentOutOfRangeException(nameof(a) + " must not contain a stopover segment");
                }

                // Arc curves are copied through without any check for crossing the date
                // line.
                if (!a[i].IsArc)
                {
                    int m = (i > 0 ? i : e) - 1;
                    int n = i == e - 1 ? 0 : i + 1;

                    double p = a[i].Start.Longitude.Degrees;
                    double q = a[m].Start.Longitude.Degrees;
                    GeoCoordinate r = a[n].Start;

                    // A start farther than half a turn from the reference is moved by a full turn
                    // onto the reference's side; the neighbour's start is treated the same way
                    // next.
                    if (Math.Abs(p - c) > 180.0)
                    {
                        if (p > 180.0)
                        {
                            p -= 3.6e2;
                        }
                        else
                        {
                            p += 3.6e2;
                        }
                    }

                    if (Math.Abs(q - c) > 180.0)
                    {
                        if (q > 180.0)
                        {
                            q -= 3.6e2;
                        }
                        else
                        {
                            q += 3.6e2;
                        }
                    }

                    // Consecutive starts still more than 180 degrees apart cross the date line, so
                    // one or two extra curves ending at the following start are inserted before
                    // the current edge.
                    if (Math.Abs(p - q) > 180.0)
                    {
                        double s = a[i].Start.Latitude.Degrees;
                        double t = a[m].Start.Latitude.Degrees;

                        // For a gap over 270 degrees, two points are placed on the line through
                        // both starts, at 1.5 and 2.0 times the gap beyond the previous start,
                        // tagged with positive and then negative infinite phase. Example: previous
                        // 170, current -100 gives 35 and -370.
                        if (Math.Abs(p - q) > 270.0)
                        {
                            double u = q + (p - q) * 1.5;
                            double v = t + (s - t) * 1.5;
                            d.Add(new SmoothCurve(GeoCoordinate.Create(v,
                                u, Phase2.PositiveInfinity), r));
                            double x = q + (p - q) * 2.0;
                            double y = t + (s - t) * 2.0;
                            d.Add(
                                new SmoothCurve(GeoCoordinate.Create(
                                    y,
                                    x,
                                    Phase2.NegativeInfinity), r));

                        }
                        else
                        {
                            // For a gap between 180 and 270 degrees, a single midpoint is
                            // inserted. Example: previous 170, current -30 gives 70.
                            double z = (p + q) / 2.0;
                            double aa = (s + t) / 2.0;
                            d.Add(new SmoothCurve(GeoCoordinate.Create(
                                aa,
                                z,
                                Phase2.PositiveInfinity), r));
                        }
                    }
                }

                d.Add(a[i]);
            }

            return new Polygon2(d);
        }

        public static Polygon2 Unwrap(IList<GeoCoordinate> a,
            double b)
        {
            double c = b > 0.0 ? b - 1e-7 : b + 1e-7;
            var d = new List<GeoCoordinate>();

            int e = a.Count;
            for (int i = 0; i < e; i += 1)
            {
                int j = (i > 0 ? i : e) - 1;
                double m = a[i].Longitude.Degrees;
                double n = a[j].Longitude.Degrees;

                // Same unwrapping as the curve overload, but on plain positions; every original
                // point is kept after any inserted points.
                if (Math.Abs(m - c) > 180.0)
                {
                    if (m > 180.0)
                    {
                        m -= 3.6e2;
                    }
                    else
                    {
                        m += 3.6e2;
                    }
                }

                if (Math.Abs(n - c) > 180.0)
                {
                    if (n > 180.0)
                    {
                        n -= 3.6e2;
                    }
                    else
                    {
                        n += 3.6e2;
                    }
                }

                if (Math.Abs(m - n) > 180.0)
                {
                    double p = a[i].Latitude.Degrees;
                    double q = a[j].Latitude.Degrees;

                    if (Math.Abs(m - n) > 270.0)
                    {
                        double r = n + (m - n) * 1.5;
                        double s = q + (p - q) * 1.5;
                        d.Add(
                            GeoCoordinate.Create(s, r,
                                Phase2.PositiveInfinity));
                        double t = n + (m - n) * 2.0;
                        double u = q + (p - q) * 2.0;
                        d.Add(
                            GeoCoordinate.Create(u, t,
                                Phase2.NegativeInfinity));
                    }
                    else
                    {
                        double v = (m + n) / 2.0;
                        double x = (p + q) / 2.0;
                        d.Add(GeoCoordinate.Create(x, v,
                            Phase2.PositiveInfinity));
                    }
                }

                d.Add(a[i]);
            }

            return new Polygon2(d);
        }

        public List<HexCoordinate> BuildSegments(Length3 a)
        {
            int b = edges.Count;
            // Capacity assumes about four points per edge; more are still appended if needed.
            var c = new List<HexCoordinate>(b * 4);

            for (int d = 0; d < b; d += 1)
            {
                List<SmoothCurve> o = edges;
                // Each edge is flattened from the previous edge up to the current start; for index
                // 0 the previous edge is the last one, which closes the ring.
                int r = d <= 0 ? b - 1 : d - 1;
                SmoothCurve e = o[r];
                e.AppendFlattened(ref c, edges[d].Start, a);
            }

            return c;
        }

        public bool AreNear(GeoCoordinate a,
            GeoCoordinate b, Length3 c)
        {
            // With one or both positions invalid, the result is true only when both are invalid.
            if (!a.IsValid || !b.IsValid)
            {
                return a.IsValid == b.IsValid;
            }

            if (!c.IsValid)
            {
                return Equals(b);
            }

            if (c == Length3.NaN)
            {
                return Equals(b);
            }

            // Half of the distance in nautical miles is compared with degree differences, with
            // longitude taken the short way around the date line.
            double d = Math.Abs(c.GetValueIn(Length3.LengthUnit.NauticalMile) / 2.0);
            double i = Math.Abs(a.Latitude.Degrees -
                                b.Latitude.Degrees);
            double j = Math.Abs(a.Longitude.Degrees -
                                b.Longitude.Degrees);
            if (j > 180.0)
            {
                j = 3.6e2 - j;
            }

            if (i - d > 90.0)
            {
                return false;
            }

            if (MathExtensions.Square(i) + MathExtensions.Square(j) <= MathExtensions.Square(d))
            {
                return true;
            }

            return false;
        }

        private void AddPoints(IList<GeoCoordinate> a)
        {
            int b = a.Count;
            // When the first and last positions are within the Forward distance, the last one
            // is dropped and the ring is closed through the first point instead.
            if (b > 0 && AreNear(a[0], a[b - 1], Forward))
            {
                b -= 1;
            }

            for (int c = 0; c < b; c += 1)
            {
                GeoCoordinate d = a[c];
                GeoCoordinate e = a[c == b - 1 ? 0 : c + 1];
                LatLngRect i = new LatLngRect(
                    new HexCoordinate(d), new HexCoordinate(e));
                // Each edge's two end points widen the bounds before the edge is stored.
                bounds =
                    bounds.Union(ref i);
                edges.Add(new SmoothCurve(d, e));
            }
        }
    }
}
