/*
 * Five intersection kinds with explicit values 0 to 4; Leaving is the default.
 */
namespace OBBEBEX.Planning.Model
{
    public enum IntersectionType
    {
        Leaving = 0,
        Entering = 1,
        Inside = 2,
        Transiting = 3,
        LeavingAndReentering = 4
    }
}
