/*
 * Two report kinds: SeaReport is zero and PortReport is one.
 */
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public enum ReportType
	{
		SeaReport,
		PortReport,
	}
}
