using System.Collections.Generic;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
#if COMINTERFACE
	   
	   [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None),
	   System.Runtime.InteropServices.ProgId("SeaCommon.HullType")]
#else
	[System.Runtime.InteropServices.ComVisible(false)]
#endif
	public class HullType
   {
		public HullType()
      {}
      
      [XmlElement("Id")]
		public int ID { get; set; }
		public string Name { get; set; }

		[XmlIgnore]
		public virtual ICollection<Hull> Hulls { get; set; }

      public override string ToString()
      {
         return Name;
      }
   }
}
