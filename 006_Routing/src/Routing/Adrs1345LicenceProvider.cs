using PRIRORIO.ADRS1345;
namespace Routing
{
    internal class Adrs1345LicenceProvider : LicenceAreaProvider
    {
        /// <summary>
        /// Uses the ApplicationClass from PRIRORIO.ADRS1345, not from another product.
        /// </summary>
        protected override object CreateInteropObject()
        {
            return new ApplicationClass();
        }
    }
}
