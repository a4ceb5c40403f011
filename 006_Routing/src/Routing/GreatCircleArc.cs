/*
 * Models an edge between two geographic points. Its bearing, length, destination and interpolation
 * formulas all work through meridional arc length and isometric latitude, which are the
 * constant-bearing relations. An arc is built in one of three ways: from two given points, from a
 * start point with a bearing and distance through MoveForward, or by an iterative search along
 * another edge for the position abeam of a point. That search steps along the other edge with the
 * edge's own Destination and measures with this class's BearingBetween and GetLength. Length,
 * bounds and the midpoint of the own end points are computed on first use and kept in fields that
 * start as invalid or empty sentinels. The end points are assigned only in constructors, so these
 * caches cannot go stale.
 */
using System;
namespace Routing
{
    public sealed class GreatCircleArc : SphericalEdge
    {
        #region Private Fields

        private Coordinate3 p21;
        private Coordinate3 p12;
        /// <summary>
        /// Invalid and Empty act as "not computed yet" markers, so each cached value is worked out
        /// on first request.
        /// </summary>
        private Coordinate3 cachedMidpoint = Coordinate3.Invalid();
        private Length2 cachedLength = Length2.Empty;
        private GeoBox cachedBounds = GeoBox.Invalid();

        #endregion

        #region Constructors

        /// <summary>Creates the arc between two points.</summary>
        /// <param name="startPoint">First point</param>
        /// <param name="endPoint">Second point</param>
        public GreatCircleArc(Coordinate3 startPoint, Coordinate3 endPoint)
        {
            p12 = startPoint;
            p21 = endPoint;
        }

        /// <summary>Constructor generates an instance based on an initial point, initial bearing and distance.</summary>
        /// <param name="pntFrom">Initial point</param>
        /// <param name="bearingFrom">Bearing from initial point</param>
        /// <param name="distanceFrom">Distance to new point along the arc</param>
        public GreatCircleArc(Coordinate3 pntFrom, Angle bearingFrom, Length2 distanceFrom)
        {
            p12 = pntFrom;
            // Passing true makes an invalid start point or an unreachable end throw
            // ArgumentException, instead of yielding an arc with an invalid end.
            p21 = MoveForward(pntFrom, bearingFrom, distanceFrom, true);
        }

