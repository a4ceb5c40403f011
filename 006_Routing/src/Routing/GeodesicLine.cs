/*
 * Models a route edge as the shortest path on an ellipsoid whose axes come from
 * Coordinate3.SemiMajorAxis and Coordinate3.SemiMinorAxis. Points arrive as Coordinate3 values and
 * are turned into Cartesian components. Those components feed two iterative solutions: an inverse
 * one for length and bearings, and a direct one for the point reached from a bearing and a
 * distance. Midpoint, length and bounds are computed on first request and kept in fields. Only the
 * constructors assign the two endpoints, so those cached values stay in step with them. A third
 * constructor projects a point onto another SphericalEdge by walking along it, and Project,
 * MidpointOf and PointAtLongitude build on the direct and inverse solutions.
 */
using System;

namespace Routing
{
    /// <summary>
    /// Overrides SphericalEdge so callers get ellipsoidal bearings, destinations and midpoints
    /// through the base-class members; being sealed, its private caches are touched only by the
    /// code here.
    /// </summary>
    internal sealed class GeodesicLine : SphericalEdge
    {
        /// <summary>
        /// Second endpoint, set only by the constructors: given directly, computed by
        /// ComputeDestination, or found by the projection search.
        /// </summary>
        private Coordinate3 endPoint;
        private Coordinate3 startPoint;
        /// <summary>
        /// Midpoint of Start and End, stored by MidpointOf only when it is called with exactly that
        /// pair; it stays Invalid until then, which is what the IsValid check in MidpointOf looks
        /// for.
        /// </summary>
        private Coordinate3 cachedMidpoint = Coordinate3.Invalid();
        /// <summary>
        /// Empty until GetLength fills it; GetLength tests IsValid to decide whether to recompute.
        /// </summary>
        private Length2 cachedLength = Length2.Empty;
        /// <summary>
        /// Invalid until the Bounds getter first runs; the getter checks IsInvalid, so the box is
        /// computed once per instance.
        /// </summary>
        private GeoBox cachedBounds = GeoBox.Invalid();
        /// <summary>
        /// Closeness, 1E-07 degrees, that PointAtLongitude needs before it accepts an endpoint or a
        /// probe point.
        /// </summary>
        private static readonly Angle4 LongitudeTolerance = Angle4.FromDegrees(1E-07);
        /// <summary>
        /// Span of about 0.00636 degrees (1 divided by 111.12·√2); IsTerminal reports true only
        /// when both the latitude and longitude spans of Bounds fall below it.
        /// </summary>
        private static readonly Angle4 TerminalSpan = Angle4.FromDegrees(1.0 / (111.12 * Math.Sqrt(2.0)));

        /// <summary>
        /// Takes both endpoints as given; nothing is checked here, so invalid input only shows
        /// through IsValid.
        /// </summary>
        public GeodesicLine(Coordinate3 startPoint, Coordinate3 endPoint)
        {
            this.startPoint = startPoint;
            this.endPoint = endPoint;
        }

        /// <summary>
        /// Solves the direct problem once: the end lies distance away from startPoint along
        /// startBearing. A zero distance gives an end equal to the start, and a negative one
        /// travels the other way (see ComputeDestination).
        /// </summary>
        public GeodesicLine(Coordinate3 startPoint, Angle startBearing, Length2 distance)
        {
            this.startPoint = startPoint;
            this.endPoint = ComputeDestination(this.startPoint, startBearing, distance);
        }

