/*
 * Models a curve between two points on an ellipsoid whose axes come from GeoCoordinate, and
 * answers distance, bearing, midpoint, bounds and projection queries for it. Distances and start
 * bearings come from an iterative inverse solution (DistanceBetween, SolveInverse), and new points
 * come from an iterative direct solution (SolveDirect). Advance and BearingBetween route the base
 * Interval's generic stepping and bearing calls into these solvers. A curve is fixed by two
 * points, by a start, bearing and distance, or by searching another Interval for the point closest
 * to a given start. Midpoint pairs a chord midpoint with a one-dimensional search
 * (SurfaceDistance, MoveToSurface), and BuildBounds widens the end-point rectangle in latitude for
 * curves that change more in longitude than in latitude.
 */
using System;

namespace Routing
{
    /// <summary>
    /// _start and _end are written only by the constructors, so a curve's end points do not change
    /// after construction.
    /// </summary>
    internal sealed class GeodesicCurve : Interval
    {
        /// <summary>
        /// Tolerance that PointAtLongitude compares against Interval.Quotient of a longitude pair,
        /// both in its early end-point returns and in its loop condition.
        /// </summary>
        private static readonly Angle5 PointTolerance = Angle5.FromRadians(
            Constants.GetDouble(6454));

        /// <summary>
        /// Angle against which IsUnbounded tests both the latitude span and the longitude span of
        /// Bounds; it is computed once from three configured values and a square root.
        /// </summary>
        private static readonly Angle5 UnboundedThreshold = Angle5.FromRadians(
            Constants.GetDouble(6462) / (Constants.GetDouble(6470) * System.Math.Sqrt(Constants.GetDouble(6478))));

        /// <summary>
        /// _end is whatever a constructor stored: a caller's point, a SolveDirect result, or the
        /// closest point found by the search constructor.
        /// </summary>
        private GeoCoordinate _end;
        private GeoCoordinate _start;

        /// <summary>
        /// Keeps both points as given without checking them; an invalid end later makes IsEmpty
        /// report true.
        /// </summary>
        public GeodesicCurve(GeoCoordinate start, GeoCoordinate end)
        {
            _start = start;
            _end = end;
        }

        /// <summary>
        /// The end comes from SolveDirect, which returns its origin when distance equals
        /// Length3.NaN, so such a call gives a curve whose End equals its Start.
        /// </summary>
        public GeodesicCurve(GeoCoordinate start, Angle2 bearing,
            Length3 distance)
        {
            _start = start;
            _end = SolveDirect(_start, bearing, distance);
        }

        /// <summary>
        /// Finds where curve comes closest to _start and stores that point as _end. The search
        /// starts at curve's end points and moves along curve by the along-track share of the
        /// distance to _start, given by the cosine of the angle between curve's direction and the
        /// direction to _start.
        /// </summary>
        public GeodesicCurve(GeoCoordinate start, Interval curve)
        {
            // _start is set first because every pass of the search below measures toward it.
            _start = start;

            // A curve whose Separation equals Length3.NaN is answered with its own Start, and the
            // search is skipped.
            if (curve.Separation() == Length3.NaN)
            {
                _end = curve.Start;
                return;
            }

            Length3 stepFloor = Length3.FromMeters(Constants.GetDouble(6198));

            // clast is the current estimate and cbest is a look-ahead point; the bearing from
            // clast to cbest on curve gives the direction of travel for the next pass.
            GeoCoordinate clast = curve.Start;
            GeoCoordinate cbest = curve.End;
            // proximity is a step multiplier that persists across passes and is grown or shrunk
            // below according to the test on step.
            double proximity = Constants.GetDouble(6206);
            while (true)
            {
                // Both bearings are taken at clast: invBearing runs along curve toward cbest, and
                // startBearing runs on this geodesic toward _start, so lastDelta is the cosine of
                // the angle between the direction of travel and the target.
                Angle2 invBearing = curve.BearingBetween(clast, cbest);
                Angle2 startBearing = BearingBetween(clast, _start);
                Angle2 deltaBearing = Angle2.Subtract(
                    invBearing, startBearing);

                // For lastDelta 0.5 and distance 1000 m, the far branch below gives a step of 500
                // m; a negative cosine makes step negative.
                double lastDelta = deltaBearing.Cosine();
                Length3 distance = DistanceBetween(clast, _start);
                Angle5 bm;
                Length3 step;

                // Near-target branch: the distance is turned into an angle bm, and
                // atan(tan(bm)·lastDelta) gives the along-track angle, the spherical form of the
                // product the far branch uses.
                if (distance < Length3.FromMeters(Constants.GetDouble(6214)))
                {
                    bm = Angle5.FromRadians(
                        distance.GetValueIn((Length3.LengthUnit)Constants.GetInt(6222)) / Constants.GetDouble(6226));

                    double startBeliefInRadians = System.Math.Atan(System.Math.Tan(bm.Radians) * lastDelta);

                    // Each side maps a value to 0 or 1 by comparing it with a threshold; when the
                    // flags for lastDelta and for the along-track angle disagree,
                    // startBeliefInRadians is multiplied by a configured factor.
                    if (((lastDelta >= Constants.GetDouble(6234) ? 0 : 1) == Constants.GetInt(6242)) != ((startBeliefInRadians >= Constants.GetDouble(6246) ? 0 : 1) == Constants.GetInt(6254)))
                    {
                        startBeliefInRadians *= Constants.GetDouble(6258);
                    }

                    double length = Constants.GetDouble(6266);

                    // The along-track angle is wrapped as an Angle5, and its Value times a fixed
                    // length in a configured unit becomes step.
                    bm = Angle5.FromRadiansValue(startBeliefInRadians);
                    step = new Length3(length * bm.Value,
                        (Length3.LengthUnit)Constants.GetInt(6274));
                }
                else
                {
                    // Far branch: the plain along-track share of the straight distance.
                    step = lastDelta * distance;
                }

                Length3[] candidates = new Length3[Constants.GetInt(6278)];
                candidates[Constants.GetInt(6282)] = stepFloor;
                candidates[Constants.GetInt(6286)] = Constants.GetDouble(6290) * distance;

                // The step threshold is the larger of a fixed floor and a fraction of the current
                // distance, and very close points use a fixed value instead. Once the step falls
                // below this threshold the loop ends with clast as the result.
                Length3 delta = Length3.Max(candidates);
                if (distance < Length3.FromMeters(Constants.GetDouble(6298)))
                {
                    delta = Length3.FromMeters(Constants.GetDouble(6306));
                }

                // Stopping here returns clast, the point the last pass moved to, not the
                // look-ahead point cbest.
                if (step.Abs() < delta)
                {
                    _end = clast;
                    return;
                }

                // If both clast and cbest lie above a configured latitude, the search ends at a
                // fixed latitude with _start's longitude instead of stepping further; the block
                // after this one does the same on the low side.
                bm = clast.Latitude;
                if (bm.Value > Constants.GetDouble(6314))
                {
                    bm = cbest.Latitude;
                    if (bm.Value > Constants.GetDouble(6322))
                    {
                        _end = GeoCoordinate.Create2(Angle5.FromRadians(
                        Constants.GetDouble(6330)), _start.Longitude);
                        return;
                    }
                }

                bm = clast.Latitude;
                if (bm.Value < Constants.GetDouble(6338))
                {
                    bm = cbest.Latitude;
                    if (bm.Value < Constants.GetDouble(6346))
                    {
                        _end = GeoCoordinate.Create2(Angle5.FromRadians(
                        Constants.GetDouble(6354)), _start.Longitude);
                        return;
                    }
                }

                // Comparing step with Length3.NaN chooses which factor updates proximity, and each
                // update applies only while proximity is on the permitted side of its own limit.
                if (step < Length3.NaN)
                {
                    if (proximity > Constants.GetDouble(6362))
                    {
                        proximity *= Constants.GetDouble(6370);
                    }
                }
                else
                {
                    if (proximity < Constants.GetDouble(6378))
                    {
                        proximity *= Constants.GetDouble(6386);
                    }
                }

                // The scaled step moves clast, and destinationProximity, a configured multiple of
                // it, places cbest; for steps longer than a configured length, one of two fixed
                // metre offsets is added, chosen by comparing destinationProximity with
                // Length3.NaN.
                step = step * proximity;
                Length3 destinationProximity = Constants.GetDouble(6394) * step;
                if (step.Abs() > new Length3(Constants.GetDouble(6402), (Length3.LengthUnit)Constants.GetInt(6410)))
                {
                    destinationProximity = destinationProximity +
                        Length3.FromMeters(destinationProximity < Length3.NaN
                            ? Constants.GetDouble(6422)
                            : Constants.GetDouble(6414));
                }

                // cstart holds the position before the move, so clast and cbest are both advanced
                // from the same point along the same invBearing; using clast after it is
                // reassigned would offset cbest by the step.
                GeoCoordinate cstart = clast;
                clast = curve.Advance(cstart, invBearing, step);
                // Advance can give an invalid coordinate, for instance past a pole. The step is
                // shrunk repeatedly until the point is valid. This loop ends only once curve.Advance
                // returns a valid coordinate.
                while (!clast.IsValid)
                {
                    step = step * Constants.GetDouble(6430);
                    destinationProximity = destinationProximity * Constants.GetDouble(6438);
                    clast = curve.Advance(cstart, invBearing, step);
                }

                // cbest has its own shrink loop with its own factor, so step stays as it was once
                // clast is valid.
                cbest = curve.Advance(cstart, invBearing, destinationProximity);
                while (!cbest.IsValid)
                {
                    destinationProximity = destinationProximity * Constants.GetDouble(6446);
                    cbest = curve.Advance(cstart, invBearing, destinationProximity);
                }
            }
        }

