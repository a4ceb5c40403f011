/*
 * Three ordered priorities numbered 1 to 3, plus Critical at 255; the default value 0 has no name.
 */
namespace Routing
{
    internal enum Priority3 : int
    {
        Low = 1,
        Medium = 2,
        High = 3,
        Critical = 255,
    }
}
