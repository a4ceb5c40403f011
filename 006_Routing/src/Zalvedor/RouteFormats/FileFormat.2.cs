/*
 * Route file formats with implicit values 0 to 24 in declaration order, so inserting a member
 * renumbers every later one.
 */
namespace Zalvedor.RouteFormats
{
	public enum FileFormat
	{
		TokyoKeikiCsv,
		MarisRou,
		MarisRtz,
		RaytheonNscRoute,
		SperryVisionmasterRoute,
		KelvinHughesMantaRadarRoute,
		Rt3,
		Rt4,
		ChartworldEglobeRte,
		JrcRtn,
		JrcRta,
		Rtx,
		Rtz,
		Rtzp,
		KongsbergRut,
		KongsbergRux,
		Rx4,
		SamChartpilotSam,
		Nmea0183Txt,
		SperryVp,
		Xlsx,
		SamChartpilotXml,
		ForceTechnologyVpr,
		RTZ11,
		RTZ12
	}
}
