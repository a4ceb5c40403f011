/*
 * Holds the weather at one grid point for the date of its WeatherGrid: position, wave height, peak
 * and mean wave period and direction, and wind as U and V components. Wind speed and direction are
 * derived from those components whenever either one is set. Lat, Lon and Pwd expose the radian
 * values inside Position and PeakWaveDirection as floats.
 */
#pragma warning disable 0659
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	/// <summary>
	/// Represents a point in space and weather in time.
	/// </summary>
	[ComVisible(false)]
	public class WeatherData
	{
		#region fields

		#region private private fields

		private float? windUComponent;
		private float? windVComponent;
		#endregion
		#endregion fields

		#region ctor

		public WeatherData()
		{
			this.LongitudeTangents = new List<double>();
			this.LatitudeTangents = new List<double>();
			this.PeakWaveDirection = new Direction();
			this.MeanWaveDirection = new Direction();
			this.Position = new Position();
		}

		#endregion ctor

		#region properties

		[XmlElement("Id")]
		public int ID { get; set; }

		public Position Position { get; set; }

		public virtual WeatherGrid Grid { get; set; }

		#region private methods

		private void RecalculateWindSpeedAndDirection()
		{
			// Nothing is recomputed until both components are present; with only one set,
			// WindDirection and WindSpeed keep whatever they held before.
			if (this.windUComponent != null && this.windVComponent != null)
			{
				// The result equals atan2(-u, -v) up to a whole turn, within 0 to 2π. For example,
				// u = 3, v = 4 gives atan(0.75) ≈ 0.644, plus π because v ≥ 0, ≈ 3.785. u = 3, v =
				// -4 gives -0.644 plus 2π ≈ 5.640. u = -3, v = -4 keeps 0.644. A zero v would
				// divide by zero, so it takes ±π/2 by the sign of u and then gets π added; speed
				// is the vector length, 5 in these cases.
				double tempRes = Math.Abs(this.windVComponent.Value) > double.Epsilon ? Math.Atan(this.windUComponent.Value / this.windVComponent.Value) : (this.windUComponent.Value < 0 ? -Math.PI / 2 : Math.PI / 2);

				if (this.windVComponent >= 0)
				{
					tempRes += Math.PI;
				}
				else if (this.windUComponent >= 0 && this.windVComponent < 0)
				{
					tempRes += 2 * Math.PI;
				}

				this.WindDirection = new Direction(tempRes);
				this.WindSpeed = Math.Sqrt(Math.Pow(this.windUComponent.Value, 2) + Math.Pow(this.windVComponent.Value, 2));
			}
		}
		#endregion

		public Direction WindDirection { get; set; }
		public double? WindSpeed { get; set; }
		public float? WindUComponent
		{
			get { return this.windUComponent; }
			set
			{
				this.windUComponent = value;
				this.RecalculateWindSpeedAndDirection();
			}
		}
		public float? WindVComponent
		{
			get { return this.windVComponent; }
			set
			{
				this.windVComponent = value;
				this.RecalculateWindSpeedAndDirection();
			}
		}

		public float? Lat
		{
			get => (float?)this.Position.Lat.Radians;
			set => this.Position.Lat.Radians = value;
		}

		public float? Lon
		{
			get => (float?)this.Position.Lon.Radians;
			set => this.Position.Lon.Radians = value;
		}

		public float? Pwd
		{
			get => (float?)this.PeakWaveDirection.Radians;
			set => this.PeakWaveDirection.Radians = value;
		}

		public float? SignificantWaveHeight { get; set; }
		public float? PeakWavePeriod { get; set; }
		public Direction PeakWaveDirection { get; set; }
		public float? MeanWavePeriod { get; set; }
		public Direction MeanWaveDirection { get; set; }
		public ICollection<double> LatitudeTangents { get; set; }
		public ICollection<double> LongitudeTangents { get; set; }

		/// <summary>
		/// The copy shares the same Grid but clones Position and PeakWaveDirection. Wind goes
		/// through the public setters, so direction and speed are recomputed once V follows U. Mean
		/// wave period and direction and the tangent lists are not copied and keep the
		/// constructor's defaults.
		/// </summary>
		public WeatherData Clone()
		{
			return new WeatherData
			{
				Grid = this.Grid,
				Position = this.Position.Clone(),
				PeakWaveDirection = this.PeakWaveDirection.Clone(),
				PeakWavePeriod = this.PeakWavePeriod,
				SignificantWaveHeight = this.SignificantWaveHeight,
				WindUComponent = this.WindUComponent,
				WindVComponent = this.WindVComponent
			};
		}

		public override string ToString()
		{
            // Fields are joined by ';' with a trailing one: grid date, latitude and longitude in
            // degrees, then peak wave direction in radians, peak period, height, U and V, each
            // rounded to 5 places in invariant culture. A missing date or coordinate is dropped
            // together with its separator, while other missing values print NULL, so the column
            // count can vary.
            string result = this.Grid != null ? this.Grid.Date.ToString(CultureInfo.InvariantCulture) + ";" : string.Empty;
            result += this.Position.Lat.Degrees != null ? Math.Round((double)this.Position.Lat.Degrees, 5).ToString(CultureInfo.InvariantCulture) + ";" : string.Empty;
            result += this.Position.Lon.Degrees != null ? Math.Round((double)this.Position.Lon.Degrees, 5).ToString(CultureInfo.InvariantCulture) + ";" : string.Empty;
            result += this.PeakWaveDirection.Radians != null ? Math.Round((double) this.PeakWaveDirection.Radians, 5).ToString(CultureInfo.InvariantCulture) : "NULL";
            result += ";";
            result += this.PeakWavePeriod != null ? Math.Round((double)this.PeakWavePeriod, 5).ToString(CultureInfo.InvariantCulture) : "NULL";
            result += ";";
            result += this.SignificantWaveHeight != null ? Math.Round((double)this.SignificantWaveHeight, 5).ToString(CultureInfo.InvariantCulture) : "NULL";
            result += ";";
            result += this.WindUComponent != null ? Math.Round((double) this.WindUComponent, 5).ToString(CultureInfo.InvariantCulture) : "NULL";
            result += ";";
            result += this.WindVComponent != null ? Math.Round((double)this.WindVComponent, 5).ToString(CultureInfo.InvariantCulture) : "NULL";
            result += ";";
            return result;
        }

        #endregion properties
    }
}
