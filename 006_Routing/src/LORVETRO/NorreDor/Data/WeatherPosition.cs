/*
 * Records one reported position of a Vessel at a given Time, with its course and speed over ground
 * and the waves, swell, wind and current observed there. Every value is a non-nullable number, so
 * an unset reading stays 0; CourseOverGround is a long, unlike the doubles.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public class WeatherPosition
	{
		#region ctor

		public WeatherPosition()
		{
		}

		#endregion ctor

		#region Public Properties

		[XmlElement("Id")]
		public int ID { get; set; }

		public double Latitude { get; set; }

		public double Longitude { get; set; }

		public DateTime Time { get; set; }

		public long CourseOverGround { get; set; }

		public double SpeedOverGround { get; set; }

		public double WaveHeight { get; set; }

		public double WavePeriod { get; set; }

		public double SwellHeight { get; set; }

		public double SwellPeriod { get; set; }

		public double SwellDirection { get; set; }

		public double WindSpeed { get; set; }

		public double WindDirection { get; set; }

		public double CurrentDirection { get; set; }

		public double CurrentSpeed { get; set; }

		public Vessel Vessel { get; set; }

		#endregion Public Properties
	}
}