        public override bool IsEmpty
        {
            get
            {
                // With a valid start, the curve is empty exactly when its end is invalid; with an
                // invalid start, a configured flag is returned.
                if (_start.IsValid)
                    return !_end.IsValid;
                return Constants.GetInt(4502) != 0;
            }
        }

        /// <summary>
        /// Iteratively solves for the distance between two points on the ellipsoid and returns it
        /// in a configured unit. The steps repeat the distance part of SolveInverse one for one, so
        /// any change to a formula must be made in both methods.
        /// </summary>
        public static Length3 DistanceBetween(GeoCoordinate a, GeoCoordinate b)
        {
            // Each converted vector supplies the longitude as atan2(y, x), the cosine term as the
            // length of (x, y), and the sine term as z, so the code depends on the vector having
            // unit length; for (0.6, 0, 0.8) this gives longitude 0, cosU 0.6, ratio about 1.333
            // and sinU 0.8.
            Coordinate2 a2 = a.ToVector3();
            Coordinate2 b2 = b.ToVector3();

            double x1, y1, z1;
            a2.Convert(out x1, out y1, out z1, (Phase)Constants.GetInt(4506), (Coordinate2.ConversionMode)Constants.GetInt(4510));

            double x2, y2, z2;
            b2.Convert(out x2, out y2, out z2, (Phase)Constants.GetInt(4514), (Coordinate2.ConversionMode)Constants.GetInt(4518));

            double longitude1 = System.Math.Atan2(y1, x1);
            double longitude2 = System.Math.Atan2(y2, x2);

            double aa = GeoCoordinate.SemiMajorAxis;
            // bb is the flattening (a − b)/a, so semi-axes of 10 and 9 give 0.1; f is a configured
            // value minus bb, and together with aa it scales the final distance.
            double bb = (GeoCoordinate.SemiMajorAxis - GeoCoordinate.SemiMinorAxis) / GeoCoordinate.SemiMajorAxis;
            // e is the convergence tolerance on successive values of lambda.
            double e = Constants.GetDouble(4522);
            double f = Constants.GetDouble(4530) - bb;

            double cosU1 = System.Math.Sqrt(System.Math.Pow(x1, Constants.GetDouble(4538)) + System.Math.Pow(y1, Constants.GetDouble(4546)));
            double ratio1 = z1 / cosU1;

            double cosU2 = System.Math.Sqrt(System.Math.Pow(x2, Constants.GetDouble(4554)) + System.Math.Pow(y2, Constants.GetDouble(4562)));
            double ratio2 = z2 / cosU2;
            double sinU1 = z1;
            // The products are built from the ratios, so cosU1SinU2 equals cosU1·z2 and sinU1SinU2
            // equals z1·z2; a point on the axis gives cosU 0 and an infinite ratio.
            double cosU1CosU2 = cosU1 * cosU2;
            double cosU1SinU2 = cosU1CosU2 * ratio2;
            double sinU1SinU2 = cosU1SinU2 * ratio1;
            // lambda starts as the plain longitude difference and is refined on each pass.
            double lambda = longitude2 - longitude1;
            int iterations = Constants.GetInt(4570);

            double sinLambda, cosLambda, sinSigma, cosSigma, sigma, sinAlpha, cosSqAlpha, cos2SigmaM, cos2SigmaMTerm, change;
            // Each pass recomputes sigma, the azimuth terms and cos2SigmaM from lambda and then
            // produces a corrected lambda; the loop stops when lambda changes by no more than e,
            // or when the counter reaches its configured cap, in which case the last lambda is
            // kept.
            do
            {
                sinLambda = System.Math.Sin(lambda);
                cosLambda = System.Math.Cos(lambda);

                double crossA = cosU2 * sinLambda;
                double crossB = cosU1SinU2 - sinU1 * cosU2 * cosLambda;
                sinSigma = System.Math.Sqrt(System.Math.Pow(crossA, Constants.GetDouble(4574)) + System.Math.Pow(crossB, Constants.GetDouble(4582)));
                cosSigma = cosU1CosU2 * cosLambda + sinU1SinU2;
                sigma = System.Math.Atan2(sinSigma, cosSigma);

                // sinAlpha keeps its configured default when sinLambda equals the test value, and
                // on that path there is no division by sinSigma.
                sinAlpha = Constants.GetDouble(4590);
                if (sinLambda != Constants.GetDouble(4598))
                {
                    sinAlpha = cosU1CosU2 * sinLambda / sinSigma;
                }

                cosSqAlpha = -System.Math.Pow(sinAlpha, Constants.GetDouble(4606)) + Constants.GetDouble(4614);
                cos2SigmaM = Constants.GetDouble(4622) * sinU1SinU2;
                // cos2SigmaM is recomputed from cosSigma only when cosSqAlpha is above its
                // threshold; otherwise the scaled sinU1SinU2 value stays.
                if (cosSqAlpha > Constants.GetDouble(4630))
                {
                    cos2SigmaM = -cos2SigmaM / cosSqAlpha + cosSigma;
                }

                cos2SigmaMTerm = System.Math.Pow(cos2SigmaM, Constants.GetDouble(4638)) * Constants.GetDouble(4646) - Constants.GetDouble(4654);
                // c weights the longitude correction and depends only on bb and cosSqAlpha.
                double c = ((Constants.GetDouble(4662) * cosSqAlpha + Constants.GetDouble(4670)) * bb + Constants.GetDouble(4678)) * cosSqAlpha * bb / Constants.GetDouble(4686);
                double previousLambda = lambda;
                lambda = ((cos2SigmaMTerm * cosSigma * c + cos2SigmaM) * sinSigma * c + sigma) * sinAlpha;

                lambda = (Constants.GetDouble(4694) - c) * lambda * bb + longitude2 - longitude1;
                iterations += Constants.GetInt(4702);

                // The capped exit breaks before change is assigned, so the while condition is not
                // evaluated on that path.
                if (iterations >= Constants.GetInt(4706))
                {
                    break;
                }

                change = System.Math.Abs(previousLambda - lambda);
            } while (change > e);

            // After the loop, k1 and the series coefficients A and B are derived from cosSqAlpha
            // and f, and the distance is the corrected sigma times coefficientA, aa and f.
            double k1 = System.Math.Sqrt((Constants.GetDouble(4718) / System.Math.Pow(f, Constants.GetDouble(4726)) - Constants.GetDouble(4734)) * cosSqAlpha + Constants.GetDouble(4742)) + Constants.GetDouble(4750);
            k1 = (k1 - Constants.GetDouble(4758)) / k1;
            double coefficientA = Constants.GetDouble(4766) - k1;
            coefficientA = (System.Math.Pow(k1, Constants.GetDouble(4774)) / Constants.GetDouble(4782) + Constants.GetDouble(4790)) / coefficientA;
            double coefficientB = (Constants.GetDouble(4798) * System.Math.Pow(k1, Constants.GetDouble(4806)) - Constants.GetDouble(4814)) * k1;

            double product = cos2SigmaMTerm * cosSigma;
            double distance = Constants.GetDouble(4822) - cos2SigmaMTerm - cos2SigmaMTerm;
            distance = ((((System.Math.Pow(sinSigma, Constants.GetDouble(4830)) * Constants.GetDouble(4838) - Constants.GetDouble(4846)) * distance * cos2SigmaM * coefficientB / Constants.GetDouble(4854) - product) * coefficientB / Constants.GetDouble(4862) + cos2SigmaM) * sinSigma * coefficientB + sigma) * coefficientA * aa * f;
            return new Length3(distance, (Length3.LengthUnit)Constants.GetInt(4870));
        }

