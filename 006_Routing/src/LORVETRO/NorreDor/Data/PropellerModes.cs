/*
 * Holds the identifier and name of a propeller mode; the ID is written to XML as "Id".
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public class PropellerModes
	{
		public PropellerModes() { }
		[XmlElement("Id")]
		public int ID { get; set; }

		public string Name { get; set; }

	}
}
