/*
 * Base for fuel records: optional fuel figures plus links to a quality and a type, with a new Guid
 * assigned at construction.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
   [System.Runtime.InteropServices.ComVisible(false)]	   
	public abstract class FuelDetailBase
   {
      protected FuelDetailBase()
      {
         Guid = Guid.NewGuid();
      }
      
      [XmlElement("Id")]
		public int ID { get; set; }
      public Guid Guid { get; set; }

      public string Remarks { get; set; }
      
      public double? LowerCalorificValue { get; set; }
      public double? SulphurContent { get; set; }
      public double? Density { get; set; }

      public double? Amount { get; set; }
      
		public virtual FuelQuality FuelQuality { get; set; }		
		public virtual FuelType FuelType { get; set; }

		public string Type
		{
			get
			{
				FuelType type = FuelType;
            // A missing FuelType gives a null Type; FuelDetail compares records by this value and
            // hashes null as 0.
            return type?.Name;
         }
      }
   }
}
