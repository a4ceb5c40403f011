using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
#if COMINTERFACE
			[System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None),
			System.Runtime.InteropServices.ProgId("SeaCommon.Hull")]
#else
   [System.Runtime.InteropServices.ComVisible(false)]
#endif
   public class Hull
   {
      public Hull()
      {}
      
		[XmlElement("Id")]
		public int ID { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }

      public double LengthBetweenPerpendiculars { get; set; }
      public double Breadth { get; set; }
      public double SummerDraught { get; set; }
      [XmlElement("SummerDraughtDisplacement")]
      public double DisplacementVolumeAtSummerDraught { get; set; }
      public double NormalBallastDraught { get; set; }

      public double? BulbAreaPercentOfMidshipSectionArea { get; set; }

      [XmlElement("Type")]
      public virtual HullType HullType { get; set; }
      public virtual SternShape SternShape { get; set; }
      public virtual FuelSpeedParameters LadenParameters { get; set; }
      public virtual FuelSpeedParameters BallastParameters { get; set; }
      public virtual Collection<HydroData> HydroData { get; set; } = new Collection<HydroData>();

		[XmlIgnore]
		public virtual System.Collections.Generic.ICollection<Vessel> Vessels { get; set; }

      [XmlIgnore]
      public string VesselsAsString
      {
         get
         {
            if(Vessels != null)
            {
               return string.Join(", ", Vessels);
            }
            return string.Empty;
         }
      }

      public override string ToString()
      {
         return $"{Name} ({HullType})";
      }
	}
}
