/*
 * Turns a licence key into activation state, expiry dates and feature flags, and asks the
 * licensing web service for a new key. The key constructor decodes the key once. The feature flags
 * have private setters, so they stay fixed after construction. The expiry properties are worked
 * out again on every read, from the stored dates against today's UTC date. ActivateAsync builds
 * its request with BuildActivationRequest, sends it, and turns the server's answer into a new
 * Licence, null, or an exception.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web;
using OBBEBEX.Enums;
using UcsCom;

namespace Routing
{
    [ComVisible(false)]
    public class Licence
    {
        /// <summary>
        /// The raw key is stored in AKY first, so AreSameKey and ActivateAsync can use it even when
        /// the key turns out to be invalid.
        /// </summary>
        public Licence(string key)
        {
            AKY = key;
            IAKY IAKY1 = new AKYClass();
            IAKY1.Key = key;
            // The permit index is loaded whether or not the key is valid.
            AENPPermits = ManifestIndex.Load();
            if (IAKY1.Valid)
            {
                // This is the only place where a key makes IsActivated true.
                IsActivated = IAKY1.Valid;
                IsDemo = IAKY1.Trial;
                IsTemporary = IAKY1.Temporary;
                SubscriptionExpiryDate = IAKY1.SubscriptionExpiry;
                UserPermit = IAKY1.UserPermit;
                if (IsTemporary)
                {
                    // Only temporary keys get a licence expiry date; other keys keep
                    // default(DateTime), which LicenceExpiry never reads because it returns InDate
                    // for non-temporary licences.
                    LicenceExpiryDate = IAKY1.KeyExpiry;
                }

                if (IAKY1.HasProduct())
                {
                    // Only these three product codes enable components; a key that reports no
                    // product never does.
                    ProductInLicenseIsAdept = (IAKY1.Product == 2U || IAKY1.Product == 3U
                        || IAKY1.Product == 4U);
                }
                else
                {
                    ProductInLicenseIsAdept = false;
                }

                // SubscriptionExpiry reads SubscriptionExpiryDate, so it must be assigned above
                // before this check. An out-of-date subscription disables every component even
                // when the key is valid.
                if (ProductInLicenseIsAdept
                    && SubscriptionExpiry != Expiry.OutOfDate)
                {
                    // Each flag is one bit of Components. For example, Components = 9 (1 + 8) sets
                    // only WeatherIceAndLow and AutoRouting.
                    WeatherIceAndLow = (IAKY1.Components & 1U) != 0U;
                    WeatherSeaIce = (IAKY1.Components & 2U) != 0U;
                    WeatherGeneral = (IAKY1.Components & 4U) != 0U;
                    AutoRouting = (IAKY1.Components & 8U) != 0U;
                    GaldaNia = (IAKY1.Components & 16U) != 0U;
                    IHSFairPlay = (IAKY1.Components & 32U) != 0U;
                    Environmental = (IAKY1.Components & 64U) != 0U;
                    AENP = (IAKY1.Components & 128U) != 0U;
                    DisplayPrices = (IAKY1.Components & 256U) != 0U;
                    NavAreas = (IAKY1.Components & 512U) != 0U;
                    PassagePlanning = (IAKY1.Components & 1024U) != 0U;
                    WeatherRouteOptimization = (IAKY1.Components & 2048U) != 0U;
                    LoadLines = (IAKY1.Components & 4096U) != 0U;
                    TimeZones = (IAKY1.Components & 8192U) != 0U;
                    SuppressAvcsHoldings = (IAKY1.Components & 16384U) != 0U;
                    SuppressAenpHoldings = (IAKY1.Components & 32768U) != 0U;
                }
                else
                {
                    // Flags not assigned here keep their default false, so no component is enabled
                    // on this path.
                    WeatherIceAndLow = false;
                    WeatherSeaIce = false;
                    WeatherGeneral = false;
                    AutoRouting = false;
                    GaldaNia = false;
                    IHSFairPlay = false;
                    Environmental = false;
                    AENP = false;
                    NavAreas = false;
                    PassagePlanning = false;
                    WeatherRouteOptimization = false;
                    LoadLines = false;
                    SuppressAvcsHoldings = false;
                    SuppressAenpHoldings = false;
                }
            }
            else
            {
                // An invalid key leaves every flag false and both dates at their default, with AKY
                // still holding the rejected key.
                IsActivated = false;
            }
        }

        /// <summary>
        /// Builds a keyless demo licence whose dates are both yesterday in UTC. Because IsTemporary
        /// is false, LicenceExpiry reports InDate while SubscriptionExpiry reports OutOfDate, and
        /// no component is enabled.
        /// </summary>
        public Licence()
        {
            IsActivated = true;
            IsDemo = true;
            LicenceExpiryDate = DateTime.UtcNow.AddDays(-1);
            SubscriptionExpiryDate = DateTime.UtcNow.AddDays(-1);
        }

        /// <summary>
        /// Two nulls count as the same key and one null as different; otherwise the keys are
        /// compared as strings.
        /// </summary>
        public static bool AreSameKey(Licence first, Licence second)
        {
            if (first == null)
                if (second == null)
                    return true;
            if (first == null && second != null)
                return false;
            if (first != null && second == null)
                return false;
            // Two licences with null AKY compare as the same key.
            return first.AKY == second.AKY;
        }

        public bool IsActivated { get; set; }

        public bool IsDemo { get; set; }

        public bool IsTemporary { get; set; }

        public DateTime LicenceExpiryDate { get; set; }

        public DateTime SubscriptionExpiryDate { get; set; }

        public string AKY { get; set; }

        /// <summary>
        /// The name the licence's users read the key under.
        /// </summary>
        public string LicenceKey { get { return AKY; } }

        public string UserPermit { get; set; }

        private bool ProductInLicenseIsAdept { get; set; }

        public bool WeatherIceAndLow { get; private set; }

        public bool WeatherSeaIce { get; private set; }

        public bool WeatherGeneral { get; private set; }

        public bool AutoRouting { get; private set; }

        public bool GaldaNia { get; private set; }

        public bool IHSFairPlay { get; private set; }

        public bool Environmental { get; private set; }

        public bool AENP { get; private set; }

        public bool DisplayPrices { get; private set; }

        public bool NavAreas { get; private set; }

        public bool PassagePlanning { get; private set; }

        public bool WeatherRouteOptimization { get; private set; }

        public bool LoadLines { get; private set; }

        public bool TimeZones { get; private set; }

        public bool SuppressAvcsHoldings { get; private set; }

        public bool SuppressAenpHoldings { get; private set; }

        public ManifestIndex AENPPermits { get; set; }

        /// <summary>
        /// True when any one of the three weather components is licensed.
        /// </summary>
        public bool IsWeatherAvailable
        {
            get
            {
                if (WeatherGeneral || WeatherIceAndLow || WeatherSeaIce)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Compares UTC date parts only. Take today as the 10th: an expiry on the 9th gives
        /// OutOfDate, the 10th through the 16th give Warning, and the 17th (7 days away) gives
        /// InDate.
        /// </summary>
        public Expiry LicenceExpiry
        {
            get
            {
                if (IsTemporary == false)
                {
                    return Expiry.InDate;
                }

                var now = DateTime.UtcNow.Date;

                if (LicenceExpiryDate.Date < now)
                {
                    return Expiry.OutOfDate;
                }

                if (LicenceExpiryDate.Date - now < TimeSpan.FromDays(7))
                {
                    return Expiry.Warning;
                }

                return Expiry.InDate;
            }
        }

        /// <summary>
        /// Same rule as LicenceExpiry but with a 90-day warning window, and it applies to every
        /// licence, not only temporary ones. For example, an expiry 89 days away gives Warning and
        /// 90 days gives InDate.
        /// </summary>
        public Expiry SubscriptionExpiry
        {
            get
            {
                var now = DateTime.UtcNow.Date;

                if (SubscriptionExpiryDate.Date < now)
                {
                    return Expiry.OutOfDate;
                }

                if (SubscriptionExpiryDate.Date - now < TimeSpan.FromDays(90))
                {
                    return Expiry.Warning;
                }

                return Expiry.InDate;
            }
        }

        /// <summary>
        /// Asks an ActivationClass instance for the activation request string for the given date.
        /// </summary>
        public static string BuildActivationRequest(DateTime requestDate)
        {
            IActivation IActivation1 = null;
            string result = "";
            try
            {
                IActivation1 = new ActivationClass();
                result = IActivation1.GetActivationRequest(requestDate);
            }
            finally
            {
                // Runs in finally so the object is released even when GetActivationRequest throws.
                Marshal.ReleaseComObject(IActivation1);
            }

            return result;
        }

        /// <summary>
        /// Returns null without any network call when this licence isn't activated. Otherwise it
        /// requests a replacement key from the licensing service, and callers receive a brand-new
        /// Licence rather than an updated one.
        /// </summary>
        public async Task<Licence> ActivateAsync(DateTime requestDate, Version appVersion, bool addHeader = false)
        {
            Licence result;
            if (!IsActivated)
            {
                result = null;
            }
            else
            {
                // Sends the URL-encoded machine name, the activation request for requestDate, the
                // current key and the application version as query parameters.
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}?name={1}&time={2}&AKY={3}&clr={4}", LicenceService.AdeptLicensingWebService, HttpUtility.UrlEncode(Environment.MachineName), BuildActivationRequest(requestDate), AKY, appVersion));

                if (addHeader)
                {
                    httpWebRequest.Headers.Add("Chrelease", "");
                }

                // Network failures and non-success HTTP statuses surface as a WebException from
                // this await, not as a ServerResponse.
                var webResponse = (HttpWebResponse)await httpWebRequest.GetResponseAsync();
                var responseReader = new StreamReader(webResponse.GetResponseStream());
                var s = await responseReader.ReadToEndAsync();
                responseReader.Close();
                webResponse.Close();

                var response = new ServerResponse(s);

                if (response.IsOk)
                {
                    // Vessel name and IMO number from the server are saved before the new key is
                    // decoded.
                    RouteSettingsPage.SaveTitles(response.VesselName, response.ImoNumber);

                    result = new Licence(response.AccessKey);
                }
                else
                {
                    if (response.IsInvalidKey)
                    {
                        // An invalid key returns null, the same value as an unactivated licence.
                        result = null;
                    }
                    else
                    {
                        if (response.IsPermissionDenied)
                        {
                            // Permission denied returns a licence built from an empty key, so
                            // callers can tell it apart from the null returned for an invalid key.
                            result = new Licence("");
                        }
                        else
                        {
                            // Any other server answer becomes an exception carrying the response's
                            // own description.
                            throw new Exception(response.Describe());
                        }
                    }
                }
            }

            return result;
        }
    }
}
