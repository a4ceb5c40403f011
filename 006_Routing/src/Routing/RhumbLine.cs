/*
 * Models a path of constant bearing between two geographic positions and answers the Interval
 * hooks (bearing, length, advance, midpoint, bounds, projection) through four static helpers. The
 * bearing is atan2 of the longitude difference against the isometric-latitude difference. The
 * length combines the difference of the two Forward() values with an east-west term. Advancing
 * adds the north share of a distance to Forward(), inverts it to a latitude, and turns the east
 * share into a longitude change. The end point is fixed once, in a constructor: given directly,
 * computed from a bearing and distance, or found by searching along another Interval.
 */
using System;

namespace Routing
{
    internal sealed class RhumbLine : Interval
    {
        /// <summary>
        /// Can hold GeoCoordinate.Invalid when ComputeDestination fails without throwing; IsEmpty
        /// then reports true for a valid start.
        /// </summary>
        private GeoCoordinate end;

        private GeoCoordinate start;

        public RhumbLine(
            GeoCoordinate a, 
            GeoCoordinate b
        ) {
            this.start = a;
            this.end = b;
        }

        public RhumbLine(
            GeoCoordinate a,
            Angle2 b,
            Length3 c
        ) {
            // The GetInt(6914) flag decides whether a bad start or an excessive longitude change
            // throws or leaves end invalid.
            this.start = a;
            this.end = 
                ComputeDestination(a, b, c, Constants.GetInt(6914) != 0);
        }

