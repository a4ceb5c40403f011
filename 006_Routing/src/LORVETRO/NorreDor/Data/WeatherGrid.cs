/*
 * Groups the WeatherData points valid at one Date, marked hindcast or not, with LatitudeStep and
 * LongitudeStep stored alongside. Each WeatherData's Grid points back here, and
 * ConvertToWeatherData creates a grid with ID -1.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	/// <summary>
	/// Represents weather for a given time.
	/// </summary>
	[ComVisible(false)]
	public class WeatherGrid
	{
		#region ctor

		public WeatherGrid()
		{
		}

		#endregion ctor

		#region properties

		[XmlElement("Id")]
		public int ID { get; set; }
		public bool IsHindcast { get; set; }
		public DateTime Date { get; set; }
		public float LatitudeStep { get; set; }
		public float LongitudeStep { get; set; }
		public virtual ICollection<WeatherData> WeatherData { get; set; }

		#endregion properties
	}
}
