/*
 * Two loading conditions; Laden is zero, so it is the default.
 */
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public enum LoadingReference
	{
		Laden = 0,
		Ballast
	}
}
