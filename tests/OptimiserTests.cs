using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LORVETRO.NorreDor.Bathymetry;
using LORVETRO.NorreDor.RouteCalculator;
using Xunit;

namespace Routing.Tests
{
    /// <summary>
    /// A three-waypoint route evaluated and optimised by the LORVETRO calculator in a
    /// weather file the test writes, and the optimiser's cancel and bad-weather paths.
    /// </summary>
    public class OptimiserTests
    {
        static readonly DateTime Departure = new DateTime(2026, 3, 1, 6, 0, 0, DateTimeKind.Utc);
        static readonly DateTime Arrival = Departure.AddHours(40);

        /// <summary>
        /// A converted forecast over 50-60 N, 0-10 E for two valid times: wind, waves, current and
        /// swell, each one parameter under the key the weather loader looks it up by.
        /// </summary>
        static string WriteWeather(string path)
        {
            var values = new[] { (77066, 2700), (77091, 20), (77110, 80), (77129, 2700), (77156, 100), (77175, 900), (77208, 5), (77233, 2700), (77262, 10), (77285, 100) };
            var scan = "<list>{0}</list>";
            File.WriteAllText(path,
                "<seaPlanner><content><gridData firstLatitude='50' firstLongitude='0' numberOfLatitudes='11' numberOfLongitudes='11'" +
                " latitudeIncrement='1' longitudeIncrement='1' scan='incrementLatitudeFirst'><analyseTime>2026-03-01T00:00:00Z</analyseTime>" +
                "<validTimeList>2026-03-01T00:00:00Z 2026-03-05T00:00:00Z</validTimeList><parameters>" +
                string.Concat(values.Select(v => $"<parameter id='{ResourceStrings.GetString(v.Item1)}' undefined='-9999' scalingOffset='0' scalingMultiply='0.1'>" +
                    string.Format(scan + scan, string.Join(" ", Enumerable.Repeat(v.Item2, 121))) + "</parameter>")) +
                "</parameters></gridData></content></seaPlanner>");
            return path;
        }

        /// <summary>
        /// The route as the optimiser builds it: A and C at fixed times, B free, both legs fully
        /// optimised great circles, in 4000 m of water.
        /// </summary>
        static Route ThreeWaypointRoute(out PropulsionCalculatorFacade propulsion)
        {
            var weather = new WeatherLoader(WriteWeather(Path.GetTempFileName()));
            Assert.True(weather.Succeeded);

            var model = VesselModelBuilder.BuildVesselModelFromCode(StageCode.Option2, "9123456", "Test Vessel", 180, 30, 11, 45000);
            model.Hull.HullType.Name = ResistanceModel.HullTypeOne;
            propulsion = new PropulsionCalculatorFacade(model, true, false, false);

            var depths = new MemoryStream();
            var writer = new BinaryWriter(depths);
            foreach (var d in new[] { 40.0, -10.0, 70.0, 30.0, 1.0, 1.0 })
            {
                writer.Write(d);
            }
            writer.Write(31);
            writer.Write(41);
            for (var i = 0; i < 31 * 41; i++)
            {
                writer.Write(-4000f);
            }
            depths.Position = 0;
            var bathymetry = new GridStore();
            Assert.True(bathymetry.Load(depths));

            var facade = new Facade
            {
                BathymetryData = new BathymetryDataFacade(true) { BathymetryStorage = bathymetry },
                PropulsionCalculator = propulsion,
                WeatherData = weather.Weather
            };
            var settings = new CalculatorSettings();
            settings.OptimizerSettings.OptimizationType = OptimizationTypes.ExtendedFixedETA;
            settings.OptimizerSettings.SplitIntoLegsAtControlPoints = true;
            var route = new Route(facade, Departure, Arrival, settings.OptimizerSettings.OptimizationType)
            {
                Draught = 10,
                Trim = 0,
                OptimizerSettings = settings.OptimizerSettings,
                EvaluationSettings = settings.EvaluationSettings,
                RouteSettings = settings.RouteSettings,
                SaSettings = settings.SaSettings
            };
            var b = new Waypoint("B", Coordinate.FromDegrees(55, 5));
            route.AddLeg(new Waypoint("A", Departure, Coordinate.FromDegrees(52, 2)), b, AccessLevel.Level3);
            route.AddLeg(b, new Waypoint("C", Arrival, Coordinate.FromDegrees(58, 8)), AccessLevel.Level3);
            return route;
        }