        /// <summary>
        /// Finds the point on geometry nearest startPoint and makes the line run from startPoint to
        /// it. current walks along geometry from its start. Each pass takes the direction of
        /// geometry at current, the bearing and distance from current to startPoint, and moves
        /// current by that distance times the cosine of the bearing difference; the sign of the
        /// step picks the direction. The walk ends when the step falls below a tolerance, or when
        /// current and far both sit at the same pole.
        /// </summary>
        public GeodesicLine(Coordinate3 startPoint, SphericalEdge geometry)
        {
            this.cachedMidpoint = Coordinate3.Invalid();
            this.cachedLength = Length2.Empty;
            this.cachedBounds = GeoBox.Invalid();
            this.startPoint = startPoint;
            // A zero-length geometry has only one point to offer, so its start becomes the end and
            // no search runs.
            if (Length2.IsEqual(geometry.GetLength(), Length2.Zero))
            {
                this.endPoint = geometry.Start;
                return;
            }
            Length2 minimumTolerance = Length2.FromNullable(0.01);
            Coordinate3 current = geometry.Start;
            Coordinate3 far = geometry.End;
            double damping = 0.99;
            while (true)
            {
                // On the first pass this is the bearing from geometry's start toward its end;
                // afterwards far is the point kept just short of current, so the bearing follows
                // the edge at current.
                Angle edgeBearing = geometry.BearingBetween(current, far);
                Angle bearingToStart = BearingBetween(current, this.startPoint);
                Angle bearingDifference = Angle.Subtract(edgeBearing, bearingToStart);
                double cosine = bearingDifference.GetCosine();
                // Distance along a GreatCircleArc, not along this ellipsoidal line, feeds both the
                // step and the tolerance.
                Length2 distanceToStart = new GreatCircleArc(current, this.startPoint).GetLength();
                Angle4 angle;
                double radians;
                Length2 step;
                // Beyond 500000 the step comes from a spherical right triangle: the distance
                // becomes an angle at one degree per 60 nautical miles, atan(tan(d)·cos) gives the
                // along-edge angle, and that is turned back at 60 nautical miles per degree.
                // Example: 3000 nautical miles is 50 degrees; with cos 0.5, atan(1.1918·0.5) ≈
                // 30.8 degrees, a step of about 1847 nautical miles instead of the flat 1500.
                if (Length2.IsGreaterThan(distanceToStart, Length2.FromNullable(500000.0)))
                {
                    angle = Angle4.FromDegrees(distanceToStart.ValueIn(Length2.LengthUnit.NauticalMiles) / 60.0);
                    radians = Math.Atan(Math.Tan(angle.Radians) * cosine);
                    // Past 90 degrees (more than 5400 nautical miles) tan turns negative and so
                    // does the atan result; flipping it restores the sign of the cosine.
                    if (cosine >= 0.0 != radians >= 0.0)
                    {
                        radians *= -1.0;
                    }
                    double minutesPerDegree = 60.0;
                    angle = Angle4.FromRadians(radians);
                    step = new Length2(minutesPerDegree * angle.Degrees, Length2.LengthUnit.NauticalMiles);
                }
                else
                {
                    // Within 500000 the step is the flat projection: for a distance of 1000 and a
                    // bearing difference of 60 degrees, cos = 0.5 and the step is 500.
                    step = Length2.Multiply(cosine, distanceToStart);
                }
                // Tolerance is the larger of the fixed minimum and a millionth of the distance: at
                // a distance of 1000000 it is 1, while at 5000 the minimum of 0.01 wins.
                Length2 tolerance = Length2.Max(new[]
                {
                    minimumTolerance,
                    Length2.Multiply(1E-06, distanceToStart)
                });
                // Points beyond 9000000 get a flat tolerance of 200, replacing the relative one.
                if (Length2.IsGreaterThan(distanceToStart, Length2.FromNullable(9000000.0)))
                {
                    tolerance = Length2.FromNullable(200.0);
                }
                // Converged: the step is too small to matter, so current is taken as the nearest
                // point and becomes the end.
                if (Length2.IsLessThan(step.Abs(), tolerance))
                {
                    this.endPoint = current;
                    return;
                }
                angle = current.Latitude;
                // When current and far are both within 1E-07 degrees of the north pole, the end is
                // set to that pole. It carries startPoint's longitude, since a pole has no
                // longitude of its own.
                if (angle.Degrees > 89.9999999)
                {
                    angle = far.Latitude;
                    if (angle.Degrees > 89.9999999)
                    {
                        this.endPoint = Coordinate3.FromAngles(Angle4.FromDegrees(90.0), this.startPoint.Longitude);
                        return;
                    }
                }
                angle = current.Latitude;
                // Same test for the south pole.
                if (angle.Degrees < -89.9999999)
                {
                    angle = far.Latitude;
                    if (angle.Degrees < -89.9999999)
                    {
                        this.endPoint = Coordinate3.FromAngles(Angle4.FromDegrees(-90.0), this.startPoint.Longitude);
                        return;
                    }
                }
                // A positive step halves damping while damping is above 0.0001. A zero or negative
                // step raises it by 5% while it is under 0.9. Starting from 0.99, a first positive
                // step is therefore scaled by 0.495.
                if (Length2.IsGreaterThan(step, Length2.Zero))
                {
                    if (damping > 0.0001)
                    {
                        damping *= 0.5;
                    }
                }
                else if (damping < 0.9)
                {
                    damping *= 1.05;
                }
                step = Length2.Multiply(step, damping);
                // Keeps far on the origin side of current, 1% of the step short of it and another
                // 10 short when the step is under 1 km. Current and far then never coincide, so
                // BearingBetween(current, far) always has a direction.
                Length2 farStep = Length2.Multiply(0.99, step);
                if (Length2.IsLessThan(step.Abs(), new Length2(1.0, Length2.LengthUnit.Kilometers)))
                {
                    farStep = Length2.Add(farStep, Length2.FromNullable(Length2.IsGreaterThan(farStep, Length2.Zero) ? (-10.0) : 10.0));
                }
                // origin stays fixed for the rest of this pass, so the halving loops below retry
                // from the same point with the same edgeBearing.
                Coordinate3 origin = current;
                current = geometry.Destination(origin, edgeBearing, step);
                // Halves the step until Destination returns a valid point. farStep is halved with
                // it so the two keep their ratio.
                while (!current.IsValid)
                {
                    step = Length2.Multiply(step, 0.5);
                    farStep = Length2.Multiply(farStep, 0.5);
                    current = geometry.Destination(origin, edgeBearing, step);
                }
                // far is found after current and is halved on its own when invalid, so the ratio
                // kept above can shrink here.
                far = geometry.Destination(origin, edgeBearing, farStep);
                while (!far.IsValid)
                {
                    farStep = Length2.Multiply(farStep, 0.5);
                    far = geometry.Destination(origin, edgeBearing, farStep);
                }
            }
        }

        /// <summary>
        /// Both endpoints must be valid; the cached values play no part.
        /// </summary>
        public override bool IsValid => this.startPoint.IsValid && this.endPoint.IsValid;

