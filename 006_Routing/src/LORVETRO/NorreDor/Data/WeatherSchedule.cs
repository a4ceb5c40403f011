using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	/// <summary>
	/// Represents a schedule for weather data in terms of forecast or hindcast eg.
	/// </summary>
	[ComVisible(false)]
	public class WeatherSchedule
	{
		#region ctor

		public WeatherSchedule()
		{
		}

		#endregion ctor

		#region Public Properties

		[XmlElement("Id")]
		public int ID { get; set; }

		/// <summary>
		/// Schedule flags and the date span it covers; Id is serialised as the element "Id".
		/// </summary>
		public bool IsHindcast { get; set; }

		public bool IsPresent { get; set; }

		public DateTime FirstDate { get; set; }

		public DateTime LastDate { get; set; }

		#endregion Public Properties
	}
}
