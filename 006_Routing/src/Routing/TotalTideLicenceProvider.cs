/*
 * Licence-area provider whose interop object is an Application2Class instance from
 * PRIRORIO.TotalTide.
 */
using PRIRORIO.TotalTide;
namespace Routing
{
    internal class TotalTideLicenceProvider : LicenceAreaProvider
    {
        protected override object CreateInteropObject()
        {
            return new Application2Class();
        }
    }
}