        /// <summary>
        /// Inverse solution for the distance between the endpoints, cached after the first call. It
        /// repeats the distance part of SolveInverse. Both iterate lambda until it moves by no more
        /// than 5E-14 or 100 passes are done, then sum a series in k1 for the arc length.
        /// </summary>
        public override Length2 GetLength()
        {
            if (this.cachedLength.IsValid)
            {
                return this.cachedLength;
            }
            Coordinate5 startCartesian = this.startPoint.ToCartesian();
            Coordinate5 endCartesian = this.endPoint.ToCartesian();
            startCartesian.ToComponents(out var x1, out var y1, out var z1, SortOrder2.Standard, Coordinate5.SolutionBranch.Primary);
            endCartesian.ToComponents(out var x2, out var y2, out var z2, SortOrder2.Standard, Coordinate5.SolutionBranch.Primary);
            // Longitudes come from atan2 of the Cartesian components, so they fall in [−π, π].
            double longitude1 = Math.Atan2(y1, x1);
            double longitude2 = Math.Atan2(y2, x2);
            double semiMajorAxis = Coordinate3.SemiMajorAxis;
            // Flattening f = (a − b)/a; axisRatio below is 1 − f = b/a.
            double flattening = (Coordinate3.SemiMajorAxis - Coordinate3.SemiMinorAxis) / Coordinate3.SemiMajorAxis;
            double tolerance = 5E-14;
            double axisRatio = 1.0 - flattening;
            double radius1 = Math.Sqrt(Math.Pow(x1, 2.0) + Math.Pow(y1, 2.0));
            double termA = z1 / radius1;
            double radius2 = Math.Sqrt(Math.Pow(x2, 2.0) + Math.Pow(y2, 2.0));
            double termB = z2 / radius2;
            // The horizontal radius and z of each point serve as the cosine and sine of its
            // latitude in the series. As a result sinSin ends up as z1·z2 and cosSin as r1·z2.
            double cosU1 = radius1;
            double sinU1 = z1;
            double cosU2 = radius2;
            double cosCos = cosU1 * cosU2;
            double cosSin = cosCos * termB;
            double sinSin = cosSin * termA;
            double lambda = longitude2 - longitude1;
            int iterations = 0;
            double sinLambda;
            double cosLambda;
            double sinSigma;
            double cosSigma;
            double sigma;
            double sinAlpha;
            double cosSqAlpha;
            double cos2SigmaM;
            double cos2SigmaMSq;
            double c;
            double previousLambda;
            do
            {
                sinLambda = Math.Sin(lambda);
                cosLambda = Math.Cos(lambda);
                termA = cosU2 * sinLambda;
                termB = cosSin - sinU1 * cosU2 * cosLambda;
                sinSigma = Math.Sqrt(Math.Pow(termA, 2.0) + Math.Pow(termB, 2.0));
                cosSigma = cosCos * cosLambda + sinSin;
                sigma = Math.Atan2(sinSigma, cosSigma);
                sinAlpha = 0.0;
                // When sinLambda is zero, sinAlpha stays 0 and the division by sinSigma is
                // skipped; for coincident points sinSigma would be zero there.
                if (sinLambda != 0.0)
                {
                    sinAlpha = cosCos * sinLambda / sinSigma;
                }
                cosSqAlpha = 0.0 - Math.Pow(sinAlpha, 2.0) + 1.0;
                cos2SigmaM = 2.0 * sinSin;
                // On an equatorial line cosSqAlpha is 0, so the division is skipped and cos2SigmaM
                // keeps 2·sinSin, which is 0 there because both z values are 0.
                if (cosSqAlpha > 0.0)
                {
                    cos2SigmaM = (0.0 - cos2SigmaM) / cosSqAlpha + cosSigma;
                }
                cos2SigmaMSq = Math.Pow(cos2SigmaM, 2.0) * 2.0 - 1.0;
                // c scales the longitude correction and is zero when cosSqAlpha is zero.
                c = ((-3.0 * cosSqAlpha + 4.0) * flattening + 4.0) * cosSqAlpha * flattening / 16.0;
                previousLambda = lambda;
                lambda = ((cos2SigmaMSq * cosSigma * c + cos2SigmaM) * sinSigma * c + sigma) * sinAlpha;
                // New lambda = L + (1 − c)·f·series, where L is longitude2 − longitude1. On an
                // equatorial line c = 0 and the series reduces to sigma, so lambda settles where
                // lambda = L + f·lambda, that is at L/(1 − f).
                lambda = (1.0 - c) * lambda * flattening + longitude2 - longitude1;
                iterations++;
            }
            while (iterations < 100 && Math.Abs(previousLambda - lambda) > tolerance);
            // k1 = (√(1 + e′²·cosSqAlpha) − 1)/(√(…) + 1), with e′² = 1/axisRatio² − 1, built in
            // two steps: the first line holds √(…) + 1 and the second turns it into the ratio.
            // With cosSqAlpha = 0, k1 = 0, coefficientA = 1 and coefficientB = 0.
            double k1 = Math.Sqrt((1.0 / Math.Pow(axisRatio, 2.0) - 1.0) * cosSqAlpha + 1.0) + 1.0;
            k1 = (k1 - 2.0) / k1;
            double coefficientA = 1.0 - k1;
            coefficientA = (Math.Pow(k1, 2.0) / 4.0 + 1.0) / coefficientA;
            double coefficientB = (0.375 * Math.Pow(k1, 2.0) - 1.0) * k1;
            double term = cos2SigmaMSq * cosSigma;
            double factor = 1.0 - cos2SigmaMSq - cos2SigmaMSq;
            // semiMajorAxis·axisRatio is the semi-minor axis b, so the length is
            // b·coefficientA·(sigma plus the series), in metres. On the equator this gives b·L/(1
            // − f) = a·L.
            double distance = ((((Math.Pow(sinSigma, 2.0) * 4.0 - 3.0) * factor * cos2SigmaM * coefficientB / 6.0 - term) * coefficientB / 4.0 + cos2SigmaM) * sinSigma * coefficientB + sigma) * coefficientA * semiMajorAxis * axisRatio;
            this.cachedLength = new Length2(distance, Length2.LengthUnit.Meters);
            return this.cachedLength;
        }

        public override Coordinate3 Start => this.startPoint;

        public override Coordinate3 End => this.endPoint;

