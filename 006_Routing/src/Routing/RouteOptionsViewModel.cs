/*
 * A WPF view model that exposes a vessel's dimensions, units, routing points, licence period and
 * route-plan template for binding, reading and writing most values straight through to the vessel
 * object instead of copying them. The parameterless constructor fills sample data only when
 * running in the XAML designer, and the internal constructor wires the runtime events. A
 * Routing.Changed event rebuilds RoutingPoints, a Position edit on any routing point stops
 * routing, a licence change refreshes WROEnabled, and a template change syncs
 * CurrentRoutePlanTemplate. The reset flow runs as RequestReset, which arms
 * AwaitingResetConfirmation, followed by either ConfirmResetDefaults or CancelResetDefaults, each
 * of which disarms it.
 */
using GaldaNia.Web.APIData;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Data;

namespace Routing
{
    using OBBEBEX.Model;

    using System.Runtime.InteropServices;

    [ComVisible(false)]
    internal class RouteOptionsViewModel :
        NotifyPropertyChangedBase
    {
        /// <summary>
        /// Backing object for nearly every property; at runtime it is the RouteSettingsPage passed
        /// to the internal constructor, and in the designer it is a ProjectSettings sample.
        /// </summary>
        private
            IVessel vessel;

        private
            VesselViewModel wroSettings;

        private bool wroEnabled;

        private
            ObservableChildCollection<ItemViewModel> routingPoints;

        private
            TemplateLibrary routePlanTemplatesManager;

        private
            DocumentSource currentRoutePlanTemplate;

        /// <summary>
        /// True from a RequestReset that found valid routing until the confirm or cancel command
        /// runs.
        /// </summary>
        private bool awaitingResetConfirmation;

        private IEnumerable<EnumMemberViewModel> licencePeriods;

        private bool hideDefaultENCLicensingPeriod;

        private ICommand resetNonDefaultsCommand;

        private ICommand confirmResetDefaults;

        private ICommand cancelResetDefaults;

        public RouteOptionsViewModel()
        {
            // The standard designer-detection idiom, so this sample data is built only in the XAML
            // designer and the constructor does nothing at run time.
            if(DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                {
                vessel =
                    new ProjectSettings();
                routingPoints = new
                    ObservableChildCollection<
                        ItemViewModel>();
                routingPoints.
                    AddRange(
                    (vessel.Routing.
                        Items).Select(
                            c => new ItemViewModel(c)));
                WROSettings = new VesselViewModel(
                    null,
                    vessel.Dimensions.DistanceUnits,
                    vessel.Dimensions.SpeedUnits,
                    null);
                WROEnabled = true;
            }

        }

        internal RouteOptionsViewModel(
            LicenseManager a,
            RouteSettingsPage b)
        {
            // Read once here from the licence manager's current licence and not refreshed by
            // OnLicenceChanged.
            HideDefaultENCLicensingPeriod = a
                .CurrentLicence.SuppressAvcsHoldings;
            // Must exist before the Changed subscription below, because RecalculationComplete
            // clears and refills this collection.
            routingPoints = new
                ObservableChildCollection<ItemViewModel>();
            vessel = b;
            // Subscribing before Reset means any Changed that Reset raises reaches
            // RecalculationComplete, and through it the RoutingPoints list.
            vessel.Routing.Changed +=
                RecalculationComplete;
            vessel.Routing.
                Reset();
            routingPoints.ChildPropertyChanged +=
                RoutingPointsChanged;
            LicencePeriods = new LicencePeriodOptions();
            WROSettings = new VesselViewModel(
                a,vessel.Dimensions.DistanceUnits,
                vessel.Dimensions.SpeedUnits,
                b.EventHub);
            WROEnabled = a.CurrentLicence.WeatherRouteOptimization;
            ConfirmResetDefaults = new RelayCommand2(
                ConfirmReset);
            CancelResetDefaults = new RelayCommand2(()
                => AwaitingResetConfirmation = false);
            ResetNonDefaultsCommand = new RelayCommand2(
                RequestReset);
            // After this point licence changes drive WROEnabled through OnLicenceChanged; the
            // value set just above covers only the licence current at construction.
            a.LicenceChanged += OnLicenceChanged;
            RoutePlanTemplatesManager = a.RoutePlanTemplatesManager;
            // Starts in step with the manager's selection; later selections arrive through
            // OnTemplateChanged.
            CurrentRoutePlanTemplate = RoutePlanTemplatesManager.SelectedTemplate;
            RoutePlanTemplatesManager.TemplateChanged +=
                OnTemplateChanged;
        }

        public bool Alert
        {
            get
            {
                return false;
            }
        }

        public VesselViewModel WROSettings
        {
            get
            {
                return wroSettings;
            }
            // Set only from the constructors, so no change notification is raised for it.
            private set
            {
                wroSettings = value;
            }
        }

        public bool WROEnabled
        {
            get
            {
                return wroEnabled;
            }
            set
            {
                bool changed = SetProperty(
                    ref wroEnabled, value,"WROEnabled");
            }
        }

        public ObservableChildCollection<
            ItemViewModel>
            RoutingPoints
        {
            get
            {
                return routingPoints;
            }
        }

        private void OnTemplateChanged()
        {
            CurrentRoutePlanTemplate = RoutePlanTemplatesManager.SelectedTemplate;
        }

        /// <summary>
        /// Rebuilds the view-model list from scratch, wrapping each current Routing item in a new
        /// ItemViewModel, so item view models from before the recalculation are dropped rather than
        /// updated.
        /// </summary>
        private void RecalculationComplete()
        {
            routingPoints.Clear();
            routingPoints.
                AddRange(
                vessel.Routing.Items.
                Select(c => new ItemViewModel(c)));
            // The list is replaced wholesale, so the bindings that derive from routing state are
            // re-raised along with the collection itself.
            OnPropertyChanged("Alert");
            OnPropertyChanged("RoutingPoints");
            OnPropertyChanged("HasRoutingPoints");
        }

        private void RoutingPointsChanged(
            ObservableChildCollection<
                ItemViewModel>.ChildPropertyChangedEventArgs
            a)
        {
            // Only a moved point matters here: routing is stopped and HasRoutingPoints, which
            // reads Routing.IsReady, is re-raised; other child property changes are ignored.
            if(a.PropertyName == "Position")
                {
                vessel.Routing.Stop();
                OnPropertyChanged("HasRoutingPoints");
            }

        }

        private void OnLicenceChanged(Licence a)
        {
            WROEnabled = a.WeatherRouteOptimization;
            // An empty property name asks WPF bindings to re-read every property, since the new
            // licence can affect more than WROEnabled.
            OnPropertyChanged("");
        }



        public TemplateLibrary RoutePlanTemplatesManager
        {
            get
            {
                return routePlanTemplatesManager;
            }
            set
            {
                routePlanTemplatesManager = value;
            }
        }

        public ObservableCollection<DocumentSource> RoutePlanTemplates
        {
            get
            {
                return RoutePlanTemplatesManager.Templates;
            }
        }

        public DocumentSource CurrentRoutePlanTemplate
        {
            get
            {
                return currentRoutePlanTemplate;
            }
            set
            {
                // The manager is written back only when SetProperty reports a change, so an update
                // arriving from OnTemplateChanged that matches the stored value does not assign
                // SelectedTemplate again.
                if(SetProperty(ref currentRoutePlanTemplate,value, "CurrentRoutePlanTemplate"))
                    RoutePlanTemplatesManager.SelectedTemplate = value;
            }
        }

        public string VesselDetails
        {
            get
            {
                // Joins name and description with " | ", for example "Alpha" and "Tanker" give
                // "Alpha | Tanker".
                return vessel.Name + " | " + vessel.Description;
            }
        }

        public bool HasRoutingPoints
        {
            get
            {
                return vessel.Routing.IsReady;
            }
        }

        public bool HasNonDefaults
        {
            get
            {
                return
                    vessel.Routing.IsValid;
            }
        }

        public bool AwaitingResetConfirmation
        {
            get
            {
                return awaitingResetConfirmation;
            }
            set
            {
                awaitingResetConfirmation = value;
                // Raised for all properties, with no equality check, so every binding re-reads
                // even when the value is unchanged.
                OnPropertyChanged("");
            }
        }


        public double DefaultSpeed
        {
            get
            {
                return vessel.Dimensions.DefaultSpeed;
            }
            set
            {
                // An equal value is ignored: setting 12.0 when the vessel already holds 12.0
                // writes nothing and raises nothing; otherwise every property is re-raised.
                if(value != vessel.Dimensions.DefaultSpeed)
                    {
                    vessel.Dimensions.DefaultSpeed = value;
                    OnPropertyChanged("");
                }
            }
        }




        public Angle3.AngleUnit
            SpeedUnits
        {
            get
            {
                return vessel.Dimensions.SpeedUnits;
            }
            set
            {
                if(vessel.Dimensions.SpeedUnits !=
                        value)
                    {
                    // Only the unit and its suffix are re-raised here, and the same unit is
                    // forwarded to WROSettings through SetDirectionUnit.
                    vessel.Dimensions.SpeedUnits = value;
                    OnPropertyChanged("SpeedUnits");
                    OnPropertyChanged("SpeedUnitSuffix");
                    WROSettings.SetDirectionUnit(
                        value);
                }
            }
        }

        public string SpeedUnitSuffix
        {
            get
            {
                return Angle3.
                    UnitName(
                    vessel.Dimensions.SpeedUnits);
            }
        }

        public
            Length2.LengthUnit
            DistanceUnits
        {
            get
            {
                return vessel.Dimensions.DistanceUnits;
            }
            set
            {
                if(vessel.Dimensions.DistanceUnits !=
                    value)
                    {
                    // Each property re-raised below reads a vessel.Dimensions length value or
                    // bound, so the view re-reads all of them after the unit switch, and
                    // WROSettings receives the new unit too.
                    vessel.Dimensions.DistanceUnits = value;
                    OnPropertyChanged("DistanceUnitSuffix");
                    OnPropertyChanged("SafeDepthMax");
                    OnPropertyChanged("SafeDepth");
                    OnPropertyChanged("CorridorWidthMin");
                    OnPropertyChanged("CorridorWidthMax");
                    OnPropertyChanged("CorridorWidth");
                    OnPropertyChanged("LengthMax");
                    OnPropertyChanged("Length");
                    OnPropertyChanged("BeamMax");
                    OnPropertyChanged("Beam");
                    WROSettings.SetMeasurementUnit(value);


                }
            }
        }

        public string DistanceUnitSuffix
        {
            get
            {
                return Length2.
                    UnitSymbol(
                    vessel.Dimensions.DistanceUnits);
            }
        }

        public double SafeDepth
        {
            get
            {
                return vessel.Dimensions.SafeDepth;
            }
            set
            {
                // Unlike DefaultSpeed, this setter and the other dimension setters below raise
                // only their own name, so the paired Max and Min bounds are not re-read.
                if(value != vessel.Dimensions.SafeDepth)
                    {
                    vessel.Dimensions.SafeDepth = value;
                    OnPropertyChanged("SafeDepth");
                }
            }
        }

        public double SafeDepthMax
        {
            get
            {
                return
                    vessel.Dimensions.SafeDepthMax;
            }
        }

        public double CorridorWidth
        {
            get
            {
                return vessel.Dimensions.CorridorWidth;
            }
            set
            {
                if(value != vessel.Dimensions.CorridorWidth
                    )
                    {
                    vessel.Dimensions.CorridorWidth =
                        value;
                    OnPropertyChanged("CorridorWidth");
                }
            }
        }

        public double CorridorWidthMax
        {
            get
            {
                return
                    vessel.Dimensions.CorridorWidthMax;
            }
        }

        public double CorridorWidthMin
        {
            get
            {
                return
                    vessel.Dimensions.CorridorWidthMin;
            }
        }

        public double Length
        {
            get
            {
                return vessel.Dimensions.Length;
            }
            set
            {
                if(value != vessel.Dimensions.Length)
                    {
                    vessel.Dimensions.Length = value;
                    OnPropertyChanged("Length");
                }
            }
        }

        public double LengthMax
        {
            get
            {
                return vessel.Dimensions.LengthMax;
            }
        }

        public double Beam
        {
            get
            {
                return vessel.Dimensions.Beam;
            }
            set
            {
                if(value != vessel.Dimensions.Beam)
                    {
                    vessel.Dimensions.Beam = value;
                    OnPropertyChanged("Beam");
                }
            }
        }

        public bool AntiPiracyRouting
        {
            get
            {
                return vessel.Routing.IsEnabled;
            }
            set
            {
                // Writes vessel.Routing.IsEnabled and re-raises every property, so values that
                // also read vessel.Routing, such as HasRoutingPoints and HasNonDefaults, are
                // refreshed.
                if(value != vessel.Routing.IsEnabled)
                    {
                    vessel.Routing.IsEnabled = value;
                    OnPropertyChanged("");
                }
            }
        }

        public double BeamMax
        {
            get
            {
                return
                    vessel.Dimensions.BeamMax;
            }
        }

        public IEnumerable<EnumMemberViewModel> LicencePeriods
        {
            get
            {
                return licencePeriods;
            }
            private set
            {
                licencePeriods = value;
            }
        }

        public LicencePeriodOption LicencePeriod
        {
            get
            {
                return
                    vessel.LicencePeriod;
            }
            set
            {
                // Written and re-raised for all properties without comparing against the current
                // period.
                vessel.LicencePeriod = value;
                OnPropertyChanged("");
            }
        }

        public bool HideDefaultENCLicensingPeriod
        {
            get
            {
                return hideDefaultENCLicensingPeriod;
            }
            set
            {
                bool changed = SetProperty(
                ref hideDefaultENCLicensingPeriod,
                   value, "HideDefaultENCLicensingPeriod");
            }
        }

        public ICommand ResetNonDefaultsCommand
        {
            get
            {
                return resetNonDefaultsCommand;
            }
            set
            {
                resetNonDefaultsCommand = value;
            }
        }

        public ICommand ConfirmResetDefaults
        {
            get
            {
                return confirmResetDefaults;
            }
            set
            {
                confirmResetDefaults = value;
            }
        }

        public ICommand CancelResetDefaults
        {
            get
            {
                return cancelResetDefaults;
            }
            set
            {
                cancelResetDefaults = value;
            }
        }

        public bool IncludeExpiredChartsInHoldingReport
        {
            get
            {
                return AppSettings2.IncludeExpiredChartsInHoldingReport;
            }
            set
            {
                // Unlike the other settings this one is stored through AppSettings2 rather than
                // the vessel, so it is not touched by the vessel's routing reset.
                if(AppSettings2.IncludeExpiredChartsInHoldingReport != value)
                    {
                    AppSettings2.IncludeExpiredChartsInHoldingReport = value;
                    OnPropertyChanged("IncludeExpiredChartsInHoldingReport");
                }
            }
        }

        /// <summary>
        /// Bound through ConfirmResetDefaults: starts routing, re-raises HasNonDefaults because it
        /// reads Routing.IsValid, then clears the confirmation flag, which in turn re-raises every
        /// property.
        /// </summary>
        private void ConfirmReset()
        {
            vessel.Routing.Start();
            OnPropertyChanged("HasNonDefaults");
            AwaitingResetConfirmation = false;
        }

        private void RequestReset()
        {
            // When routing is not valid the request is ignored and no confirmation is asked for,
            // so ConfirmReset can only follow a valid state.
            if(vessel.Routing.IsValid)
                AwaitingResetConfirmation = true;
        }
    }
}
