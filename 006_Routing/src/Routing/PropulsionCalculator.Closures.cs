using System;
using System.Collections.Generic;

namespace Routing
{
    internal partial class PropulsionCalculator
    {
        /// <summary>
        /// The shared delegates that the calculator hands to LINQ over its trains and propellers.
        /// </summary>
        private sealed class DelegateCache
        {
            public static readonly DelegateCache Instance = new DelegateCache();
            public static Func<PropulsionTrain2, IEnumerable<PropellerModel>> TorquePropellers;

            internal IEnumerable<PropellerModel> SelectPropellersForSpeed(PropulsionTrain2 train) { return train.Propeller; }
            internal IEnumerable<PropellerModel> SelectPropellersForRevs(PropulsionTrain2 train) { return train.Propeller; }
            internal IEnumerable<PropellerModel> SelectPropellersForDiameter(PropulsionTrain2 train) { return train.Propeller; }
            internal IEnumerable<PropellerModel> SelectPropellersForTorque(PropulsionTrain2 train) { return train.Propeller; }
            internal IEnumerable<PropellerModel> SelectPropellersForEfficiency(PropulsionTrain2 train) { return train.Propeller; }
            internal IEnumerable<PropellerModel> SelectPropellersForPitch(PropulsionTrain2 train) { return train.Propeller; }
            internal IEnumerable<PropellerModel> SelectPropellersForWake(PropulsionTrain2 train) { return train.Propeller; }

            /// <summary>
            /// Pitch over diameter of the propeller.
            /// </summary>
            internal double ComputePitchRatio(PropellerModel propeller) { return propeller.Pitch / propeller.Diameter; }

            internal PropellerPair<PropellerModel, double> PairWithPitchRatio(PropellerModel propeller) { return new PropellerPair<PropellerModel, double>(propeller, ComputePitchRatio(propeller)); }

            internal PropellerPair<PropellerModel, double> PairWithPitchRatioForThrust(PropellerModel propeller) { return PairWithPitchRatio(propeller); }

            /// <summary>
            /// True once any propeller is of another type than the default (fixed) one, so its
            /// pitch setting has to be given.
            /// </summary>
            internal bool PassesPropellerTypeFilter(bool found, PropellerModel propeller) { return found || propeller.PropellerType != PropellerModel.DefaultPropellerType; }

            /// <summary>
            /// Thrust of one propeller less its thrust deduction: T * (1 - t).
            /// </summary>
            internal double ComputeEffectiveThrust(Pair2<TupleFive<TupleFour<TupleThree<TupleTwo<FirstSecondPair<PropellerModel, double>, double>, double>, double>, double>, double> curve)
            {
                return curve.Second * (1.0 - curve.GetFirst().Second);
            }
        }

        /// <summary>
        /// EvaluateThrust's inputs, carried through the per-propeller steps: wake fraction, advance
        /// ratio, pitch ratio, thrust coefficient, thrust deduction and thrust.
        /// </summary>
        private sealed partial class PowerCurveContext
        {
            public PropulsionCalculator Owner;
            public double Draught;
            public double Trim;
            public double Speed;
            public double WaterTemperature;
            public double ResistanceCorrection;
            public bool useCavitation;
            public bool useSkew;
            public double Rpm;
            public double PitchPercent;
            public double TorqueCorrection;

            internal FirstSecondPair<PropellerModel, double> CreateThrustCase(PropellerModel propeller)
            {
                return new FirstSecondPair<PropellerModel, double>(propeller, Owner.ComputeWakeFraction(Draught, Trim, Speed, WaterTemperature, propeller.Diameter, ResistanceCorrection, useCavitation, useSkew));
            }

            internal TupleTwo<FirstSecondPair<PropellerModel, double>, double> CreateWakeStep(FirstSecondPair<PropellerModel, double> thrustCase)
            {
                return new TupleTwo<FirstSecondPair<PropellerModel, double>, double>(thrustCase, thrustCase.propeller.ComputeRpmFromSpeed(Speed, Rpm, thrustCase.Second));
            }

            internal TupleThree<TupleTwo<FirstSecondPair<PropellerModel, double>, double>, double> CreateEfficiencyStep(TupleTwo<FirstSecondPair<PropellerModel, double>, double> wakeStep)
            {
                PropellerModel propeller = wakeStep.GetFirst().propeller;
                return new TupleThree<TupleTwo<FirstSecondPair<PropellerModel, double>, double>, double>(wakeStep, propeller.Pitch / propeller.Diameter * PitchPercent / 100);
            }
        }
    }
}
