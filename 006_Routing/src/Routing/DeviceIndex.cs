/*
 * Builds a lookup from device type to the devices of that type out of item XML, with the types and
 * each type's devices ordered.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
	internal class DeviceIndex : Dictionary<string, List<DeviceInfo>> {
		#region cs.0
		public DeviceIndex()
		{
		}
		#endregion

		#region i.0
		// Expects a format of:
		//<Target>
		//	<item>
		//		<Name>Manta</Name>
		//		<Group>10.0.0.23</Group>
		//		<Type>Mobile</Type>
		//		<Product>repTANt2</Product>
		//	</item>
		//	<item>
		//		<Name>Supervisor</Name>
		//		<Group>10.0.0.7</Group>
		//		<Type>Shore</Type>
		//		<Product>RepTANtWR</Product>
		//	</item>
		//	etc...
		//</Target>
		public static DeviceIndex FromXml(string xml)
		{
			// Null or empty input yields an empty index instead of a parse error.
			if (string.IsNullOrEmpty(xml))
			{
				return new DeviceIndex();
			}
			return GroupAndSort(
				XElement.Parse(xml)
				.Elements("item")
				.Select(ae => new DeviceInfo(
					ae.Element("Name").Value,
					ae.Element("Group").Value,
					ae.Element("Type").Value,
					ae.Element("Product").Value
					)
				)
			);
		}
		#endregion
		#region i.1
		/// <summary>
		/// Groups by Type, then copies into a new index, adding keys in ascending order with each
		/// list sorted by Name. For types Shore and Mobile, Mobile is added first.
		/// </summary>
		private static DeviceIndex GroupAndSort(IEnumerable<DeviceInfo> devices)
		{
			var grouped = new DeviceIndex();
			foreach (var device in devices)
			{
				if (!grouped.ContainsKey(device.Type))
				{
					grouped.Add(device.Type, new List<DeviceInfo>());
				}
				grouped[device.Type].Add(device);
			}
			var sorted = new DeviceIndex();
			foreach (var pair in grouped.OrderBy(f => f.Key))
			{
				sorted.Add(pair.Key, pair.Value.OrderBy(g => g.Name).ToList());
			}
			return sorted;
		}
		#endregion
	}
}
