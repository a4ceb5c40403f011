using System;

namespace Adept.Aenp
{
	/// <summary>
	/// The permit of one e-publication for this machine: the string the viewer opens the
	/// publication with, and when it expires (UTC).
	/// </summary>
	public class Permit
	{
		public string CatalogueNumber { get; set; }

		public string PermitString { get; set; }

		public DateTime ExpiryDate { get; set; }
	}
}