        /// <summary>
        /// Finds the point on b level with a. Starting from b.Start, each pass weighs the distance
        /// to a by the cosine of the angle between b's bearing and the bearing toward a, giving the
        /// signed step still to go. It moves the probe by that step until the step drops under a
        /// tolerance, or a pole guard stops it. Project relies on this constructor.
        /// </summary>
        public RhumbLine(
            GeoCoordinate a,
            Interval b
        ) {
            this.start = a;
            // A separation equal to Length3.NaN skips the search and takes b.Start as the end.
            if (b.Separation() == Length3.NaN)
            {
                this.end = b.Start;
                return;
            }
            Length3 n = Length3.FromMeters(Constants.GetDouble(6918));
            // inv is the probe that converges on the answer; q is a lookahead point further along
            // b, used only by the pole guards.
            GeoCoordinate inv = b.Start;
            GeoCoordinate q = b.End;
            // m scales every step and is adjusted each pass by the sign of the step.
            double m = Constants.GetDouble(6926);

            while (true)
            {
                Angle2 r = b.BearingBetween(inv, q);
                Angle2 p =
                    this.BearingBetween(inv, this.start);
                Angle2 rprime =
                    Angle2.Subtract(r, p);

                // With a directly abeam of the probe, r - p is 90°, T is 0 and the step is zero,
                // so the loop stops; with a dead ahead, T is 1 and the step is the whole distance.
                double T = rprime.Cosine();
                Length3 delta =
                    (new RhumbLine(inv, this.start)).Separation();

                Angle5 dprime;
                Length3 eprime;
                // Short distances use a spherical form. The distance becomes an angle, and
                // atan(tan(d)·T) gives the along-track angle. When T and theta fall on different
                // sides of the threshold test, theta is rescaled by a constant. The result is then
                // turned back into a length.
                if (delta < Length3.FromMeters(Constants.GetDouble(6934)))
                {
                    dprime = Angle5.FromRadians(
                        delta.GetValueIn((Length3.LengthUnit)Constants.GetInt(6942)) / Constants.GetDouble(6946));
                    double theta = Math.Atan(Math.Tan(dprime.Radians) * T);
                    if (((T >= Constants.GetDouble(6954)) ? 0 : 1) == Constants.GetInt(6962) !=
                        (((theta >= Constants.GetDouble(6966)) ? 0 : 1) == Constants.GetInt(6974)))
                        theta *= Constants.GetDouble(6978);
                    double tps = Constants.GetDouble(6986);
                    dprime = Angle5.FromRadiansValue(theta);
                    eprime = new Length3(
                        tps * dprime.Degrees,
                        (Length3.LengthUnit)Constants.GetInt(6994));
                }
                else
                {
                    // Longer distances use the flat projection, e.g. delta 10 km with T 0.5 gives
                    // a 5 km step.
                    eprime = T * delta;
                }
                // The tolerance is the larger of the floor n and a multiple of delta, so it grows
                // with the distance still to cover. Very close to a it is replaced by a fixed
                // value.
                Length3[] krib = new Length3[Constants.GetInt(6998)];
                krib[Constants.GetInt(7002)] = n;
                krib[Constants.GetInt(7006)] = Constants.GetDouble(7010) * delta;
                Length3 FT = Length3.Max(krib);
                if (delta < Length3.FromMeters(Constants.GetDouble(7018)))
                    FT = Length3.FromMeters(Constants.GetDouble(7026));
                // Once the projected step is smaller than the tolerance, the current probe is taken
                // as the end of this leg.
                if (eprime.Abs() < FT)
                {
                    this.end = inv;
                    return;
                }
                // When both the probe and the lookahead lie beyond a latitude limit, the end is
                // pinned at a fixed latitude on the start's longitude and the search stops there.
                // It does not run on toward the pole.
                if (inv.Latitude.Degrees > Constants.GetDouble(7034))
                {
                    if (q.Latitude.Degrees > Constants.GetDouble(7042))
                    {
                        this.end =
                            GeoCoordinate.Create2(Angle5.FromRadians(
                                Constants.GetDouble(7050)), this.start.Longitude);
                        return;
                    }
                }
                if (inv.Latitude.Degrees < Constants.GetDouble(7058))
                {
                    if (q.Latitude.Degrees < Constants.GetDouble(7066))
                    {
                        this.end =
                            GeoCoordinate.Create2(Angle5.FromRadians(
                                Constants.GetDouble(7074)), this.start.Longitude);
                        return;
                    }
                }
                // The branch taken depends on eprime's comparison against Length3.NaN. Each branch
                // rescales m by its own constant while m is within its bound.
                if (eprime < Length3.NaN)
                {
                    if (m > Constants.GetDouble(7082))
                        m *= Constants.GetDouble(7090);
                }
                else
                {
                    if (m < Constants.GetDouble(7098)) m *= Constants.GetDouble(7106);
                }
                eprime = eprime * m;
                // tprime sets the lookahead distance for q: a multiple of the step, pushed further
                // by a fixed offset when the step is large.
                Length3 tprime = Constants.GetDouble(7114) * eprime;
                if (eprime.Abs() > new Length3(Constants.GetDouble(7122), (Length3.LengthUnit)Constants.GetInt(7130)))
                {
                    tprime = tprime +
                        Length3.FromMeters(
                            tprime < Length3.NaN
                                ? Constants.GetDouble(7142)
                                : Constants.GetDouble(7134)
                        );
                }
                // inter keeps the old probe so the new probe and the lookahead both advance from
                // the same point along the same bearing r.
                GeoCoordinate inter = inv;
                inv = b.Advance(inter, r, eprime);
                // An invalid position from b.Advance makes the step shrink by a constant and retry
                // until a valid point comes back. The same is done for the lookahead below.
                while (!inv.IsValid)
                {
                    eprime = eprime * Constants.GetDouble(7150);
                    tprime = tprime * Constants.GetDouble(7158);
                    inv = b.Advance(inter, r, eprime);
                }
                q = b.Advance(inter, r, tprime);
                while (!q.IsValid)
                {
                    tprime = tprime * Constants.GetDouble(7166);
                    q = b.Advance(inter, r, tprime);
                }
            }
        }

        /// <summary>
        /// With a valid start the line is empty exactly when end is invalid; with an invalid start
        /// a constant flag decides.
        /// </summary>
        public override bool
            IsEmpty => this.start.IsValid
                ? !this.end.IsValid
                : Constants.GetInt(6490) != 0;

