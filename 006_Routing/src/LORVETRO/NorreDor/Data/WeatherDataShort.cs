/*
 * Packs one point's weather as a nullable double array plus coordinates and a date, with tangent
 * arrays sized to that array. ConvertToWeatherData expands a five-value array into a full
 * WeatherData under a new WeatherGrid, and Clone copies every array.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
	/// <summary>
	/// Represents a point in space and weather in time using only doubles.
	/// </summary>
	[ComVisible(false)]
	public class WeatherDataShort
	{
        #region ctor
        public WeatherDataShort(int size)
        {
            this.Values = new double?[size];
        }
        #endregion ctor

        #region properties

        /// <summary>
        /// Converts WeatherDataShort to WeatherData
        /// </summary>
        /// <returns>WeatherData</returns>
        public WeatherData ConvertToWeatherData()
		{
			// Slot order is fixed: 0 peak wave direction, 1 peak period, 2 wave height, 3 wind U,
			// 4 wind V. Any other length throws InvalidCastException.
			if (this.Values.Length != 5)
			{
				throw new InvalidCastException(nameof(WeatherDataShort));
			}

			var grid = new WeatherGrid
			{
				ID = -1,
				Date = this.Date
			};

			// Negative or null period and height become null. For example, Values {1.2, -1, 3.5,
			// 4, -3} gives no period, height 3.5 and, through the wind setters, speed 5. The
			// tangent arrays are not carried over.
			return new WeatherData
			{
				Grid = grid,
				Position = new Position(this.Latitude, this.Longitude),
				PeakWaveDirection = new Direction(this.Values[0]),
                PeakWavePeriod = (float?)(this.Values[1] >= 0d ? this.Values[1] : null),
				SignificantWaveHeight = (float?)(this.Values[2] >= 0d ? this.Values[2] : null),
				WindUComponent = (float?)(this.Values[3]),
				WindVComponent = (float?)(this.Values[4])
			};
		}

		public double? Latitude { get; set; }

		public double? Longitude { get; set; }

		public DateTime Date { get; set; }

		public double?[] Values { get; set; }

		private double[] latitudeTangents;

		public double[] LatitudeTangents
		{
			// Allocated as zeros on first read, one per value, so reading it in Clone also creates
			// it on the source.
			get => this.latitudeTangents ?? (this.latitudeTangents = new double[this.Values.Length]);
			set => this.latitudeTangents = value;
		}

		private double[] longitudeTangents;

		public double[] LongitudeTangents
		{
			get => this.longitudeTangents ?? (this.longitudeTangents = new double[this.Values.Length]);
			set => this.longitudeTangents = value;
		}

		public WeatherDataShort Clone()
		{
			return new WeatherDataShort(this.Values.Length)
			{
				Latitude = this.Latitude,
				Longitude = this.Longitude,
				Date = this.Date,
				LatitudeTangents = (double[])this.LatitudeTangents.Clone(),
				LongitudeTangents = (double[])this.LongitudeTangents.Clone(),
				Values = (double?[])this.Values.Clone()
			};
        }

        public override string ToString()
        {
            var result = this.Date.ToString(CultureInfo.InvariantCulture) + ";";
            // Latitude and Longitude must be set; casting a null value throws
            // InvalidOperationException.
            result += Math.Round((double)this.Latitude, 5).ToString(CultureInfo.InvariantCulture) + ";";
            result += Math.Round((double)this.Longitude, 5).ToString(CultureInfo.InvariantCulture) + ";";

            result = this.Values.Aggregate(result, (current, value) => current + (value == null ? "NULL" : Math.Round((double) value, 5).ToString(CultureInfo.InvariantCulture)) + ";");

            return result;
        }

        #endregion properties
    }
}
