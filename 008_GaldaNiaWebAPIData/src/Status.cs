/*
 * Result code for StatusResponse. Ok is zero, so it is the enum's default value.
 */
namespace GaldaNia.Web.APIData
{
    public enum Status
    {
        Ok = 0,
        Error = 1
    }
}
