/*
 * Names three display styles, 0 to 2; Plain is the default.
 */
namespace Routing
{
    internal enum DisplayKind
    {
        Plain = 0,
        Symbol = 1,
        Outline = 2,
    }
}