        /// <summary>Creates the arc from a point to the position abeam of it on another edge.</summary>
        /// <param name="point">Point the arc starts from</param>
        /// <param name="edge">Edge on which the end point is searched</param>
        public GreatCircleArc(Coordinate3 point, SphericalEdge edge)
        {
            p12 = point;
            // A zero-length edge has only one candidate point, so the search is skipped.
            if (Length2.IsEqual(edge.GetLength(), Length2.Zero))
            {
                p21 = edge.Start;
                return;
            }

            Length2 minimumTolerance = Length2.FromNullable(0.01);
            Coordinate3 lower = edge.Start;
            Coordinate3 upper = edge.End;
            // Damping factor applied to each step. It shrinks when steps go forward and grows back
            // while steps go backward, so the search settles rather than overshooting.
            double factor = 0.99;
            while (true)
            {
                // The cosine of the angle between the edge direction at lower and the direction
                // from lower to the point, times their distance, is the along-edge distance to the
                // abeam position. Its sign says whether that position lies ahead of or behind
                // lower.
                Angle edgeChord = edge.BearingBetween(lower, upper);
                Angle pointChord = BearingBetween(lower, p12);
                Angle difference = Angle.Subtract(edgeChord, pointChord);
                double cosine = difference.GetCosine();
                Length2 distance = new GreatCircleArc(lower, p12).GetLength();
                Length2 step;
                if (Length2.IsGreaterThan(distance, Length2.FromNullable(500000d)))
                {
                    // A nautical mile is one minute of arc, so dividing by 60 gives the separation
                    // in degrees. Then atan(tan(arc)·cos) is the spherical along-track arc, which
                    // replaces the flat product for long distances.
                    Angle4 arc = Angle4.FromDegrees(distance.ValueIn(Length2.LengthUnit.NauticalMiles) / 60d);
                    double projected = Math.Atan(Math.Tan(arc.Radians) * cosine);
                    // Forces the projected arc to carry the sign of the cosine, so the step
                    // direction still matches the side of the point.
                    if (cosine >= 0d != projected >= 0d)
                    {
                        projected *= -1d;
                    }

                    arc = Angle4.FromRadians(projected);
                    step = new Length2(60d * arc.Degrees, Length2.LengthUnit.NauticalMiles);
                }
                else
                {
                    step = Length2.Multiply(cosine, distance);
                }

                // Tolerance scales with distance but never drops below 0.01. For example, a
                // distance of 100000 gives max(0.01, 0.1) = 0.1.
                Length2 tolerance = Length2.Max(new[] { minimumTolerance, Length2.Multiply(1e-06, distance) });
                if (Length2.IsGreaterThan(distance, Length2.FromNullable(9e+06)))
                {
                    tolerance = Length2.FromNullable(200d);
                }

                // Converged: the remaining along-edge offset is within tolerance, so the current
                // lower point is taken as the abeam position.
                if (Length2.IsLessThan(step.Abs(), tolerance))
                {
                    p21 = lower;
                    return;
                }

                // When both search points sit at a pole, longitude along the edge is meaningless,
                // so the pole is returned at the point's own longitude.
                if (lower.Latitude.Degrees > 89.9999999 && upper.Latitude.Degrees > 89.9999999)
                {
                    p21 = Coordinate3.FromAngles(Angle4.FromDegrees(90d), p12.Longitude);
                    return;
                }

                if (lower.Latitude.Degrees < -89.9999999 && upper.Latitude.Degrees < -89.9999999)
                {
                    p21 = Coordinate3.FromAngles(Angle4.FromDegrees(-90d), p12.Longitude);
                    return;
                }

                // Worked trace: with factor 0.99, a forward step halves it to 0.495, and later
                // backward steps raise it by 5% until it passes 0.9. Halving stops once factor
                // falls to 0.0001 or below.
                if (Length2.IsGreaterThan(step, Length2.Zero))
                {
                    if (factor > 0.0001)
                    {
                        factor *= 0.5;
                    }
                }
                else if (factor < 0.9)
                {
                    factor *= 1.05;
                }

                step = Length2.Multiply(step, factor);
                // The upper point is placed slightly short of the new lower point. For steps under
                // 1 km it is pulled a further 10 toward zero, so the two stay apart and the next
                // edge bearing can be measured between them. For example, step 247.5 gives
                // upperStep 245.025, then 235.025.
                Length2 upperStep = Length2.Multiply(0.99, step);
                if (Length2.IsLessThan(step.Abs(), new Length2(1d, Length2.LengthUnit.Kilometers)))
                {
                    upperStep = Length2.Add(upperStep, Length2.FromNullable(Length2.IsGreaterThan(upperStep, Length2.Zero) ? -10d : 10d));
                }

                Coordinate3 previous = lower;
                lower = edge.Destination(previous, edgeChord, step);
                // Destination returns an invalid point when the move cannot be made, so the step
                // is halved until it lands. upperStep is halved too, to stay short of it.
                while (!lower.IsValid)
                {
                    step = Length2.Multiply(step, 0.5);
                    upperStep = Length2.Multiply(upperStep, 0.5);
                    lower = edge.Destination(previous, edgeChord, step);
                }

                // Found separately from lower, halving only upperStep, since its shorter move may
                // succeed where the lower step failed.
                upper = edge.Destination(previous, edgeChord, upperStep);
                while (!upper.IsValid)
                {
                    upperStep = Length2.Multiply(upperStep, 0.5);
                    upper = edge.Destination(previous, edgeChord, upperStep);
                }
            }
        }

        #endregion

        #region Properties

        public override bool IsValid
        {
            get { return p12.IsValid && p21.IsValid; }
        }

        public override GeoBox Bounds
        {
            get
            {
                // Bounds are the box spanned by the two end points alone, built once and reused.
                if (cachedBounds.IsInvalid)
                {
                    cachedBounds = new GeoBox(new GeoPoint(Start), new GeoPoint(End));
                }

                return cachedBounds;
            }
        }

        public override Coordinate3 Start
        {
            get { return p12; }
        }

        public override Coordinate3 End
        {
            get { return p21; }
        }

