/*
 * Builds and perturbs the shape of one route leg between Waypoint1 and Waypoint2. Reset fills
 * ControlPoints with points spread along the leg, each holding a fraction along the leg and
 * positions offset across it inside a corridor sized from the leg length and CorridorWidthPct.
 * ApplyMovement randomly shifts those points, rejecting any draw that ExclusionAreas reports as
 * containing the point or as crossed by one of its two adjoining segments, and then calls
 * EvaluatePoints. EvaluatePoints samples the polyline Waypoint1, control points in order,
 * Waypoint2 into EvaluationPoints with running distances, relative distances and water depths, and
 * then injects depth points between neighbours. ApplyMovement does nothing while ControlPoints is
 * empty, and EvaluationPoints is cleared and rebuilt on every evaluation.
 */
using System;
using System.Linq;
using LORVETRO.NorreDor.Bathymetry;
using GeolibWrapper;
using Routing;

namespace LORVETRO.NorreDor.RouteCalculator {
    /// <summary>
    /// Abstract, so only subclasses are created; the Serializable attribute lets instances take
    /// part in .NET serialization with their instance fields.
    /// </summary>
    [Serializable]
    internal abstract class OptimizedLeg : Leg {
        /// <summary>
        /// One random source shared by every leg, so all perturbations draw from the same sequence;
        /// being static, it is not part of any leg's serialized state.
        /// </summary>
        private static readonly Random _rnd = new Random();
        /// <summary>
        /// Upper bound on position draws per control point in ApplyMovement, counting the first
        /// draw.
        /// </summary>
        private const int MaxDraws = 100;

        /// <summary>
        /// Passes only the GeoCalculator to Leg; route, facade and waypoints are not supplied
        /// through this overload.
        /// </summary>
        protected OptimizedLeg(GeoCalculator geoCalculator)
            : base(geoCalculator) {
        }

        /// <summary>
        /// The other methods read optimizer settings through Parent and depth and exclusion data
        /// through Facade.
        /// </summary>
        protected OptimizedLeg(Route parent, Facade facade, Waypoint waypoint1, Waypoint waypoint2, GeoCalculator geoCalculator)
            : base(parent, facade, waypoint1, waypoint2, geoCalculator) {
        }


