using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
#if COMINTERFACE
               [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None),
               System.Runtime.InteropServices.ProgId("SeaCommon.Grouping")]
#else
                  [System.Runtime.InteropServices.ComVisible(false)]
#endif
   public class Grouping : ISetupBase
	{
      public Grouping() { }

		[XmlElement("Id")]
		public int ID {get; set;}
		public string Name {get; set;}

		public virtual ShipOwner ShipOwner { get; set; }

      public virtual Collection<Category> Categories { get; set; }

      public override string ToString()
      {
         return Name;
      }
   }
}
