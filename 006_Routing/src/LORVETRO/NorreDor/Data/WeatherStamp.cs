using System;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
	/// <summary>
	/// Represents a schedule for weather data in terms of forecast or hindcast eg.
	/// </summary>
	[ComVisible(false)]
	public class WeatherStamp
	{
		#region ctor

		public WeatherStamp()
		{
            // -1 means the stamp has not come from storage yet.
            Id = -1;
		}

		#endregion ctor

		#region Public Properties

		public int Id { get; set; }

		public DateTime FirstDate { get; set; }

		public DateTime LastDate { get; set; }

		public bool IsHindcast { get; set; }

		public bool IsPresent { get; set; }

		#endregion Public Properties
	}
}
