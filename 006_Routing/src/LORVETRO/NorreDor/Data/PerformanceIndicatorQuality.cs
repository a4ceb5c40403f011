/*
 * Bit flags recording how a performance indicator was obtained and why it was filtered; each
 * single member owns one bit from 0 to 25, and combined members OR the scheme bit with another
 * bit.
 */
using System;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	[Flags]
	public enum PerformanceIndicatorQuality
	{
		None = 0,
		FilteredByPerformanceAnalysisScheme = 1 << 0,
		ClassicIndecesSucceeded = 1 << 1,
		AnalysisFailed = 1 << 2,
		DistanceThroughWater = 1 << 3,
		WaterTemperatureKnown = 1 << 4,
		ShaftPowerFromTorsionMeter = 1 << 5,
		ShaftThrustFromThrustMeter = 1 << 6,
		CppPropeller = 1 << 7,
		ShaftPowerEstimateFailed = 1 << 8,
		ShaftPowerEstimateFromRPMFailed = 1 << 9,
		LoggedSpeedThroughWater = 1 << 10,
		LoggedSpeedOverGround = 1 << 11,
		LoggedShaftPower = 1 << 12,
		LoggedThrust = 1 << 13,
		LoggedPropellerRPM = 1 << 14,
		PowerEstimatedFromNoonReportShaftPower = 1 << 15,
		PowerEstimatedFromNoonReportShaftPowerEstimate = 1 << 16,
		ShaftThrustEstimateFailed = 1 << 17,
		HighCurrentEstimate = 1 << 18,
		FilteredByDepth = 1 << 19,
		/// <summary>
		/// Bits 19 and 0, value 524289, so a value matches it only when both the depth and the
		/// scheme bits are set.
		/// </summary>
		FilteredByPerformanceAnalysisDepth = FilteredByDepth | FilteredByPerformanceAnalysisScheme,
		FilteredByWavestateAndScheme = 1 << 20,
		FilteredByPerformanceAnalysisWavestate = FilteredByWavestateAndScheme | FilteredByPerformanceAnalysisScheme,
		FuelLogged = 1 << 21,
		Iso19030Invalid = 1 << 22,
		Iso19030Nonreference = 1 << 23,
		Idling = 1 << 24,
		ManuallyFiltered = 1 << 25,
		
		/// <summary>
		/// Bits 0 and 25, value 33554433; shift binds tighter than OR, so this equals the scheme
		/// bit ORed with ManuallyFiltered.
		/// </summary>
		FilteredAndDiscarded = FilteredByPerformanceAnalysisScheme | 1 << 25
	}   
}