        /// <summary>
        /// Splits each straight stretch into CountEvaluationPoints(stretch length) + 1 equal parts
        /// and stamps every point with a running distance. Each stretch has its own spacing, but
        /// the running total carries across stretches, so distances keep growing along the whole
        /// leg. Example: a 6000 stretch for which the count is 2 gets spacing 6000 / 3 = 2000, and
        /// each point added from it advances the running distance by 2000.
        /// </summary>
        public override void EvaluatePoints() {
            // Running cumulative distance; it is never reset between stretches.
            double dEvalPois = 0;
            GeoPair[] tpPois1;
            double dEvalIntensity;
            int iEvalPois;

            // With no control points, the leg is one straight stretch with a waypoint at each end.
            if (ControlPoints.Count == 0) {
                LatLon tpWp1 = new LatLon(Waypoint1.Position.Latitude, Waypoint1.Position.Longitude);
                LatLon tpWp2 = new LatLon(Waypoint2.Position.Latitude, Waypoint2.Position.Longitude);

                double distanceBetweenWaypoints = Geo.Distance(tpWp1, tpWp2);
                // Negative counts are raised to zero, so the split always has at least one part.
                int evalPoisBefore = Math.Max(CountEvaluationPoints(distanceBetweenWaypoints), 0);

                // The list is always rebuilt, even when one or no interior points are needed.
                {
                    // For example, 3 interior points means a split into 4 parts.
                    GeoPair[] tpPois = Geo.SplitEx(new LatLon(tpWp1.GetLat(), tpWp1.GetLon()), new LatLon(tpWp2.GetLat(), tpWp2.GetLon()), evalPoisBefore + 1);
                    EvaluationPoints.Clear();

                    // Spacing per part; for example, 9000 with 2 interior points gives 9000 / 3 =
                    // 3000.
                    dEvalIntensity = distanceBetweenWaypoints/(evalPoisBefore + 1);

                    for (int i = 0; i < tpPois.Length; i++) {
                        PackageState legType;

                        string ponName;
                        // The first and last entries carry the waypoint names and the Installing
                        // state; interior entries are unnamed and Downloading.
                        if (i == 0) {
                            legType = PackageState.Installing;
                            ponName = Waypoint1.Name;
                        }
                        else if (i == tpPois.Length - 1) {
                            legType = PackageState.Installing;
                            ponName = Waypoint2.Name;
                        }
                        else {
                            legType = PackageState.Downloading;
                            ponName = string.Empty;
                        }

                        // The running distance and spacing are passed along with the split
                        // position and its bearing.
                        EvaluationPoints.Add(new EvaluationPoint(ponName, legType, new CoordinateExt(tpPois[i].Position.GetLat(), tpPois[i].Position.GetLon(), tpPois[i].Bearing), dEvalPois, 0, dEvalIntensity));
                        dEvalPois += dEvalIntensity;
                    }

                    iEvalPois = 0;
                    // Depth points are injected between each consecutive pair, starting at the
                    // front; the bound Count - 2 is re-read on every pass.
                    while (iEvalPois < EvaluationPoints.Count-2) {
                        InjectDepthPoints(EvaluationPoints[iEvalPois], EvaluationPoints[iEvalPois+1]);
                        iEvalPois += 1;
                    }
                }
            }
            else {
                // With control points, the path is handled as a first stretch to ControlPoints[0],
                // middle stretches between consecutive control points, and a last stretch to
                // Waypoint2.
                LatLon tpWp1 = new LatLon(Waypoint1.Position.Latitude, Waypoint1.Position.Longitude);
                LatLon tpWp2 = new LatLon(ControlPoints[0].Position.Latitude, ControlPoints[0].Position.Longitude);

                double distanceBetweenWaypoints = Geo.Distance(tpWp1, tpWp2);
                int evalPoisBefore = CountEvaluationPoints(distanceBetweenWaypoints);

                tpPois1 = Geo.SplitEx(new LatLon(tpWp1.GetLat(), tpWp1.GetLon()), new LatLon(tpWp2.GetLat(), tpWp2.GetLon()), evalPoisBefore + 1);
                EvaluationPoints.Clear();

                dEvalIntensity = distanceBetweenWaypoints/(evalPoisBefore + 1);

                for (int i = 0; i < tpPois1.Length; i++) {
                    PackageState legType;
                    string ponName;

                    if (i == 0) {
                        legType = PackageState.Installing;
                        ponName = Waypoint1.Name;
                    }
                    else if (i == tpPois1.Length - 1) {
                        // The end of the first stretch is ControlPoints[0], tagged Downloaded and
                        // unnamed, like every control-point position added below.
                        legType = PackageState.Downloaded;
                        ponName = string.Empty;
                    }
                    else {
                        legType = PackageState.Downloading;
                        ponName = string.Empty;
                    }

                    EvaluationPoints.Add(new EvaluationPoint(ponName, legType, new CoordinateExt(tpPois1[i].Position.GetLat(), tpPois1[i].Position.GetLon(), tpPois1[i].Bearing), dEvalPois, 0, dEvalIntensity));
                    dEvalPois += dEvalIntensity;
                }

                // Middle stretches; with a single control point this loop runs zero times.
                for (int i = 0; i < ControlPoints.Count - 1; i++) {
                    tpWp1 = new LatLon(ControlPoints[i].Position.Latitude, ControlPoints[i].Position.Longitude);
                    tpWp2 = new LatLon(ControlPoints[i + 1].Position.Latitude, ControlPoints[i + 1].Position.Longitude);

                    distanceBetweenWaypoints = Geo.Distance(tpWp1, tpWp2);
                    evalPoisBefore = CountEvaluationPoints(distanceBetweenWaypoints);

                    tpPois1 = Geo.SplitEx(new LatLon(tpWp1.GetLat(), tpWp1.GetLon()), new LatLon(tpWp2.GetLat(), tpWp2.GetLon()), evalPoisBefore + 1);

                    dEvalIntensity = distanceBetweenWaypoints/(evalPoisBefore + 1);

                    // Starting at j = 1 leaves out the split's first entry, which sits at the
                    // previous stretch's last point, so that shared position is not added twice.
                    for (int j = 1; j < tpPois1.Length; j++) {
                        PackageState legType;
                        string ponName;

                        if (j == tpPois1.Length - 1) {
                            legType = PackageState.Downloaded;
                            ponName = string.Empty;
                        }
                        else {
                            legType = PackageState.Downloading;
                            ponName = string.Empty;
                        }

                        EvaluationPoints.Add(new EvaluationPoint(ponName, legType, new CoordinateExt(tpPois1[j].Position.GetLat(), tpPois1[j].Position.GetLon(), tpPois1[j].Bearing), dEvalPois, 0, dEvalIntensity));
                        dEvalPois += dEvalIntensity;
                    }
                }

                // Last stretch, from the final control point to Waypoint2; index 0 is again left
                // out, and the final entry is named after Waypoint2 and tagged Installing.
                tpWp1 = new LatLon(ControlPoints.Last().Position.Latitude, ControlPoints.Last().Position.Longitude);
                tpWp2 = new LatLon(Waypoint2.Position.Latitude, Waypoint2.Position.Longitude);

                distanceBetweenWaypoints = Geo.Distance(tpWp1, tpWp2);
                evalPoisBefore = CountEvaluationPoints(distanceBetweenWaypoints);

                tpPois1 = Geo.SplitEx(new LatLon(tpWp1.GetLat(), tpWp1.GetLon()), new LatLon(tpWp2.GetLat(), tpWp2.GetLon()), evalPoisBefore + 1);

                dEvalIntensity = distanceBetweenWaypoints/(evalPoisBefore + 1);

                for (int i = 1; i < tpPois1.Length; i++) {
                    PackageState legType;
                    string ponName;

                    if (i == tpPois1.Length - 1) {
                        legType = PackageState.Installing;
                        ponName = Waypoint2.Name;
                    }
                    else {
                        legType = PackageState.Downloading;
                        ponName = string.Empty;
                    }

                    EvaluationPoints.Add(new EvaluationPoint(ponName, legType, new CoordinateExt(tpPois1[i].Position.GetLat(), tpPois1[i].Position.GetLon(), tpPois1[i].Bearing), dEvalPois, 0, dEvalIntensity));
                    dEvalPois += dEvalIntensity;
                }
            }

            // The last point's running distance is the leg length used for normalising; for
            // example, a point at 2500 on a 10000 leg gets RelativeDistance 0.25.
            double dLegDistance = EvaluationPoints.Last().Distance;
            foreach (var ponItr in EvaluationPoints) {
                ponItr.RelativeDistance = ponItr.Distance/dLegDistance;
                Coordinate xCoord = new Coordinate(ponItr.Position.Latitude, ponItr.Position.Longitude);
                // Depth comes from the facade's bathymetry at each point's latitude and longitude.
                ponItr.WaterDepth = Facade.BathymetryData.GetDepth(xCoord);
                // Every point takes this leg's LegType.
                ponItr.LegType = LegType;
            }

            // Injects depth points between consecutive pairs of the finished list, using the same
            // pattern as the pass in the no-control-point branch.
            int evalPoisAfter = 0;
            while (evalPoisAfter < EvaluationPoints.Count - 2) {
                InjectDepthPoints(EvaluationPoints[evalPoisAfter], EvaluationPoints[evalPoisAfter + 1]);
                evalPoisAfter += 1;
            }
        }

