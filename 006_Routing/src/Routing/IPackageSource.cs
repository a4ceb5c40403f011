/*
 * An enumerable set of CellHolding items that can also look up a VersionSet by name.
 */
using System.Collections;
using System.Collections.Generic;

namespace Routing
{
    public interface IPackageSource : IEnumerable<CellHolding>, IEnumerable
    {
        VersionSet GetPackage(string name);
    }
}
