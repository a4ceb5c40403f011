/*
 * Records one weather sample at a time and latitude/longitude, tagged with an Origin string and
 * linked to LoggedData. Every measurement is nullable, so a reading that was not available stays
 * null instead of becoming zero, while time and position are plain values.
 */
using System;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class AuxiliaryWeather
    {
        public AuxiliaryWeather()
        {
        }

        public int ID { get; set; }

        public float? SignificantWaveHeight { get; set; }

        public float? SwellHeight { get; set; }

        public float? SwellDirection { get; set; }

        public float? WaveHeight { get; set; }

        public float? WaveDirection { get; set; }

        public float? CurrentSpeed { get; set; }

        public float? CurrentDirection { get; set; }

        public float? WindSpeed { get; set; }

        public float? WindDirection { get; set; }

        public float? WaterTemperature { get; set; }

        public DateTime Time { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }

        public string Origin { get; set; }

        public virtual LoggedData LoggedData { get; set; }
    }
}
