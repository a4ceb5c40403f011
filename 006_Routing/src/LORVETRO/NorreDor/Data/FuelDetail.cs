using System;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
#if COMINTERFACE
	   
	   [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None),
	   System.Runtime.InteropServices.ProgId("SeaCommon.FuelDetail")]
#else
	[System.Runtime.InteropServices.ComVisible(false)]
#endif
public class FuelDetail : FuelDetailBase
   {
      public FuelDetail()
         : base()
      {}

      [XmlIgnore]
      public virtual Voyage Voyage { get; set; }

      public override bool Equals(object obj)
      {
         FuelDetail other = obj as FuelDetail;
         if (other != null)
         {
            return other.Type == Type;
         }
         return false;
      }

      public override int GetHashCode()
      {
         object type = Type;
         return type == null ? 0 : type.GetHashCode();
      }
   }
}
