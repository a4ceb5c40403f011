/*
 * Names internal int result codes: an unbroken run from Result0 to Result19, then three separate
 * values. The default value, zero, is Result0.
 */
namespace Routing
{
    internal enum ResultCode2 : int
    {
        Result0 = 0,
        Result1 = 1,
        Result2 = 2,
        Result3 = 3,
        Result4 = 4,
        Result5 = 5,
        Result6 = 6,
        Result7 = 7,
        Result8 = 8,
        Result9 = 9,
        Result10 = 10,
        Result11 = 11,
        Result12 = 12,
        Result13 = 13,
        Result14 = 14,
        Result15 = 15,
        Result16 = 16,
        Result17 = 17,
        Result18 = 18,
        Result19 = 19,
        /// <summary>
        /// Values 20 through 189 have no name, so casting them gives an unnamed code.
        /// </summary>
        Result190 = 190,
        Result191 = 191,
        Result255 = 255,
    }
}
