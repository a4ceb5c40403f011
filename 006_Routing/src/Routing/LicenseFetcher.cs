/*
 * Sends a licence activation request and returns the reply: RunAsync builds a request from the
 * manager's CyrotoBuildDate, formats it with the service address and the current licence key into
 * a URL, issues a GET, and wraps the response body in a TextResult.
 */
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Routing
{
    [ComVisible(false)]
    internal class LicenseFetcher : TextSource
    {
        private readonly System.Net.Http.HttpClient httpClient;

        private LicenseManager licenseManager;

        public LicenseFetcher(LicenseManager manager)
        {
            licenseManager = manager;
            httpClient = new System.Net.Http.HttpClient();
        }

        public override async System.Threading.Tasks.Task<TextResult> RunAsync()
        {
            string text = Licence.BuildActivationRequest(this.licenseManager.CyrotoBuildDate);
            string requestUri = string.Format(ResourceStrings.GetString(458623), LicenceService.AdeptLicensingWebService, text, licenseManager.CurrentLicence.LicenceKey);
            using (System.Net.Http.HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(requestUri))
            {
                // A non-2xx status throws HttpRequestException here, so callers never receive an
                // error body as a result.
                httpResponseMessage.EnsureSuccessStatusCode();
                string value = await httpResponseMessage.Content.ReadAsStringAsync();
                return new TextResult(value);
            }
        }
    }
}
