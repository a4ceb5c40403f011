/*
 * Flags enum: zero is OK, bit one marks a discarded report.
 */
using System;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	[Flags]
	public enum SeaReportQualityState
	{
		OK = 0,
		Discarded = 1
	}
}
