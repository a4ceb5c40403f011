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
                AppConfiguration.WriteInt32(AppConfiguration.MainSettings, ResourceStrings.GetString(40622), 10);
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
                AppConfiguration.WriteInt32(AppConfiguration.MainSettings, ResourceStrings.GetString(40679), 10);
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
    }
}
