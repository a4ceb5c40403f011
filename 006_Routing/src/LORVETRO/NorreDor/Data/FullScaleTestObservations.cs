/*
 * One observation row of a full-scale test: draughts, speed, power, water temperature and
 * comments, with propeller revolution and pitch-diameter ratio optional.
 */
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class FullScaleTestObservations
   {
      public FullScaleTestObservations()
      {}
      
		[XmlElement("Id")]
		public int ID { get; set; }
		public double DraughtAft { get; set; }
		public double DraughtFore { get; set; }
		public double Speed { get; set; }
		public double Power { get; set; }
		public double? PropellerRevolution { get; set; }
		public double WaterTemperature { get; set; }
		public string Comments { get; set; }
		public double? PropellerPitchDiameterRatio { get; set; }

		/// <summary>
		/// Left out of XML, so a serialized row does not write its parent test.
		/// </summary>
		[XmlIgnore]
		public virtual FullScaleTest FullScaleTest { get; set; }
   }
}
