using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	/// <summary>
	/// Base interface for all setups.
	/// </summary>
	[ComVisible(false)]
	public interface ISetupBase
	{	
		/// <summary>
		/// Setup ID.
		/// </summary>
		[XmlIgnore()]
		int ID
		{
			// Excluded from XML serialization, so a setup loaded from XML keeps the default ID
			// until something assigns it.
			get;			
			set;
		}
		
		/// <summary>
		/// Setup Name.
		/// </summary>
		string Name
		{
			get;
			set;
		}
	}
}
