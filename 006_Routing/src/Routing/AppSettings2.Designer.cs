namespace Routing
{
    internal class AppSettings2
    {
        internal static bool BeastMode
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, ResourceStrings.GetString(40414), false);
            }
        }

        internal static string ClientLocation
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, ResourceStrings.GetString(40447), string.Empty);
            }
            set
            {
                AppConfiguration.Write(AppConfiguration.MainSettings, ResourceStrings.GetString(40447), value);
            }
        }

        internal static string DefaultFolder
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, ResourceStrings.GetString(40478), string.Empty);
            }
            set
            {
                AppConfiguration.Write(AppConfiguration.MainSettings, ResourceStrings.GetString(40478), value);
            }
        }

        internal static string ClientLicenceCode
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, ResourceStrings.GetString(40509), string.Empty);
            }
            set
            {
                AppConfiguration.Write(AppConfiguration.MainSettings, ResourceStrings.GetString(40509), value);
            }
        }

        internal static bool ValidLicenceCode
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, ResourceStrings.GetString(40536), false);
            }
            set
            {
                AppConfiguration.Write(AppConfiguration.MainSettings, ResourceStrings.GetString(40536), value);
            }
        }

        internal static bool MessageBeforeDecoding
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, ResourceStrings.GetString(40577), true);
            }
            set
            {
                AppConfiguration.Write(AppConfiguration.MainSettings, ResourceStrings.GetString(40577), value);
            }
        }

        internal static int ScatterOfReef
        {
            get
            {
                return AppConfiguration.ReadInt32(AppConfiguration.MainSettings, ResourceStrings.GetString(40622), 10);
            }
            set
            {
                AppConfiguration.WriteInt32(AppConfiguration.MainSettings, ResourceStrings.GetString(40622), value);
            }
        }

        internal static int ArmadilloMode
        {
            get
            {
                return AppConfiguration.ReadInt32(AppConfiguration.MainSettings, ResourceStrings.GetString(40679), 10);
            }
            set
            {
                AppConfiguration.WriteInt32(AppConfiguration.MainSettings, ResourceStrings.GetString(40679), value);
            }
        }

        internal static bool UseSsl
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, ResourceStrings.GetString(40744), true);
            }
        }

        internal static bool UseDailyFileBackups
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, ResourceStrings.GetString(40793), false);
            }
        }

        internal static bool CompressCpbMultiple
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, ResourceStrings.GetString(40828), true);
            }
        }

        internal static bool LoadFileMulti
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, ResourceStrings.GetString(14828), true);
            }
            set
            {
                AppConfiguration.Write(AppConfiguration.MainSettings, ResourceStrings.GetString(14828), value);
            }
        }

        internal static int ArrangeBy
        {
            get
            {
                return AppConfiguration.ReadInt32(AppConfiguration.MainSettings, ResourceStrings.GetString(40891), -1);
            }
            set
            {
                AppConfiguration.WriteInt32(AppConfiguration.MainSettings, ResourceStrings.GetString(40891), value);
            }
        }

        internal static bool CheckingTurnedOn
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, "CheckingTurnedOn", true);
            }
            set
            {
                AppConfiguration.Write(AppConfiguration.MainSettings, "CheckingTurnedOn", value);
            }
        }

        /// <summary>
        /// The internet checking that CheckingTurnedOn sets; it is read once, when the scheduler
        /// starts.
        /// </summary>
        internal static bool AllowAutoUpdate
        {
            get
            {
                return CheckingTurnedOn;
            }
        }

        /// <summary>
        /// The level below which the storage client logs nothing.
        /// </summary>
        internal static int LogLevel
        {
            get
            {
                return AppConfiguration.ReadInt32(AppConfiguration.MainSettings, "LogLevel", 0);
            }
        }

        internal static bool EnableAutoOSCharts
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, "EnableAutoOSCharts", true);
            }
        }

        internal static string BaseDriveUpdateFolder
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, "BaseDriveUpdateFolder", string.Empty);
            }
        }

        internal static bool ShowNoaaCatalogue
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, "ShowNoaaCatalogue", false);
            }
        }

        internal static bool ShowNoaaChartImportOption
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, "ShowNoaaChartImportOption", false);
            }
        }

        internal static bool IncludeSecondaryProduct
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, "IncludeSecondaryProduct", false);
            }
        }

        internal static bool UpdateAllOption
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, "UpdateAllOption", false);
            }
        }

        internal static bool InteruptAvcsDownloadOnError
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, "InteruptAvcsDownloadOnError", false);
            }
        }

        internal static bool SuggestRouteCells
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, "SuggestRouteCells", true);
            }
        }

        internal static bool ListChartsWithoutLicence
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, "ListChartsWithoutLicence", false);
            }
        }

        internal static int DownloadTimeout
        {
            get
            {
                return AppConfiguration.ReadInt32(AppConfiguration.MainSettings, "DownloadTimeout", 10);
            }
        }

        internal static int MaxConcurrentDownloads
        {
            get
            {
                return AppConfiguration.ReadInt32(AppConfiguration.MainSettings, "MaxConcurrentDownloads", 10);
            }
        }

        internal static bool IncludeExpiredChartsInHoldingReport
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, "IncludeExpiredChartsInHoldingReport", false);
            }
            set
            {
                AppConfiguration.Write(AppConfiguration.MainSettings, "IncludeExpiredChartsInHoldingReport", value);
            }
        }

        internal static int OrderedSequence
        {
            get
            {
                return AppConfiguration.ReadInt32(AppConfiguration.MainSettings, "OrderedSequence", -1);
            }
            set
            {
                AppConfiguration.WriteInt32(AppConfiguration.MainSettings, "OrderedSequence", value);
            }
        }

        internal static int LatestEmailUpdate
        {
            get
            {
                return AppConfiguration.ReadInt32(AppConfiguration.MainSettings, "LatestEmailUpdate", 0);
            }
            set
            {
                AppConfiguration.WriteInt32(AppConfiguration.MainSettings, "LatestEmailUpdate", value);
            }
        }

        internal static string ImportEncPath
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, "ImportEncPath", string.Empty);
            }
            set
            {
                AppConfiguration.Write(AppConfiguration.MainSettings, "ImportEncPath", value);
            }
        }

        internal static string AenpImportPath
        {
            get
            {
                return AppConfiguration.Read(AppConfiguration.MainSettings, "AenpImportPath", string.Empty);
            }
            set
            {
                AppConfiguration.Write(AppConfiguration.MainSettings, "AenpImportPath", value);
            }
        }
    }
}
