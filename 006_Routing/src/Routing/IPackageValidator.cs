/*
 * Checks whether a string is valid, and returns a pair of ulong bounds for a string.
 */
using System;

namespace Routing
{
    internal interface IPackageValidator
    {
        bool IsValid(string value);
        Tuple<ulong, ulong> GetRange(string value);
    }
}