        /// <summary>
        /// rB is the north-south part, the difference of the two Forward() values. When the
        /// latitudes differ enough, the east-west part is dlam·rB/dy, with dy the
        /// isometric-latitude difference. Otherwise dy would be near zero, so the east-west part is
        /// dlam times Reverse at the mean latitude. The two parts are combined under a square root
        /// in meters.
        /// </summary>
        public static Length3 ComputeOffset(
            GeoCoordinate a, 
            GeoCoordinate b
        ) {
            double PhiA = a.Latitude.Radians;
            double LambdaA = a.Longitude.Radians;
            double PhiB = b.Latitude.Radians;
            double LambdaB = b.Longitude.Radians;
            Length3 rA = a.Forward();
            Length3 rB = b.Forward() - rA;

            double dlam = LambdaB - LambdaA;
            // Brings the longitude difference back inside a range by a constant shift at either
            // bound.
            if (dlam > Constants.GetDouble(6494))
            {
                dlam -= Constants.GetDouble(6502);
            }
            else if (dlam < Constants.GetDouble(6510))
            {
                dlam += Constants.GetDouble(6518);
            }

            double dy;
            Length3 dx;

            if (Math.Abs(PhiB - PhiA) > Constants.GetDouble(6526))
            {
                dy = b.IsometricLatitude.Radians - a.IsometricLatitude.Radians;
                dx = (dlam * rB) / dy;
            }
            else
            {
                GeoCoordinate med =
                    GeoCoordinate.Create2((PhiA + PhiB) / Constants.GetDouble(6534), Constants.GetDouble(6542), (Phase2)Constants.GetInt(6550));
                dx = med.Reverse((Phase2)Constants.GetInt(6554)) * dlam;
            }
            return new Length3(
                Math.Sqrt(Math.Pow(rB.GetMeters(), Constants.GetDouble(6558)) + Math.Pow(dx.GetMeters(), Constants.GetDouble(6566))),
                (Length3.LengthUnit)Constants.GetInt(6574)
            );
        }

        protected override Length3 Measure(
            GeoCoordinate a,
            GeoCoordinate b
        ) {
            return ComputeOffset(a, b);
        }

        /// <summary>
        /// The bounding rectangle is spanned by the two end points only, each wrapped in a
        /// HexCoordinate.
        /// </summary>
        protected override LatLngRect BuildBounds()
        {
            return new LatLngRect(
                new HexCoordinate(this.Start),
                new HexCoordinate(this.End)
            );
        }

        public override GeoCoordinate Start => this.start;

        public override GeoCoordinate End => this.end;

        /// <summary>
        /// Bearing from start to end. EndBearing is the reverse bearing, end to start, passed through
        /// Increment.
        /// </summary>
        public override Angle2 StartBearing => 
            this.BearingBetween(
                this.start,
                this.end
            );

        public override Angle2 EndBearing =>
            this.BearingBetween(this.end, this.start).Increment();

        public sealed override Angle2 BearingBetween(
            GeoCoordinate a,
            GeoCoordinate b
        ) {
            return ComputeBearing(a, b);
        }

        /// <summary>
        /// With the flag zero, failures come back as GeoCoordinate.Invalid. The retry loops in the
        /// searching constructor test for that through IsValid.
        /// </summary>
        public sealed override GeoCoordinate Advance(
            GeoCoordinate a,
            Angle2 b,
            Length3 c
        ) {
            return ComputeDestination(a, b, c, Constants.GetInt(6578) != 0);
        }

        internal override GeoCoordinate MidpointOf(
            GeoCoordinate a,
            GeoCoordinate b
        ) {
            return ComputeMidpoint(a, b);
        }

