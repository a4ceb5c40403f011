/*
 * Declares an enum whose only member, Default, has the value zero.
 */
namespace Routing
{
    enum DefaultOnly
    {
        Default = 0,
    }
}
