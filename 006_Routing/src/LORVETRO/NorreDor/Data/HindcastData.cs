using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
#if COMINTERFACE
   [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None),
   System.Runtime.InteropServices.ProgId("SeaCommon.HindcastData")]
#else
   [System.Runtime.InteropServices.ComVisible(false)]
#endif
   public class HindcastData
   {
      public HindcastData()
      {
      }

      [XmlElement("Id")]
      public int ID { get; set; }

      public Position Position
      {
         get { return new Position(Latitude, Longitude); }
         set
         {
            if (value == null)
            {
               throw new ArgumentNullException("position");
            }
            if (value.Lat.Radians.HasValue)
            {
               if (value.Lon.Radians.HasValue)
               {
                  Latitude = value.Lat.Radians.Value;
                  Longitude = value.Lon.Radians.Value;
               }
            }
         }
      }

      public double Latitude { get; set; }
      public double Longitude { get; set; }
      public double? WindDirection { get; set; }
      public double? WindSpeed { get; set; }
      public double? BenjaminFeirIndex { get; set; }

      public double? CurrentDirection { get; set; }
      public double? CurrentSpeed { get; set; }
      public double? Pressure { get; set; }
      public double? SeaDirection { get; set; }
      public double? SeaHeight { get; set; }
      public double? SeaPeriod { get; set; }
      public double? SwellDirection { get; set; }
      public double? SwellHeight { get; set; }
      public double? SwellPeriod { get; set; }
      public double? WaveHeight { get; set; }

      public virtual Hindcast Hindcast { get; set; }
   }
}