        /// <summary>
        /// Both points become 3D vectors. When their z values nearly match, or the z part k of
        /// their horizontal cross product is near zero, and the mean z is small, the midpoint is
        /// built from the vectors directly. Otherwise the isometric latitudes and the longitudes
        /// are averaged and converted back.
        /// </summary>
        public static GeoCoordinate ComputeMidpoint(
            GeoCoordinate a,
            GeoCoordinate b
        ) {
            Coordinate2 ae = a.ToVector3();

            double x;
            double y;
            double z;
            ae.Convert(out x, out y, out z, (Phase)Constants.GetInt(6582), (Coordinate2.ConversionMode)Constants.GetInt(6586));

            Coordinate2 j = b.ToVector3();
            double m;
            double n;
            double p;
            j.Convert(out m, out n, out p, (Phase)Constants.GetInt(6590), (Coordinate2.ConversionMode)Constants.GetInt(6594));
            double z_lat = z - p;
            // k is zero when both vectors lie in the same plane through the polar axis.
            double k = x * n - y * m;

            if (Math.Abs(z_lat) < Constants.GetDouble(6598) ||
                Math.Abs(k) < Constants.GetDouble(6606))
            {
                double mean = (z + p) / Constants.GetDouble(6614);
                if (Math.Abs(mean) < Constants.GetDouble(6622))
                {
                    double sx = Math.Sqrt(Math.Pow(x, Constants.GetDouble(6630)) + Math.Pow(y, Constants.GetDouble(6638)));
                    double sm = Math.Sqrt(Math.Pow(m, Constants.GetDouble(6646)) + Math.Pow(n, Constants.GetDouble(6654)));
                    // x·sm + m·sx equals sx·sm·(x/sx + m/sm), so (dx, dy) points along the
                    // bisector of the two horizontal directions. abs then rescales it against the
                    // mean z.
                    double dx = (x * sm + m * sx);
                    double dy = (y * sm + n * sx);
                    double abs = Math.Sqrt((Constants.GetDouble(6662) - Math.Pow(mean, Constants.GetDouble(6670))) / (Math.Pow(dx, Constants.GetDouble(6678)) + Math.Pow(dy, Constants.GetDouble(6686))));
                    dx *= abs;
                    dy *= abs;
                    return GeoCoordinate.FromVector(dx, dy, mean);
                }
            }


            // p1 and l2 hold the isometric latitudes of a and b; l1 and p2 hold their longitudes.
            Angle5 satel = a.IsometricLatitude;
            double p1 = satel.Radians;
            double l1 = a.Longitude.Radians;
            satel = b.IsometricLatitude;
            double l2 = satel.Radians;
            double p2 = b.Longitude.Radians;
            GeoCoordinate new1 = GeoCoordinate.FromConformal((p1 + l2) / Constants.GetDouble(6694), Constants.GetDouble(6702), (Phase2)Constants.GetInt(6710));
            satel = new1.Latitude;
            double po = satel.Radians;
            double d2 = (l1 + p2) / Constants.GetDouble(6714);
            // When the longitudes are far apart, the plain average is shifted by one of two
            // constants, chosen by its sign.
            if (Math.Abs(l1 - p2) > Constants.GetDouble(6722))
                d2 += d2 < Constants.GetDouble(6730) ? Constants.GetDouble(6746) : Constants.GetDouble(6738);
            return GeoCoordinate.Create2(po, d2, (Phase2)Constants.GetInt(6754));
        }

        public override Interval Span(GeoCoordinate a, GeoCoordinate b)
        {
            return new RhumbLine(a, b);
        }

        internal override int Depth => Constants.GetInt(6758);

        public override ToggleState3 Kind => (ToggleState3)Constants.GetInt(6762);

        protected override bool IsPoint => Constants.GetInt(6766) != 0;

        protected override bool HasMiddle =>
            Angle5.LessThan(
                Interval.Quotient(
                    this.Start.Longitude,
                    this.End.Longitude
                ), 
                Interval.ScalarOne);

        /// <summary>
        /// The end of a searching RhumbLine from a onto this line is the point on this line level
        /// with a.
        /// </summary>
        protected override GeoCoordinate Project(
            GeoCoordinate a) {
            return (new RhumbLine(a, this)).End;

        }

        protected override bool IsSingular() => Constants.GetInt(6770) != 0;

        /// <summary>
        /// daa is the share of the start-to-end longitude span already covered at longitude a. The
        /// isometric latitude is blended with weights (constant − daa) for the start and daa for
        /// the end. For example, daa 0.25 gives the end's isometric latitude a weight of 0.25. The
        /// blend is converted back at longitude a.
        /// </summary>
        protected override GeoCoordinate PointAtLongitude(
            Angle5 a)
        {
            GeoCoordinate pss = this.Start;
            Angle5 d1 =
                Interval.Quotient(pss.Longitude, a);

            double da = d1.Degrees;
            pss = this.Start;
            Angle5 d2 =
                Interval.Quotient(pss.Longitude, this.End.Longitude);
            double daa = da / d2.Degrees;
            double n11 = Constants.GetDouble(6774) - daa;
            pss = this.Start;
            Angle5 n11p = Angle5.Multiply(n11, pss.IsometricLatitude);
            double x = daa;
            pss = this.End;
            Angle5 n12p = Angle5.Multiply(x, pss.IsometricLatitude);

            return GeoCoordinate.FromConformal(Angle5.Add(n11p, n12p), a);
        }

