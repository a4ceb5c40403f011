using PRIRORIO.ADRS2;
namespace Routing
{
    internal class Adrs2LicenceProvider : LicenceAreaProvider
    {
        /// <summary>
        /// Uses the ApplicationClass from PRIRORIO.ADRS2, not from another product.
        /// </summary>
        protected override object CreateInteropObject()
        {
            return new ApplicationClass();
        }
    }
}
