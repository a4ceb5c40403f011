using System;

namespace LORVETRO.NorreDor.Data
      {
#if COMINTERFACE
                   [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None),
                   System.Runtime.InteropServices.ProgId("SeaCommon.FuelProperties")]
#else
	[System.Runtime.InteropServices.ComVisible(false)]
#endif
   [Serializable]
   public class FuelProperties : IComparable
   {
      public FuelProperties(FuelProperties properties)
      {
         Assign(properties);
      }
      public FuelProperties()
      {}

      //Sulphur contents
      public double? SulphurContentHFO { get; set; }
      public double? SulphurContentLsHFO { get; set; }
      public double? SulphurContentMDO { get; set; }
      public double? SulphurContentLsMDO { get; set; }
      public double? SulphurContentMGO { get; set; }
      public double? SulphurContentBio { get; set; }

      //Lower calorific value
      public double? LowerCalorificValueForHFO { get; set; }
      public double? LowerCalorificValueForLsHFO { get; set; }
      public double? LowerCalorificValueForMDO { get; set; }
      public double? LowerCalorificValueForLsMDO { get; set; }
      public bool ShouldSerializeLowerCalorificValueForMDOLs()
      {
          return false;
      }
      public double? LowerCalorificValueForMDOLs { get { return LowerCalorificValueForLsMDO; } set { LowerCalorificValueForLsMDO = value; } }
      public double? LowerCalorificValueForMGO { get; set; }
      public double? LowerCalorificValueForBio { get; set; }

      //Density @15C
      public double? DensityAt15CForHFO { get; set; }
      public double? DensityAt15CForLsHFO { get; set; }
      public double? DensityAt15CForMDO { get; set; }
      public double? DensityAt15CForLsMDO { get; set; }
      public double? DensityAt15CForMGO { get; set; }
      public double? DensityAt15CForBio { get; set; }

      public int CompareTo(object obj)
      {
         FuelProperties properties = (FuelProperties)obj;
         if (SulphurContentHFO == properties.SulphurContentHFO &&
             SulphurContentLsHFO == properties.SulphurContentLsHFO &&
             SulphurContentMDO == properties.SulphurContentMDO &&
             SulphurContentLsMDO == properties.SulphurContentLsMDO &&
             SulphurContentMGO == properties.SulphurContentMGO &&
             SulphurContentBio == properties.SulphurContentBio &&
             LowerCalorificValueForHFO == properties.LowerCalorificValueForHFO &&
             LowerCalorificValueForLsHFO == properties.LowerCalorificValueForLsHFO &&
             LowerCalorificValueForMDO == properties.LowerCalorificValueForMDO &&
             LowerCalorificValueForLsMDO == properties.LowerCalorificValueForLsMDO &&
             LowerCalorificValueForMGO == properties.LowerCalorificValueForMGO &&
             LowerCalorificValueForBio == properties.LowerCalorificValueForBio &&
             DensityAt15CForHFO == properties.DensityAt15CForHFO &&
             DensityAt15CForLsHFO == properties.DensityAt15CForLsHFO &&
             DensityAt15CForMDO == properties.DensityAt15CForMDO &&
             DensityAt15CForLsMDO == properties.DensityAt15CForLsMDO &&
             DensityAt15CForMGO == properties.DensityAt15CForMGO &&
             DensityAt15CForBio == properties.DensityAt15CForBio) return 0;
         return 1;
      }

      public void Assign(FuelProperties properties)
      {
         if (properties != null)
         {
            SulphurContentHFO = properties.SulphurContentHFO;
            SulphurContentLsHFO = properties.SulphurContentLsHFO;
            SulphurContentMDO = properties.SulphurContentMDO;
            SulphurContentLsMDO = properties.SulphurContentLsMDO;
            SulphurContentMGO = properties.SulphurContentMGO;
            SulphurContentBio = properties.SulphurContentBio;

            LowerCalorificValueForHFO = properties.LowerCalorificValueForHFO;
            LowerCalorificValueForLsHFO = properties.LowerCalorificValueForLsHFO;
            LowerCalorificValueForMDO = properties.LowerCalorificValueForMDO;
            LowerCalorificValueForLsMDO = properties.LowerCalorificValueForLsMDO;
            LowerCalorificValueForMGO = properties.LowerCalorificValueForMGO;
            LowerCalorificValueForBio = properties.LowerCalorificValueForBio;

            DensityAt15CForHFO = properties.DensityAt15CForHFO;
            DensityAt15CForLsHFO = properties.DensityAt15CForLsHFO;
            DensityAt15CForMDO = properties.DensityAt15CForMDO;
            DensityAt15CForLsMDO = properties.DensityAt15CForLsMDO;
            DensityAt15CForMGO = properties.DensityAt15CForMGO;
            DensityAt15CForBio = properties.DensityAt15CForBio;
         }
      }
   }
}
