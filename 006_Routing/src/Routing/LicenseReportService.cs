/*
 * Builds XML reports about licensed files, encodes them as base64, posts them as a form field to a
 * licensing web service and keeps a copy in a local log file. Both Submit methods follow the same
 * steps. They turn the build date into a request fragment, read the licence key, build the
 * payload, await the POST and then save the payload. The POST throws on a non-success status, and
 * when a callback is given it receives the response deserialized as an OrderRequest. Because
 * saving comes after the awaited request, a failed request leaves no log file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

using System.Web;

namespace Routing
{
    internal class LicenseReportService
    {
        public static async Task SubmitReportAsync(Guid uid, List<PublicationItem> versionFiles, LicenseManager nunoInfo, Action<OrderRequest> nunoResponse)
        {
            string buildDate = Licence.BuildActivationRequest(nunoInfo.CyrotoBuildDate);
            string userPermit = nunoInfo.CurrentLicence.LicenceKey;

            string postString = BuildReportPayload(uid, versionFiles, nunoInfo);

            await GenericWebRequest(LicenceService.AdeptLicensingWebService, postString, buildDate, userPermit, nunoResponse);
            SaveReportToFile(postString, "_NunoUpload");
        }

        public static async Task SubmitExtendedReportAsync(Guid uid, IEnumerable<ChartLicenceOption> nunoFiles, List<XElement> metadata, LicenseManager nunoInfo, Catalog catalog, Action<OrderRequest> nunoResponse)
        {
            string buildDate = Licence.BuildActivationRequest(nunoInfo.CyrotoBuildDate);
            string userPermit = nunoInfo.CurrentLicence.LicenceKey;

            string postString = BuildExtendedReportPayload(uid, nunoFiles, metadata, nunoInfo, catalog);

            await GenericWebRequest(LicenceService.AdeptLicensingWebService, postString, buildDate, userPermit, nunoResponse);
            SaveReportToFile(postString, "_NunoMaintenance");
        }

        public static string BuildReportPayload(Guid uid, List<PublicationItem> versionFiles, LicenseManager nunoInfo)
        {
            XElement root = new XElement("CompileInformation",
                new XAttribute("version", 1),
                new XAttribute("nunoVersion", nunoInfo.CyrotoVersion),
                new XAttribute("licenseID", nunoInfo.CurrentLicence.LicenceKey),
                new XAttribute("userPermit", nunoInfo.CurrentLicence.UserPermit),
                new XAttribute("uniqueID", uid.ToString()));


            // Each publication item becomes one NunoFile element. With an empty list, the root is
            // sent with only its attributes.
            foreach (var item in versionFiles)
            {
                root.Add(new XElement("NunoFile",
                    new XAttribute("caption", "Version File"),
                    new XAttribute("filesNumber", item.Number),
                    new XAttribute("publication", item.Publication)
                    ));
            }

            // Convert string to byte[] to getBytes. :)
            byte[] bytes = Encoding.UTF8.GetBytes(root.ToString());
            // The XML text is UTF-8 encoded and then base64 encoded. Base64 output can contain
            // '+', '/' and '=', so GenericWebRequest URL-encodes it again before posting.
            return Convert.ToBase64String(bytes);
        }

        public static string BuildExtendedReportPayload(Guid uid, IEnumerable<ChartLicenceOption> nunoFiles, List<XElement> metadata, LicenseManager nunoInfo, Catalog catalog)
        {
            XElement root = new XElement("CompileInformation",
                new XAttribute("version", 1),
                new XAttribute("nunoVersion", nunoInfo.CyrotoVersion),
                new XAttribute("licenseID", nunoInfo.CurrentLicence.LicenceKey),
                new XAttribute("userPermit", nunoInfo.CurrentLicence.UserPermit),
                new XAttribute("uniqueID", uid.ToString()),
                new XAttribute("weekNumber", catalog.WeekNumber.ToString()),
                new XAttribute("updateDate", catalog.UpdateDate),
                new XAttribute("localOutline", catalog.IsLocalOutline)
                );

            // Options whose Included flag is false are left out of the report.
            foreach (var nunoFile in nunoFiles.Where(x => x.Included))
            {
                // isPriced is true when the catalog's pricing contains a code equal to the file
                // name.
                bool isPriced = catalog.Pricing.ContainsCode(nunoFile.Name);

                // Provider must be a GUID string, because new Guid throws on null or a malformed
                // value. SelectedPeriod is written as its integer value.
                root.Add(new XElement("NunoFile",
                    new XAttribute("caption", "_NunoMaintenance"),
                    new XAttribute("isPriced", isPriced),
                    new XAttribute("fileName", nunoFile.Name),
                    new XAttribute("publication", NullOrWhiteSpaceToEmpty(nunoFile.Title)),
                    new XAttribute("provider", ProductGuids.GetTypeName(new Guid(nunoFile.Provider))),
                    new XAttribute("updateTime", (int)(nunoFile.SelectedPeriod))
                    ));
            }
            // The NunoMetadata wrapper is added only when at least one metadata element exists, so
            // an empty list adds nothing.
            if (metadata.Any())
            {
                root.Add(new XElement("NunoMetadata", metadata));
            }

            // Convert string to byte[] to getBytes. :)
            byte[] bytes = Encoding.UTF8.GetBytes(root.ToString());
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// XAttribute rejects a null value, so a null or blank title is written as an empty
        /// attribute instead.
        /// </summary>
        private static string NullOrWhiteSpaceToEmpty(string input)
        {
            return String.IsNullOrWhiteSpace(input) ? String.Empty : input;
        }

        internal static void SaveReportToFile(string data, string caption)
        {
            string path = System.IO.Path.Combine(AppPaths2.TransferFilesFolder, "Log");
            // CreateDirectory returns the existing folder if it is already there, so repeated
            // saves do not fail.
            System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(path);


            DateTimeOffset dateTime = DateTimeOffset.UtcNow;
            // Names have minute precision and use a 12-hour hour field with no AM/PM marker, and
            // the month abbreviation follows the current culture. WriteAllText replaces any
            // existing file that has the same name.
            string fileName = dateTime.ToString("yyyy-MMM-dd_hh-mm") + caption;
            System.IO.File.WriteAllText(System.IO.Path.Combine(path, fileName + ".txt"), data);
        }

        private static async Task GenericWebRequest(string serviceUrl, string payload, string buildDate, string licenseId, Action<OrderRequest> callback = null)
        {
            // The relative part is resolved against the service URL. Unless the base ends with
            // '/', its last path segment is replaced, and the licence key is appended as an AKY
            // parameter.
            Uri postUri = new Uri(new Uri(serviceUrl), "MarineWebApiCore" + buildDate + "&AKY=" + licenseId);

            using (HttpClient client = new HttpClient())
            {
                // post to the backend
                StringContent content = new StringContent("Payload=" + HttpUtility.UrlEncode(payload), Encoding.UTF8, "application/x-www-form-urlencoded");

                HttpResponseMessage response = await client.PostAsync(postUri, content);
                // For a non-2xx status this throws HttpRequestException, so the callback is
                // skipped and the caller's save step never runs.
                HttpResponseMessage ensureStatus = response.EnsureSuccessStatusCode();

                if (callback != null)
                {
                    string result = await response.Content.ReadAsStringAsync();

                    // The response body must be JSON that maps onto OrderRequest before the
                    // callback receives it.
                    OrderRequest nr = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderRequest>(result);
                    callback(nr);
                }
            }
        }
    }
}
