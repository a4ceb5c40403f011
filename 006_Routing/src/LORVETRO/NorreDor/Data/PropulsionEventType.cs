/*
 * Names a kind of propulsion event, with a description and the events of that kind.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public class PropulsionEventType
	{
		public PropulsionEventType() { }
		[XmlElement("Id")]
		public int ID { get; set; }
		
		public string Name { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// Has no initializer, so it stays null until it is assigned.
		/// </summary>
		public virtual System.Collections.ObjectModel.Collection<PropulsionEvent> PropulsionEvents { get; set; }

    }
}
