/*
 * The source of a Fix. Adjustment.Apply marks the fixes it inserts as Manual.
 */
namespace GaldaNia.Web.APIData
{
    public enum PositionSource
    {
        Manual = 0,
        Skywave = 1,
        FENLEVELDailyReport = 2,
        ECDIS = 3
    }
}
