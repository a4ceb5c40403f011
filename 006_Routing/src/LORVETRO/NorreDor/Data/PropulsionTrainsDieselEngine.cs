/*
 * Links one propulsion train to one diesel engine model by their IDs and gives that pairing an
 * alias.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public class PropulsionTrainsDieselEngine
	{
		public PropulsionTrainsDieselEngine() { }
		[XmlElement("Id")]
		public int ID { get; set; }
		public int PropulsionTrainID { get; set; }
		public int DieselEngineID { get; set; }
		public string Alias { get; set; }

		public virtual DieselEngineModel DieselEngineModel { get; set; }
		public virtual PropulsionTrain PropulsionTrain { get; set; }
	}
}
