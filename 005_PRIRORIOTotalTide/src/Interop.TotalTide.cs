/*
 * Three enums with explicit integer values name the choices for rate units, search scope and time
 * zone.
 */
namespace PRIRORIO.TotalTide
{

    public enum tagRateUnits
    {
        RateUnit_Knots = 0,
        RateUnit_MetresPerSecond = 1,
    }

    public enum tagSearchType
    {
        SearchFor_Ports = 0,
        SearchFor_Streams = 1,
        SearchFor_Both = 2,
    }

    public enum tagTimeZone
    {
        TimeZone_UTC = 0,
        TimeZone_System = 1,
        TimeZone_ATT = 2,
    }
}
