/*
 * Three date states with implicit values 0 to 2; InDate is the default.
 */
namespace OBBEBEX.Enums
{
    public enum Expiry
    {
        InDate,
        Warning,
        OutOfDate
    }
}
