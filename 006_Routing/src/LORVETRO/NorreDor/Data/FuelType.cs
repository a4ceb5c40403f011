using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
#if COMINTERFACE
                   [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None),
                   System.Runtime.InteropServices.ProgId("SeaCommon.FuelType")]
#else
	[System.Runtime.InteropServices.ComVisible(false)]
#endif
   public class FuelType
   {
      public FuelType()
      {}

      [XmlElement("Id")]
      public int ID { get; set; }
      public string Name { get; set; }

      [XmlIgnore]
      public Vessel Vessel { get; set; }

      public override bool Equals(object obj)
      {
         FuelType other = obj as FuelType;
         if (other != null)
         {
            return other.Name == Name;
         }
         return false;
      }
   }
}
