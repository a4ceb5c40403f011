/*
 * Lists the route formats that RouteFileWriter maps to file extensions and writers. Members take
 * default values counting up from zero in declaration order, so reordering them changes their
 * numbers.
 */
namespace Zalvedor.RouteFormats
{
    /// <summary>
    /// Available Route FIle Format
    /// </summary>
    public enum FileFormat
    {
        TokyoKeikiCsv, 

        MarisRou, 

        RaytheonNscRoute, 

        SperryVisionmasterRoute, 

        KelvinHughesMantaRadarRoute, 

        Rt3, 

        Rt4, 

        ChartworldEglobeRte, 

        JrcRtn, 

        JrcRta, 

        Rtx, 

        MarisRtz, 

        Rtz, 

        Rtzp, 

        KongsbergRut, 

        KongsbergRux, 

        Rx4, 

        SamChartpilotSam, 

        SamChartpilotXml, 

        Nmea0183Txt, 

        SperryVp,

        Xlsx,

        ForceTechnologyVpr
    }
}
