using PRIRORIO.ADRS6;
namespace Routing
{
    internal class Adrs6LicenceProvider : LicenceAreaProvider
    {
        /// <summary>
        /// Uses the ApplicationClass from PRIRORIO.ADRS6, not from another product.
        /// </summary>
        protected override object CreateInteropObject()
        {
            return new ApplicationClass();
        }
    }
}
