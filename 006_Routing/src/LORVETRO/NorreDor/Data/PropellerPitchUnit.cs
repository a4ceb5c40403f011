/*
 * Propeller pitch units, with the unit symbol held in Description.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public enum PropellerPitchUnit
	{
		[Description("%")]
		Percent = 0,
		[Description("°")]
		Degree
	}
}
