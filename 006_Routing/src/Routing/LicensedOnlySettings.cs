/*
 * Stores the licensed-only publication flag in application configuration, under the application
 * key plus a resource suffix. It reads as true until another value is stored.
 */
namespace Routing {
    internal static class LicensedOnlySettings {
        private const string DisplayName = "Show only licensed publications";

        private static string KeyPath {
            get {
                return AppConfiguration.ApplicationKey + ResourceStrings.GetString(38394);
            }
        }

        public static bool Enabled {
            get {
                return AppConfiguration.GetBool(KeyPath, ResourceStrings.GetString(38405), true);
            }
            set {
                AppConfiguration.SetBool(KeyPath, ResourceStrings.GetString(38405), value);
            }
        }
    }
}