        protected override Length3 Measure(GeoCoordinate a, GeoCoordinate b)
        {
            // The base class's measuring hook is answered by the static ellipsoid distance.
            return DistanceBetween(a, b);
        }

        /// <summary>
        /// Gets the Double-Precision Start Location.
        /// </summary>
        public override GeoCoordinate Start
        {
            get { return _start; }
        }

        /// <summary>
        /// Gets the Double-Precision End Location
        /// </summary>
        public override GeoCoordinate End
        {
            get { return _end; }
        }

        /// <summary>
        /// Builds the latitude/longitude rectangle that encloses this curve.
        /// </summary>
        protected override LatLngRect BuildBounds()
        {
            // Reads the four end-point angles as raw values, fetching Start and End again for each
            // one.
            GeoCoordinate f = Start;
            Angle5 o = f.Latitude;
            double latitude1 = o.Value;
            f = Start;
            o = f.Longitude;
            double longitude1 = o.Value;
            f = End;
            o = f.Latitude;
            double latitude2 = o.Value;
            f = End;
            o = f.Longitude;
            double longitude2 = o.Value;

            // When deltaLongitude exceeds one configured value, it is replaced by another
            // configured value minus itself.
            double deltaLongitude = System.Math.Abs(longitude1 - longitude2);
            if (deltaLongitude > Constants.GetDouble(4874))
                deltaLongitude = Constants.GetDouble(4882) - deltaLongitude;
            double deltaLatitude = System.Math.Abs(latitude1 - latitude2);

            // p, the rectangle spanned by the end points, is returned unchanged for curves that
            // change more in latitude than in longitude or whose longitude change is below a
            // threshold; in the wide case further down, it still supplies West and East.
            LatLngRect p = new LatLngRect(Start, End);

            if (deltaLatitude > deltaLongitude || deltaLongitude < Constants.GetDouble(4890))
                return p;

            double closestLatitude;

            // Curves with a small latitude change and a longitude change within a configured range
            // get their rectangle rebuilt from adjusted upper and lower latitudes and the
            // end-point longitudes.
            if (deltaLatitude < Constants.GetDouble(4898))
            {
                if (deltaLongitude < Constants.GetDouble(4906))
                {
                    // closestLatitude starts at the higher end-point latitude: above one threshold
                    // it is pinned to a fixed value, and between the two thresholds it is moved
                    // toward the latitude of a constructed point m.
                    closestLatitude = System.Math.Max(latitude1, latitude2);

                    if (closestLatitude > Constants.GetDouble(4914))
                    {
                        if (closestLatitude > Constants.GetDouble(4922))
                        {
                            closestLatitude = Constants.GetDouble(4930);
                        }
                        else
                        {
                            GeoCoordinate t = latitude1 > latitude2 ? Start : End;
                            // A is the higher end point and B the lower one; k scales B's x and y
                            // so that s = (l2·k, m2·k, z) has a squared length equal to the
                            // configured value in k's numerator, and m is read from the sum A + s.
                            Coordinate2 A = t.ToVector3();
                            t = latitude1 > latitude2 ? End : Start;
                            Coordinate2 B = t.ToVector3();
                            double x, y, z;
                            A.Convert(out x, out y, out z, (Phase)Constants.GetInt(4938), (Coordinate2.ConversionMode)Constants.GetInt(4942));
                            double l2, m2, n2;
                            B.Convert(out l2, out m2, out n2, (Phase)Constants.GetInt(4946), (Coordinate2.ConversionMode)Constants.GetInt(4950));

                            double k = (Constants.GetDouble(4954) - Square(z)) / (Square(l2) + Square(m2));
                            k = System.Math.Sqrt(k);
                            Vector3D2 s = new Vector3D2(l2 * k, m2 * k, z);
                            GeoCoordinate m = GeoCoordinate.FromVector(x + s.X, y + s.Y,
                                z + s.Z);

                            o = m.Latitude;

                            // closestLatitude moves a configured fraction of alp toward m's
                            // latitude and is then capped at a fixed value.
                            double alp = o.Value - closestLatitude;
                            closestLatitude += alp * Constants.GetDouble(4962);
                            if (closestLatitude > Constants.GetDouble(4970))
                                closestLatitude = Constants.GetDouble(4978);
                        }
                    }

                    // Despite its name, closestLongitude holds the lower end-point latitude; the
                    // steps mirror the upper-latitude case, with the roles of the points swapped
                    // and the comparisons reversed.
                    double closestLongitude = System.Math.Min(latitude1, latitude2);
                    if (closestLongitude < Constants.GetDouble(4986))
                    {
                        if (closestLongitude < Constants.GetDouble(4994))
                        {
                            closestLongitude = Constants.GetDouble(5002);
                        }
                        else
                        {
                            GeoCoordinate t = latitude1 < latitude2 ? Start : End;
                            Coordinate2 A = t.ToVector3();
                            t = latitude1 < latitude2 ? End : Start;
                            Coordinate2 B = t.ToVector3();
                            double x, y, z;
                            A.Convert(out x, out y, out z, (Phase)Constants.GetInt(5010), (Coordinate2.ConversionMode)Constants.GetInt(5014));
                            double l2, m2, n2;
                            B.Convert(out l2, out m2, out n2, (Phase)Constants.GetInt(5018), (Coordinate2.ConversionMode)Constants.GetInt(5022));

                            double k = (Constants.GetDouble(5026) - Square(z)) / (Square(l2) + Square(m2));
                            k = System.Math.Sqrt(k);
                            Vector3D2 s = new Vector3D2(l2 * k, m2 * k, z);
                            GeoCoordinate m = GeoCoordinate.FromVector(x + s.X, y + s.Y,
                                z + s.Z);

                            o = m.Latitude;

                            double alp = o.Value - closestLongitude;
                            closestLongitude += alp * Constants.GetDouble(5034);

                            if (closestLongitude < Constants.GetDouble(5042))
                                closestLongitude = Constants.GetDouble(5050);
                        }
                    }
                    // The rebuilt rectangle spans closestLatitude to closestLongitude in latitude
                    // and longitude1 to longitude2 in longitude.
                    return new LatLngRect(GeoCoordinate.Create2(Angle5.FromRadians(closestLatitude), Angle5.FromRadians(longitude1)), GeoCoordinate.Create2(Angle5.FromRadians(closestLongitude), Angle5.FromRadians(longitude2)));
                }
            }

            // Remaining cases: a rectangle around the midpoint, whose radius is a configured
            // fraction of the separation plus a fixed length, supplies North and South, while p
            // keeps the end-point West and East.
            GeoCoordinate midpoint = Mid();
            Length3 radius =
                (Separation() * Constants.GetDouble(5058)) +
                    new Length3(
                        Constants.GetDouble(5066),
                        (Length3.LengthUnit)Constants.GetInt(5074));

            LatLngRect aroundMidpoint = new LatLngRect(new HexCoordinate(midpoint), radius);

            return new LatLngRect(aroundMidpoint.North, aroundMidpoint.South, p.West, p.East,
                (Phase2)Constants.GetInt(5078));
        }