        /// <summary>
        /// Box around the line, built once. A line whose latitude span exceeds its longitude span,
        /// or whose longitude span is under 1E-06 degrees, gets the box of its endpoints. When both
        /// spans are under 120 degrees, that box is widened north or south to cover the line's
        /// poleward bulge. Anything larger takes its latitudes from a circle around the midpoint
        /// and its longitudes from the endpoint box.
        /// </summary>
        public override GeoBox Bounds
        {
            get
            {
                if (this.cachedBounds.IsInvalid)
                {
                    Coordinate3 point = this.Start;
                    Angle4 angle = point.Latitude;
                    double startLatitude = angle.Degrees;
                    point = this.Start;
                    angle = point.Longitude;
                    double startLongitude = angle.Degrees;
                    point = this.End;
                    angle = point.Latitude;
                    double endLatitude = angle.Degrees;
                    point = this.End;
                    angle = point.Longitude;
                    double endLongitude = angle.Degrees;
                    // The longitude span is folded into [0, 180]: 170 and −170 give 340, which
                    // folds to 20.
                    double longitudeSpan = Math.Abs(startLongitude - endLongitude);
                    if (longitudeSpan > 180.0)
                    {
                        longitudeSpan = 360.0 - longitudeSpan;
                    }
                    double latitudeSpan = Math.Abs(startLatitude - endLatitude);
                    GeoBox cornerBox = new GeoBox(this.Start, this.End);
                    if (latitudeSpan > longitudeSpan || longitudeSpan < 1E-06)
                    {
                        this.cachedBounds = cornerBox;
                    }
                    else if (latitudeSpan < 120.0 && longitudeSpan < 120.0)
                    {
                        double north = Math.Max(startLatitude, endLatitude);
                        // Only a highest endpoint in the northern hemisphere can bulge north;
                        // above 89.9 degrees the top is simply set to the pole.
                        if (north > 0.0)
                        {
                            if (north > 89.9)
                            {
                                north = 90.0;
                            }
                            else
                            {
                                // upper is the higher endpoint. other's horizontal part is
                                // rescaled by √(1 − upperZ²) over its own horizontal radius, and
                                // given upper's z, which places a point at upper's height on
                                // other's meridian. The point in the direction of their sum lies
                                // midway between these two equal-height points. Its latitude minus
                                // north is added with 1% extra, capped at 90.
                                point = (startLatitude > endLatitude) ? this.Start : this.End;
                                Coordinate5 upper = point.ToCartesian();
                                point = (startLatitude > endLatitude) ? this.End : this.Start;
                                Coordinate5 other = point.ToCartesian();
                                upper.ToComponents(out var upperX, out var upperY, out var upperZ, SortOrder2.Standard, Coordinate5.SolutionBranch.Primary);
                                other.ToComponents(out var otherX, out var otherY, out var otherZ, SortOrder2.Standard, Coordinate5.SolutionBranch.Primary);
                                double scale = Math.Sqrt((1.0 - Square(upperZ)) / (Square(otherX) + Square(otherY)));
                                Vector3D offset = new Vector3D(otherX * scale, otherY * scale, upperZ);
                                Coordinate3 summit = Coordinate3.FromPoint(upperX + offset.X, upperY + offset.Y, upperZ + offset.Z);
                                angle = summit.Latitude;
                                double overshoot = angle.Degrees - north;
                                north += overshoot * 1.01;
                                if (north > 90.0)
                                {
                                    north = 90.0;
                                }
                            }
                        }
                        // Mirror of the northern case for a southern lowest endpoint: south moves
                        // down by the bulge with 1% extra, capped at −90.
                        double south = Math.Min(startLatitude, endLatitude);
                        if (south < 0.0)
                        {
                            if (south < -89.9)
                            {
                                south = -90.0;
                            }
                            else
                            {
                                point = (startLatitude < endLatitude) ? this.Start : this.End;
                                Coordinate5 lower = point.ToCartesian();
                                point = (startLatitude < endLatitude) ? this.End : this.Start;
                                Coordinate5 other = point.ToCartesian();
                                lower.ToComponents(out var lowerX, out var lowerY, out var lowerZ, SortOrder2.Standard, Coordinate5.SolutionBranch.Primary);
                                other.ToComponents(out var otherX, out var otherY, out var otherZ, SortOrder2.Standard, Coordinate5.SolutionBranch.Primary);
                                double scale = Math.Sqrt((1.0 - Square(lowerZ)) / (Square(otherX) + Square(otherY)));
                                Vector3D offset = new Vector3D(otherX * scale, otherY * scale, lowerZ);
                                angle = Coordinate3.FromPoint(lowerX + offset.X, lowerY + offset.Y, lowerZ + offset.Z).Latitude;
                                double overshoot = angle.Degrees - south;
                                south += overshoot * 1.01;
                                if (south < -90.0)
                                {
                                    south = -90.0;
                                }
                            }
                        }
                        // The corners pair the new north with the start longitude and the new
                        // south with the end longitude, so the longitude range stays that of the
                        // endpoints.
                        this.cachedBounds = new GeoBox(Coordinate3.FromAngles(Angle4.FromDegrees(north), Angle4.FromDegrees(startLongitude)), Coordinate3.FromAngles(Angle4.FromDegrees(south), Angle4.FromDegrees(endLongitude)));
                    }
                    else
                    {
                        // For spans of 120 degrees or more, the latitude limits come from a circle
                        // around the midpoint. Its radius is 51% of the length plus 1 nautical
                        // mile, e.g. 511 nautical miles for a 1000-nautical-mile line; west and
                        // east still come from the endpoint box.
                        Coordinate3 midpoint = Midpoint();
                        Length2 radius = Length2.Add(Length2.Multiply(GetLength(), 0.51), new Length2(1.0, Length2.LengthUnit.NauticalMiles));
                        GeoBox circleBox = new GeoBox(new GeoPoint(midpoint), radius);
                        this.cachedBounds = new GeoBox(circleBox.North, circleBox.South, cornerBox.West, cornerBox.East, Severity2.None);
                    }
                }
                return this.cachedBounds;
            }
        }

        /// <summary>
        /// Start bearing from the inverse solution between Start and End.
        /// </summary>
        public override Angle StartBearing => BearingBetween(this.startPoint, this.endPoint);

        /// <summary>
        /// The end bearing is the inverse solution's start bearing from End back to Start, passed
        /// through Opposite.
        /// </summary>
        public override Angle EndBearing => BearingBetween(this.endPoint, this.startPoint).Opposite();

        /// <summary>
        /// Routes base-class bearing queries into the ellipsoidal inverse solution.
        /// </summary>
        public sealed override Angle BearingBetween(Coordinate3 first, Coordinate3 second)
        {
            return InitialBearing(first, second);
        }

        /// <summary>
        /// Routes base-class destination queries into the ellipsoidal direct solution.
        /// </summary>
        public sealed override Coordinate3 Destination(Coordinate3 origin, Angle startBearing, Length2 distance)
        {
            return ComputeDestination(origin, startBearing, distance);
        }

