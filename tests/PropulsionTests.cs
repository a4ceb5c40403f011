using System;
using System.Collections.Generic;
using System.Linq;
using LORVETRO.NorreDor.Bathymetry;
using LORVETRO.NorreDor.Data;
using LORVETRO.NorreDor.RouteCalculator;
using LORVETRO.NorreDor.RootSolver;
using LORVETRO.NorreDor.Weather;
using Xunit;

namespace Routing.Tests
{
    public class PropulsionTests
    {
        static double Parabola(double x) => x * x - 2.0;
        static double Slope(double x) => 2.0 * x;
        static double NoRoot(double x) => x * x + 1.0;

        static SolverBase Solver(string name, Transform f)
        {
            switch (name)
            {
                case "Bisection": return new BisectionSolver(f, 100, 1e-9);
                case "BrentDekker": return new BrentDekkerSolver(f, 100, 1e-9);
                case "Brent": return new BrentSolver(f, 100, 1e-9);
                case "BrentWithValues": return new BrentSolverWithValues(f, 100, 1e-9);
                case "Dekker": return new DekkerSolver(f, 100, 1e-9);
                case "Muller": return new MullerSolver(f);
                case "NewtonRaphson": return new NewtonRaphsonSolver(f, Slope, 100, 1e-9);
                default: return new RiddersSolver(f, 100, 1e-9);
            }
        }

        [Theory]
        [InlineData("Bisection")]
        [InlineData("BrentDekker")]
        [InlineData("Brent")]
        [InlineData("BrentWithValues")]
        [InlineData("Dekker")]
        [InlineData("Muller")]
        [InlineData("NewtonRaphson")]
        [InlineData("Ridders")]
        public void RootSolverFindsTheRootInTheBracketAndRefusesABracketWithoutOne(string name)
        {
            Assert.Equal(Math.Sqrt(2.0), Solver(name, Parabola).Solve(0.0, 2.0, false), 3);
            Assert.Throws<RootSolverException>(() => Solver(name, NoRoot).Solve(0.0, 2.0, false));
        }

        [Fact]
        public void RiddersSolverFindsARootAtTheLowerEndOfTheBracket()
        {
            Assert.Equal(1.0, Solver("Ridders", x => x * x - 1.0).Solve(1.0, 3.0, false), 3);
        }

        [Fact]
        public void MullerSolverIteratesToTheRootAndKeepsToTheRange()
        {
            // x^3 - 2 is no parabola, so a single parabola step stops short of the cube root.
            Assert.Equal(Math.Cbrt(2.0), Solver("Muller", x => x * x * x - 2.0).Solve(0.0, 2.0, false), 6);
            // e^x = 10 at x = 2.30, beyond the range, where the first parabola's root also lies.
            Assert.Throws<RootSolverException>(() => Solver("Muller", x => Math.Exp(x) - 10.0).Solve(0.0, 2.0, false));
        }

        [Fact]
        public void BrentDekkerSolverOutOfIterationsGivesNaNWhenExceptionsAreOff()
        {
            var solver = new BrentDekkerSolver(Parabola, 2, 1e-12) { AllowExceptionThrown = false };
            Assert.True(double.IsNaN(solver.Solve(0.0, 2.0, false)));
        }

        [Fact]
        public void SolveForTargetShiftsTheFunctionAndGrowsTheBracket()
        {
            // x^2 = 9 has its root at 3, outside [0, 1] until the bracket is expanded.
            var solver = new BrentSolverWithValues(x => x * x, 100, 1e-9);
            Assert.Equal(3.0, solver.SolveForTarget(0.0, 1.0, 9.0, true), 6);

            // A target out of reach throws, and the solver then works on its own function again.
            Assert.Throws<RootSolverException>(() => solver.SolveForTarget(0.0, 1.0, -1.0, false));
            Assert.Equal(3.0, solver.SolveForTarget(0.0, 1.0, 9.0, true), 6);
        }

        [Fact]
        public void FacadeGivesPowerAndFuelForASpeedAndTheSpeedBackForThatPower()
        {
            // A 180 m vessel from the builder, in calm deep water at its summer draught, asked
            // through the facade as the route optimiser builds it. The model's hull type names are
            // hidden strings; the hull is given the first of them.
            var facade = CalmFacade();
            var calm = new DebuggerSettings { IgnoreWindResistance = true };

            var point = facade.ComputePropulsion(0, 7.0, double.NaN, null, calm);
            Assert.True(point.Power > 0 && point.RPM > 0);
            Assert.True(facade.ComputePropulsion(0, 8.0, double.NaN, null, calm).Power > point.Power);
            Assert.True(facade.ComputeFuelRate(point.Power) > 0);

            Assert.Equal(7.0, facade.SolveSpeedForPower(null, 0, point.Power, double.NaN, null, calm), 2);
        }