        static double GreatCircleMetres(double lat1, double lon1, double lat2, double lon2)
        {
            double r(double x) => x * Math.PI / 180;
            var h = Math.Pow(Math.Sin(r(lat2 - lat1) / 2), 2) + Math.Cos(r(lat1)) * Math.Cos(r(lat2)) * Math.Pow(Math.Sin(r(lon2 - lon1) / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
        }

        [Fact]
        public void EvaluatingAThreeWaypointRouteGivesEachLegItsTimeDistanceAndFuel()
        {
            var route = ThreeWaypointRoute(out var propulsion);

            Assert.True(route.PerformEvaluation().IsValid, route.EvaluationStateMessage);

            var ends = route.Legs.Select(leg => leg.EvaluationPoints.Last()).ToList();
            Assert.Equal(GreatCircleMetres(52, 2, 55, 5), ends[0].Distance, 0.005 * ends[0].Distance);
            Assert.Equal(GreatCircleMetres(55, 5, 58, 8), ends[1].Distance, 0.005 * ends[1].Distance);
            Assert.InRange(ends[0].Time, Departure.AddHours(1), Arrival.AddHours(-1));
            Assert.Equal(Arrival, ends[1].Time, TimeSpan.FromMinutes(1));

            // Each leg burns fuel at an average rate above nothing and below the model's rate at
            // its full power.
            var fullPowerRate = propulsion.ComputeFuelRate(propulsion.MaxPowerLimit(false));
            var legStart = Departure;
            foreach (var end in ends)
            {
                var rate = end.AccumulatedFuelConsumption / (end.Time - legStart).TotalSeconds;
                Assert.InRange(rate, double.Epsilon, fullPowerRate);
                legStart = end.Time;
            }
        }

        [Fact]
        public void OptimisingTheRouteGivesARouteNoCostlierThanTheInputThatKeepsItsArrival()
        {
            var route = ThreeWaypointRoute(out _);
            route.SaSettings.MaxNumberTemperatureLoops = 3;
            route.SaSettings.MaxNumberInnerLoops = 10;
            Assert.True(route.PerformEvaluation().IsValid);
            var inputCost = route.GetOptimizationObjective();

            // The calculator dumps its reports to the debugger settings' folder, application data
            // (on Linux the XDG config folder), which is pointed into a folder of the test's own.
            var dumps = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dumps);
            var calculation = new RouteCalculation(route);
            var last = new CalculationStatusEventArgs();
            calculation.StatusChanged += (s, e) => last = e;
            calculation.Evaluate();

            Assert.Equal(Phase4.Completed, last.Status);
            Assert.Equal(PeriodCode.NewRouteFound, last.EvaluationStatus);
            var best = calculation.BestRoute;
            Assert.True(best.PerformEvaluation().IsValid);
            Assert.True(best.GetOptimizationObjective() <= inputCost, best.GetOptimizationObjective() + " > " + inputCost);
            Assert.Equal(Arrival, best.Legs.Last().EvaluationPoints.Last().Time, TimeSpan.FromMinutes(1));
            Assert.Contains("OPTIMIZATION", File.ReadAllText(Path.Combine(dumps, "RouteCalculatorPost.txt")));
        }

        [Fact]
        public void AControlPointWithNoMoveOutOfAnExclusionAreaKeepsItsPlace()
        {
            // One area covers the whole route, so every position a control point can take is
            // rejected, under each movement scheme and under an unknown one that keeps the point.
            var route = ThreeWaypointRoute(out _);
            var area = new ExclusionArea("All", Routing.ResultStatus.Failed, new Polygon());
            foreach (var (lat, lon) in new[] { (40.0, -10.0), (40.0, 30.0), (70.0, 30.0), (70.0, -10.0) })
                area.AddPoint(Coordinate.FromDegrees(lat, lon));
            route.Facade.ExclusionAreas = new ExclusionAreaFacade();
            route.Facade.ExclusionAreas.AddArea(area);
            var leg = route.Legs.OfType<OptimizedLeg>().First();
            leg.Reset();
            var before = leg.ControlPoints.Select(cp => (cp.Position.Latitude, cp.Position.Longitude)).ToList();
            Assert.NotEmpty(before);

            foreach (var scheme in new[] { ControlPointMovementScheme.MoveAlongOnly, ControlPointMovementScheme.MoveAcrossOnly, ControlPointMovementScheme.MoveAlongAndAcross, (ControlPointMovementScheme)3 })
            {
                route.OptimizerSettings.MovementScheme = scheme;
                Assert.True(Task.Run(() => leg.ApplyMovement(scheme, 1, 1)).Wait(TimeSpan.FromSeconds(30)), scheme.ToString());
            }
            Assert.Equal(before, leg.ControlPoints.Select(cp => (cp.Position.Latitude, cp.Position.Longitude)));
        }

        /// <summary>
        /// The folders the optimiser reads under its weather directory: the vessel settings, one
        /// forecast run and its converted weather file (so no conversion runs), whose text is
        /// given. The bathymetry the optimiser reads next lies beside the host executable, so a
        /// run here can't get past it: these tests stop before.
        /// </summary>
        static OptimizationRequest PrepareOptimiser(string weatherText, CancellationToken cancel, out RouteOptimizer optimiser)
        {
            var root = Directory.CreateTempSubdirectory().FullName;
            optimiser = new RouteOptimizer(new Progress<SeriesKey>(), root);
            var vessel = new VesselSpecification { VesselType = Adept.WeatherRouteOptimization.VesselType.BulkCarrier, LengthBetweenPerpendicularsMetres = 180, BreadthMetres = 30, SummerDraughtMetres = 11, DisplacementTonnes = 45000, FullOptimizationLegLengthThresholdNM = 100 };
            Directory.CreateDirectory(optimiser.WROFolder);
            File.WriteAllText(Path.Combine(optimiser.WROFolder, ResourceStrings.GetString(15839)), vessel.ToXml());

            // The run folder is named in the converter's own time format, from a time whose every
            // field has two digits so that the name reads back under any format.
            var run = new DateTime(2026, 2, 28, 12, 10, 30, DateTimeKind.Utc).ToString(ResourceStrings.GetString(2800), CultureInfo.InvariantCulture);
            var runFolder = Directory.CreateDirectory(Path.Combine(optimiser.WeatherDirectory, ResourceStrings.GetString(2558), run)).FullName;
            File.WriteAllText(Path.Combine(runFolder, ResourceStrings.GetString(3497)), string.Empty);
            File.WriteAllText(Path.Combine(optimiser.WROFolder, string.Format(ResourceStrings.GetString(78798), run, 1)), weatherText);

            var waypoints = new[] { (52.0, 2.0, Departure), (55.0, 5.0, Departure.AddHours(20)), (58.0, 8.0, Arrival) }
                .Select((w, i) => new Waypoint4 { Id = i + 1, Name = "W" + i, Lat = w.Item1, Lon = w.Item2, Eta = w.Item3, Leg = new Leg3 { GreatCircle = true } });
            var route = new Route5(waypoints) { Name = "Test route", PlannedAftDraft = Length2.FromNullable(10), PlannedBowDraft = Length2.FromNullable(10) };
            return new OptimizationRequest(Direction3.Route, route, 1, true, cancel);
        }

        [Fact]
        public async Task CancellingTheOptimisationReturnsNoRoute()
        {
            var weather = File.ReadAllText(WriteWeather(Path.GetTempFileName()));
            var request = PrepareOptimiser(weather, new CancellationToken(true), out var optimiser);

            Assert.Null(await optimiser.OptimizeAsync(request));
        }

        [Fact]
        public async Task AWeatherFileTheReaderRejectsStopsTheOptimisation()
        {
            var request = PrepareOptimiser("<seaPlanner><content><gridData", CancellationToken.None, out var optimiser);

            var error = await Assert.ThrowsAsync<Exception>(() => optimiser.OptimizeAsync(request));
            Assert.StartsWith(ResourceStrings.GetString(76962), error.Message);
        }

        // The depth the evaluation reads near the east edge of the bathymetry tile: when the 4x4
        // window around the position reaches past the last column, the depth is unknown (NaN),
        // not mixed from the land cells at the start of the next row.
        [Fact]
        public void BathymetryWindowPastTheEastEdgeGivesNoDepth()
        {
            var tile = new MemoryStream();
            var writer = new BinaryWriter(tile);
            Array.ForEach(new[] { 40.0, -10.0, 70.0, 30.0, 1.0, 1.0 }, writer.Write);
            writer.Write(31);
            writer.Write(41);
            Enumerable.Range(0, 31 * 41).ToList().ForEach(i => writer.Write(i % 41 == 0 ? 5f : -4000f));
            tile.Position = 0;
            var bathymetry = new GridStore();
            Assert.True(bathymetry.Load(tile));

            Assert.Equal(-4000f, bathymetry.InterpolateAt(Coordinate.FromDegrees(55, 20)), 1);
            Assert.True(float.IsNaN(bathymetry.InterpolateAt(Coordinate.FromDegrees(55, 29.2))));
        }
    }
}
