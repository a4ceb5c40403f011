/*
 * Hull geometry values at one draught, such as waterline length, wetted surface and form
 * coefficients, linked back to their hull.
 */
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class HydroData
   {
      public HydroData()
      {}
      
		[XmlElement("Id")]
		public int ID { get; set; }
		public double Draught { get; set; }
		public double WaterLineLength { get; set; }
		public double WettedSurface { get; set; }
		public double DisplacementVolume { get; set; }
		public double MidshipSectionCoefficient { get; set; }
		public double WaterplaneAreaCoefficient { get; set; }
		public double LongitudinalCenterBuoyancy { get; set; }
		public double AreaSubmergedTransom { get; set; }
		/// <summary>
		/// Left out of XML, so a serialized row carries only its own values.
		/// </summary>
		[XmlIgnore]
		public virtual Hull Hull { get; set; }
	}
}
