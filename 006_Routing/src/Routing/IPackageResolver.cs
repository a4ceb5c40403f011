/*
 * Maps a string key to an OptionValue through its single Resolve method.
 */
namespace Routing
{
    internal interface IPackageResolver
    {
        OptionValue Resolve(string key);
    }
}