        /// <summary>
        /// Midpoint of two points. Calls with exactly Start and End read and fill cachedMidpoint;
        /// any other pair is computed afresh each time. Points further apart than the chord
        /// threshold use the direct solution at half the inverse distance. Closer points start from
        /// the Cartesian average and push it onto the surface with a one-dimensional search.
        /// </summary>
        internal override Coordinate3 MidpointOf(Coordinate3 first, Coordinate3 second)
        {
            if (this.cachedMidpoint.IsValid && first == this.Start && second == this.End)
            {
                return this.cachedMidpoint;
            }
            Coordinate5 cartesian = first.ToCartesian();
            cartesian.ToComponents(out var x1, out var y1, out var z1, SortOrder2.Standard, Coordinate5.SolutionBranch.Primary);
            cartesian = second.ToCartesian();
            cartesian.ToComponents(out var x2, out var y2, out var z2, SortOrder2.Standard, Coordinate5.SolutionBranch.Primary);
            // A squared chord above 0.000346577, that is a chord longer than about 0.0186 in
            // Cartesian units, counts as far apart.
            if (Square(x1 - x2) + Square(y1 - y2) + Square(z1 - z2) > 0.000346577)
            {
                // Travels half the inverse distance from first along the bearing toward second; a
                // temporary GeodesicLine supplies that distance.
                Coordinate3 destination = ComputeDestination(first, this.BearingBetween(first, second), Length2.Multiply(0.5, new GeodesicLine(first, second).GetLength()));
                if (first == this.Start && second == this.End)
                {
                    this.cachedMidpoint = destination;
                }
                return destination;
            }
            double midX = (x1 + x2) / 2.0;
            double midY = (y1 + y2) / 2.0;
            double midZ = (z1 + z2) / 2.0;
            double norm = Math.Sqrt(Square(midX) + Square(midY) + Square(midZ));
            // midZ/norm is NaN when the average is the zero vector, as for exactly opposite
            // points. A perpendicular is then built instead, as first × (y2 − y1, x1 − x2, 0),
            // with each horizontal part nudged 0.01 away from zero so neither part is zero.
            if (double.IsNaN(midZ / norm))
            {
                double deltaX = y2 - y1;
                double deltaY = x1 - x2;
                double deltaZ = 0.0;
                deltaX += deltaX > 0.0 ? 0.01 : -0.01;
                deltaY += deltaY > 0.0 ? 0.01 : -0.01;
                midX = y1 * deltaZ - z1 * deltaY;
                midY = z1 * deltaX - x1 * deltaZ;
                midZ = x1 * deltaY - y1 * deltaX;
            }
            // Equal points skip the search, because their average already is the point.
            if (x1 != x2 || y1 != y2 || z1 != z2)
            {
                // normal = (second − first) × mid is perpendicular to both the chord and the
                // average; the search moves along blends of it and mid.
                double normalX = (y2 - y1) * midZ - (z2 - z1) * midY;
                double normalY = (z2 - z1) * midX - (x2 - x1) * midZ;
                double normalZ = (x2 - x1) * midY - (y2 - y1) * midX;
                // The initial bracket of t is −1, −0.236 and 1, each with its offset length.
                double left = -1.0;
                double leftValue = OffsetLength(midX, midY, midZ, normalX, normalY, normalZ, left);
                double middle = -0.236;
                double middleValue = OffsetLength(midX, midY, midZ, normalX, normalY, normalZ, middle);
                double right = 1.0;
                double rightValue = OffsetLength(midX, midY, midZ, normalX, normalY, normalZ, right);
                // While the lengths fall from left to right, the bracket slides right, the new
                // right end lying 1/0.38197 ≈ 2.618 times the old gap past left. From −1, −0.236,
                // 1 the next triple is −0.236, 1, about 3.0.
                while (leftValue > middleValue && middleValue > rightValue)
                {
                    left = middle;
                    middle = right;
                    right = left + (middle - left) / 0.38197;
                    leftValue = middleValue;
                    middleValue = rightValue;
                    rightValue = OffsetLength(midX, midY, midZ, normalX, normalY, normalZ, right);
                }
                // Mirror case: while the lengths rise from left to right, the bracket slides left
                // in the same way.
                while (leftValue < middleValue && middleValue < rightValue)
                {
                    right = middle;
                    middle = left;
                    left = right + (middle - right) / 0.38197;
                    rightValue = middleValue;
                    middleValue = leftValue;
                    leftValue = OffsetLength(midX, midY, midZ, normalX, normalY, normalZ, left);
                }
                double probe;
                double probeValue;
                // Shrinks the bracket by probing 0.38197 of the way into its wider side and
                // keeping the triple with the smallest middle value, until the ends are within
                // 0.001 of each other.
                do
                {
                    if (middle - left < right - middle)
                    {
                        probe = middle + 0.38197 * (right - middle);
                        probeValue = OffsetLength(midX, midY, midZ, normalX, normalY, normalZ, probe);
                        if (probeValue < middleValue)
                        {
                            left = middle;
                            middle = probe;
                            leftValue = middleValue;
                            middleValue = probeValue;
                        }
                        else
                        {
                            right = probe;
                            rightValue = probeValue;
                        }
                    }
                    else
                    {
                        probe = middle + 0.38197 * (left - middle);
                        probeValue = OffsetLength(midX, midY, midZ, normalX, normalY, normalZ, probe);
                        if (probeValue < middleValue)
                        {
                            right = middle;
                            middle = probe;
                            rightValue = middleValue;
                            middleValue = probeValue;
                        }
                        else
                        {
                            left = probe;
                            leftValue = probeValue;
                        }
                    }
                }
                while (Math.Abs(left - right) > 0.001);
                // The vertex of the parabola through the final three (t, length) pairs refines t;
                // if the numerator is exactly zero, the middle point is used instead.
                double leftTerm = (middle - left) * (middleValue - rightValue);
                double rightTerm = (middle - right) * (middleValue - leftValue);
                double numerator = leftTerm * (middle - left) - rightTerm * (middle - right);
                double denominator = leftTerm - rightTerm;
                if (numerator != 0.0)
                {
                    probe = middle - 0.5 * numerator / denominator;
                }
                else
                {
                    probe = middle;
                }
                // Moves the average to the surface point found for the chosen t.
                ApplyOffset(ref midX, ref midY, ref midZ, normalX, normalY, normalZ, probe);
            }
            // The result is cached only for the Start/End pair, as in the far-apart branch.
            Coordinate3 result = Coordinate3.FromPoint(midX, midY, midZ);
            if (first == this.Start && second == this.End)
            {
                this.cachedMidpoint = result;
            }
            return result;
        }

