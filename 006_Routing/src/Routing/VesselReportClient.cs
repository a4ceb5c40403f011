/*
 * Talks to an activation service over HTTP. SendReportAsync sends a GET to the configured URL with
 * the machine name, a build-date value and the application version in the query, and the prefix
 * and suffix in a Base64 cookie. It parses the reply, throws if the reply is invalid or
 * unauthorised, passes the vessel name and IMO number to RouteSettingsPage.SaveTitles, and builds
 * a Licence from the reply's AKY value. PostFormAsync posts a Deactivate form field to the same
 * URL and turns a status element in the XML reply into either a normal return or an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;

namespace Routing
{
    [ComVisible(false)]
    public class VesselReportClient
    {
        /// <summary>
        /// Passed to Licence.BuildActivationRequest to produce the BuildDate query value.
        /// </summary>
        private DateTime obbebexBuildDate;
        private string onlineActivationURL;


        public VesselReportClient(DateTime obbebexBuildDate, Version applicationVersion, string onlineActivationURL)
        {
            this.obbebexBuildDate = obbebexBuildDate;
            this.onlineActivationURL = onlineActivationURL;
            this.ApplicationVersion = applicationVersion;
        }

        private Version ApplicationVersion
        {
            get; set;
        }
        
        private string BuildActivationRequest()
        {
            return Licence.BuildActivationRequest(this.obbebexBuildDate);
        }
        
        /// <summary>
        /// Colons become hyphens before URL encoding, so "A:B" is sent as "A-B".
        /// </summary>
        private string URLEncode(string source)
        {
            return HttpUtility.UrlEncode(source.Replace(':', '-'));
        }
        
        public async Task<Licence> SendReportAsync(string prefix, string suffix)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(string.Format(
                "{0}?HostName={1}" +
                "&BuildDate={2}" +
                "&ApplicationVersion={3}", 
                onlineActivationURL,
                URLEncode(Environment.MachineName),
                BuildActivationRequest(),
                ApplicationVersion));

            string toEncode = prefix + ":" + suffix;
            // The bytes come from Encoding.Default, the system code page. For example, "ab:cd"
            // becomes "YWI6Y2Q=".
            toEncode = System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(toEncode));
            httpWebRequest.Headers["Cookie"] = "OBBEBEXActivationInfo=" + toEncode;
            
            // HttpWebRequest raises a WebException for error status codes, so only successful
            // replies are read and parsed.
            WebResponse response = await httpWebRequest.GetResponseAsync();

            HttpWebResponse httpWebResponse = (HttpWebResponse)response;
            var stream = httpWebResponse.GetResponseStream();
            StreamReader readStream = new StreamReader(stream);
            string responseText = await readStream.ReadToEndAsync();

            httpWebResponse.Close();
            readStream.Close();

            var responseArgs = new ServiceStatusResponse(responseText);
            
            // IsInvalid is checked before IsAuthorised, so a reply that fails both checks throws
            // the wrong-activation-code message.
            if (responseArgs.IsInvalid)
            {
                throw new System.Exception("Неверный код активации");
            }
            
            if (!responseArgs.IsAuthorised)
            {
                throw new System.Exception("Таймаут подключения. Проверьте подключение к серверу активации.");
            }
            
            // This step is reached only after both checks pass.
            CacheResponce(responseArgs);

            return new Licence(responseArgs.AKY);
        }

        private void CacheResponce(ServiceStatusResponse responseArgs)
        {
            RouteSettingsPage.SaveTitles(responseArgs.VesselName, responseArgs.ImoNumber);
        }

        public async Task PostFormAsync(string formValue)
        {
            string uri = string.Format(
                "{0}",
                onlineActivationURL);
            using (var client = new HttpClient())
            {
                var requestParameters = new Dictionary<string, string>()
                    {
                        { "Deactivate", formValue }
                    };
                var content = new FormUrlEncodedContent(requestParameters.AsEnumerable());
                var response = await client.PostAsync(uri, content);

                // A non-success status throws an HttpException carrying the status code and reason
                // phrase before the body is read.
                if (!response.IsSuccessStatusCode)
                    throw new HttpException((int)response.StatusCode, response.ReasonPhrase);

                string readAsStringOut = await response.Content.ReadAsStringAsync();

                // The outcome is the text of the root's child element whose name comes from
                // resource string 37740.
                var responseArgument = XElement.Parse(readAsStringOut).Element(ResourceStrings.GetString(37740)).Value;

                // "3" returns normally, while "Other" and "Wrong" throw. Any other value leaves
                // the switch, and the task completes without error.
                switch (responseArgument)
                {
                    case "3":
                        {
                            return;
                        }
                    case "Other":
                        {
                            throw new Exception("Возникла непредвиденная ошибка.");
                        }
                    case "Wrong":
                        {
                            throw new Exception("Неверный код деактивации.");
                        }
                }
            }
        }
    }

}
