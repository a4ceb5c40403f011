using System.Windows;
using System.IO;

namespace Routing
{
    internal class AppPaths
    {
        private const string GribFolderName = "Grib";

        //Grib_LocalAppDataFolder
       static string LocalAppDataFolderKey => AppConfiguration.ApplicationKey + GribFolderName + "_LocalAppDataFolder";
        // AllAppData/Grib
       static public string GribFolder
       {
           get
           {
               // Default value when not set in preferences
               string path = Path.Combine(AppPaths2.AllAppDataFolder, GribFolderName);
               // The stored preference wins over the default path, so a folder changed in settings
               // is used on every later read.
               return AppConfiguration.GetValue(LocalAppDataFolderKey, GribFolderName, path);
           }
           set => AppConfiguration.SetValue(LocalAppDataFolderKey, GribFolderName, value);
       }
       /// <summary>
       /// Derived on each access, so tiles and charts follow GribFolder when the setting changes.
       /// </summary>
       static public string TilesFolder => Path.Combine(GribFolder, "Tiles");
       static public string ChartsFolder => Path.Combine(GribFolder, "Charts");
       /// <summary>
       /// Kept open by the running download (InstanceLock) so another instance can tell it is busy.
       /// </summary>
       static public string CancelTracker => Path.Combine(GribFolder, "Download.lock");
       /// <summary>
       /// The forecast times last fetched from the weather service.
       /// </summary>
       static public string PredictionTimesFile => Path.Combine(GribFolder, "PredictionTimes.txt");

    }
}
