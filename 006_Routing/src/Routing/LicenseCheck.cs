/*
 * Asks the licensing web service once whether the license is valid. The request is a GET with
 * automatic redirects turned off, so a 302 can be read instead of followed. A 204 No Content
 * response means Valid, and a 302 Found means Redirected with the Location URL kept. Any other
 * status, and any exception, leaves Unknown with an empty redirect, so callers always receive a
 * result object.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Routing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class LicenseCheck
    {
        private LicenseStatus result;
        private string redirect;

        public enum LicenseStatus
        {
            Valid, Redirected,
            Unknown
        }

        public LicenseStatus Result
        {
            get { return result; }
            set { result = value; }
        }

        public string Redirect
        {
            get { return redirect; }
            set { redirect = value; }
        }

        public static async Task<LicenseCheck> CheckLicenseAsync(HttpClient httpClient)
        {
            var check = new LicenseCheck();
            // These defaults are what the caller sees after a failed or unexpected response, so
            // Redirect is never null.
            check.Result = LicenseStatus.Unknown;
            check.Redirect = string.Empty;
            try
            {
                // With AllowAutoRedirect left on, the client would follow the 302 itself and the
                // Found branch could never be reached.
                var handler = new HttpClientHandler() { AllowAutoRedirect = false };

                var url = string.Format("{0}?command=validate", LicenceService.AdeptLicensingWebService);

                using (var client = new HttpClient(handler))
                using (var response = await client.GetAsync(url))
                {
                    if (response.StatusCode == HttpStatusCode.NoContent)
                        check.Result = LicenseStatus.Valid;
                    else if (response.StatusCode == HttpStatusCode.Found)
                    {
                        check.Result = LicenseStatus.Redirected;
                        // AbsoluteUri gives the complete target address taken from the Location
                        // header.
                        check.Redirect = response.Headers.Location.AbsoluteUri;
                    }
                }
            }
            catch (WebException webx)
            {
                Trace.WriteLine(webx.ToString());
            }
            catch (HttpRequestException httpx)
            {
                Trace.WriteLine(httpx.ToString());
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            return check;
        }
    }
}
