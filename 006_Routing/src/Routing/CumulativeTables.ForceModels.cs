/*
 * Provides angle and frequency weighting models for CumulativeTables: a directional spreading
 * weight around a mean direction, a spectrum that is non-zero only near one frequency, and a
 * continuous spectrum shaped by a peak period. Each model fixes its parameter in the constructor,
 * stores the derived constants read-only, and answers through Evaluate.
 */
using System;

namespace Routing
{
    using LORVETRO.Calculations;

    public partial class CumulativeTables : IWaveResponseModel
    {
        public partial class AlternatePhaseModel : DirectionalSpreading
        {
            /// <summary>
            /// Multiplier from degrees to radians, applied to the wrapped offset before taking the
            /// cosine.
            /// </summary>
            private readonly double degToRad = 0.017453292519943295 ;

            public AlternatePhaseModel(double direction)
            {
                meanDirection = direction;
            }

            public double WaveDirection
            {
                get { return meanDirection; }
            }

            public double Evaluate(double _angle)
            {
                var delta = _angle - WaveDirection;

                // Wraps the offset into [-180, 180]: angle 350 with direction 10 gives 340, then
                // -20.
                for (; delta > 180; delta -= 360) { }
                for (; delta < -180; delta += 360) { }

                // Weight is cos² of the offset divided by CosineLimit inside that limit, and zero
                // outside it.
                return Math.Abs(delta) < CosineLimit
                    ? PowerFunctions.Square(Math.Cos(degToRad * delta)) / CosineLimit
                    : 0.0;
            }
        }

        public class DeltaSpectrum : IForceModel
        {
            private readonly double angularFrequency;
            private readonly double peakPeriod;

            /// <param name="aT0">Период волны, с</param>
            public DeltaSpectrum(double aT0)
            {
                peakPeriod = aT0;
                // A 10 s period gives about 0.628 rad/s.
                angularFrequency = 2.0 * Math.PI / PeakPeriod;
            }

            public double PeakPeriod
            {
                get { return peakPeriod; }
            }

            public double Evaluate(double _omega)
            {
                // Returns 1 only within 0.01 rad/s of that frequency, so a frequency grid must hit
                // this window to register the wave.
                return Math.Abs(_omega - angularFrequency) < 0.01 ? 1.0 : 0.0;
            }
        }

        public class AlternateForceModel : IForceModel
        {
            private readonly double amplitudeCoeff;
            private readonly double exponentCoeff;
            private readonly double angularFrequency;
            private readonly double peakPeriod;
            private readonly double meanPeriod;
            private readonly double modalPeriod;

            /// <param name="aT0">Период волны, с</param>
            public AlternateForceModel(double aT0)
            {
                peakPeriod = aT0;
                // A period of 14.08 s gives a modal period of 10 s and a mean period of 10.86 s.
                modalPeriod = PeakPeriod / 1.408;
                meanPeriod = 1.086 * ModalPeriod;                
                // A non-positive period zeroes the amplitude, and the unit frequency keeps the
                // ratio in Evaluate finite.
                if (PeakPeriod > 0.0)
                {
                    angularFrequency = 2.0 * Math.PI / PeakPeriod;
                    amplitudeCoeff = 5.0 / angularFrequency / 16.0;
                    exponentCoeff = -1.25;
                }
                else
                {
                    angularFrequency = 1.0;
                    amplitudeCoeff = 0.0;
                    exponentCoeff = 0.0;
                }                
            }

            public double PeakPeriod
            {
                get { return peakPeriod; }
            }

            public double MeanPeriod
            {
                get { return meanPeriod; }
            }

            public double ModalPeriod
            {
                get { return modalPeriod; }
            }

            public double Evaluate(double _omega)
            {              
                // Returns 0 at or below zero, so the ratio is never zero when raised to the fourth
                // and fifth powers.
                if (_omega <= 0.0) 
                    return 0.0;

                var ratio = _omega / angularFrequency;
                // With a period of 2π s the frequency is 1 and the amplitude 0.3125, so at ratio 1
                // the result is 0.3125·e^-1.25 ≈ 0.0895.
                return amplitudeCoeff * Math.Exp(exponentCoeff / PowerFunctions.Fourth(ratio)) / PowerFunctions.Fifth(ratio);
             }
        }

        public interface DirectionalSpreading
        {
            double Evaluate(double angle);
        }

        /// <summary>
        /// Implemented by DeltaSpectrum and AlternateForceModel, whose Evaluate takes an angular
        /// frequency.
        /// </summary>
        public interface IForceModel
        {
            double Evaluate(double omega);
        }
    }
}
