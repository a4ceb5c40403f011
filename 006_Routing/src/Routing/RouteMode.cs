/*
 * Two route modes valued 1 and 2; default(RouteMode) is 0, which names no member.
 */
namespace Routing
{
    enum RouteMode
    {
        Fastest = 1,
        Shortest = 2,
    }
}
