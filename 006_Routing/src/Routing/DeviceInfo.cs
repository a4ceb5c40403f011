/*
 * Holds one device's name, address, type and product as read-only values, and derives two product
 * flags once at construction.
 */
using System.ComponentModel;

namespace Routing
{
	public class DeviceInfo : INotifyPropertyChanged
	{
		readonly string m_Name; //Tackle Player Name
		readonly string m_Address; // "10.0.0.18" <- 10.0.0.x number only!
		readonly string m_Type; // "Manta", // Mobile unit "Manta", "Swimmer" etc. or station "Shore", "StationAB"
		readonly string m_Product; //"RepTANtWR"
		readonly bool m_IsRS6;
		readonly bool m_IsRS1345;
		#region cs.0
		public DeviceInfo(string name, string udAddr, string type, string product)
		{
			m_Name = name;
			m_Address = udAddr;
			m_Type = type;
			m_Product = product;
			// These are exact, case-sensitive matches: RepTANtWR sets IsRS6 and RepTANt4xx sets
			// IsRS1345. Any other product, such as repTANt2, leaves both false.
			m_IsRS6 = Product == "RepTANtWR";
			m_IsRS1345 = Product == "RepTANt4xx";
		}
		#endregion

		#region p.0
		public string Name { get { return m_Name; } }
		#endregion
		#region p.1
		public string Address { get { return m_Address; } }
		#endregion
		#region p.2
		public string Type { get { return m_Type; } }
		#endregion
		#region p.3
		public string Product { get { return m_Product; } }
		#endregion
		#region p.4
		public bool IsRS6 { get { return m_IsRS6; } }
		#endregion
		#region p.5
		public bool IsRS1345 { get { return m_IsRS1345; } }
		#endregion

		#region E.0
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion
		#region img-0
		protected void OnPropertyChanged(string propertyName)
		{
			// The handler is copied to a local so an unsubscribe between the null check and the
			// call cannot leave a null delegate to invoke.
			var PropertyChanged = this.PropertyChanged;
			if (PropertyChanged == null)
			{
				return;
			}

			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
