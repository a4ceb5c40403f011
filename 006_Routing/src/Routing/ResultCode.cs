/*
 * Result codes 0 to 4, then 10, with 255 for Unknown.
 */
namespace Routing
{
    enum ResultCode
    {
        Code0 = 0,
        Code1 = 1,
        Code2 = 2,
        Code3 = 3,
        Code4 = 4,
        Code10 = 10,
        Unknown = 255,
    }
}
