/*
 * A read-only view of a package: its name, a provider Guid and two permit strings, with no
 * setters.
 */
using System;

namespace Routing
{
    internal interface IPackageInfo
    {
        string Name {
            get;
        }

        Guid Provider {
            get;
        }

        string UserPermit {
            get;
        }

        string PermitTxt {
            get;
        }
    }
}
