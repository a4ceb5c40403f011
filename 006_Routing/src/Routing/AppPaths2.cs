using System;
using System.IO;

namespace Routing
{
    /// <summary>
    /// The program's folders and registry key, all named after the application. LicenseManager
    /// sets the name from the distributor profile before any folder is read.
    /// </summary>
    internal static class AppPaths2
    {
        private static string applicationName;

        internal static void SetApplicationName(string name)
        {
            applicationName = name;
        }

        internal static void Initialize(string name)
        {
            SetApplicationName(name);
        }

        /// <summary>
        /// The settings key of the current user, in the form AppConfiguration.ApplicationKey takes.
        /// </summary>
        internal static string ApplicationKey => @"HKEY_CURRENT_USER\Software\" + applicationName + @"\";

        /// <summary>
        /// The user's own data: licences, publications, templates, weather and logs.
        /// </summary>
        internal static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), applicationName);

        /// <summary>
        /// Data shared by every user of the machine.
        /// </summary>
        internal static string AllAppDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), applicationName);

        internal static string LogFolder => Path.Combine(DataFolder, "Logs");

        internal static string ApplicationLogPath => LogFolder;

        /// <summary>
        /// The support zip packs the data folder's own subfolders (UpdatePathExtensions.CreateArchive).
        /// </summary>
        internal static string HelpDeskDirectory => DataFolder;

        internal static string OverlaysFolder => Path.Combine(DataFolder, "Overlays");

        internal static string TransferFilesFolder => Path.Combine(DataFolder, "Transfer");

        /// <summary>
        /// The folder that holds the weather and weather-routing subfolders (LicenseManager makes
        /// both under the data folder; RouteOptimizer adds their names to this one).
        /// </summary>
        internal static string WeatherRoutingFolder => DataFolder;
    }
}