        /// <summary>
        /// Gets the forward azimuth from the start location to the end location
        /// </summary>
        public override Angle2 StartBearing
        {
            // Recomputed on every read through a full inverse iteration.
            get { return BearingBetween(_start, _end); }
        }

        /// <summary>
        /// Gets the reverse azimuth from end to start location.
        /// </summary>
        public override Angle2 EndBearing
        {
            get
            {
                // Takes the bearing from the end back to the start and applies Increment to it.
                return BearingBetween(_end, _start).Increment();
            }
        }
        #region Override

        /// <summary>
        /// Determines the starting azimuth for a geodesic line given its end points.
        /// </summary>
        public sealed override Angle2 BearingBetween(GeoCoordinate from, GeoCoordinate to)
        {
            // Every call runs a complete SolveInverse iteration; the search constructor calls this
            // on each pass.
            return ComputeStartBearing(from, to);
        }

        /// <summary>
        /// Given a starting location, a forward azimuth and range solves for the ending location.
        /// </summary>
        public sealed override GeoCoordinate Advance(GeoCoordinate origin, Angle2 bearing, Length3 distance)
        {
            // Stepping along a GeodesicCurve, including the search constructor's curve.Advance
            // when curve is a GeodesicCurve, ends up in SolveDirect.
            return SolveDirect(origin, bearing, distance);
        }
        #endregion