        static PropulsionCalculatorFacade CalmFacade(PerformanceModel performance = null, StageCode type = StageCode.Option2)
        {
            var model = VesselModelBuilder.BuildVesselModelFromCode(type, "9123456", "Test Vessel", 180, 30, 11, 45000);
            model.Hull.HullType.Name = ResistanceModel.HullTypeOne;
            model.PerformanceModel = performance;
            var facade = new PropulsionCalculatorFacade(model, true, false, false);
            facade.SelectPlant(ShipPerformanceBuilder.GetSinglePlant(model.PropulsionPlants).ID);
            facade.Draught = 11;
            return facade;
        }

        [Fact]
        public void FacadeFindsThePowerWhoseFuelSlopeIsTheTargetAndGivesEachSpeedItsOwnSlope()
        {
            var facade = CalmFacade();
            var calm = new DebuggerSettings { IgnoreWindResistance = true };

            // The slope at half the maximum power is sought back between the model's limits.
            var power = 0.5 * facade.MaxPowerLimit(true);
            var slope = facade.ComputeBracketSlope(0, power, 999.9, null, calm);
            Assert.Equal(power, facade.FindOptimalSpeed(0, slope, 999.9, null, 1e-6, calm), power * 0.01);

            // Below the maximum power the sensitivity is taken around the speed asked for.
            Assert.NotEqual(facade.ComputeSensitivity(0, 6.0, 999.9, null, calm), facade.ComputeSensitivity(0, 7.0, 999.9, null, calm), 6);
        }

        [Fact]
        public void FacadeAndItsCloneTakeTheFoulingOfTheSelectedPlantAtTheModelTime()
        {
            // A hull fouled since 2020 needs more power than a clean one, and its clone as much.
            var fouled = CalmFacade(new PerformanceModel { HullPerformanceEpoch = new DateTime(2020, 1, 1), HullPerformanceOffset = 2e-4, HullPerformanceTrend = 1e-10 });
            var calm = new DebuggerSettings { IgnoreWindResistance = true };
            var power = fouled.ComputePropulsion(0, 7.0, double.NaN, null, calm).Power;

            Assert.True(power > CalmFacade().ComputePropulsion(0, 7.0, double.NaN, null, calm).Power);
            Assert.Equal(power, ((PropulsionCalculatorFacade)fouled.Clone()).ComputePropulsion(0, 7.0, double.NaN, null, calm).Power, 9);
        }

        [Fact]
        public void ActiveModelsSpeedFloorIsItsMinimumSpeed()
        {
            // This vessel type reaches its minimum rpm only above 0.1 kn.
            var facade = CalmFacade(type: StageCode.Option4);
            var minimumSpeed = facade.ActivePerformanceModel.MinimumSpeed;
            Assert.True(minimumSpeed > 0.1);
            Assert.Equal(minimumSpeed, facade.MinSpeedFloor(true));
        }

        [Fact]
        public void PowerCalculatorCapsTheFuelFlowAtTheFlowAtMaximumPower()
        {
            var facade = CalmFacade();
            var calculator = new PowerCalculator(new Facade { PropulsionCalculator = facade, BathymetryData = new BathymetryDataFacade(false), WeatherData = new WeatherDataFacade(false) })
            {
                Settings = new DebuggerSettings { IgnoreShallowWaterResistance = true },
                Draft = 11
            };
            var at = Coordinate.FromDegrees(55, 5);
            var time = new DateTime(2026, 3, 1, 6, 0, 0, DateTimeKind.Utc);

            Assert.Equal(calculator.CalculatePower(time, at, 6.0, 0).FuelFlow.Value, calculator.GetPowerOrLimit(time, at, 6.0, 0), 9);
            Assert.Equal(facade.ActivePerformanceModel.TotalFuelRate, calculator.GetPowerOrLimit(time, at, 12.0, 0), 9);
        }

