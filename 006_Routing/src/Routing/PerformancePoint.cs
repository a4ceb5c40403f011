namespace Routing
{
    /// <summary>
    /// Result values for one grid cell. Efficiency is stored as given and is never computed from
    /// the two coefficients here.
    /// </summary>
    internal class PerformancePoint
    {
        private double thrustCoefficient;
        private double torqueCoefficient;
        private double efficiency;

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

        public double Efficiency
        {
            get => efficiency;
            set => efficiency = value;
        }
    }
}
