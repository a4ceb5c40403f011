/*
 * Stores a Vessel's weather request: a bounding box given by its four edges, optional start and
 * end dates, on/off flags, and the forecast hours kept as bit flags.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public class WeatherSubscription
	{
		#region ctor

		public WeatherSubscription()
		{
		}

		#endregion ctor

		#region Public Properties

		[XmlElement("Id")]
		public int ID { get; set; }

		public float MostNorth { get; set; }

		public float MostSouth { get; set; }

		public float MostWest { get; set; }

		public float MostEast { get; set; }

		public string ReplyEmail { get; set; }

		public DateTime? StartDate { get; set; }

		public DateTime? EndDate { get; set; }

		public bool IsActive { get; set; }

		public bool UseDHI { get; set; }

		[Flags]
		public enum ForecastTimes
		{
			H00 = 1,
			H06 = 2,
			H12 = 4,
			H18 = 8
		};

		private ForecastTimes selectedTimes;

		public ForecastTimes SelectedTimes
		{
			get => this.selectedTimes;
			set
			{
				// Assigning toggles rather than replaces. If every bit of value is already set,
				// those bits are cleared; otherwise they are added. With H00|H12 (5) stored,
				// assigning H12 gives 1, and then assigning H06|H12 gives 7. Assigning 0 changes
				// nothing.
				if ((this.selectedTimes & value) == value)
				{
					this.selectedTimes &= ~value;
				}
				else
				{
					this.selectedTimes |= value;
				}
			}
		}

		public virtual Vessel Vessel { get; set; }

		#endregion Public Properties
	}
}
