using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    partial class PropulsionCalculator : IVesselModel
    {
        #region "311": "Calculate Speed/Power curve for propulsion trains"

        private sealed partial class PowerCurveContext
        {
            /// <summary>
            /// Pairs each entry with the thrust coefficient from its propeller, taking Second as
            /// the first argument, the inner Second as the second and TorqueCorrection as the third.
            /// </summary>
            internal TupleFour<TupleThree<TupleTwo<FirstSecondPair<PropellerModel, double>, double>, double>, double> BuildPropellerCurve(TupleThree<TupleTwo<FirstSecondPair<PropellerModel, double>, double>, double> entry)
            { return new TupleFour<TupleThree<TupleTwo<FirstSecondPair<PropellerModel, double>, double>, double>, double>(entry, entry.GetFirst().GetFirst().propeller.GetThrustCoefficient(entry.Second, entry.GetFirst().Second, TorqueCorrection)); }

            /// <summary>
            /// Appends the margin correction at Draught and Speed, scaled by the
            /// propeller diameter; the input tuple is carried forward unchanged.
            /// </summary>
            internal TupleFive<TupleFour<TupleThree<TupleTwo<FirstSecondPair<PropellerModel, double>, double>, double>, double>, double> BuildThrustCurve(TupleFour<TupleThree<TupleTwo<FirstSecondPair<PropellerModel, double>, double>, double>, double> entry)
            { return new TupleFive<TupleFour<TupleThree<TupleTwo<FirstSecondPair<PropellerModel, double>, double>, double>, double>, double>(entry, Owner.ApplyMarginCorrection(Draught, Speed, entry.GetFirst().GetFirst().GetFirst().propeller.Diameter, true)); }

            /// <summary>
            /// Power term is coefficient × density × n² × D⁴, with Rpm divided by 60 as a
            /// per-minute to per-second conversion. For example, 120 gives n = 2, so n² = 4, and a
            /// 5 m diameter gives D⁴ = 625.
            /// </summary>
            internal Pair2<TupleFive<TupleFour<TupleThree<TupleTwo<FirstSecondPair<PropellerModel, double>, double>, double>, double>, double>, double> BuildPowerCurve(TupleFive<TupleFour<TupleThree<TupleTwo<FirstSecondPair<PropellerModel, double>, double>, double>, double>, double> entry)
            { return new Pair2<TupleFive<TupleFour<TupleThree<TupleTwo<FirstSecondPair<PropellerModel, double>, double>, double>, double>, double>, double>(entry, entry.GetFirst().Second * SeawaterDensity * PowerFunctions.Square(Rpm / 60d) * PowerFunctions.Fourth(entry.GetFirst().GetFirst().GetFirst().GetFirst().propeller.Diameter)); }
        }

        private sealed class ResistanceContext
        {
            public double                                                AdvanceRatio;
            public Func<PropellerPair<PropellerModel, double>, double>   TorqueCoefficientFunction;

            /// <summary>
            /// Reads the torque coefficient of the pair's propeller at its pitch ratio; the third
            /// argument is fixed at zero.
            /// </summary>
            internal double ComputeTorqueCoefficient(PropellerPair<PropellerModel, double> pair)
            { return pair.propeller.GetTorqueCoefficient(pair.Pdr, AdvanceRatio, 0d); }
        }

        private sealed class EfficiencyContext
        {
            public double                                                AdvanceRatio;
            public Func<PropellerPair<PropellerModel, double>, double>   ThrustCoefficientFunction;

            /// <summary>
            /// Reads the thrust coefficient of the pair's propeller at its pitch ratio; the third
            /// argument is fixed at zero.
            /// </summary>
            internal double ComputeThrustCoefficient(PropellerPair<PropellerModel, double> pair)
            { return pair.propeller.GetThrustCoefficient(pair.Pdr, AdvanceRatio, 0d); }
        }

        private sealed class EtarOrDefault
        {
            public double                                EtarDefault;

            /// <summary>
            /// A null ETAR falls back to EtarDefault, so a real 0 stays 0 and only a missing value
            /// takes the default.
            /// </summary>
            internal double GetEtar(PropulsionCoefficients coefficients)
            { double? etar = coefficients.ETAR; return !etar.HasValue ? EtarDefault : etar.GetValueOrDefault(); }
        }

        private sealed class EfficiencyBuilder
        {
            public List <double>   ExcludedValues;
            public Func<double, bool> ExclusionPredicate;

            /// <summary>
            /// Uses exact double equality through List.Contains, so a value that differs only by
            /// rounding is not excluded; a null list throws.
            /// </summary>
            internal bool IsNotExcluded(double value)
            { return !ExcludedValues.Contains(value); }
        }

        private sealed class WakeClosure
        {
            public double WftDefault;

            /// <summary>
            /// A null WFT takes WftDefault and an explicit value is kept as is.
            /// </summary>
            internal double GetWft(PropulsionCoefficients coefficients)
            { double? wft = coefficients.WFT; return !wft.HasValue ? WftDefault : wft.GetValueOrDefault(); }
        }

        private sealed class ReferenceCorrection
        {
            public double ThdfDefault;

            /// <summary>
            /// A null THDF takes ThdfDefault and an explicit value is kept as is.
            /// </summary>
            internal double GetThdf(PropulsionCoefficients coefficients)
            { double? thdf = coefficients.THDF; return !thdf.HasValue ? ThdfDefault : thdf.GetValueOrDefault(); }
        }

        private sealed class SquaredSpeedCalculation
        {
            public double Speed;

            /// <summary>
            /// Returns SFOC at Speed multiplied once more by Speed.
            /// </summary>
            internal double ComputeSpeedSquaredTerm(EngineModel engine)
            { return engine.InterpolateSfoc(Speed) * Speed; }
        }

        private sealed class FuelBucket
        {
            public double Speed;

            internal double ComputeSpeedFunction(EngineModel engine)
            { return engine.InterpolateSfoc(Speed); }
        }

        private sealed class HourlyEnergyCalculation
        {
            public double Speed;

            /// <summary>
            /// Same product as the squared term, divided by 3600 as a per-hour to per-second
            /// conversion; for example, 200 at a speed of 36 gives 2.
            /// </summary>
            internal double ComputeHourlyEnergy(EngineModel engine)
            { return engine.InterpolateSfoc(Speed) * Speed / 3600d; }
        }

        private sealed class PowerBucket
        {
            public double Input;

            internal double ComputeScaledValue   (EngineModel engine)
            { return engine.GetPowerByRpm(Input); }
        }

        private sealed class ProfileBucket
        {
            public double Input;

            internal double ComputeEvaluatedValue(EngineModel engine)
            { return engine.GetPowerByIndex(Input); }
        }
        #endregion

        private enum OperatingMode
        {
            Standard,
            Alternative,
            Extended,
        }
    }
}