        /// <summary>
        /// Builds a new ellipsoidal line between any two points; this instance is left unchanged.
        /// </summary>
        public override SphericalEdge ConnectTo(Coordinate3 first, Coordinate3 second)
        {
            return new GeodesicLine(first, second);
        }

        /// <summary>
        /// Only the start bearing of the inverse solution is read here.
        /// </summary>
        private static Angle InitialBearing(Coordinate3 first, Coordinate3 second)
        {
            return SolveInverse(first, second).StartBearing;
        }

        /// <summary>
        /// Direct solution: the point reached from origin by travelling distance along
        /// startBearing. Zero returns origin unchanged, and a negative distance travels its
        /// magnitude on the bearing plus 180 degrees. sigma starts at distance/(b·coefficientA) and
        /// is refined until it moves by no more than 5E-14 or 100 passes have run. Latitude and
        /// longitude then follow from sigma and the bearing.
        /// </summary>
        private static Coordinate3 ComputeDestination(Coordinate3 origin, Angle startBearing, Length2 distance)
        {
            if (Length2.IsEqual(distance, Length2.Zero))
            {
                return origin;
            }
            double meters = distance.Meters;
            double bearing;
            if (meters < 0.0)
            {
                meters = 0.0 - meters;
                Angle reversed = Angle.Add(startBearing, new Angle(180.0, Severity2.None));
                // The value read with Severity2.Error goes straight into Math.Sin and Math.Cos
                // below, so it is used as radians.
                bearing = reversed.GetValueIn(Severity2.Error);
            }
            else
            {
                bearing = startBearing.GetValueIn(Severity2.Error);
            }
            Coordinate5 cartesian = origin.ToCartesian();
            cartesian.ToComponents(out var x, out var y, out var z, SortOrder2.Standard, Coordinate5.SolutionBranch.Primary);
            double longitude = Math.Atan2(y, x);
            double semiMajorAxis = Coordinate3.SemiMajorAxis;
            double flattening = (Coordinate3.SemiMajorAxis - Coordinate3.SemiMinorAxis) / Coordinate3.SemiMajorAxis;
            double axisRatio = 1.0 - flattening;
            double radius = Math.Sqrt(Square(x) + Square(y));
            double tanU1 = z / radius;
            double sinBearing = Math.Sin(bearing);
            double cosBearing = Math.Cos(bearing);
            double twiceSigma1 = 0.0;
            // For a due east or west bearing cosBearing is zero, and twiceSigma1 stays 0 rather
            // than taking atan2(tanU1, 0).
            if (cosBearing != 0.0)
            {
                twiceSigma1 = Math.Atan2(tanU1, cosBearing) * 2.0;
            }
            double cosU1 = radius;
            double sinU1 = z;
            // sinAlpha and cosSqAlpha fix k1, coefficientA and coefficientB exactly as in
            // GetLength.
            double sinAlpha = cosU1 * sinBearing;
            double cosSqAlpha = 0.0 - Square(sinAlpha) + 1.0;
            double k1 = Math.Sqrt((1.0 / Square(axisRatio) - 1.0) * cosSqAlpha + 1.0) + 1.0;
            k1 = (k1 - 2.0) / k1;
            double coefficientA = 1.0 - k1;
            coefficientA = (Square(k1) / 4.0 + 1.0) / coefficientA;
            double coefficientB = (0.375 * Square(k1) - 1.0) * k1;
            // sigma0 is the arc angle without the series; each pass adds the series evaluated at
            // the previous sigma.
            double sigma0 = meters / (axisRatio * semiMajorAxis * coefficientA);
            double sigma = sigma0;
            int iterations = 0;
            double sinSigma;
            double cosSigma;
            double cos2SigmaM;
            double cos2SigmaMSq;
            double previousSigma;
            do
            {
                sinSigma = Math.Sin(sigma);
                cosSigma = Math.Cos(sigma);
                // cos2SigmaM is the cosine of twiceSigma1 + sigma and is recomputed on each pass
                // as sigma changes.
                cos2SigmaM = Math.Cos(twiceSigma1 + sigma);
                cos2SigmaMSq = Square(cos2SigmaM) * 2.0 - 1.0;
                previousSigma = sigma;
                double term = cos2SigmaMSq * cosSigma;
                double factor = cos2SigmaMSq + cos2SigmaMSq - 1.0;
                sigma = (((Square(sinSigma) * 4.0 - 3.0) * factor * cos2SigmaM * coefficientB / 6.0 + term) * coefficientB / 4.0 - cos2SigmaM) * sinSigma * coefficientB + sigma0;
                iterations++;
            }
            while (iterations < 100 && Math.Abs(sigma - previousSigma) > 5E-14);
            double across = cosU1 * cosSigma * cosBearing - sinU1 * sinSigma;
            double horizontal = Math.Sqrt(Square(sinAlpha) + Square(across));
            double vertical = sinU1 * cosSigma + cosU1 * sinSigma * cosBearing;
            // atan2 with a non-negative second argument keeps the latitude within [−90, 90]
            // degrees without a separate clamp.
            double latitude = Math.Atan2(vertical, horizontal);
            double denominator = cosU1 * cosSigma - sinU1 * sinSigma * cosBearing;
            double lambda = Math.Atan2(sinSigma * sinBearing, denominator);
            double c = ((-3.0 * cosSqAlpha + 4.0) * flattening + 4.0) * cosSqAlpha * flattening / 16.0;
            double correction = ((cos2SigmaMSq * cosSigma * c + cos2SigmaM) * sinSigma * c + sigma) * sinAlpha;
            // lambda minus (1 − c)·f·correction gives the change in longitude. It is added to
            // origin's longitude without wrapping, because the cosine and sine below absorb any
            // excess.
            double resultLongitude = longitude + lambda - (1.0 - c) * correction * flattening;
            double cosLatitude = Math.Cos(latitude);
            // The output is a unit vector built from latitude and longitude and passed to
            // Coordinate3.FromPoint.
            return Coordinate3.FromPoint(cosLatitude * Math.Cos(resultLongitude), cosLatitude * Math.Sin(resultLongitude), Math.Sin(latitude));
        }

        private static double Square(double a)
        {
            return a * a;
        }