        /// <summary>
        /// Returns the midpoint of the geodesic between two locations.
        /// </summary>
        public static GeoCoordinate Midpoint(GeoCoordinate a, GeoCoordinate b)
        {
            // Converts both points; pairs whose squared chord length exceeds a threshold are
            // answered by walking a configured fraction of the ellipsoid distance along the start
            // bearing.
            Coordinate2 w = a.ToVector3();
            double x1, y1, z1;
            w.Convert(out x1, out y1, out z1, (Phase)Constants.GetInt(5082), (Coordinate2.ConversionMode)Constants.GetInt(5086));

            w = b.ToVector3();
            double x2, y2, z2;
            w.Convert(out x2, out y2, out z2, (Phase)Constants.GetInt(5090), (Coordinate2.ConversionMode)Constants.GetInt(5094));

            if (Square(x1 - x2) + Square(y1 - y2) + Square(z1 - z2) >
                Constants.GetDouble(5098))
            {
                return SolveDirect(a, ComputeStartBearing(a, b),
                    Constants.GetDouble(5106) * DistanceBetween(a, b));
            }

            // Nearer pairs start from the averaged vector.
            double xm = (x1 + x2) / Constants.GetDouble(5114);
            double ym = (y1 + y2) / Constants.GetDouble(5122);
            double zm = (z1 + z2) / Constants.GetDouble(5130);

            // h is the length of the average, and zm / h is NaN when both are zero; for example
            // (1, 0, 0) and (−1, 0, 0) sum to the zero vector, and a substitute vector is then
            // built.
            double h = System.Math.Sqrt(Square(xm) + Square(ym) + Square(zm));
            if (double.IsNaN(zm / h))
            {
                // The substitute is the cross product of point 1 with (dx, dy, dz), where dx and
                // dy come from the coordinate differences, each shifted by one of two configured
                // values according to its sign, and dz is configured.
                double dx = y2 - y1, dy = x1 - x2;
                double dz = Constants.GetDouble(5138);

                dx += (dx > Constants.GetDouble(5146))
                    ? Constants.GetDouble(5162)
                    : Constants.GetDouble(5154);
                dy += (dy > Constants.GetDouble(5170))
                    ? Constants.GetDouble(5186)
                    : Constants.GetDouble(5178);

                xm = y1 * dz - z1 * dy;
                ym = z1 * dx - x1 * dz;
                zm = x1 * dy - y1 * dx;
            }

            // Identical points skip the search and return the averaged vector unchanged.
            if (x1 != x2 || y1 != y2 || z1 != z2)
            {
                // v is the cross product of the difference (p2 − p1) with the averaged vector; the
                // search runs over the family of points that SurfaceDistance and MoveToSurface
                // build from the average, v and lambda.
                double vx = (y2 - y1) * zm - (z2 - z1) * ym;
                double vy = (z2 - z1) * xm - (x2 - x1) * zm;
                double vz = (x2 - x1) * ym - (y2 - y1) * xm;

                // Three trial lambdas and their SurfaceDistance values form a bracket for a
                // minimum.
                double low = Constants.GetDouble(5194);
                double fLow = SurfaceDistance(xm, ym, zm, vx, vy, vz, low);
                double mid = Constants.GetDouble(5202);
                double fMid = SurfaceDistance(xm, ym, zm, vx, vy, vz, mid);
                double high = Constants.GetDouble(5210);
                double fHigh = SurfaceDistance(xm, ym, zm, vx, vy, vz, high);

                // While the values fall from low to high, the bracket shifts toward larger lambda,
                // and while they rise, it shifts toward smaller lambda; each shift reuses two
                // earlier evaluations and adds one new one, and neither loop has an iteration cap.
                while (fLow > fMid && fMid > fHigh)
                {
                    low = mid;
                    mid = high;
                    high = low + (mid - low) / Constants.GetDouble(5218);
                    fLow = fMid;
                    fMid = fHigh;
                    fHigh = SurfaceDistance(xm, ym, zm, vx, vy, vz, high);
                }

                while (fLow < fMid && fMid < fHigh)
                {
                    high = mid;
                    mid = low;
                    low = high + (mid - high) / Constants.GetDouble(5226);
                    fHigh = fMid;
                    fMid = fLow;
                    fLow = SurfaceDistance(xm, ym, zm, vx, vy, vz, low);
                }

                double width;
                // Each pass places a trial point r at a configured fraction inside the wider side
                // of the bracket; if r beats fMid it becomes the new middle, otherwise it replaces
                // the outer bound on its side, and the loop ends once the width is within a
                // configured tolerance.
                do
                {
                    double r;
                    double f3;
                    if (mid - low < high - mid)
                    {
                        r = mid + Constants.GetDouble(5242) * (high - mid);
                        f3 = SurfaceDistance(xm, ym, zm, vx, vy, vz, r);
                        if (f3 < fMid)
                        {
                            low = mid;
                            mid = r;
                            fLow = fMid;
                            fMid = f3;
                        }
                        else
                        {
                            high = r;
                            fHigh = f3;
                        }
                    }
                    else
                    {
                        r = mid + Constants.GetDouble(5250) * (low - mid);
                        f3 = SurfaceDistance(xm, ym, zm, vx, vy, vz, r);
                        if (f3 < fMid)
                        {
                            high = mid;
                            mid = r;
                            fHigh = fMid;
                            fMid = f3;
                        }
                        else
                        {
                            low = r;
                            fLow = f3;
                        }
                    }

                    width = System.Math.Abs(low - high);
                } while (width > Constants.GetDouble(5258));

                // p, q, u and v have the form of a parabolic-vertex step through the three bracket
                // points: lambda moves from mid by a configured multiple of u/v, or stays at mid
                // when u equals the test value.
                double p = (mid - low) * (fMid - fHigh);
                double q = (mid - high) * (fMid - fLow);
                double u = p * (mid - low) - q * (mid - high);
                double v = p - q;
                double lambda;
                if (u != Constants.GetDouble(5266))
                {
                    lambda = mid + Constants.GetDouble(5274) * u / v;
                }
                else
                {
                    lambda = mid;
                }
                // The averaged vector is moved in place onto the surface point for the chosen
                // lambda and then converted to a coordinate.
                MoveToSurface(ref xm, ref ym, ref zm, vx, vy, vz, lambda);
            }

            return GeoCoordinate.FromVector(xm, ym, zm);
        }

        internal override GeoCoordinate MidpointOf(GeoCoordinate from, GeoCoordinate to)
        {
            // The instance hook is answered by the static Midpoint, so this curve's own end points
            // play no part.
            return Midpoint(from, to);
        }

        /// <summary>
        /// Returns a geodesic curve between the given end points.
        /// </summary>
        public override Interval Span(GeoCoordinate from, GeoCoordinate to)
        {
            // Sub-spans of a geodesic are new geodesics through the given points.
            return new GeodesicCurve(from, to);
        }

        internal override int Depth
        {
            // Depth, Kind, IsPoint and IsSingular return configured constants and do not depend on
            // the curve's points.
            get { return Constants.GetInt(5282); }
        }

        public override ToggleState3 Kind
        {
            get { return (ToggleState3)Constants.GetInt(5286); }
        }

        protected override bool IsPoint
        {
            get { return Constants.GetInt(5290) != 0; }
        }

