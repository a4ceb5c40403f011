namespace LORVETRO.NorreDor.Data
{
#if COMINTERFACE
	[System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None),
            System.Runtime.InteropServices.ProgId("SeaCommon.FuelSummary")]
#else
	[System.Runtime.InteropServices.ComVisible(false)]
#endif
   public class FuelSummary
   {
      public FuelSummary()
      {}

      public FuelDetail FuelDetail { get; set; }
      public double? MainEngineConsumption { get; set; }
      public double? AuxEngineConsumption { get; set; }
      public double? TotalConsumption => MainEngineConsumption + AuxEngineConsumption;
      public double? CO2 { get; set; }
      public double? NOx { get; set; }
      public double? SOx { get; set; }
   }
}
