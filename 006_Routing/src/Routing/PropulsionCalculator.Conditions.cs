/*
 * Holds the value containers used by the propulsion calculator: correction-input properties that
 * pass straight through to backing fields, two weather-condition classes with preset starting
 * values, and a plain state holder. The classes share no state and are mutable, with no
 * validation.
 */
namespace Routing
{
    internal partial class PropulsionCalculator : IVesselModel
    {
        internal partial class CorrectionInput
        {
            /// <summary>
            /// Each property here stores exactly what it is given, with no range check or
            /// conversion.
            /// </summary>
            public double TEWA { get => tewaValue; set { tewaValue = value; } }
            public double DP { get => dpValue; set { dpValue = value; } }
            public double CF_Fouling { get => cfFoulingValue; set { cfFoulingValue = value; } }
            public bool MTCorr { get => mtCorrValue; set { mtCorrValue = value; } }
            public bool FSCorr { get => flowStateCorrection; set { flowStateCorrection = value; } }
            public double SpeedStep { get => speedStep; set { speedStep = value; } }
            /// <summary>
            /// The array is kept by reference, and nothing here ties WFTArraySize to WFT.Length.
            /// </summary>
            public double[] WFT { get => relativeSpeedWake; set { relativeSpeedWake = value; } }
            public int WFTArraySize { get => relativeSpeedWakeSize; set { relativeSpeedWakeSize = value; } }
        }

        /// <summary>
        /// Starting values are TEWA and TEAI 15, PRAI 1, VWREL and VWABS 32.6, and BEWA and BETWT
        /// 180, with H13 and WD at zero.
        /// </summary>
        internal class DesignWeather
        {

            public double TEWA { get; set; } = 15;

            public double TEAI { get; set; } = 15;

            public double PRAI { get; set; } = 1;
            public double H13 { get; set; }
            public int WD { get; set; }
            public double VWREL { get; set; } = 32.6;
            public double BEWA { get; set; } = 180;
            public double VWABS { get; set; } = 32.6;
            public double BETWT { get; set; } = 180;
        }
        /// <summary>
        /// These are the same properties as DesignWeather with different starting values: TEWA,
        /// TEAI, BEWA, BETWT and WD are zero and H13 is 14.
        /// </summary>
        internal class ServiceWeather
        {

            public double TEWA { get; set; }

            public double TEAI { get; set; }

            public double PRAI { get; set; } = 1;
            public double H13 { get; set; } = 14;
            public int WD { get; set; }
            public double VWREL { get; set; } = 32.6;
            public double BEWA { get; set; }
            public double VWABS { get; set; } = 32.6;
            public double BETWT { get; set; }
        }

        /// <summary>
        /// Every property starts at zero until it is assigned.
        /// </summary>
        internal class CalculationState
        {
            public double Draught { get; set; }
            public double TRIM { get; set; }
            public double GM { get; set; }
            public double Velocity { get; set; }
            public double TEWA { get; set; }
            public double CF_Fouling { get; set; }
            public double DKqFouling { get; set; }
        }
    }
}
