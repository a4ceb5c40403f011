/*
 * Records a propulsion event of a given type on a vessel, from a start date to an optional end
 * date.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	using System;
	
	[ComVisible(false)]
	public class PropulsionEvent
	{
		public PropulsionEvent() { }

		[XmlElement("Id")]
		public int ID { get; set; }

		public System.DateTime DateFrom { get; set; }

		public System.DateTime? DateTo { get; set; }

		public virtual PropulsionEventType PropulsionEventType { get; set; }

		public virtual Vessel Vessel { get; set; }

		/// <summary>
		/// Needs PropulsionEventType to be set. The date is formatted as a short date in the
		/// current culture.
		/// </summary>
		public override string ToString() {
			return PropulsionEventType.Name + " (" + DateFrom.ToShortDateString() + ")";
		}
	}
}