        public override Angle StartBearing
        {
            get { return BearingBetween(p12, p21); }
        }

        public override Angle EndBearing
        {
            // Bearing measured from the end back toward the start, then reversed, giving the
            // direction of travel on arrival.
            get { return BearingBetween(p21, p12).Opposite(); }
        }

        internal override int Depth
        {
            get { return 1; }
        }

        public override OptionState Hemisphere
        {
            get { return OptionState.Disabled; }
        }

        protected override bool IsCrossingPole
        {
            get { return true; }
        }

        protected override bool SpansPole
        {
            get
            {
                return Angle4.GreaterThan(SphericalEdge.AddAnglesWrapped(Start.Longitude, End.Longitude),
                    SphericalEdge.AlmostStraightAngle);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>Returns the length of the arc, calculated once and then cached.</summary>
        public override Length2 GetLength()
        {
            // After the first call, the stored length is returned without recomputation.
            if (cachedLength.IsValid)
            {
                return cachedLength;
            }

            double startLatitude = p12.Latitude.Radians;
            double startLongitude = p12.Longitude.Radians;
            double endLatitude = p21.Latitude.Radians;
            double endLongitude = p21.Longitude.Radians;
            Length2 startArc = p12.MeridionalArc();
            Length2 meridionalDistance = Length2.Subtract(p21.MeridionalArc(), startArc);
            double deltaLongitude = endLongitude - startLongitude;
            // Wraps the longitude difference into [-π, π] so the shorter way round is used. For
            // example, from 170° to -170° the raw -340° becomes +20°.
            if (deltaLongitude > Math.PI)
            {
                deltaLongitude -= 2.0 * Math.PI;
            }
            else if (deltaLongitude < -Math.PI)
            {
                deltaLongitude += 2.0 * Math.PI;
            }

            Length2 departure;
            // With a latitude change above 0.0001 rad, departure equals Δλ times the meridional
            // distance over the isometric latitude change. Nearer to due east or west, that
            // divisor approaches zero.
            if (Math.Abs(endLatitude - startLatitude) > 0.0001)
            {
                double deltaIsometric = p21.IsometricLatitude.Radians - p12.IsometricLatitude.Radians;
                departure = Length2.Divide(Length2.Multiply(deltaLongitude, meridionalDistance), deltaIsometric);
            }
            else
            {
                // For an almost east-west edge, departure instead uses the prime vertical radius
                // at the mean latitude times Δλ.
                departure = Length2.Multiply(
                    Coordinate3.FromAngles((startLatitude + endLatitude) / 2d, 0d, Severity2.Error)
                        .ComputePrimeVerticalRadius(Severity2.Error), deltaLongitude);
            }

            // Length combines the north-south and east-west components as the two legs of a right
            // triangle.
            cachedLength = new Length2(
                Math.Sqrt(Math.Pow(meridionalDistance.Meters, 2d) + Math.Pow(departure.Meters, 2d)),
                Length2.LengthUnit.Meters);
            return cachedLength;
        }

        public sealed override Angle BearingBetween(Coordinate3 startPoint, Coordinate3 endPoint)
        {
            return ComputeBearing(startPoint, endPoint);
        }

        public sealed override Coordinate3 Destination(Coordinate3 startPoint, Angle bearing, Length2 distance)
        {
            return MoveForward(startPoint, bearing, distance, false);
        }

        public override SphericalEdge ConnectTo(Coordinate3 startPoint, Coordinate3 endPoint)
        {
            return new GreatCircleArc(startPoint, endPoint);
        }

        #endregion

        #region Private & Internal Methods

        /// <summary>Returns the position halfway between two points, cached for the arc's own end points.</summary>
        internal override Coordinate3 MidpointOf(Coordinate3 startPoint, Coordinate3 finalPoint)
        {
            // The cache is used only when the request is for this arc's own end points; any other
            // pair is computed fresh.
            if (cachedMidpoint.IsValid && startPoint == Start && finalPoint == End)
            {
                return cachedMidpoint;
            }

            Coordinate5 cartesian = startPoint.ToCartesian();
            double x1, y1, z1;
            cartesian.ToComponents(out x1, out y1, out z1, SortOrder2.Default, Coordinate5.SolutionBranch.Primary);
            cartesian = finalPoint.ToCartesian();
            double x2, y2, z2;
            cartesian.ToComponents(out x2, out y2, out z2, SortOrder2.Default, Coordinate5.SolutionBranch.Primary);
            double deltaZ = z1 - z2;
            double cross = x1 * y2 - y1 * x2;
            // When the points are at nearly equal height (z) or nearly in one vertical plane
            // through the axis, the midpoint is built from Cartesian components, unless it lies
            // within about 0.999 of a pole.
            if (Math.Abs(deltaZ) < 1e-07 || Math.Abs(cross) < 1e-14)
            {
                double z = (z1 + z2) / 2d;
                if (Math.Abs(z) < 0.999)
                {
                    double radius1 = Math.Sqrt(Math.Pow(x1, 2d) + Math.Pow(y1, 2d));
                    double radius2 = Math.Sqrt(Math.Pow(x2, 2d) + Math.Pow(y2, 2d));
                    // Each horizontal vector is weighted by the other's horizontal radius, which
                    // makes their sum point along the bisecting direction between them.
                    double x = x1 * radius2 + x2 * radius1;
                    double y = y1 * radius2 + y2 * radius1;
                    // Scales x and y so that x² + y² + z² equals 1 at the mean height z.
                    double scale = Math.Sqrt((1d - Math.Pow(z, 2d)) / (Math.Pow(x, 2d) + Math.Pow(y, 2d)));
                    x *= scale;
                    y *= scale;
                    Coordinate3 midpoint = Coordinate3.FromPoint(x, y, z);
                    if (startPoint == Start && finalPoint == End)
                    {
                        cachedMidpoint = midpoint;
                    }

                    return midpoint;
                }
            }

            double startIsometric = startPoint.IsometricLatitude.Radians;
            double startLongitude = startPoint.Longitude.Radians;
            double endIsometric = finalPoint.IsometricLatitude.Radians;
            double endLongitude = finalPoint.Longitude.Radians;
            // Otherwise the midpoint latitude comes from the mean isometric latitude, converted
            // back through the clamped latitude factory.
            Coordinate3 meanPoint = Coordinate3.FromClampedLatitude((startIsometric + endIsometric) / 2d, 0d, Severity2.Error);
            double latitude = meanPoint.Latitude.Radians;
            double longitude = (startLongitude + endLongitude) / 2d;
            // If the longitudes are more than π apart, the plain mean lies on the wrong side. For
            // example, 170° and -170° average to 0, which is moved to -180°.
            if (Math.Abs(startLongitude - endLongitude) > Math.PI)
            {
                longitude += longitude < 0d ? Math.PI : -Math.PI;
            }

            Coordinate3 result = Coordinate3.FromAngles(latitude, longitude, Severity2.Error);
            if (startPoint == Start && finalPoint == End)
            {
                cachedMidpoint = result;
            }

            return result;
        }

        protected override Coordinate3 Project(Coordinate3 point)
        {
            // Projects by building the abeam arc from the point to this edge and taking its end.
            return new GreatCircleArc(point, this).End;
        }

        protected override bool IsAntipodal()
        {
            return true;
        }

        protected override Coordinate3 PointAtLongitude(Angle4 longitude)
        {
            // Fraction of the longitude span covered up to the requested longitude. Isometric
            // latitude is interpolated linearly in that fraction; for example, 0.25 gives 0.75 of
            // the start value plus 0.25 of the end value.
            double offset = SphericalEdge.AddAnglesWrapped(Start.Longitude, longitude).Degrees;
            double span = SphericalEdge.AddAnglesWrapped(Start.Longitude, End.Longitude).Degrees;
            double fraction = offset / span;
            Angle4 weightedStart = Angle4.Multiply(1d - fraction, Start.IsometricLatitude);
            return Coordinate3.FromClampedLatitude(
                Angle4.Add(weightedStart, Angle4.Multiply(fraction, End.IsometricLatitude)), longitude);
        }

        protected override bool IsTerminal()
        {
            return true;
        }

        private static Angle ComputeBearing(Coordinate3 startPoint, Coordinate3 endPoint)
        {
            double startIsometric = startPoint.IsometricLatitude.Radians;
            double startLongitude = startPoint.Longitude.Radians;
            double endIsometric = endPoint.IsometricLatitude.Radians;
            double endLongitude = endPoint.Longitude.Radians;
            // The bearing is atan2(Δλ, Δψ) in isometric coordinates, so due north gives 0 and due
            // east gives π/2, with Δλ wrapped as in GetLength.
            double deltaIsometric = endIsometric - startIsometric;
            double deltaLongitude = endLongitude - startLongitude;
            if (deltaLongitude > Math.PI)
            {
                deltaLongitude -= 2.0 * Math.PI;
            }
            else if (deltaLongitude < -Math.PI)
            {
                deltaLongitude += 2.0 * Math.PI;
            }

            return new Angle(Math.Atan2(deltaLongitude, deltaIsometric), Severity2.Error);
        }

        /// <summary>Returns a new point from a starting position.</summary>
        /// <param name="pntStart">Initial position.</param>
        /// <param name="bearing">Bearing relative to north.</param>
        /// <param name="distance">Distance to go.</param>
        /// <param name="throwOnFailure">Whether an unreachable result throws instead of returning an invalid point.</param>
        private static Coordinate3 MoveForward(Coordinate3 pntStart, Angle bearing, Length2 distance, bool throwOnFailure)
        {
            // The throwOnFailure flag decides between an exception and an invalid point.
            // Destination passes false, which lets the abeam search halve failed steps.
            if (!pntStart.IsValid)
            {
                if (throwOnFailure)
                {
                    throw new ArgumentException(ResourceStrings.GetString(80697));
                }

                return Coordinate3.Invalid();
            }

            double startLatitude = pntStart.Latitude.Radians;
            double startLongitude = pntStart.Longitude.Radians;
            // The north component of the move is added to the start's meridional arc, and the sum
            // is turned back into the end latitude.
            Length2 northing = Length2.Multiply(distance, bearing.GetCosine());
            Length2 arc = Length2.Add(pntStart.MeridionalArc(), northing);
            double endLatitude = Coordinate3.LatitudeFromMeridianArc(Severity2.Error, arc);
            Length2 easting = Length2.Multiply(distance, bearing.GetSine());
            Length2 absoluteNorthing = northing.Abs();
            double deltaLongitude;
            // Above 1 m of northing, Δλ follows from easting times the isometric change over
            // northing. Below that, the ratio is unstable, so easting is divided by the prime
            // vertical radius at the mean latitude instead.
            if (absoluteNorthing.Meters > 1d)
            {
                Coordinate3 endPoint = Coordinate3.FromAngles(endLatitude, 0d, Severity2.Error);
                double deltaIsometric = endPoint.IsometricLatitude.Radians - pntStart.IsometricLatitude.Radians;
                deltaLongitude = Length2.Divide(Length2.Multiply(easting, deltaIsometric), northing);
            }
            else
            {
                double meanLatitude = (startLatitude + endLatitude) / 2d;
                Coordinate3 meanPoint = Coordinate3.FromAngles(meanLatitude, 0d, Severity2.Error);
                deltaLongitude = Length2.Divide(easting, meanPoint.ComputePrimeVerticalRadius(Severity2.Error));
            }

            // A longitude change beyond half a turn is treated as unreachable.
            if (Math.Abs(deltaLongitude) > Math.PI)
            {
                if (throwOnFailure)
                {
                    throw new ArgumentException(ResourceStrings.GetString(80770));
                }

                return Coordinate3.Invalid();
            }

            double endLongitude = startLongitude + deltaLongitude;
            // Wraps the end longitude back into [-π, π]. For example, 3 rad plus 0.5 rad becomes
            // 3.5 − 2π ≈ -2.783 rad.
            if (endLongitude < -Math.PI)
            {
                endLongitude += 2.0 * Math.PI;
            }
            else if (endLongitude > Math.PI)
            {
                endLongitude -= 2.0 * Math.PI;
            }

            return Coordinate3.FromAngles(endLatitude, endLongitude, Severity2.Error);
        }

        #endregion

        #region GenericOverrides

        public override string ToString()
        {
            // Formats the arc as its two end points joined by "to".
            return $"{Start} to {End}";
        }

        #endregion
    }
}
