/*
 * Describes a vessel wind model: draughts, projected front area, and a list of coefficients, each
 * pairing a Direction with a Cx value. The coefficient list starts empty while Vessels stays null
 * until assigned. The XmlIgnore back-reference keeps XmlSerializer from following the
 * coefficient-to-model cycle.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public class WindModelCoefficient
	{
		#region ctor
		public WindModelCoefficient()
		{
			this.Direction = new Direction();
		}

		[XmlElement("Id")]
		public int ID { get; set; }
		public Direction Direction { get; set; }
		public double Cx { get; set; }
		[XmlIgnore]
		public virtual WindModel WindModel { get; set; }

		#endregion
	}
	[ComVisible(false)]
	public class WindModel
	{
		#region ctor
		public WindModel()
		{

		}

		[XmlElement("Id")]
		public int ID { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public double DraughtAft { get; set; }
		public double DraughtFore { get; set; }

		public double ProjectedFrontArea { get; set; }

		public virtual Collection<WindModelCoefficient> Coefficients { get; set; } = new Collection<WindModelCoefficient>();
		[XmlIgnore]
		public virtual ICollection<Vessel> Vessels { get; set; }

		#endregion
	}
}
