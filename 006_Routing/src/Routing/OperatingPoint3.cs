/*
 * Holds one propeller operating point as four independent doubles. Each property only reads or
 * writes its backing field, so values are stored exactly as set, with no validation, range check
 * or relation enforced between them.
 */
namespace Routing
{
    internal class OperatingPoint3
    {
        private double pitchDiameterRatio;
        private double advanceRatio;
        private double thrustCoefficient;
        private double torqueCoefficient;

        public double PitchDiameterRatio
        {
            get => pitchDiameterRatio;
            set => pitchDiameterRatio = value;
        }

        public double AdvanceRatio
        {
            get => advanceRatio;
            set => advanceRatio = value;
        }

        public double ThrustCoefficient
        {
            get => thrustCoefficient;
            set => thrustCoefficient = value;
        }

        public double TorqueCoefficient
        {
            get => torqueCoefficient;
            set => torqueCoefficient = value;
        }
    }
}
