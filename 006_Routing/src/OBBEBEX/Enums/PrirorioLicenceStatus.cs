/*
 * Four licence states with implicit values 0 to 3; NeverLicensed is the default.
 */
namespace OBBEBEX.Enums
{
    public enum PrirorioLicenceStatus
    {
        NeverLicensed,
        HasStartupKey,
        Active,
        Expired
    }
}
