/*
 * A mutable value type with three public fields; assigning it copies it, so edits to a copy leave
 * the original unchanged.
 */
namespace Routing
{
    internal struct PackageRecord
    {
        public string Title;
        public string Location;
        public long Size;
    }
}