        /// <summary>
        /// Replaces the control points with iNumbCp new ones at evenly spaced fractions of the leg,
        /// chosen by the optimizer's injection scheme. Each new point stores its fraction together
        /// with a centre coordinate and coordinates on both sides of the leg. When the computed
        /// count is zero or less, the existing control points are kept as they are.
        /// </summary>
        public override void Reset() {
            Coordinate xPonU = new Coordinate();
            Coordinate xPonV = new Coordinate();
            Coordinate xPonC = new Coordinate();

            // This value sets both the control-point count (in the distance-based schemes) and the
            // corridor scale.
            double dCorridorWidth = CalculateDistance();
            ControlPointInjectionScheme treInjectionScheme = Parent.OptimizerSettings.InjectionScheme;

            int iNumbCp;
            switch (treInjectionScheme) {
                case ControlPointInjectionScheme.InjectByNumber:
                    iNumbCp = Parent.OptimizerSettings.NumberControlPointsPerLeg;
                    break;
                case ControlPointInjectionScheme.InjectByDistance:
                    // For example, 25000 with a maximum spacing of 10000 gives (int)2.5 = 2, plus
                    // 1, so 3 control points; the cast truncates toward zero.
                    iNumbCp = (int)(dCorridorWidth/Parent.OptimizerSettings.MaxControlPointDistance) + 1;
                    break;
                case ControlPointInjectionScheme.InjectByDistanceAndNumber:
                    iNumbCp = (int)(dCorridorWidth/Parent.OptimizerSettings.MaxControlPointDistance) + 1;
                    // The minimum is applied before the maximum, so the maximum wins if the two
                    // settings conflict.
                    iNumbCp = Math.Max(iNumbCp, Parent.OptimizerSettings.MinimumNumberControlPointsPerLeg);
                    iNumbCp = Math.Min(iNumbCp, Parent.OptimizerSettings.MaximumNumberControlPointsPerLeg);
                    break;
                default:
                    // Any other scheme value falls back to the fixed per-leg count.
                    iNumbCp = Parent.OptimizerSettings.NumberControlPointsPerLeg;
                    break;
            }

            if (iNumbCp > 0) {
                // Split into iNumbCp + 1 parts; the loop below skips the first and last entries at
                // the waypoints and keeps the interior split points.
                GeoPair[] tpPois = Geo.SplitEx(new LatLon(Waypoint1.Position.Latitude, Waypoint1.Position.Longitude), new LatLon(Waypoint2.Position.Latitude, Waypoint2.Position.Longitude), iNumbCp + 1);

                ControlPoints.Clear();
                for (int i = 1; i < tpPois.Length - 1; i++) {
                    // Fraction along the leg; for example, iNumbCp = 3 gives fractions 0.25, 0.5
                    // and 0.75 for i = 1, 2, 3.
                    double dU = (1.0*i)/(iNumbCp + 1);

                    // Half-width across the leg: CorridorWidthPct percent of dCorridorWidth,
                    // scaled by 1 − Square(2u − 1), whose argument is 0 at mid-leg and moves
                    // toward ±1 near the waypoints.
                    double dcLat = (1 - Powers.Square(2*dU - 1))*(Parent.OptimizerSettings.CorridorWidthPct/100.0)*dCorridorWidth;
                    // Offsets the split point by dcLat perpendicular to its bearing on each side,
                    // turning π/2 radians either way.
                    LatLon tpLeft = Geo.Interpolate(new LatLon(tpPois[i].Position.GetLat(), tpPois[i].Position.GetLon()), dcLat, tpPois[i].Bearing + Math.PI/2);
                    LatLon tpRight = Geo.Interpolate(new LatLon(tpPois[i].Position.GetLat(), tpPois[i].Position.GetLon()), dcLat, tpPois[i].Bearing - Math.PI/2);

                    xPonC.Latitude = tpLeft.GetLat();
                    xPonC.Longitude = tpLeft.GetLon();
                    xPonV.Latitude = tpPois[i].Position.GetLat();
                    xPonV.Longitude = tpPois[i].Position.GetLon();
                    xPonU.Latitude = tpRight.GetLat();
                    xPonU.Longitude = tpRight.GetLon();
                    // Stores dU and 0 with the centre, tpRight and tpLeft coordinates; the centre
                    // coordinate is passed twice.
                    ControlPoints.Add(new ControlPoint(dU, 0, xPonV, xPonU, xPonV, xPonC));
                }
            }
        }