        protected override bool HasMiddle
        {
            get
            {
                // True only for curves shorter than a configured metre length.
                return Separation() <
                    Length3.FromMeters(Constants.GetDouble(5294));
            }
        }

        protected override GeoCoordinate Project(GeoCoordinate point)
        {
            // The projected point is the closest point of this curve to point, found with the search
            // constructor.
            return new GeodesicCurve(point, this).End;
        }

        protected override bool IsSingular()
        {
            return Constants.GetInt(5302) != 0;
        }

        /// <summary>
        /// Finds the point where the curve crosses the given longitude. End points within PointTolerance
        /// are returned directly. Otherwise it bisects along the curve: r is the trial distance
        /// from Start and p is the correction, which is divided on every pass.
        /// </summary>
        protected override GeoCoordinate PointAtLongitude(Angle5 longitude)
        {
            // Start is tested first, so when both ends pass the test, Start is returned.
            GeoCoordinate f = Start;

            if (Angle5.GreaterThan(Interval.Quotient(f.Longitude, longitude), PointTolerance))
                return Start;
            f = End;
            if (Angle5.GreaterThan(Interval.Quotient(f.Longitude, longitude), PointTolerance))
                return End;

            int i = Constants.GetInt(5306);

            // believeIt records whether StartBearing orders below a configured angle; comparing it
            // with the side test on each trial point decides which multiple of p is added to r.
            bool believeIt = Angle2.IsOrderedLess(StartBearing, Angle2.FromRadians(Constants.GetDouble(5310)));

            // r starts at a configured fraction of the separation and p at another; each pass adds
            // one of two configured integer multiples of p to r and then divides p, so the
            // corrections shrink geometrically.
            Length3 r = Constants.GetDouble(5318) * Separation();
            Length3 p = Constants.GetDouble(5326) * Separation();
            GeoCoordinate cC;
            bool believeItAgain;
            do
            {
                cC = Advance(Start, StartBearing, r);
                bool bLat = Angle5.GreaterThan(Interval.Average(cC.Longitude, longitude), Angle5.Zero);
                r = r + (double)((bLat == believeIt) ? Constants.GetInt(5338) : Constants.GetInt(5334)) * p;
                p = p / Constants.GetDouble(5342);

                // Reaching the counter cap ends the search with the latest trial point, even when
                // the tolerance test has not ended the loop.
                i += Constants.GetInt(5350);

                if (i > Constants.GetInt(5354))
                    break;
                believeItAgain = Angle5.LessThan(Interval.Quotient(cC.Longitude, longitude), PointTolerance);
            } while (believeItAgain);
            return cC;
        }

        protected override bool IsUnbounded()
        {
            // True only when both spans of Bounds exceed UnboundedThreshold; when the latitude
            // span does not, a configured flag is returned.
            if (Angle5.GreaterThan(Bounds.LatitudeSpan, UnboundedThreshold))
                return Angle5.GreaterThan(Bounds.LongitudeSpan, UnboundedThreshold);
            return Constants.GetInt(5358) != 0;
        }

        private static Angle2 ComputeStartBearing(GeoCoordinate a, GeoCoordinate b)
        {
            // Runs the whole inverse iteration and keeps only its StartBearing.
            return SolveInverse(a, b).StartBearing;
        }

        /// <summary>
        /// Solves the direct problem on the ellipsoid: walks range from origin along initial
        /// bearing and returns the reached point. A length equal to Length3.NaN returns origin
        /// unchanged, so callers can pass it as "no movement".
        /// </summary>
        private static GeoCoordinate SolveDirect(GeoCoordinate origin, Angle2 bearing,
                                                   Length3 range)
        {
            // The Length3.NaN check runs before GetMeters, so that value never enters the
            // arithmetic.
            if (range == Length3.NaN)
                return origin;

            double distance = range.GetMeters();
            Angle2 reversedBearing;
            double azimuth;
            // Below a configured metre value, the distance is negated and a fixed angle is added
            // to the bearing; the walk then uses the negated distance along the shifted azimuth.
            if (distance < Constants.GetDouble(5362))
            {
                distance = -distance;
                reversedBearing = Angle2.Add(bearing, new Angle2(Constants.GetDouble(5370), (Phase2)Constants.GetInt(5378)));
                azimuth = reversedBearing.InUnit((Phase2)Constants.GetInt(5382));
            }
            else
            {
                azimuth = bearing.InUnit((Phase2)Constants.GetInt(5386));
            }

            // The vector is read as in the inverse solution: longitude from atan2, cosU1 from the
            // x-y length, and sinU1 as z; e here is a configured value minus the flattening bb,
            // and it converts metres to sigma together with aa.
            Coordinate2 A = origin.ToVector3();
            double x1, y1, z1;
            A.Convert(out x1, out y1, out z1, (Phase)Constants.GetInt(5390), (Coordinate2.ConversionMode)Constants.GetInt(5394));
            double longitude1 = System.Math.Atan2(y1, x1);
            double aa = GeoCoordinate.SemiMajorAxis;
            double bb = (GeoCoordinate.SemiMajorAxis - GeoCoordinate.SemiMinorAxis) / GeoCoordinate.SemiMajorAxis;
            double e = Constants.GetDouble(5398) - bb;
            double cosU1 = System.Math.Sqrt(Square(x1) + Square(y1));
            double tanU1 = z1 / cosU1;
            double sinAlpha1 = System.Math.Sin(azimuth);
            double cosAlpha1 = System.Math.Cos(azimuth);
            // twoSigma1 keeps a configured default when cosAlpha1 equals its test value; otherwise
            // it is a configured multiple of atan2(tanU1, cosAlpha1).
            double twoSigma1 = Constants.GetDouble(5406);

            if (cosAlpha1 != Constants.GetDouble(5414))
            {
                twoSigma1 = System.Math.Atan2(tanU1, cosAlpha1) * Constants.GetDouble(5422);
            }

            double sinU1 = z1;
            double sinAlpha = cosU1 * sinAlpha1;
            double cosSqAlpha = -Square(sinAlpha) + Constants.GetDouble(5430);
            double k1 = System.Math.Sqrt((Constants.GetDouble(5438) / Square(e) -
                                       Constants.GetDouble(5446)) * cosSqAlpha + Constants.GetDouble(5454)) + Constants.GetDouble(5462);
            k1 = (k1 - Constants.GetDouble(5470)) / k1;
            double coefficientA = Constants.GetDouble(5478) - k1;
            coefficientA = (Square(k1) / Constants.GetDouble(5486) + Constants.GetDouble(5494)) / coefficientA;
            double coefficientB = (Constants.GetDouble(5502) * Square(k1) - Constants.GetDouble(5510)) * k1;
            // sigma0 is the distance expressed as an angle: if e·aa·coefficientA is 6,000,000 m,
            // then 600,000 m gives 0.1 rad; sigma starts there and is corrected on each pass.
            double sigma0 = distance / (e * aa * coefficientA);
            double sigma = sigma0;
            int iterations = Constants.GetInt(5518);
            double sinSigma, cosSigma, cos2SigmaM, cos2SigmaMTerm;
            // The loop ends at the iteration cap or once sigma changes by no more than a
            // configured tolerance; the sine, cosine and cos2SigmaM of the last pass, which were
            // computed before sigma was updated, feed the position formulas below.
            while (true)
            {
                sinSigma = System.Math.Sin(sigma);
                cosSigma = System.Math.Cos(sigma);
                cos2SigmaM = System.Math.Cos(twoSigma1 + sigma);
                cos2SigmaMTerm = Square(cos2SigmaM) * Constants.GetDouble(5522) - Constants.GetDouble(5530);
                double previousSigma = sigma;
                double product = cos2SigmaMTerm * cosSigma;
                double term = cos2SigmaMTerm + cos2SigmaMTerm - Constants.GetDouble(5538);
                sigma = (((Square(sinSigma) * Constants.GetDouble(5546) - Constants.GetDouble(5554)) * term * cos2SigmaM * coefficientB / Constants.GetDouble(5562) + product) * coefficientB / Constants.GetDouble(5570) - cos2SigmaM) * sinSigma * coefficientB + sigma0;
                iterations += Constants.GetInt(5578);
                if (iterations >= Constants.GetInt(5582))
                    break;
                if (!(System.Math.Abs(sigma - previousSigma) > Constants.GetDouble(5586)))
                    break;
            }

            // Latitude comes from atan2 of the vertical and horizontal terms, the longitude change
            // lambda comes from atan2, and lon subtracts the ellipsoidal correction weighted by cc
            // and bb.
            double tmp = cosU1 * cosSigma * cosAlpha1 - sinU1 * sinSigma;
            double horizontal = System.Math.Sqrt(Square(sinAlpha) + Square(tmp));
            double vertical = sinU1 * cosSigma + cosU1 * sinSigma * cosAlpha1;
            double latitude = System.Math.Atan2(vertical, horizontal);
            double denominator = cosU1 * cosSigma - sinU1 * sinSigma * cosAlpha1;
            double lambda = System.Math.Atan2(sinSigma * sinAlpha1, denominator);
            double cc = ((Constants.GetDouble(5618) * cosSqAlpha + Constants.GetDouble(5626)) * bb + Constants.GetDouble(5634)) * cosSqAlpha * bb / Constants.GetDouble(5642);
            double correction = ((cos2SigmaMTerm * cosSigma * cc + cos2SigmaM) * sinSigma * cc + sigma) * sinAlpha;
            double lon = longitude1 + lambda - (Constants.GetDouble(5650) - cc) * correction * bb;

            // The result is built as a unit vector from the latitude and longitude.
            double rst = System.Math.Cos(latitude);
            return GeoCoordinate.FromVector(rst * System.Math.Cos(lon), rst * System.Math.Sin(lon), System.Math.Sin(latitude));
        }