        /// <summary>
        /// Same lambda iteration as GetLength, uncached, and it also yields bearings.
        /// </summary>
        private static InverseResult SolveInverse(Coordinate3 first, Coordinate3 second)
        {
            Coordinate5 cartesian = first.ToCartesian();
            cartesian.ToComponents(out var x1, out var y1, out var z1, SortOrder2.Standard, Coordinate5.SolutionBranch.Primary);
            cartesian = second.ToCartesian();
            cartesian.ToComponents(out var x2, out var y2, out var z2, SortOrder2.Standard, Coordinate5.SolutionBranch.Primary);
            double longitude1 = Math.Atan2(y1, x1);
            double longitude2 = Math.Atan2(y2, x2);
            double semiMajorAxis = Coordinate3.SemiMajorAxis;
            double flattening = (Coordinate3.SemiMajorAxis - Coordinate3.SemiMinorAxis) / Coordinate3.SemiMajorAxis;
            double tolerance = 5E-14;
            double axisRatio = 1.0 - flattening;
            double radius1 = Math.Sqrt(Square(x1) + Square(y1));
            double termA = z1 / radius1;
            double radius2 = Math.Sqrt(Square(x2) + Square(y2));
            double termB = z2 / radius2;
            double cosU1 = radius1;
            double sinU1 = z1;
            double cosU2 = radius2;
            double cosCos = cosU1 * cosU2;
            double cosSin = cosCos * termB;
            double sinSin = cosSin * termA;
            double lambda = longitude2 - longitude1;
            int iterations = 0;
            double sinLambda;
            double cosLambda;
            double sinSigma;
            double cosSigma;
            double sigma;
            double sinAlpha;
            double cosSqAlpha;
            double cos2SigmaM;
            double cos2SigmaMSq;
            double c;
            double previousLambda;
            do
            {
                sinLambda = Math.Sin(lambda);
                cosLambda = Math.Cos(lambda);
                termA = cosU2 * sinLambda;
                termB = cosSin - sinU1 * cosU2 * cosLambda;
                sinSigma = Math.Sqrt(Square(termA) + Square(termB));
                cosSigma = cosCos * cosLambda + sinSin;
                sigma = Math.Atan2(sinSigma, cosSigma);
                sinAlpha = 0.0;
                if (sinLambda != 0.0)
                {
                    sinAlpha = cosCos * sinLambda / sinSigma;
                }
                cosSqAlpha = 0.0 - Square(sinAlpha) + 1.0;
                cos2SigmaM = 2.0 * sinSin;
                if (cosSqAlpha > 0.0)
                {
                    cos2SigmaM = (0.0 - cos2SigmaM) / cosSqAlpha + cosSigma;
                }
                cos2SigmaMSq = Square(cos2SigmaM) * 2.0 - 1.0;
                c = ((-3.0 * cosSqAlpha + 4.0) * flattening + 4.0) * cosSqAlpha * flattening / 16.0;
                previousLambda = lambda;
                lambda = ((cos2SigmaMSq * cosSigma * c + cos2SigmaM) * sinSigma * c + sigma) * sinAlpha;
                lambda = (1.0 - c) * lambda * flattening + longitude2 - longitude1;
                iterations++;
            }
            while (iterations < 100 && Math.Abs(previousLambda - lambda) > tolerance);
            // The start bearing is atan2(cosU2·sinLambda, cosSin − sinU1·cosU2·cosLambda), using
            // termA and termB from the last pass.
            double startBearing = Math.Atan2(termA, termB);
            // Atan2 returns at least −π, so endBearing is never negative; the result below
            // therefore always subtracts π, leaving the atan2 value itself.
            double endBearing = Math.Atan2(cosU1 * sinLambda, cosSin * cosLambda - sinU1 * cosU2) + Math.PI;
            double k1 = Math.Sqrt((1.0 / Square(axisRatio) - 1.0) * cosSqAlpha + 1.0) + 1.0;
            k1 = (k1 - 2.0) / k1;
            double coefficientA = 1.0 - k1;
            coefficientA = (Square(k1) / 4.0 + 1.0) / coefficientA;
            double coefficientB = (0.375 * Square(k1) - 1.0) * k1;
            double term = cos2SigmaMSq * cosSigma;
            double factor = 1.0 - cos2SigmaMSq - cos2SigmaMSq;
            double distance = ((((Square(sinSigma) * 4.0 - 3.0) * factor * cos2SigmaM * coefficientB / 6.0 - term) * coefficientB / 4.0 + cos2SigmaM) * sinSigma * coefficientB + sigma) * coefficientA * semiMajorAxis * axisRatio;
            return new InverseResult
            {
                Distance = new Length2(distance, Length2.LengthUnit.Meters),
                StartBearing = new Angle(startBearing, Severity2.Error),
                EndBearing = new Angle((endBearing < 0.0) ? (endBearing + Math.PI) : (endBearing - Math.PI), Severity2.Error)
            };
        }

        /// <summary>
        /// Length of the step that takes the point along a direction set by t onto the unit sphere.
        /// The direction is t·normal + (1 − t)(1 + t)·point, so t = 0 points along the point itself
        /// and t = ±1 along ±normal. The scale is the larger root of |point + s·direction|² = 1.
        /// The z part of the step is multiplied by Coordinate3.AxisRatio before its length is
        /// taken.
        /// </summary>
        private double OffsetLength(double pointX, double pointY, double pointZ, double normalX, double normalY, double normalZ, double t)
        {
            double offsetX = t * normalX + (1.0 - t) * (1.0 + t) * pointX;
            double offsetY = t * normalY + (1.0 - t) * (1.0 + t) * pointY;
            double offsetZ = t * normalZ + (1.0 - t) * (1.0 + t) * pointZ;
            double quadratic = Square(offsetX) + Square(offsetY) + Square(offsetZ);
            double linear = 2.0 * (pointX * offsetX + pointY * offsetY + pointZ * offsetZ);
            double constant = Square(pointX) + Square(pointY) + Square(pointZ) - 1.0;
            double discriminant = Square(linear) - 4.0 * quadratic * constant;
            // The clamp keeps Math.Sqrt real when no real root exists. The scale then becomes
            // −linear/(2·quadratic), the closest approach of the line to the sphere.
            if (discriminant < 0.0)
            {
                discriminant = 0.0;
            }
            double scale = (0.0 - linear + Math.Sqrt(discriminant)) / (2.0 * quadratic);
            offsetX *= scale;
            offsetY *= scale;
            offsetZ *= scale * Coordinate3.AxisRatio;
            return Math.Sqrt(Square(offsetX) + Square(offsetY) + Square(offsetZ));
        }