        /// <summary>
        /// Adjusts the position of the control points; applies to optimizer perturbation.
        /// </summary>
        public override void ApplyMovement(ControlPointMovementScheme movementScheme, double perturbationScaling, double temperature) {
            // bBestCase holds whether the latest draw was rejected; it is declared outside the
            // point loop and assigned only inside the exclusion check.
            bool bBestCase = false;
            bool bWorstCase = false;

            // Scratch coordinates, reused for each pair of segment endpoints passed to
            // CrossesAreas.
            Coordinate xCorrect = new Coordinate();
            Coordinate xIncorrect = new Coordinate();

            LatLon tpWp1 = new LatLon(Waypoint1.Position.Latitude, Waypoint1.Position.Longitude);
            Coordinate tpWP1_c = new Coordinate(Waypoint1.Position.Latitude, Waypoint1.Position.Longitude);
            LatLon tpWp2 = new LatLon(Waypoint2.Position.Latitude, Waypoint2.Position.Longitude);
      
            // The straight-line leg length and the bearing at Waypoint1 are passed to
            // ControlPoint.Adjust together with the fraction and offset.
            double tLegLength = Geo.Distance(tpWp1, tpWp2);

            double dBearingAtWp1 = 0;
            double dBearingAtWp2 = 0;
            Geo.Bearing(ref dBearingAtWp1, ref dBearingAtWp2, tpWp1, tpWp2);

            int nControlPoints = ControlPoints.Count;
            if (nControlPoints > 0) {
                // Points are moved in list order, so each point's segment checks use the already
                // updated positions of earlier neighbours.
                for (int i = 0; i < nControlPoints; i++) {
                    // Each draw starts from the previous draw's values, so repeated rejections
                    // walk the fraction and offset step by step instead of resampling around the
                    // original.
                    double dNewU = ControlPoints[i].Fraction;
                    double dNewV = ControlPoints[i].Offset;
                    Coordinate newPosition;
                    double newLatitude;
                    double newLongitude;
                    int nDraws = 0;
                    // Draws new positions until one is off land and neither adjoining segment
                    // crosses an exclusion area; a point with no valid move in MaxDraws draws
                    // keeps its position.
                    do {
                        // The scheme applied is the one in Parent.OptimizerSettings, read on each
                        // draw.
                        ControlPointMovementScheme scheme = Parent.OptimizerSettings.MovementScheme;
                        switch (scheme) {
                            case ControlPointMovementScheme.MoveAlongOnly:
                                // The fraction change lies in (−0.5, 0.5] × perturbationScaling ×
                                // temperature; for example, scaling 0.2 and temperature 0.5 give
                                // at most ±0.05.
                                dNewU = dNewU + perturbationScaling*temperature*(0.5 - 1*_rnd.NextDouble());
                                // Clamped to [0.01, 0.99] so the point stays strictly between the
                                // waypoints.
                                dNewU = Math.Max(dNewU, 0.01);
                                dNewU = Math.Min(dNewU, 0.99);

                                // Keeps at least 0.01 from neighbouring fractions so order is
                                // preserved. These limits come last and override the clamp above.
                                // For example, neighbours at 0.30 and 0.50 turn a draw of 0.55
                                // into 0.49. A lone control point gets no neighbour limit.
                                if (i == 0 && nControlPoints > 1) {
                                    dNewU = Math.Min(dNewU, ControlPoints[1].Fraction - 0.01);
                                }
                                else if (i == nControlPoints - 1 && nControlPoints > 1) {
                                    dNewU = Math.Max(dNewU, ControlPoints[nControlPoints - 2].Fraction + 0.01);
                                }
                                else if (nControlPoints > 2) {
                                    dNewU = Math.Max(dNewU, ControlPoints[i - 1].Fraction + 0.01);
                                    dNewU = Math.Min(dNewU, ControlPoints[i + 1].Fraction - 0.01);
                                }

                                newPosition = ControlPoint.Adjust(dNewU, dNewV, Parent.OptimizerSettings.CorridorType, Parent.OptimizerSettings.CorridorWidthPct, tLegLength, tpWP1_c, dBearingAtWp1);

                                break;
                            case ControlPointMovementScheme.MoveAcrossOnly:
                                // The offset change lies in (−1, 1] × perturbationScaling ×
                                // temperature and is then clamped to [−1, 1]; the fraction is left
                                // unchanged.
                                dNewV = dNewV + perturbationScaling*temperature*(1 - 2*_rnd.NextDouble());
                                dNewV = Math.Max(dNewV, -1);
                                dNewV = Math.Min(dNewV, 1);

                                // The across-only move uses the Adjust overload that takes the
                                // existing control point instead of the leg frame.
                                newPosition = ControlPoint.Adjust(dNewV, ControlPoints[i]);
                                break;

                            case ControlPointMovementScheme.MoveAlongAndAcross:
                                dNewU = dNewU + perturbationScaling*temperature*(0.5 - 1*_rnd.NextDouble());
                                dNewV = dNewV + perturbationScaling*temperature*(1 - 2*_rnd.NextDouble());

                                dNewU = Math.Max(dNewU, 0.01);
                                dNewU = Math.Min(dNewU, 0.99);
                                dNewV = Math.Max(dNewV, -1);
                                dNewV = Math.Min(dNewV, 1);

                                if (i == 0 && nControlPoints > 1) {
                                    dNewU = Math.Min(dNewU, ControlPoints[1].Fraction - 0.01);
                                }
                                else if (i == nControlPoints - 1 && nControlPoints > 1) {
                                    dNewU = Math.Max(dNewU, ControlPoints[nControlPoints - 2].Fraction + 0.01);
                                }
                                else if (nControlPoints > 2) {
                                    dNewU = Math.Max(dNewU, ControlPoints[i - 1].Fraction + 0.01);
                                    dNewU = Math.Min(dNewU, ControlPoints[i + 1].Fraction - 0.01);
                                }

                                newPosition = ControlPoint.Adjust(dNewU, dNewV, Parent.OptimizerSettings.CorridorType, Parent.OptimizerSettings.CorridorWidthPct, tLegLength, tpWP1_c, dBearingAtWp1);
                                break;
                            default:
                                // Any other scheme keeps the current position, fraction and
                                // offset.
                                newPosition = ControlPoints[i].Position;
                                break;
                        }

                        newLatitude = newPosition.Latitude;
                        newLongitude = newPosition.Longitude;

                        // Without a facade or exclusion areas, no check runs and the first draw is
                        // accepted.
                        if (Facade?.ExclusionAreas != null) {
                            // A point inside an exclusion area is rejected outright, without the
                            // segment tests.
                            bool bNOTPTCrossesLand = Facade.ExclusionAreas.ContainsPoint(new Coordinate(newLatitude, newLongitude));

                            bool bCrossesLand = false;
        
                            if (!bNOTPTCrossesLand) 
                            {
                                Weekday2 isect1;
                                Weekday2 isect;
                                // Tests the two segments joining the candidate to its neighbours:
                                // the previous neighbour is Waypoint1 for the first point, the
                                // next is Waypoint2 for the last, and a lone point links both
                                // waypoints.
                                if (nControlPoints == 1)
                                {
                                    xCorrect.Latitude = Waypoint1.Position.Latitude;
                                    xCorrect.Longitude = Waypoint1.Position.Longitude;
                                    xIncorrect.Latitude = newLatitude;
                                    xIncorrect.Longitude = newLongitude;
                                    isect1 = Facade.ExclusionAreas.CrossesAreas(xCorrect, xIncorrect);

                                    xCorrect.Latitude = newLatitude;
                                    xCorrect.Longitude = newLongitude;
                                    xIncorrect.Latitude = Waypoint2.Position.Latitude;
                                    xIncorrect.Longitude = Waypoint2.Position.Longitude;
                                    isect = Facade.ExclusionAreas.CrossesAreas(xCorrect, xIncorrect);
                                }
                                else if (i == 0)
                                {
                                    xCorrect.Latitude = Waypoint1.Position.Latitude;
                                    xCorrect.Longitude = Waypoint1.Position.Longitude;
                                    xIncorrect.Latitude = newLatitude;
                                    xIncorrect.Longitude = newLongitude;
                                    isect1 = Facade.ExclusionAreas.CrossesAreas(xCorrect, xIncorrect);

                                    xCorrect.Latitude = newLatitude;
                                    xCorrect.Longitude = newLongitude;
                                    xIncorrect.Latitude = ControlPoints[i + 1].Position.Latitude;
                                    xIncorrect.Longitude = ControlPoints[i + 1].Position.Longitude;
                                    isect = Facade.ExclusionAreas.CrossesAreas(xCorrect, xIncorrect);
                                }
                                else if (i == nControlPoints - 1)
                                {
                                    xCorrect.Latitude = ControlPoints[nControlPoints - 2].Position.Latitude;
                                    xCorrect.Longitude = ControlPoints[nControlPoints - 2].Position.Longitude;
                                    xIncorrect.Latitude = newLatitude;
                                    xIncorrect.Longitude = newLongitude;
                                    isect1 = Facade.ExclusionAreas.CrossesAreas(xCorrect, xIncorrect);

                                    xCorrect.Latitude = newLatitude;
                                    xCorrect.Longitude = newLongitude;
                                    xIncorrect.Latitude = Waypoint2.Position.Latitude;
                                    xIncorrect.Longitude = Waypoint2.Position.Longitude;
                                    isect = Facade.ExclusionAreas.CrossesAreas(xCorrect, xIncorrect);
                                }
                                else
                                {
                                    xCorrect.Latitude = ControlPoints[i - 1].Position.Latitude;
                                    xCorrect.Longitude = ControlPoints[i - 1].Position.Longitude;
                                    xIncorrect.Latitude = newLatitude;
                                    xIncorrect.Longitude = newLongitude;
                                    isect1 = Facade.ExclusionAreas.CrossesAreas(xCorrect, xIncorrect);

                                    xCorrect.Latitude = newLatitude;
                                    xCorrect.Longitude = newLongitude;
                                    xIncorrect.Latitude = ControlPoints[i + 1].Position.Latitude;
                                    xIncorrect.Longitude = ControlPoints[i + 1].Position.Longitude;
                                    isect = Facade.ExclusionAreas.CrossesAreas(xCorrect, xIncorrect);
                                }

                                // Any CrossesAreas result other than Weekday2.Option0 on either
                                // segment counts as a crossing.
                                if (isect1 != Weekday2.Option0 || isect != Weekday2.Option0)
                                {
                                    bCrossesLand = true;
                                }
                            }

                            // The draw is rejected if the point lies in an area or either segment
                            // crosses one.
                            bBestCase = bNOTPTCrossesLand || bCrossesLand;

                        }
                    } while ((bBestCase || bWorstCase) && ++nDraws < MaxDraws);
                    // Only a rejected final draw reaches this; Fraction, Offset and Position keep
                    // their previous values.
                    if (bBestCase) {
                        continue;
                    }

                    // For an accepted draw, the fraction, the offset and the coordinates of the
                    // existing Position object are updated in place.
                    ControlPoints[i].Fraction = dNewU;
                    ControlPoints[i].Offset = dNewV;
                    ControlPoints[i].Position.Latitude = newLatitude;
                    ControlPoints[i].Position.Longitude = newLongitude;
                }
                // Rebuilds the evaluation points from the moved control points; this is skipped
                // when the leg has none.
                EvaluatePoints();
            }
        }
    }
}
