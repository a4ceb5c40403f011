using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
#if COMINTERFACE
   [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None),
   System.Runtime.InteropServices.ProgId("SeaCommon.Hindcast")]
#else
   [System.Runtime.InteropServices.ComVisible(false)]
#endif
   public class Hindcast
   {
      public Hindcast()
      {
      }

      [XmlElement("Id")]
      public int ID { get; set; }

      public DateTime Time { get; set; }
      public double LatStep { get; set; }
      public double LonStep { get; set; }

      public virtual ICollection<HindcastData> Data { get; set; }
   }
}
