/*
 * Holds nine on/off flags for map layers and keeps each one stored in application settings.
 * Instances come only from CreateDefault, which loads every flag from AppConfiguration under
 * SettingsKey with true passed as the default. It writes the fields directly, so loading neither
 * saves nor notifies. Each public setter stores the value, writes it back under the same setting
 * name and then raises FilterChanged, whether or not the value changed. Callers that want to skip
 * redundant saves must compare first, as FilterVM does.
 */
using System.Text;

namespace Routing
{
    public class LayerFilter
    {
        private bool _showTides;
        private bool _showMarineServices;
        private bool _showNavAreas;
        private bool _showSars;
        private bool _showAenp;
        private bool _showZones;
        private bool _showOverlays;
        private bool _showMarpol;
        private bool _showLoadLines;

        /// <summary>
        /// Private, so instances are created through CreateDefault and start with the saved flag
        /// values.
        /// </summary>
        private LayerFilter() { }

        /// <summary>
        /// Setting names are fetched from the resource table on every access. CreateDefault reads
        /// and each setter writes under the same name, so stored and loaded values stay paired.
        /// </summary>
        private static string ShowTidesName { get => ResourceStrings.GetString(22912); }
        private static string ShowMarineServicesName { get => ResourceStrings.GetString(22933); }
        private static string ShowNavAreasName { get => ResourceStrings.GetString(22981); }
        private static string ShowSarsName { get => ResourceStrings.GetString(23008); }
        private static string ShowAenpName { get => ResourceStrings.GetString(23027); }
        private static string ShowZonesName { get => ResourceStrings.GetString(22960); }
        private static string ShowOverlaysName { get => ResourceStrings.GetString(23046); }
        private static string ShowMarpolName { get => ResourceStrings.GetString(23073); }
        private static string ShowLoadLinesName { get => ResourceStrings.GetString(23096); }

        /// <summary>
        /// A parameterless notification raised after every flag write. Subscribers must read the
        /// flags themselves to learn what changed.
        /// </summary>
        public event CompletionHandler FilterChanged;

        /// <summary>
        /// The field is updated before the value is saved and the event raised, so FilterChanged
        /// subscribers that read the property see the new value.
        /// </summary>
        public bool ShowTides { get => _showTides; set { _showTides = value; AppConfiguration.SetBool(AppConfiguration.SettingsKey, ShowTidesName, value); RaiseFilterChanged(); } }
        public bool ShowMarineServices { get => _showMarineServices; set { _showMarineServices = value; AppConfiguration.SetBool(AppConfiguration.SettingsKey, ShowMarineServicesName, value); RaiseFilterChanged(); } }
        public bool ShowNavAreas { get => _showNavAreas; set { _showNavAreas = value; AppConfiguration.SetBool(AppConfiguration.SettingsKey, ShowNavAreasName, value); RaiseFilterChanged(); } }
        public bool ShowSars { get => _showSars; set { _showSars = value; AppConfiguration.SetBool(AppConfiguration.SettingsKey, ShowSarsName, value); RaiseFilterChanged(); } }
        public bool ShowAenp { get => _showAenp; set { _showAenp = value; AppConfiguration.SetBool(AppConfiguration.SettingsKey, ShowAenpName, value); RaiseFilterChanged(); } }
        public bool ShowZones { get => _showZones; set { _showZones = value; AppConfiguration.SetBool(AppConfiguration.SettingsKey, ShowZonesName, value); RaiseFilterChanged(); } }
        public bool ShowOverlays { get => _showOverlays; set { _showOverlays = value; AppConfiguration.SetBool(AppConfiguration.SettingsKey, ShowOverlaysName, value); RaiseFilterChanged(); } }
        public bool ShowMarpol { get => _showMarpol; set { _showMarpol = value; AppConfiguration.SetBool(AppConfiguration.SettingsKey, ShowMarpolName, value); RaiseFilterChanged(); } }
        public bool ShowLoadLines { get => _showLoadLines; set { _showLoadLines = value; AppConfiguration.SetBool(AppConfiguration.SettingsKey, ShowLoadLinesName, value); RaiseFilterChanged(); } }

        public static LayerFilter CreateDefault()
        {
            // The object initializer assigns the private fields directly and bypasses the setters.
            // With true as each default, flags that have no stored value start switched on.
            return new LayerFilter()
            {
                _showTides = AppConfiguration.GetBool(AppConfiguration.SettingsKey, ShowTidesName, true),
                _showMarineServices = AppConfiguration.GetBool(AppConfiguration.SettingsKey, ShowMarineServicesName, true),
                _showNavAreas = AppConfiguration.GetBool(AppConfiguration.SettingsKey, ShowNavAreasName, true),
                _showSars = AppConfiguration.GetBool(AppConfiguration.SettingsKey, ShowSarsName, true),
                _showAenp = AppConfiguration.GetBool(AppConfiguration.SettingsKey, ShowAenpName, true),
                _showZones = AppConfiguration.GetBool(AppConfiguration.SettingsKey, ShowZonesName, true),
                _showOverlays = AppConfiguration.GetBool(AppConfiguration.SettingsKey, ShowOverlaysName, true),
                _showMarpol = AppConfiguration.GetBool(AppConfiguration.SettingsKey, ShowMarpolName, true),
                _showLoadLines = AppConfiguration.GetBool(AppConfiguration.SettingsKey, ShowLoadLinesName, true)
            };
        }

        private void RaiseFilterChanged()
        {
            // Does nothing when there are no subscribers.
            FilterChanged?.Invoke();
        }
    }
}
