/*
 * Names a propeller type and links it to its propellers; only the ID and Name are written to XML.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public class PropellerType
	{
		public PropellerType() { }
		[XmlElement("Id")]
		public int ID { get; set; }
		
		public string Name { get; set; }

		[XmlIgnore]
		public virtual ICollection<Propeller> Propellers { get; set; }
	}

}
