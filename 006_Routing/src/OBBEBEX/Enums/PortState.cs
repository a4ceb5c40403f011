/*
 * Five port states with implicit values 0 to 4; Unknown is the default.
 */
namespace OBBEBEX.Enums
{
    public enum PortState
    {
        Unknown, 
        CurrentlyHW, 
        CurrentlyLW, 
        Rising, 
        Falling
    }
}
