/*
 * Lists vessel categories, each with a Description attribute giving a readable name.
 */
using System.ComponentModel;

namespace Adept.WeatherRouteOptimization
{
	internal enum VesselType
	{
		[Description("Bulk Carrier")]
		BulkCarrier = 1,
		[Description("Car Carrier")]
		CarCarrier,
		[Description("Container Ship")]
		ContainerShip,
		[Description("General Cargo")]
		GeneralCargo,
		[Description("Reefer")]
		Reefer,
		[Description("Tanker")]
		Tanker,
		[Description("RoRo")]
		RoRo,
		[Description("Passenger Cruise")]
		PassengerCruise
	}
}