        /// <summary>
        /// Same computation as OffsetLength, but it adds the scaled step to the point instead of
        /// measuring it. The two must stay identical so that the point moved is the one the search
        /// measured.
        /// </summary>
        private void ApplyOffset(ref double pointX, ref double pointY, ref double pointZ, double normalX, double normalY, double normalZ, double t)
        {
            double offsetX = t * normalX + (1.0 - t) * (1.0 + t) * pointX;
            double offsetY = t * normalY + (1.0 - t) * (1.0 + t) * pointY;
            double offsetZ = t * normalZ + (1.0 - t) * (1.0 + t) * pointZ;
            double quadratic = Square(offsetX) + Square(offsetY) + Square(offsetZ);
            double linear = 2.0 * (pointX * offsetX + pointY * offsetY + pointZ * offsetZ);
            double constant = Square(pointX) + Square(pointY) + Square(pointZ) - 1.0;
            double discriminant = Square(linear) - 4.0 * quadratic * constant;
            if (discriminant < 0.0)
            {
                discriminant = 0.0;
            }
            double scale = (0.0 - linear + Math.Sqrt(discriminant)) / (2.0 * quadratic);
            offsetX *= scale;
            offsetY *= scale;
            offsetZ *= scale * Coordinate3.AxisRatio;
            pointX += offsetX;
            pointY += offsetY;
            pointZ += offsetZ;
        }

        /// <summary>
        /// Formats Start and End into a format string fetched from ResourceStrings by number.
        /// </summary>
        public override string ToString()
        {
            return string.Format(ResourceStrings.GetString(80634), this.Start, this.End);
        }

        /// <summary>
        /// Fixed values reported to SphericalEdge for this edge type, together with Hemisphere,
        /// IsCrossingPole and IsAntipodal below.
        /// </summary>
        internal override int Depth => 1;

        public override OptionState Hemisphere => OptionState.Enabled;

        protected override bool IsCrossingPole => true;

        /// <summary>
        /// Counts as spanning a pole when longer than 2E+07 in FromNullable's units; it uses the
        /// cached length.
        /// </summary>
        protected override bool SpansPole => Length2.IsGreaterThan(this.GetLength(), Length2.FromNullable(2E+07));

        /// <summary>
        /// The projection constructor searches this line for the point nearest the argument, and
        /// that point is returned as the End of the temporary line.
        /// </summary>
        protected override Coordinate3 Project(Coordinate3 point)
        {
            return new GeodesicLine(point, this).End;
        }

        protected override bool IsAntipodal()
        {
            return true;
        }

        /// <summary>
        /// Returns an end within LongitudeTolerance of the target. Otherwise it bisects the
        /// distance along StartBearing, starting at half the length with a quarter-length step that
        /// halves each pass.
        /// </summary>
        protected override Coordinate3 PointAtLongitude(Angle4 longitude)
        {
            Coordinate3 endpoint = this.Start;
            // The wrapped sum of the endpoint longitude and the argument is the same closeness
            // test that ends the search; a match at either end returns that end without searching.
            if (Angle4.LessThan(SphericalEdge.AddAnglesWrapped(endpoint.Longitude, longitude), GeodesicLine.LongitudeTolerance))
            {
                return this.Start;
            }
            endpoint = this.End;
            if (Angle4.LessThan(SphericalEdge.AddAnglesWrapped(endpoint.Longitude, longitude), GeodesicLine.LongitudeTolerance))
            {
                return this.End;
            }
            int iterations = 0;
            // The side of 180° that StartBearing lies on decides which sign of the difference moves
            // the search forward.
            bool forward = Angle.LessThan(this.StartBearing, Angle.FromDegrees(180.0));
            // Example: for a length of 100, the first probe is at 50, the next at 75 or 25, then
            // 12.5 further out or back, and so on.
            Length2 distance = Length2.Multiply(0.5, GetLength());
            Length2 step = Length2.Multiply(0.25, GetLength());
            Coordinate3 point;
            Angle4 difference;
            do
            {
                point = Destination(this.Start, this.StartBearing, distance);
                // below says whether the probe lies on the negative side of the target; when it
                // matches forward the search moves further out, otherwise back.
                bool below = Angle4.LessThan(SphericalEdge.AddAngles(point.Longitude, longitude), Angle4.Zero);
                distance = Length2.Add(distance, Length2.Multiply(below == forward ? 1.0 : (-1.0), step));
                step = Length2.Divide(step, 2.0);
                iterations++;
                // After 1000 passes the loop stops and returns the last probe, even if that probe
                // is not within tolerance.
                if (iterations > 1000)
                {
                    break;
                }
                // difference is measured at the probe just made, so the returned point is the one
                // that passed the test, while distance has already moved on.
                difference = SphericalEdge.AddAnglesWrapped(point.Longitude, longitude);
            }
            while (Angle4.GreaterThan(difference, GeodesicLine.LongitudeTolerance));
            return point;
        }

        /// <summary>
        /// A line is terminal when its bounding box is under TerminalSpan in both latitude and
        /// longitude; Bounds is computed here if it is not yet cached.
        /// </summary>
        protected override bool IsTerminal()
        {
            if (Angle4.LessThan(this.Bounds.LatitudeSpan, GeodesicLine.TerminalSpan))
            {
                return Angle4.LessThan(this.Bounds.LongitudeSpan, GeodesicLine.TerminalSpan);
            }
            return false;
        }

        /// <summary>
        /// Holder for the outputs of the inverse solution; InitialBearing reads only StartBearing.
        /// </summary>
        private class InverseResult
        {
            public Angle StartBearing { get; set; }

            public Angle EndBearing { get; set; }

            public Length2 Distance { get; set; }
        }
    }
}
