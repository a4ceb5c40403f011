/*
 * Licence-area provider whose interop object is an ApplicationClass instance from PRIRORIO.Lights.
 */
using PRIRORIO.Lights;
namespace Routing
{
    internal class LightsLicenceProvider : LicenceAreaProvider
    {
        protected override object CreateInteropObject()
        {
            return new ApplicationClass();
        }
    }
}