        private static double Square(double a)
        {
            return a * a;
        }

        /// <summary>
        /// Plain holder for the three outputs of SolveInverse.
        /// </summary>
        private class InverseSolution
        {
            private Angle2 _startBearing;
            private Angle2 _endBearing;
            private Length3 _distance;

            public InverseSolution()
            {
            }

            public Angle2 StartBearing
            {
                get { return _startBearing; }
                set { _startBearing = value; }
            }

            public Angle2 EndBearing
            {
                get { return _endBearing; }
                set { _endBearing = value; }
            }

            public Length3 Distance
            {
                get { return _distance; }
                set { _distance = value; }
            }
        }

        /// <summary>
        /// Runs the same iteration as DistanceBetween, written with Square where that method uses
        /// Math.Pow, and also returns the start and end bearings.
        /// </summary>
        private static InverseSolution SolveInverse(GeoCoordinate a, GeoCoordinate b)
        {
            Coordinate2 A = a.ToVector3();
            double x1, y1, z1;
            A.Convert(out x1, out y1, out z1, (Phase)Constants.GetInt(5658), (Coordinate2.ConversionMode)Constants.GetInt(5662));

            Coordinate2 B = b.ToVector3();
            double x2, y2, z2;
            B.Convert(out x2, out y2, out z2, (Phase)Constants.GetInt(5666), (Coordinate2.ConversionMode)Constants.GetInt(5670));

            double longitude1 = System.Math.Atan2(y1, x1);
            double longitude2 = System.Math.Atan2(y2, x2);

            double aa = GeoCoordinate.SemiMajorAxis;
            double bb = (GeoCoordinate.SemiMajorAxis - GeoCoordinate.SemiMinorAxis) / GeoCoordinate.SemiMajorAxis;
            double e = Constants.GetDouble(5674);
            double f = Constants.GetDouble(5682) - bb;

            double cosU1 = System.Math.Sqrt(Square(x1) + Square(y1));
            double ratio1 = z1 / cosU1;
            double cosU2 = System.Math.Sqrt(Square(x2) + Square(y2));
            double ratio2 = z2 / cosU2;

            double sinU1 = z1;
            double cosU1CosU2 = cosU1 * cosU2;
            double cosU1SinU2 = cosU1CosU2 * ratio2;
            double sinU1SinU2 = cosU1SinU2 * ratio1;
            double lambda = longitude2 - longitude1;
            int iterations = Constants.GetInt(5690);

            double sinLambda, cosLambda, crossA, crossB, sinSigma, cosSigma, sigma, sinAlpha, cosSqAlpha, cos2SigmaM, cos2SigmaMTerm;

            while (true)
            {
                sinLambda = System.Math.Sin(lambda);
                cosLambda = System.Math.Cos(lambda);
                crossA = cosU2 * sinLambda;
                crossB = cosU1SinU2 - sinU1 * cosU2 * cosLambda;
                sinSigma = System.Math.Sqrt(Square(crossA) + Square(crossB));
                cosSigma = cosU1CosU2 * cosLambda + sinU1SinU2;
                sigma = System.Math.Atan2(sinSigma, cosSigma);
                sinAlpha = Constants.GetDouble(5694);
                if (sinLambda != Constants.GetDouble(5702))
                {
                    sinAlpha = cosU1CosU2 * sinLambda / sinSigma;
                }

                cosSqAlpha = -Square(sinAlpha) + Constants.GetDouble(5710);
                cos2SigmaM = Constants.GetDouble(5718) * sinU1SinU2;
                if (cosSqAlpha > Constants.GetDouble(5726))
                {
                    cos2SigmaM = -cos2SigmaM / cosSqAlpha + cosSigma;
                }

                cos2SigmaMTerm = Square(cos2SigmaM) * Constants.GetDouble(5734) - Constants.GetDouble(5742);
                double c = ((Constants.GetDouble(5750) * cosSqAlpha + Constants.GetDouble(5758)) * bb + Constants.GetDouble(5766)) * cosSqAlpha * bb / Constants.GetDouble(5774);
                double previousLambda = lambda;
                lambda = ((cos2SigmaMTerm * cosSigma * c + cos2SigmaM) * sinSigma * c + sigma) * sinAlpha;

                lambda = (Constants.GetDouble(5782) - c) * lambda * bb + longitude2 - longitude1;
                iterations += Constants.GetInt(5790);

                if (iterations >= Constants.GetInt(5794))
                {
                    break;
                }

                // The convergence test sits inside the loop body, so a capped exit and a converged
                // exit both fall through to the same bearing and distance code.
                if (!(System.Math.Abs(previousLambda - lambda) > e))
                {
                    break;
                }
            }

            // startBearing is atan2 of the last pass's crossA and crossB; endBearing adds a
            // configured angle and is then moved into range by adding or subtracting a configured
            // value, depending on a threshold.
            double startBearing = System.Math.Atan2(crossA, crossB);
            double endBearing = System.Math.Atan2(cosU1 * sinLambda, cosU1SinU2 * cosLambda - sinU1 * cosU2) + Constants.GetDouble(5798);
            double k1 = System.Math.Sqrt((Constants.GetDouble(5806) / Square(f) - Constants.GetDouble(5814)) * cosSqAlpha + Constants.GetDouble(5822)) + Constants.GetDouble(5830);
            k1 = (k1 - Constants.GetDouble(5838)) / k1;
            double coefficientA = Constants.GetDouble(5846) - k1;
            coefficientA = (Square(k1) / Constants.GetDouble(5854) + Constants.GetDouble(5862)) / coefficientA;
            double coefficientB = (Constants.GetDouble(5870) * Square(k1) - Constants.GetDouble(5878)) * k1;
            double product = cos2SigmaMTerm * cosSigma;
            double distance = Constants.GetDouble(5886) - cos2SigmaMTerm - cos2SigmaMTerm;
            distance = ((((Square(sinSigma) * Constants.GetDouble(5894) - Constants.GetDouble(5902)) * distance * cos2SigmaM * coefficientB / Constants.GetDouble(5910) - product) *
                   coefficientB / Constants.GetDouble(5918) + cos2SigmaM) * sinSigma * coefficientB + sigma) * coefficientA * aa * f;
            return new InverseSolution()
            {
                Distance = new Length3(distance, (Length3.LengthUnit)Constants.GetInt(5926)),
                StartBearing = new Angle2(startBearing, (Phase2)Constants.GetInt(5930)),
                EndBearing = new Angle2(endBearing < Constants.GetDouble(5934)
                        ? endBearing + Constants.GetDouble(5950)
                        : endBearing - Constants.GetDouble(5942),
                    (Phase2)Constants.GetInt(5958))
            };
        }

