/*
 * Defines nine named access levels, Level0 through Level8, each set to its own int value and
 * hidden from COM.
 */
namespace Routing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum AccessLevel : int
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
        Level6 = 6,
        Level7 = 7,
        Level8 = 8,
    }
}
