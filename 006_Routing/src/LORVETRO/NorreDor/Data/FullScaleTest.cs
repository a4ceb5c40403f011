/*
 * A named full-scale test that holds its observation rows; XML writes ID as an Id element and
 * leaves out the Vessels link.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class FullScaleTest
   {
      public FullScaleTest()
      {}
      
		[XmlElement("Id")]
		public int ID { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public virtual Collection<FullScaleTestObservations> Observations { get; set; }

		[XmlIgnore]
		public virtual ICollection<Vessel> Vessels { get; set; }
   }
}
