using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
#if COMINTERFACE
   [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None),
   System.Runtime.InteropServices.ProgId("SeaCommon.Loading")]
#else
   [System.Runtime.InteropServices.ComVisible(false)]
#endif
   public class FuelSpeedParameters
   {
      public FuelSpeedParameters()
      { }

      private static double Mps2Knots(double mps)
      {
         return mps * 3.6 / 1.852;
      }

      private static double Knots2Mps(double knots)
      {
         return knots * 1.852 / 3.6;
      }

      private static double Ton24H2Kgs(double ton24H)
      {
         return ton24H * 1000 / (3600 * 24);
      }

      private static double Kgs2Ton24H(double kgs)
      {
         return kgs / 1000 * (3600 * 24);
      }

      public long Id { get; set; }
      public double CalmWaterSpeed { get; set; } //(m/sec)
      [XmlIgnore]
      public double CalmWaterSpeedKnots
      {
         get { return Mps2Knots(CalmWaterSpeed); }
         set { CalmWaterSpeed = Knots2Mps(value); }
      }

      public double FuelConsumptionCalmWaterSpeed { get; set; } //(kg/sec)
      [XmlIgnore]
      public double FuelConsumptionCalmWaterSpeedTon24h
      {
         get { return Kgs2Ton24H(FuelConsumptionCalmWaterSpeed); }
         set { FuelConsumptionCalmWaterSpeed = Ton24H2Kgs(value); }
      }

      public string ToStringX()
      {
         return Environment.NewLine + String.Format("{0}Calm Water Speed (m/s): {1}", Environment.NewLine, CalmWaterSpeed) +
             String.Format("{0}FuelConsumptionCalmWaterSpeed (tonnes/day): {1}", Environment.NewLine, FuelConsumptionCalmWaterSpeed);
      }
   }
}
