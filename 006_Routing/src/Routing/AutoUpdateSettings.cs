/*
 * Stores one on/off flag in application configuration, under a key path made of the application
 * key plus a resource suffix. It reads as false until a value has been stored.
 */
#nullable disable

namespace Routing
{
    internal class AutoUpdateSettings
    {
        private const string DisplayName = "Auto Update (PRIRORIO)";

        private static string KeyPath
        {
            get
            {
                return AppConfiguration.ApplicationKey + ResourceStrings.GetString(38350);
            }
        }

        public static bool Enabled
        {
            get
            {
                return AppConfiguration.GetBool(KeyPath, ResourceStrings.GetString(38359), false);
            }

            set
            {
                AppConfiguration.SetBool(KeyPath, ResourceStrings.GetString(38359), value);
            }
        }
    }
}
