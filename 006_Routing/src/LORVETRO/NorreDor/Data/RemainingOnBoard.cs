/*
 * Records the amount of one fuel remaining on board for a sea report, with remarks.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public class RemainingOnBoard
	{
		/// <summary>
		/// Each new instance gets a fresh Guid. When the object is deserialized, this value is
		/// replaced if the XML contains a Guid.
		/// </summary>
		public RemainingOnBoard() { Guid = System.Guid.NewGuid(); }

		[XmlElement("Id")]
		public int ID { get; set; }

		public Guid Guid { get; set; }

		public virtual FuelDetail FuelDetail { get; set; }

		[XmlIgnore]
		public virtual SeaReport SeaReport { get; set; }

		public double? Amount { get; set; }

		public string Remarks { get; set; }
	}
}