        /// <summary>
        /// For a given lambda, builds the point lambda·n + (c1 − lambda)(c2 + lambda)·p from base
        /// point p and direction n. It then solves a quadratic for the scale factor, with b from
        /// the dot product of p and that point and aP2 from p's squared length minus a configured
        /// value. The root uses the plus sign, a negative discriminant is replaced by a configured
        /// value, and z is further scaled by PolarScale. The length of the scaled vector is
        /// returned.
        /// </summary>
        private static double SurfaceDistance(double x1, double y1, double z1, double n1, double n2, double n3, double lambda)
        {
            double x2 = lambda * n1 + (Constants.GetDouble(6006) - lambda) * (Constants.GetDouble(6014) + lambda) * x1;
            double y2 = lambda * n2 + (Constants.GetDouble(6022) - lambda) * (Constants.GetDouble(6030) + lambda) * y1;
            double z2 = lambda * n3 + (Constants.GetDouble(6038) - lambda) * (Constants.GetDouble(6046) + lambda) * z1;

            double length = Square(x2) + Square(y2) + Square(z2);

            double b = Constants.GetDouble(6054) * (x1 * x2 + y1 * y2 + z1 * z2);
            double aP2 = Square(x1) + Square(y1) + Square(z1) - Constants.GetDouble(6062);
            double radicand = Square(b) - Constants.GetDouble(6070) * length * aP2;
            if (radicand < Constants.GetDouble(6078))
                radicand = Constants.GetDouble(6086);
            double offset = (-b + System.Math.Sqrt(radicand)) / (Constants.GetDouble(6094) * length);
            x2 *= offset;
            y2 *= offset;
            z2 *= offset*GeoCoordinate.PolarScale;

            return System.Math.Sqrt(Square(x2) + Square(y2) + Square(z2));
        }

        private static void MoveToSurface(ref double x, ref double y, ref double z, double n1, double n2, double n3, double lambda)
        {
            // Uses the same construction and root as SurfaceDistance for the same lambda, but adds
            // the scaled vector to x, y and z in place instead of measuring it; the two must stay
            // in step, because Midpoint minimises one and then applies the other.
            double x4 = lambda * n1 + (Constants.GetDouble(6102) - lambda) * (Constants.GetDouble(6110) + lambda) * x;
            double y4 = lambda * n2 + (Constants.GetDouble(6118) - lambda) * (Constants.GetDouble(6126) + lambda) * y;
            double z4 = lambda * n3 + (Constants.GetDouble(6134) - lambda) * (Constants.GetDouble(6142) + lambda) * z;

            double s4 = Square(x4) + Square(y4) + Square(z4);
            double m4 = Constants.GetDouble(6150) * (x * x4 + y * y4 + z * z4);
            double radicand = Square(x) + Square(y) + Square(z) - Constants.GetDouble(6158);
            radicand = Square(m4) - Constants.GetDouble(6166) * s4 * radicand;
            if (radicand < Constants.GetDouble(6174))
            {
                radicand = Constants.GetDouble(6182);
            }
            double w = (-m4 + System.Math.Sqrt(radicand)) / (Constants.GetDouble(6190) * s4);
            x4 *= w;
            y4 *= w;
            z4 *= w*GeoCoordinate.PolarScale;
            x = x + x4;
            y = y + y4;
            z = z + z4;
        }

        public override string ToString()
        {
            // Formats Start and End with a message template fetched by index.
            return string.Format(Messages.GetString(882), Start,
                End);
        }
    }
}
