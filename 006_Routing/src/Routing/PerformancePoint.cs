namespace Routing
{
    /// <summary>
    /// Result values for one grid cell. ThrustLoading (KT/J²) is stored as given and is never
    /// computed from the two coefficients here.
    /// </summary>
    internal class PerformancePoint
    {
        private double thrustCoefficient;
        private double torqueCoefficient;
        private double thrustLoading;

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

        public double ThrustLoading
        {
            get => thrustLoading;
            set => thrustLoading = value;
        }
    }
}