        protected override bool IsUnbounded() => Constants.GetInt(6782) != 0;

        /// <summary>
        /// The bearing is atan2 of the wrapped longitude difference F over the isometric-latitude
        /// difference E. Due north gives F = 0, E &gt; 0 and 0; due east gives E = 0, F &gt; 0 and
        /// π/2.
        /// </summary>
        private static Angle2 ComputeBearing(
            GeoCoordinate a, 
            GeoCoordinate b
        ) {
            Angle5 satel = a.IsometricLatitude;
            double A = satel.Radians;
            satel = a.Longitude;
            double B = satel.Radians;
            satel = b.IsometricLatitude;
            double C = satel.Radians;
            satel = b.Longitude;
            double D = satel.Radians;

            double E = C - A;
            double F = D - B;
            if (F > Constants.GetDouble(6786))
            {
                F -= Constants.GetDouble(6794);
            }
            else if (F < Constants.GetDouble(6802))
            {
                F += Constants.GetDouble(6810);
            }

            return new Angle2(Math.Atan2(F, E), (Phase2)Constants.GetInt(6818));
        }

        /// <summary>
        /// The distance splits into a north part dt = c·cos(b), added to a.Forward() and inverted
        /// to the new latitude lg, and an east part f = c·sin(b). The longitude change is f times
        /// the isometric-latitude change over dt. A bearing of 0 makes f zero, so the longitude
        /// stays the same.
        /// </summary>
        private static GeoCoordinate ComputeDestination(
            GeoCoordinate a,
            Angle2 b,
            Length3 c,
            bool d
        ) {
            // An invalid start throws when d is true and otherwise yields GeoCoordinate.Invalid.
            if (!a.IsValid)
            {
                if (d)
                    throw new ArgumentException("Plottet position er ugyldig");
                return GeoCoordinate.Invalid;
            }

            double xa, ya;
            xa = a.Latitude.Radians;
            ya = a.Longitude.Radians;

            Length3 dt = c * b.Cosine();
            Length3 lat = a.Forward() + dt;

            double lg = GeoCoordinate.Inverse((Phase2)Constants.GetInt(6822), lat);

            Length3 f = c * b.Sine();
            Length3 h = dt.Abs();
            GeoCoordinate prs;
            double df, mp, o;
            // Dividing by dt is only done when the north part is large. For near east-west courses
            // the longitude change is f over Reverse at the mean latitude.
            if (h.GetMeters() > Constants.GetDouble(6826))
            {
                prs = GeoCoordinate.Create2(lg, Constants.GetDouble(6834), (Phase2)Constants.GetInt(6842));
                double iso = prs.IsometricLatitude.Radians;
                df = iso - a.IsometricLatitude.Radians;
                mp = (f * df) / dt;
            }
            else
            {
                o = (xa + lg) / Constants.GetDouble(6846);
                Length3 g = f;
                prs = GeoCoordinate.Create2(o, Constants.GetDouble(6854), (Phase2)Constants.GetInt(6862));
                mp = g / prs.Reverse((Phase2)Constants.GetInt(6866));
            }

            // A longitude change beyond the limit is rejected the same way as an invalid start: it
            // throws when d is set and otherwise returns Invalid.
            if (Math.Abs(mp) > Constants.GetDouble(6870))
            {
                if (d)
                    throw new ArgumentException("Der er for store afstande mellem overflyvningskordinater på ruten");
                return GeoCoordinate.Invalid;
            }

            double res = ya + mp;
            // The new longitude is shifted back by a constant when it passes either bound.
            if (res < Constants.GetDouble(6878))
                res += Constants.GetDouble(6886);
            else if (res > Constants.GetDouble(6894))
                res -= Constants.GetDouble(6902);

            return GeoCoordinate.Create2(lg, res, (Phase2)Constants.GetInt(6910));
        }

        public override string ToString()
        {
            return String.Format("[{0},{1}]", this.Start, this.End);
        }
    }
}
