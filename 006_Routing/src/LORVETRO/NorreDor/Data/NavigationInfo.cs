/*
 * Lists eleven navigation situations numbered 0 to 10, each with Description text and most with a
 * Display name for showing to users.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public enum NavigationInfo
	{
		[Display(Name = "Open Sea"), Description("In open sea")]
		OpenSea = 0,
		[Display(Name = "Rough Sea"), Description("In rough sea")]
		RoughSea,
		[Display(Name = "Engine Test"), Description("Doing engine test")]
		EngineTest,
		[Display(Name = "Speed Performance Test"), Description("Doing speed performance test")]
		SpeedPerformanceTest,
		[Display(Name = "Channel Passage"), Description("Channel passage")]
		ChannelPassage,
		/// <summary>
		/// Maneuvering, Berthing, Mooring, Anchoring and Other carry only a Description and no
		/// Display attribute.
		/// </summary>
		[Description("Maneuvering")]
		Maneuvering,
		[Display(Name = "Shallow Water"), Description("In shallow water")]
		ShallowWater,
		[Description("Berthing")]
		Berthing,
		[Description("Mooring")]
		Mooring,
		[Description("Anchoring")]
		Anchoring,
		[Description("Other")]
		Other		
	} 
}
