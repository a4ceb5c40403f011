/*
 * Builds an order-status web link for the current licence and exposes it for binding, along with a
 * flag that shows the link. SendSupportAsync is the entry point. It does nothing when the licence
 * suppresses either holding. Otherwise LoadOrderStatusLinkAsync fetches a web login token and adds
 * it to the licence service address. The constructor also creates a SupportZipViewModel, which is
 * exposed as it stands.
 */
using System;
using System.Threading.Tasks;

namespace Routing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class OrderStatusViewModel : NotifyPropertyChangedBase
    {
        private string viewOrderStatusUri;
        private bool showOrdersStatusLink;
        private SupportZipViewModel
            sendSupportVM;

        public OrderStatusViewModel(WindowMessenger messenger,
            LicenseManager licenseManager)
        {
            SendSupportVM = new SupportZipViewModel(licenseManager, messenger, true);
        }

        public async System.Threading.Tasks.Task SendSupportAsync(
            LicenseManager licenseManager)
        {
            // If either suppression flag is set, no link is built and ShowOrdersStatusLink keeps
            // its current value.
            if (licenseManager.CurrentLicence.
                SuppressAvcsHoldings ||
                licenseManager.CurrentLicence.
                SuppressAenpHoldings)
            {
                return;
            }

            await LoadOrderStatusLinkAsync(licenseManager);
        }

        private async System.Threading.Tasks.Task LoadOrderStatusLinkAsync(
            LicenseManager licenseManager)
        {
            try
            {
                var token = await licenseManager.FetchWebLoginTokenAsync();
                System.Uri baseUri = new System.Uri(LicenceService.
                    ServiceUrl);

                // The link is the service base plus two resource segments and the token. A null
                // token becomes an empty last segment. The link is assigned before the flag below,
                // so a bound link is already filled in when it becomes visible.
                ViewOrderStatusUri = UriExtensions.
                    CombineSegments(
                    baseUri, new[]
                {
                    ResourceStrings.GetString(39397),
                    ResourceStrings.GetString(404140),
                    token ?? string.Empty
                }).AbsoluteUri;

                ShowOrdersStatusLink = true;
            }
            catch (Exception e)
            {
                // Any failure, whether in the token fetch, URI parsing or combining, is logged and
                // swallowed, and the visibility flag is left unchanged.
                CrashLogger.WriteToFile(
                    ResourceStrings.
                    GetString(454399), e);
            }
        }

        public string ViewOrderStatusUri
        {
            get { return viewOrderStatusUri; }
            set
            {
                SetProperty(ref viewOrderStatusUri, value,
                    ResourceStrings.GetString(10230));
            }
        }

        public bool ShowOrdersStatusLink
        {
            get { return showOrdersStatusLink; }
            set
            {
                SetProperty(
                    ref showOrdersStatusLink, value,
                    ResourceStrings.GetString(
                        10267));
            }
        }

        public SupportZipViewModel SendSupportVM
        {
            get { return sendSupportVM; }
            set { sendSupportVM = value; }
        }
    }
}
