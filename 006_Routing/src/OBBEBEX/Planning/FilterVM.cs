/*
 * Exposes a LayerFilter's nine layer flags to a WPF view and decides, from the current licence,
 * which layer toggles may be shown. Flag reads and writes pass straight through to the
 * LayerFilter, which saves them and raises its own FilterChanged. When the licence manager reports
 * a change, the handler raises PropertyChanged for names looked up by number, turns off any layer
 * whose toggle the new licence hides, and then raises PropertyChanged again. Working instances
 * need the two-argument constructor.
 */
using Routing;
using System.ComponentModel;
using System.Text;
using System.Windows;
using LicenseManager = Routing.LicenseManager;

namespace OBBEBEX.Planning
{
    public class FilterVM : INotifyPropertyChanged
    {
        private LayerFilter _filter;
        private LicenseManager _knowledge;

        /// <summary>
        /// Outside design mode both fields stay null. In the designer the application key is set
        /// before CreateDefault reads the saved flags through AppConfiguration.
        /// </summary>
        public FilterVM()
        {
            //Intended only to be used in the Visual Studio designer
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                AppConfiguration.ApplicationKey = AppPaths2.ApplicationKey;
                _filter = LayerFilter.CreateDefault();
            }
        }

        public FilterVM(LayerFilter filter, LicenseManager knowledge)
        {
            _filter = filter;
            _knowledge = knowledge;
            // Subscribing here makes every licence change re-evaluate the licence-gated toggles
            // through _knowledge_OnLicenceChanged.
            _knowledge.LicenceChanged += new LicenseManager.LicenceChangedHandler(_knowledge_OnLicenceChanged);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each setter writes only on a real change, because the LayerFilter setter saves the value
        /// and raises FilterChanged even when the value is unchanged. These setters do not raise
        /// PropertyChanged themselves.
        /// </summary>
        public bool ShowMarineServices { get => _filter.ShowMarineServices; set { if (_filter.ShowMarineServices != value) _filter.ShowMarineServices = value; } }
        public bool ShowNavAreas { get => _filter.ShowNavAreas; set { if (_filter.ShowNavAreas != value) _filter.ShowNavAreas = value; } }
        public bool ShowSars { get => _filter.ShowSars; set { if (_filter.ShowSars != value) _filter.ShowSars = value; } }
        public bool ShowAENP { get => _filter.ShowAenp; set { if (_filter.ShowAenp != value) _filter.ShowAenp = value; } }
        public bool ShowZones { get => _filter.ShowZones; set { if (_filter.ShowZones != value) _filter.ShowZones = value; } }
        public bool ShowTides { get => _filter.ShowTides; set { if (_filter.ShowTides != value) _filter.ShowTides = value; } }
        public bool ShowOverlays { get => _filter.ShowOverlays; set { if (_filter.ShowOverlays != value) _filter.ShowOverlays = value; } }
        public bool ShowMarpol { get => _filter.ShowMarpol; set { if (_filter.ShowMarpol != value) _filter.ShowMarpol = value; } }
        public bool ShowLoadLines { get => _filter.ShowLoadLines; set { if (_filter.ShowLoadLines != value) _filter.ShowLoadLines = value; } }

        public bool ShowTidesButton { get { return true; } }
        public bool ShowNavAreasButton { get { return true; } }
        public bool ShowMarineServicesButton { get { return true; } }
        public bool ShowSarsButton { get { return true; } }
        /// <summary>
        /// The licence-gated toggles report false when no licence manager is present. Zones and
        /// Marpol both follow the Environmental entitlement.
        /// </summary>
        public bool ShowAENPButton { get { return _knowledge == null ? false : _knowledge.CurrentLicence.AENP; } }
        public bool ShowZonesButton { get { return _knowledge == null ? false : _knowledge.CurrentLicence.Environmental; } }
        public bool ShowOverlaysButton { get { return true; } }
        public bool ShowMarpolButton { get { return _knowledge == null ? false : _knowledge.CurrentLicence.Environmental; } }
        public bool ShowLoadLinesButton { get { return _knowledge == null ? false : _knowledge.CurrentLicence.LoadLines; } }

        #region LISTENERS
        /// <summary>
        /// Layers are cleared after the first set of notifications and before the second. Example:
        /// a licence without Environmental makes ShowMarpolButton and ShowZonesButton false.
        /// ShowMarpol and ShowZones are then set to false, and each one is saved and raises
        /// FilterChanged only if it was true.
        /// </summary>
        private void _knowledge_OnLicenceChanged(Licence licence)
        {
            NotifyChanged(ResourceStrings.GetString(23206));
            NotifyChanged(ResourceStrings.GetString(23235));
            NotifyChanged(ResourceStrings.GetString(23266));
            NotifyChanged(ResourceStrings.GetString(23299));

            //Make sure licence dependent overlays are off
            if (!ShowMarpolButton)
                ShowMarpol = false;

            if (!ShowLoadLinesButton)
                ShowLoadLines = false;

            if (!ShowAENPButton)
                ShowAENP = false;

            if (!ShowZonesButton)
                ShowZones = false;

            NotifyChanged(ResourceStrings.GetString(11493));
            NotifyChanged(ResourceStrings.GetString(23338));
            NotifyChanged(ResourceStrings.GetString(23357));
            NotifyChanged(ResourceStrings.GetString(23378));
        }
        #endregion

        #region HELPER METHODS

        /// <summary>
        /// Notifies the specified name.
        /// </summary>
        /// <param name="name">Property that has changed.</param>
        private void NotifyChanged(string name)
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

    }
}
