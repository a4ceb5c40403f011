using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
#if COMINTERFACE
	   [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None),
	   System.Runtime.InteropServices.ProgId("SeaCommon.FuelQuality")]
#else
	[System.Runtime.InteropServices.ComVisible(false)]
#endif
   public class FuelQuality
   {
      public FuelQuality()
      {}

      [XmlElement("Id")]
		public int ID { get; set; }
      public string Code { get; set; }
      public string Description { get; set; }
      public double ConversionFactorToCO2 { get; set; }

      public override bool Equals(object obj)
      {
         FuelQuality other = obj as FuelQuality;
         if (other != null)
         {
            return other.Code == Code;
         }
         return false;
      }
   }
}
