/*
 * Declares a byte-backed enum with None at zero, Primary and Secondary.
 */
namespace Routing
{
    enum Flag : byte
    {
        None = 0,
        Primary = 1,
        Secondary = 2,
    }
}
