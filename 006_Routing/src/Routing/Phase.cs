/*
 * Three phases numbered 0 to 2, with Initial as the default.
 */
namespace Routing
{
    enum Phase
    {
        Initial = 0,
        Middle = 1,
        Final = 2,
    }
}
