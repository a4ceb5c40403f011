using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
#if COMINTERFACE
                   [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None),
                   System.Runtime.InteropServices.ProgId("SeaCommon.FuelOilSystem")]
#else
	[System.Runtime.InteropServices.ComVisible(false)]
#endif

   public class FuelOilSystem
   {
      public FuelOilSystem()
      {}

      [XmlElement("Id")]
      public int ID { get; set; }

      public double? LowerCalorificValue { get; set; }

      public double? PressureBeforeFilter { get; set; }
      public double? PressureAfterFilter { get; set; }
      public double? ViscosityAfterPreHeater { get; set; }
      public double? TemperatureAfterPreHeater { get; set; }
      public double? DensityAt15C { get; set; }

      public double? SulphurContent { get; set; }
      public double? WaterAtEngine { get; set; }

      public double? FlowMeterReadingStart { get; set; }
      public double? FlowMeterReadingStop { get; set; }
      public double? FuelOilTempAtFlowMeter { get; set; }

      public double? AuxInletFlowMeterReadingStart { get; set; }
      public double? AuxInletFlowMeterReadingStop { get; set; }
      public double? AuxInletFuelOilTempAtFlowMeter { get; set; }
      public double? AuxOutletFlowMeterReadingStart { get; set; }
      public double? AuxOutletFlowMeterReadingStop { get; set; }
      public double? AuxOutletFuelOilTempAtFlowMeter { get; set; }
      public virtual Collection<EnginePerformanceReport> EnginePerformanceReports { get; set; }
   }
}
