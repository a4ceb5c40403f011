/*
 * Picks the licensing web service address for a region and keeps it in static state that
 * ServiceUrl and UcsServiceAddress read. SelectServiceForRegion must run first; until it succeeds,
 * those properties return null. The addresses live in the registry under RegistryKeyPath. Any
 * value that is missing or blank is written back with its built-in default, so later runs read the
 * stored value.
 */
using Microsoft.Win32;
using OBBEBEX.Enums;
using System;
using System.Text;

namespace Routing
{
    class LicenceService
    {
        /// <summary>
        /// One row of the region table: the region label to match, the registry value name holding
        /// its address, and the address used when that value is unset.
        /// </summary>
        private struct Endpoint
        {
            public string Region;
            public string registryName;
            public string defaultValue;
        }

        private static string adeptLicensingWebService;
        private const string ServiceName = "Ucs2";
        private const string ServiceHost = "https://licensing.example";

        public static void SelectServiceForRegion(String region)
        {
            // The table is rebuilt on each call; regions are tried in order and the first match
            // wins.
            var endpoints = new[]{
                new Endpoint { Region = LabelCatalog.Label1, registryName = ResourceStrings.GetString(0xA0F8), defaultValue = ResourceStrings.GetString(0xA127) },
new Endpoint { Region = LabelCatalog.Label2, registryName = ResourceStrings.GetString(0xA164), defaultValue = ResourceStrings.GetString(0xA1A9) },
new Endpoint { Region = LabelCatalog.Label3, registryName = ResourceStrings.GetString(0xA1DE), defaultValue = ResourceStrings.GetString(0xA201) },
new Endpoint { Region = LabelCatalog.Label4, registryName = ResourceStrings.GetString(0xA23A), defaultValue = ResourceStrings.GetString(0xA25B) },
new Endpoint { Region = LabelCatalog.Label5, registryName = ResourceStrings.GetString(0xA292), defaultValue = ResourceStrings.GetString(0xA2C3) },
new Endpoint { Region = LabelCatalog.Label6, registryName = ResourceStrings.GetString(0xA2FE), defaultValue = ResourceStrings.GetString(0xA32D) },
new Endpoint { Region = LabelCatalog.Label7, registryName = ResourceStrings.GetString(0xA372), defaultValue = ResourceStrings.GetString(0xA3A3) },
new Endpoint { Region = LabelCatalog.Label8, registryName = ResourceStrings.GetString(0xA3EA), defaultValue = ResourceStrings.GetString(0xA413) },
new Endpoint { Region = LabelCatalog.Label9, registryName = ResourceStrings.GetString(0xA452), defaultValue = ResourceStrings.GetString(0xA487) },
new Endpoint { Region = LabelCatalog.Label10, registryName = ResourceStrings.GetString(0xA4D2), defaultValue = ResourceStrings.GetString(0xA505) },
new Endpoint { Region = LabelCatalog.Label11, registryName = ResourceStrings.GetString(0xA542), defaultValue = ResourceStrings.GetString(0xA56D) },
new Endpoint { Region = LabelCatalog.Label12, registryName = ResourceStrings.GetString(0xA5B0), defaultValue = ResourceStrings.GetString(0xA5D3) }};
            foreach (var endpoint in endpoints)
            {
                // The comparison uses the invariant culture and ignores case, so a region given in
                // any casing matches its label. A null region matches nothing and ends in the
                // exception below.
                if (endpoint.Region.Equals(region, StringComparison.InvariantCultureIgnoreCase))
                {
                    LicenceService.AdeptLicensingWebService =
                        ReadOrInitialise(endpoint.registryName, endpoint.defaultValue);
                    return;

                }
            }

            // An unknown region leaves the previously selected address unchanged.
            throw new ArgumentException(ResourceStrings.GetString(0xA60E) + region);

        }

        /// <summary>
        /// This is static, so one selection is shared by the whole process; a later call with
        /// another region replaces it for every reader.
        /// </summary>
        public static string AdeptLicensingWebService
        {
            get
            {
                return adeptLicensingWebService;
            }
            private set
            {
                adeptLicensingWebService = value;
            }
        }

        /// <summary>
        /// Returns the stored value unless it is null, empty or whitespace; otherwise it writes
        /// defaultValue and returns it. A null read happens when the key does not exist yet, and
        /// SetValue then creates the key.
        /// </summary>
        private static string ReadOrInitialise(String valueName, String defaultValue)
        {
            var value = (string)Registry.GetValue(
                LicenceService.RegistryKeyPath, valueName, "");
            if (string.IsNullOrWhiteSpace(value))
            {
                Registry.SetValue(
                    LicenceService.RegistryKeyPath, valueName, defaultValue);
                return defaultValue;
            }
            else
                return value;
        }

        public static string ServiceUrl
        {
            get
            {
                return AdeptLicensingWebService;
            }
        }

        /// <summary>
        /// The storage client's address: the service of the region SelectServiceForRegion chose.
        /// </summary>
        public static string UcsServiceAddress
        {
            get
            {
                return AdeptLicensingWebService;
            }
        }

        /// <summary>
        /// Uses the same read-or-initialise pattern as ReadOrInitialise, inlined with its own value
        /// name and default; it does not depend on the selected region.
        /// </summary>
        public static string StatusResponseLocation
        {
            get
            {
                var statusResponseLocation = (string)Registry.GetValue(
                    LicenceService.RegistryKeyPath, ResourceStrings.GetString(0xA645), "");
                if (string.IsNullOrWhiteSpace(statusResponseLocation))
                {
                    Registry.SetValue(
                        LicenceService.RegistryKeyPath, ResourceStrings.GetString(0xA645), ResourceStrings.GetString(0xA64E));
                    return ResourceStrings.GetString(0xA64E);
                }
                else
                    return statusResponseLocation;
            }
        }

        private static string RegistryKeyPath =>
            AppConfiguration.ApplicationKey + ResourceStrings.GetString(0xA67F);
    }
}
