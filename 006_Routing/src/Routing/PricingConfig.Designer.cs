using System.Runtime.InteropServices;
using OBBEBEX.Model;

namespace Routing
{
    [ComVisible(false)]
    internal static class PricingConfig
    {
        public static bool LoadLibertyLytens
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.CalculationSettings, ResourceStrings.GetString(14707), false);
            }
            set
            {
                AppConfiguration.Write(AppConfiguration.CalculationSettings, ResourceStrings.GetString(14707), value);
            }
        }

        public static double HorizontalDistanceBetweenAccounts
        {
            get
            {
                return AppConfiguration.ReadDouble(AppConfiguration.CalculationSettings, ResourceStrings.GetString(40938), 20d);
            }
            set
            {
                AppConfiguration.WriteDouble(AppConfiguration.CalculationSettings, ResourceStrings.GetString(40938), value);
            }
        }

        public static double VerticalDistanceBetweenAccounts
        {
            get
            {
                return AppConfiguration.ReadDouble(AppConfiguration.CalculationSettings, ResourceStrings.GetString(40955), 500d);
            }
            set
            {
                AppConfiguration.WriteDouble(AppConfiguration.CalculationSettings, ResourceStrings.GetString(40955), value);
            }
        }

        public static LicencePeriodOption LicencePeriod
        {
            get
            {
                return (LicencePeriodOption)(int)AppConfiguration.ReadDouble(AppConfiguration.CalculationSettings, ResourceStrings.GetString(40992), 12d);
            }
            set
            {
                AppConfiguration.WriteDouble(AppConfiguration.CalculationSettings, ResourceStrings.GetString(40992), (int)value);
            }
        }

        public static double Krav
        {
            get
            {
                return AppConfiguration.ReadDouble(AppConfiguration.CalculationSettings, ResourceStrings.GetString(41045), 5.14444);
            }
            set
            {
                AppConfiguration.WriteDouble(AppConfiguration.CalculationSettings, ResourceStrings.GetString(41045), value);
            }
        }

        public static string SiteName
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.CalculationSettings, ResourceStrings.GetString(17247), string.Empty);
            }
            set
            {
                AppConfiguration.Write(AppConfiguration.CalculationSettings, ResourceStrings.GetString(17247), value);
            }
        }

        public static string SiteMark
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.CalculationSettings, ResourceStrings.GetString(41084), string.Empty);
            }
            set
            {
                AppConfiguration.Write(AppConfiguration.CalculationSettings, ResourceStrings.GetString(41084), value);
            }
        }

        public static double FreezeInTime
        {
            get
            {
                return AppConfiguration.ReadDouble(AppConfiguration.CalculationSettings, ResourceStrings.GetString(41105), 120d);
            }
            set
            {
                AppConfiguration.WriteDouble(AppConfiguration.CalculationSettings, ResourceStrings.GetString(41105), value);
            }
        }

        public static double BufferPeriod
        {
            get
            {
                return AppConfiguration.ReadDouble(AppConfiguration.CalculationSettings, ResourceStrings.GetString(41126), 30d);
            }
            set
            {
                AppConfiguration.WriteDouble(AppConfiguration.CalculationSettings, ResourceStrings.GetString(41126), value);
            }
        }

        public static string LastBunkerSettingsDumpLocation
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.CalculationSettings, ResourceStrings.GetString(41155), "");
            }
            set
            {
                AppConfiguration.Write(AppConfiguration.CalculationSettings, ResourceStrings.GetString(41155), value);
            }
        }

        /// <summary>
        /// Route options changed from their default, as "code,flag;code,flag" (RouteManager).
        /// </summary>
        public static string RouteState
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.CalculationSettings, "RouteState", string.Empty);
            }
            set
            {
                AppConfiguration.Write(AppConfiguration.CalculationSettings, "RouteState", value);
            }
        }

        /// <summary>
        /// Extra text that closes the chart order report (ChartPurchaseViewModel.ExportChartFile).
        /// </summary>
        public static string ReportTemplatePath
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.CalculationSettings, "ReportTemplatePath", string.Empty);
            }
        }

        /// <summary>
        /// The route plan header's schema name and version: the values RouteViewModel2 hands its
        /// RouteHeader.
        /// </summary>
        public static string SchemaName
        {
            get
            {
                return ResourceStrings.GetString(457638);
            }
        }

        public static string VersionNumber
        {
            get
            {
                return ResourceStrings.GetString(72950);
            }
        }
    }
}