        [Fact]
        public void CachedRelativeRotativeEfficiencyFollowsTheTrim()
        {
            // Model tests give the efficiency 0.9 on an even keel and 1.1 at a trim of 2 m.
            var model = VesselModelBuilder.BuildVesselModelFromCode(StageCode.Option2, "9123456", "Test Vessel", 180, 30, 11, 45000);
            model.Hull.HullType.Name = ResistanceModel.HullTypeOne;
            var pm = ShipPerformanceBuilder.Build(model, ShipPerformanceBuilder.GetSinglePlant(model.PropulsionPlants), true, false, false);
            pm.MT.Points = new List<PropulsionCoefficients>();
            foreach (var trim in new[] { 0.0, 2.0 })
                foreach (var speed in new[] { 2.0, 10.0 })
                    pm.MT.Points.Add(new PropulsionCoefficients { T = 11, TRIM = trim, V = speed, RSW = 1e5 * speed * speed, ETAR = trim == 0 ? 0.9 : 1.1 });
            pm.MT.BuildIndex(pm.Hull);

            Assert.Equal(0.9, pm.ComputeEfficiency(11, 0, 5, 0.8, 0.6, true), 6);
            Assert.Equal(1.1, pm.ComputeEfficiency(11, 2, 5, 0.8, 0.6, true), 6);
        }

        [Fact]
        public void FailedSpeedSolvesPutTheCallersConditionBack()
        {
            // A negative rpm or power has no speed; the fields the solves swap in must be back at
            // their earlier draught afterwards.
            var pm = CalmFacade().ActivePerformanceModel;
            var draught = typeof(PropulsionCalculator).GetField("SolverDraught", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.ThrowsAny<Exception>(() => pm.SolveSpeedForRpm(11, 0, -50, null, 15, 15, 1, 0, 0, null, 0, 0, null, 0, 0, null, null, 999, 0, 0, null));
            Assert.Equal(0.0, draught.GetValue(pm));
            pm.SolveSpeedFromPower(11, 0, 1, -1000, null, 15, 15, 1, 0, 0, null, 0, 0, null, 0, 0, null, null, 999, 0, 0, null);
            Assert.Equal(0.0, draught.GetValue(pm));
        }

        static DirectionalResponse Heading(double dir) => new DirectionalResponse
        {
            Dir = dir,
            Response = new[]
            {
                new MotionResponse { Omega = 0.5, SurgeWaveDriftRAO = 2 },
                new MotionResponse { Omega = 1.0, SurgeWaveDriftRAO = 4 },
                new MotionResponse { Omega = 1.5, SurgeWaveDriftRAO = 6 },
            }
        };

        [Fact]
        public void WaveLoadSumsTheDriftOverFrequencyAndHeading()
        {
            // Headings 0 and 90 are given; the oblique 90 is mirrored to 270.
            var tables = new CumulativeTables();
            tables.AddWavePoints(10, 0, 5, 8, 8, 10, 40, 40, 5, new[] { Heading(90), Heading(0) });
            var loadCase = tables.WaveResponseDataPoints.Single();
            Assert.Equal(new[] { 0.0, 90.0, 270.0 }, loadCase.Direction.Select(d => d.Dir));

            // A period of 2 pi puts the whole (delta) spectrum at omega 1, and waves from 180
            // degrees weigh heading 0 alone. Over omega: 0.5 * (0 + 4) * 0.5 + 0.5 * (4 + 0) * 0.5
            // = 2; over heading, the two 90-degree steps beside heading 0: 2 * 0.5 * 90 * 2 = 180.
            Assert.Equal(180.0, CumulativeTables.CalculateWaveLoad(2 * Math.PI, 180.0, false, false, loadCase), 9);
            Assert.Equal(0.0, CumulativeTables.CalculateWaveLoad(0.0, 180.0, false, false, loadCase));

            // In deep water the load is read from a grid built over the one speed; at a whole
            // period and a grid heading it matches the direct sum.
            var deep = new CumulativeTables(true);
            deep.AddWavePoints(10, 0, 5, 8, 8, 10, 40, 40, 5, new[] { Heading(90), Heading(0) });
            var direct = tables.ComputeAddedResistance(180, 180, 30, 10, 0, 3, 0.8, 5, 2, 180, 6, 0, 0, 20);
            Assert.NotEqual(0.0, direct);
            Assert.Equal(direct, deep.ComputeAddedResistance(180, 180, 30, 10, 0, 3, 0.8, 5, 2, 180, 6, 0, 0, 20), 9);

            // A ship at rest in following seas: the table's encounter frequencies are the wave
            // frequencies, and the added resistance is a number.
            var following = new CumulativeTables.AngleGroup { Angle = 150, Raw = new[] { 0.8, 0.6 }
                .Select(omega => new CumulativeTables.RaoSample { OmegaE = omega, Omega0 = omega, SigmaAw = 1 }).ToList() };
            Assert.True(tables.ComputeSingle(following, 180, 30, 0, 2, 8) > 0);
        }
    }
}
