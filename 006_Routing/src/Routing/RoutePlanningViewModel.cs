/*
 * Backs a WPF route-planning pane. It loads a route from XML into a full plan view model and a
 * condensed one, and keeps the comment, charts on the route, template checklist, zone totals,
 * voyage list and weather-optimisation state in step with that route. The host feeds data in
 * through LoadRoute, LoadRouteData and ApplySelectedWaypoints. Outgoing requests (route updates,
 * comments, voyage switches, exports) leave as XmlMessage items queued on the pane messenger. Most
 * members read the shared currentRoute: LoadRoute replaces it and ClearRoute nulls it.
 * RebuildRoutePlans must run after currentRoute or routeInfo changes so that RoutePlan reflects
 * both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using Telerik.Windows.Documents.Model;

namespace Routing
{
    /// <summary>
    /// Property-change keys come from ResourceStrings by number and are not written inline. When a
    /// setter raises several keys, it is announcing every dependent property whose getter reads the
    /// changed field. Reusing the same number in two setters links those dependants.
    /// </summary>
    class RoutePlanningViewModel : INotifyPropertyChanged
    {
        private bool fullWaypointView;
        private string routeName;
        private string title;
        private string routeComment;
        private string errorMessage;
        private bool startedRoute;
        private bool autoRoute;
        private bool showPlan;

        private Length2 routeLength;
        private TimeSpan routeDuration;

        private LayerFilter layerFilter;
        private Length2.LengthUnit selectedDistanceUnit;
        private Angle3.AngleUnit selectedSpeedUnit;
        private Length2.LengthUnit selectedDepthUnit;

        private RoutingViewModel routeOptions;
        private RouteRepository routingManager;

        private DateTime distanceTablesDate;

        /// <summary>
        /// Snapshot of the XAML comment. It is taken when editing begins and after each route load.
        /// ResetRouteComment restores it when an edit is abandoned.
        /// </summary>
        private string savedRouteComment;

        /// <summary>
        /// Null until LoadRoute has parsed a route, and null again after ClearRoute. Most members
        /// test it before use.
        /// </summary>
        private Route5 currentRoute;

        /// <summary>
        /// Both plans are built from the same route, routeInfo and template. The condensed plan
        /// passes true as the third constructor argument and the full plan passes false. RoutePlan
        /// picks between them by FullWaypointView.
        /// </summary>
        private RouteViewModel2 condensedRoutePlan;
        private RouteViewModel2 fullRoutePlan;
        /// <summary>
        /// Last route XML accepted by LoadRouteData. OnLicenceChanged uses it to rebuild routeInfo
        /// under the new licence. It is null when the licence was out of date at load time.
        /// </summary>
        private string routeData;
        /// <summary>
        /// Layer-filtered data built from routeData and passed to both plan view models. It is null
        /// until LoadRouteData succeeds under a valid licence, and OnFilterChanged does nothing
        /// while it is null.
        /// </summary>
        private RouteInfo routeInfo;
        private LicenseManager licenseManager;

        private EventDispatcher eventDispatcher;

        private readonly BusyTracker busynessSharer;

        private WindowMessenger messenger;
        private InstalledChartsViewModel chartsOnRoute;
        private ChartCatalog2 chartCatalog;
        /// <summary>
        /// CanAddPort refuses another port once the stop list holds this many entries.
        /// </summary>
        private const int MaxAutoRouteStops = 5;
        private CatalogueEntryBase mainCatalogueTileVM;
        private CatalogueEntryBase aioCatalogueTileVM;
        private CatalogueEntryBase noaaCatalogueTileVM;
        private ChartUpdateStatusViewModel updateAllChartsTileVM;

        private readonly StatusViewModel internetConnection = new StatusViewModel();

        private bool showVoyageTab;
        private bool ensureWeatherUpdated;

        private bool excludeShallowLegs;

        /// <summary>
        /// Progress&lt;T&gt; captures the synchronization context that is current when the view
        /// model is constructed. Activity reports are raised on that context, not on the worker
        /// that reports them.
        /// </summary>
        private Progress<UpdateProgress> activityProgress =
            new Progress<UpdateProgress>();

        /// <summary>
        /// Source for the chart refresh in flight. Each RefreshChartsOnRoute call cancels and
        /// disposes the previous source before creating its own.
        /// </summary>
        private CancellationTokenSource chartsRefreshCancellation;
        private List<ViewSwitchItem> voyageRoutes =
            new List<ViewSwitchItem>();

        private List<EtaRowViewModel> waypoints =
            new List<EtaRowViewModel>();

        private OBBEBEX.Planning.FilterVM filterVM;

        private bool busyAutoRouting;

        private List<PortInComboVM> ports;

        private PortInComboVM selectedPort;

        /// <summary>
        /// Ordered auto-route stops; each consecutive pair becomes one requested leg. A coordinate
        /// start position is accepted only as the first entry.
        /// </summary>
        private ObservableCollection<PortEntry> autoRouteStops =
            new ObservableCollection<PortEntry>();

        private bool hasChecklist;

        private ChartCollectionViewModel checkListCustomFieldsVM;
        private DraftPlanViewModel plannedDraftAndTrimVM;
        private ChartCollectionViewModel routeCustomFieldsVM;
        private bool canRefreshRouteTemplate;
        private EtaRowViewModel selectedWaypoint;
        /// <summary>
        /// Comma-separated waypoint Ids last passed to ApplySelectedWaypoints. LoadRouteData
        /// reapplies them after rebuilding the plans, so the selection survives a data reload.
        /// </summary>
        private string selectedWaypointIds = "";

        #region Commands

        private ICommand editRouteComment;
        private ICommand saveRouteComment;
        private ICommand resetRouteComment;
        private RelayCommand2 addPortFromComboCommand;
        private RelayCommand2 generateAutoRouteCommand;

        #endregion

        #region Conversion settings

        private string passagePlanningTooltip = string.Empty;
        private string proposedRouteOptimizationNotes = string.Empty;

        #endregion

        private bool canAutoRoute;
        private bool passagePlanningLicensed;
        private bool isRouteCommentEmpty;
        private bool isRouteCommentEditable;
        private Length2 totalZoneDistance;
        private TimeSpan totalZoneTime;
        private List<ZoneCrossing> zoneSummaries;
        private RouteOptimizer weatherRoutingLink;

        private bool showOptimizeTab;
        private bool busyOptimizingRoute;
        private int optimizationCurrentProgress;
        private bool optimizationProgressIndeterminate;
        private RelayCommand2 downloadWeatherCommand;

        /// <summary>
        /// Weather download supplied by the host. DownloadWeather awaits it, and so does
        /// RunOptimization when EnsureWeatherUpdated is set; the bool result reports whether the
        /// download succeeded.
        /// </summary>
        private readonly Func<DownloadPlan, Task<bool>> startWeatherDownload;

        private RelayCommand2 optimizeRouteCommand;
        private RelayCommand2 optimizeRouteScheduleCommand;
        private RelayCommand2 cancelOptimizeCommand;
        /// <summary>
        /// Replaced at the start of every optimisation run. CancelOptimize cancels the current
        /// instance, and CanCancelOptimize reads its cancellation state.
        /// </summary>
        private CancellationTokenSource optimizeCancellation = new CancellationTokenSource();
        private string optimizationResultText = string.Empty;

        private List<ArrivalListItem> optimizeFromWaypoints =
            new List<ArrivalListItem>();

        /// <summary>
        /// Starts true and is cleared by the first COMException from the areas view model. It gates
        /// ShowPrirorioTab and whether the exported report includes areas on the route.
        /// </summary>
        private bool prirorioAvailable = true;

        private string error = "";
        private string activityDescription = "";
        private ArrivalListItem selectedWaypointToOptimizeFrom;
        private PublicationsViewModel aenpPublications;
        private RouteAreasViewModel prirorioAreas;
        private TemplateLibrary templateManager;
        private bool showVentoInformation;

        /// <summary>
        /// Parameterless path used by the WPF designer and as the first step of the full
        /// constructor. Outside design mode it only clears ErrorMessage and attaches the crash
        /// logger. In design mode it fills the bound properties with sample values so the XAML
        /// preview has content to render.
        /// </summary>
        public RoutePlanningViewModel()
        {
            ErrorMessage = string.Empty;

            CrashLogger.Attach();

            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                FilterVM = new OBBEBEX.Planning.FilterVM();
                messenger = WindowMessenger.Empty;
                routingManager = new RouteRepository();
                RouteOptions = new RoutingViewModel();
                Title = ResourceStrings.GetString(30063);
                RouteName = ResourceStrings.GetString(30086);
                RouteComment = ResourceStrings.GetString(30153);
                TotalZoneDistance = new Length2(10,
                    Length2.LengthUnit.NauticalMiles);

                RouteLength = Length2.FromNullable(10000000d);
                RouteDuration = TimeSpan.FromDays(4321) + TimeSpan.FromSeconds(86492);
                ShowPlan = true;
                AutoRoute = true;
                DistanceTablesDate = DateTime.Today;
                CanAutoRoute = true;
                FullWaypointView = true;
                fullRoutePlan = new RouteViewModel2();

                selectedWaypointIds = ResourceStrings.GetString(30365);
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor, then wires services in dependency order. The
        /// layer filter is created before FilterVM, routingManager before routeOptions, and every
        /// command before any setter or handler that raises CanExecuteChanged on it. Licence,
        /// filter, template, chart-event and update-status handlers are subscribed here.
        /// </summary>
        public RoutePlanningViewModel(OBBEBEX.PlanningPaneCom pane, LicenseManager licenseManager, BusyTracker busyTracker,
            IDataSource dataSource, Func<DownloadPlan, Task<bool>> startWeatherDownload) : this()
        {
            layerFilter = LayerFilter.CreateDefault();

            FilterVM = new OBBEBEX.Planning.FilterVM(layerFilter, licenseManager);
            this.licenseManager = licenseManager;

            eventDispatcher = pane.Events;
            chartCatalog = new ChartCatalog2(licenseManager.ChartReconciliation);
            busynessSharer = busyTracker;
            BusynessSharer.BusyChanged += OnBusyChanged;

            messenger = pane.Messenger;
            routingManager = new RouteRepository();
            routeOptions = new RoutingViewModel(routingManager, messenger);

            // Editing snapshots the current comment so ResetRouteComment can put it back if the
            // edit is abandoned.
            EditRouteComment = new RelayCommand2(delegate
            {
                savedRouteComment = routeComment;
                IsRouteCommentEditable = true;
            });
            // Leaves editing mode first, then sends the comment to the host as markdown, then
            // clears the selected waypoint.
            SaveRouteComment = new RelayCommand2(delegate
            {
                IsRouteCommentEditable = false;
                SendRouteComment();

                SelectedWaypoint = null;
            });
            ResetRouteComment = new RelayCommand2(delegate
            {
                RouteComment = savedRouteComment;
                IsRouteCommentEditable = false;

                SelectedWaypoint = null;
            });

            // Adds the port chosen in the combo and clears the choice. CanExecute applies the same
            // rule as CanAddPort, so the button disables at the stop limit and on a repeat of the
            // last stop.
            AddPortFromComboCommand = new RelayCommand2(delegate
                {
                    if (SelectedPort != null)
                    {
                        AddPort(SelectedPort.Name);
                        SelectedPort = null;
                    }
                },
                delegate { return SelectedPort != null && CanAddPort(SelectedPort.Name); });
            // Enabled only with at least two stops that are not all equal under PortEntry's
            // equality. For example, two entries that compare equal pass the count test but give
            // one distinct value, so the command stays disabled.
            GenerateAutoRouteCommand = new RelayCommand2(GenerateAutoRoute,
                delegate { return AutoRouteStops.Count > 1 && AutoRouteStops.Distinct().Count() > 1; });
            // Optimiser progress is marshalled through Progress<T> to OnOptimizeProgress, which
            // drives the progress bar and the status text.
            var optimizeProgress = new Progress<SeriesKey>();
            optimizeProgress.ProgressChanged += OnOptimizeProgress;

            WeatherRoutingLink = new RouteOptimizer(optimizeProgress, AppPaths2.WeatherRoutingFolder);

            OptimizeRouteCommand = new RelayCommand2(OptimizeRoute, CanOptimizeRoute);
            OptimizeRouteScheduleCommand = new RelayCommand2(OptimizeRouteSchedule, CanOptimizeSchedule);
            DownloadWeatherCommand = new RelayCommand2(DownloadWeather, CanDownloadWeather);
            CancelOptimizeCommand = new RelayCommand2(CancelOptimize, CanCancelOptimize);

            // Both settings default to true when the configuration has no entry. Because they are
            // assigned through the properties, the value read is written straight back to the
            // configuration.
            EnsureWeatherUpdated = AppConfiguration.ReadEntry(
                AppConfiguration.RoutingSection, ResourceStrings.GetString(27045), true);
            ExcludeShallowLegs = AppConfiguration.ReadEntry(
                AppConfiguration.RoutingSection, ResourceStrings.GetString(27129), true);

            this.startWeatherDownload = startWeatherDownload;

            // Seeds the licence-dependent state from the current licence before subscribing to
            // LicenceChanged, which repeats the same updates on later changes.
            UpdatePassagePlanningLicence(this.licenseManager.CurrentLicence);

            CanAutoRoute = this.licenseManager.CurrentLicence.AutoRouting;
            layerFilter.FilterChanged += OnFilterChanged;
            this.licenseManager.LicenceChanged += OnLicenceChanged;

            // The unit setters push each unit into the plans. At this point the condensed plan is
            // still null, and the null-conditional calls skip any plan that is null.
            SelectedDistanceUnit = ModeProvider.GetMode();
            SelectedSpeedUnit = ModeProvider.GetStyle();
            SelectedDepthUnit = ModeProvider.GetDefaultMode();
            FullWaypointView = true;

            activityProgress.ProgressChanged += OnActivityProgress;

            TemplateManager = licenseManager.RoutePlanTemplatesManager;

            TemplateManager.TemplateChanged += OnTemplateChanged;

            InitialisePublications();
            prirorioAreas = new RouteAreasViewModel(dataSource);
            ChartsOnRoute = new InstalledChartsViewModel(messenger,
                this.licenseManager);

            // Both chart events refresh with the environmental flag set to true. Only the
            // refreshed event also re-evaluates the optimise tab, and only when a route is loaded.
            eventDispatcher.RegisterChartsChanged(delegate
            {
                RefreshChartsOnRoute(true);
            });

            eventDispatcher.RegisterChartsRefreshed(delegate
            {
                RefreshChartsOnRoute(true);

                if (currentRoute != null)
                {
                    UpdateOptimizeTab(this.licenseManager.CurrentLicence.WeatherRouteOptimization);
                }
            });

            // Collects the catalogue tile updaters passed to the update-all tile. The NOAA updater
            // is added only when that catalogue is shown.
            var updaters = new List<IAsyncItem>();

            ClassRegistry registry = pane.Registry;
            MainCatalogueTileVM = registry.GetOrCreate<PrimaryCatalogueEntry>(delegate
            {
                return new PrimaryCatalogueEntry(licenseManager, eventDispatcher);
            });

            updaters.Add((IAsyncItem)MainCatalogueTileVM.Updater);

            AioCatalogueTileVM = registry.GetOrCreate<DefaultCatalogueEntry>(delegate
            {
                return new DefaultCatalogueEntry(licenseManager, eventDispatcher);
            });

            updaters.Add((IAsyncItem)AioCatalogueTileVM.Updater);

            if (AppSettings2.ShowNoaaCatalogue)
            {
                NoaaCatalogueTileVM = registry.GetOrCreate<SecondaryCatalogueEntry>(
                    delegate { return new SecondaryCatalogueEntry(licenseManager, eventDispatcher); });

                updaters.Add((IAsyncItem)NoaaCatalogueTileVM.Updater);
            }

            // The update-all tile is created only when holdings are not suppressed, so
            // UpdateAllChartsTileVM may stay null and RefreshChartsOnRoute checks it. Its refresh
            // callback passes false for the environmental flag.
            if (!this.licenseManager.CurrentLicence.SuppressAvcsHoldings)
            {
                UpdateAllChartsTileVM = new ChartUpdateStatusViewModel(licenseManager, updaters,
                    OnDownloadRequested, busyTracker, InternetConnection, delegate { RefreshChartsOnRoute(false); },
                    AppSettings2.UpdateAllOption);
            }

            UpdateChecker.UpdateStatusChanged += OnUpdateStatusChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Public properties

        public BusyTracker BusynessSharer
        {
            get { return busynessSharer; }
        }

        public StatusViewModel InternetConnection
        {
            get { return internetConnection; }
        }

        public InstalledChartsViewModel ChartsOnRoute
        {
            get { return chartsOnRoute; }
            set { SetProperty(ref chartsOnRoute, value, ResourceStrings.GetString(26133)); }
        }

        #endregion

        /// <summary>
        /// Entry point for callers that cannot await; errors are logged by GenerateAutoRoute.
        /// </summary>
        internal void RequestAutoRoute()
        {
            GenerateAutoRoute();
        }

        /// <summary>
        /// Parses the voyage XML, puts each original route ahead of the route derived from it, and
        /// replaces the voyage list. The tab shows only when the list is not empty.
        /// CreateVoyageRouteItem reads currentRoute.Id, so a route must already be loaded.
        /// </summary>
        internal void LoadVoyageRoutes(string voyageXml)
        {
            var element = XElement.Parse(voyageXml);
            var routes = OrderByOriginalRoute(RouteXmlReader.ParseOtherRoutes(element));
            VoyageRoutes = routes.Select(CreateVoyageRouteItem).ToList();
            ShowVoyageTab = VoyageRoutes.Any();
        }

        /// <summary>
        /// Iterates the input while rearranging a copy: each referenced original moves to the slot
        /// just before the route that names it. Example: input [B (Id 2, original 3), C (Id 3)]. C
        /// is removed, leaving [B]; B is at index 0, and C is inserted there, giving [C, B]. An
        /// OriginalRouteId of zero, or one with no match, leaves the order unchanged.
        /// </summary>
        private List<OtherRoute> OrderByOriginalRoute(
            List<OtherRoute> routes)
        {
            var ordered = routes.ToList();

            foreach (var route in routes)
            {
                if (route.OriginalRouteId != 0)
                {
                    var original = ordered.Find(delegate(OtherRoute candidate)
                    {
                        return candidate.Id == route.OriginalRouteId;
                    });

                    if (original != null)
                    {
                        ordered.Remove(original);
                        var index = ordered.IndexOf(route);
                        ordered.Insert(index, original);
                    }
                }
            }

            return ordered;
        }

        /// <summary>
        /// Because this is async void, an exception escaping it would surface on the
        /// synchronization context with no caller to observe it. Catching here turns it into a
        /// logged warning.
        /// </summary>
        private async void GenerateAutoRoute()
        {
            try
            {
                await GenerateAutoRouteAsync();
            }
            catch (Exception e)
            {
                CrashLogger.LogWarning(ResourceStrings.GetString(456934), e);
            }
        }

        /// <summary>
        /// Refuses re-entry while BusyAutoRouting is set. The licence check returns before the busy
        /// flag is raised. Every return inside the try passes through the finally, which clears the
        /// flag and so re-enables voyage switching.
        /// </summary>
        internal async Task GenerateAutoRouteAsync()
        {
            if (BusyAutoRouting)
            {
                return;
            }

            ErrorMessage = string.Empty;

            if (!licenseManager.CurrentLicence.AutoRouting)
            {
                ShowAutoRoutingNotLicensed();
                return;
            }

            try
            {
                BusyAutoRouting = true;

                // Fewer than two stops cannot form a leg, so the plan is hidden and no request is
                // made.
                if (AutoRouteStops.Count < 2)
                {
                    Error = ResourceStrings.GetString(456988);
                    ShowPlan = false;
                    return;
                }

                // A coordinate stop is allowed only at the front. If any stop is not a port while
                // the first stop is a port, the list is rejected before any leg is requested.
                if (AutoRouteStops.Where(delegate(PortEntry stop) { return !stop.IsAPort; }).Any())
                {
                    if (AutoRouteStops.First().IsAPort)
                    {
                        ErrorMessage = ResourceStrings.GetString(457118);
                        ShowPlan = false;
                        return;
                    }
                }

                var routes = new List<Route5>();

                // Each consecutive pair becomes one leg request. Example with stops [position P,
                // port A, port B]: Pairwise yields (P, A), requested from P's latitude and
                // longitude in degrees, then (A, B), requested by port names. The destination is
                // always given by name, so only an origin can be a position.
                foreach (var pair in Pairwise(AutoRouteStops))
                {
                    var from = pair.Item1;
                    var to = pair.Item2;

                    if (from.IsAPort)
                    {
                        var route = await RoutingManager.BuildRequestAsync(from.Name, to.Name,
                            routeOptions.ReadRouteCodes(), routeOptions.GetAntiPiracySetting(),
                            0);
                        routes.Add(route);
                    }
                    else
                    {
                        var route = await RoutingManager.BuildRequestAsync(from.Position.Latitude.Degrees,
                            from.Position.Longitude.Degrees,
                            to.Name, routeOptions.ReadRouteCodes(),
                            routeOptions.GetAntiPiracySetting(), 0);

                        routes.Add(route);
                    }
                }

                // Building and sending the export run on a thread-pool thread. The text is the
                // prefix followed by the stop names joined with the separator resource. For three
                // stops that gives prefix, name1, separator, name2, separator, name3.
                await Task.Run(delegate
                {
                    var prefix = ResourceStrings.GetString(456973);
                    var separator = ResourceStrings.GetString(5823);
                    var names = AutoRouteStops.Select(delegate(PortEntry stop)
                    {
                        return stop.Name;
                    });

                    string text = prefix + string.Join(separator, names);
                    SendExportText(routes, text);
                });

                SelectedPort = null;
            }
            catch (RouteException e)
            {
                ErrorMessage = e.Message;
                ShowPlan = false;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                ShowPlan = false;

                CrashLogger.WriteToFile(
                    ErrorReport.FromException(ResourceStrings.GetString(457229), e));
            }
            finally
            {
                BusyAutoRouting = false;
            }
        }

        /// <summary>
        /// Streams overlapping neighbour pairs: [1, 2, 3] yields (1, 2) and then (2, 3). An empty
        /// or single-item source yields nothing. The using block disposes the enumerator whether
        /// iteration finishes or is abandoned early.
        /// </summary>
        public static IEnumerable<Tuple<T, T>> Pairwise<T>(IEnumerable<T> source)
        {
            using (var enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    yield break;
                }

                T previous = enumerator.Current;

                while (enumerator.MoveNext())
                {
                    T current = enumerator.Current;
                    yield return Tuple.Create(previous, current);
                    previous = current;
                }
            }
        }

        /// <summary>
        /// Replaces any existing coordinate start with a new one at index 0, then clears the
        /// displayed route so the pane is in route-building state. Returns false when auto-routing
        /// is not licensed or anything throws; the exception is logged, not rethrown.
        /// </summary>
        public bool AddStartPosition(double latitude, double longitude)
        {
            try
            {
                if (!licenseManager.CurrentLicence.AutoRouting)
                {
                    ShowAutoRoutingNotLicensed();
                    return false;
                }

                // The loop breaks right after Remove, because changing the collection invalidates
                // the enumerator walking it. At most one non-port stop is removed.
                foreach (var stop in AutoRouteStops)
                {
                    if (stop.IsAPort == false)
                    {
                        AutoRouteStops.Remove(stop);
                        break;
                    }
                }

                // The entry gets RemoveStartPosition as its removal callback, which re-evaluates
                // the generate command when the user deletes it.
                var start = new PortEntry(Coordinate3.FromAngles(latitude, longitude, Severity2.None),
                    RemoveStartPosition);

                AutoRouteStops.Insert(0, start);
                Title = ResourceStrings.GetString(26160);
                StartedRoute = true;
                ClearRoute(true);
                GenerateAutoRouteCommand.RaiseCanExecuteChanged();
                return true;
            }
            catch (Exception e)
            {
                CrashLogger.LogWarning(ResourceStrings.GetString(26187), e);
                return false;
            }
        }

        /// <summary>
        /// FindPort runs before the CanAddPort check, so it is called even for a port that is then
        /// refused. On success the displayed route is cleared before the stop is appended. Both
        /// commands then re-evaluate, because the stop count and the last name have changed.
        /// </summary>
        internal void AddPort(string portName)
        {
            try
            {
                if (!licenseManager.CurrentLicence.AutoRouting)
                {
                    ShowAutoRoutingNotLicensed();
                    return;
                }

                var stop = new PortEntry(routingManager.FindPort(portName), RemovePortStop);

                if (!CanAddPort(portName))
                {
                    return;
                }

                Title = ResourceStrings.GetString(26160);
                StartedRoute = true;
                ClearRoute(true);

                AutoRouteStops.Add(stop);

                GenerateAutoRouteCommand.RaiseCanExecuteChanged();
                AddPortFromComboCommand.RaiseCanExecuteChanged();
            }
            catch (Exception e)
            {
                CrashLogger.LogWarning(ResourceStrings.GetString(26187), e);
            }
        }

        /// <summary>
        /// Refuses when the list already holds MaxAutoRouteStops entries or when the name repeats
        /// the last stop. Example: with stops [A, B], adding A is accepted (giving A, B, A) but
        /// adding B is refused; a name equal to an earlier stop that is not the last one is
        /// allowed.
        /// </summary>
        private bool CanAddPort(string portName)
        {
            if (AutoRouteStops.Count == MaxAutoRouteStops)
            {
                return false;
            }

            if (AutoRouteStops.Any())
            {
                if (portName == AutoRouteStops.Last().Name)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Mirrors the licence flag into PassagePlanningLicensed and picks the tooltip resource for
        /// the licensed or unlicensed state.
        /// </summary>
        private void UpdatePassagePlanningLicence(Licence licence)
        {
            PassagePlanningLicensed = licence.PassagePlanning;

            if (PassagePlanningLicensed)
            {
                PassagePlanningTooltip = ResourceStrings.GetString(26232);
            }
            else
            {
                PassagePlanningTooltip = ResourceStrings.GetString(26285);
            }
        }

        /// <summary>
        /// Only chart sync items in the Updating or Completed state trigger an environmental chart
        /// refresh. Other item types and other states are ignored.
        /// </summary>
        private void OnUpdateStatusChanged(IAsyncItem item, UpdateChecker.UpdateEventKind kind)
        {
            if (item is ChartSyncItem)
            {
                if (kind == UpdateChecker.UpdateEventKind.Updating ||
                    kind == UpdateChecker.UpdateEventKind.Completed)
                {
                    RefreshChartsOnRoute(true);
                }
            }
        }

        /// <summary>
        /// Queues a chart task built from the catalogue's current filter and the current route.
        /// </summary>
        private void OnDownloadRequested(OBBEBEX.ChartTask task)
        {
            eventDispatcher.QueueChartTask(new OBBEBEX.ChartTask(chartCatalog.Filter,
                currentRoute));
        }

        public CatalogueEntryBase MainCatalogueTileVM
        {
            get { return mainCatalogueTileVM; }
            set { SetProperty(ref mainCatalogueTileVM, value, ResourceStrings.GetString(26368)); }
        }

        public CatalogueEntryBase AioCatalogueTileVM
        {
            get { return aioCatalogueTileVM; }
            set { SetProperty(ref aioCatalogueTileVM, value, ResourceStrings.GetString(26407)); }
        }

        public CatalogueEntryBase NoaaCatalogueTileVM
        {
            get { return noaaCatalogueTileVM; }
            set { SetProperty(ref noaaCatalogueTileVM, value, ResourceStrings.GetString(26444)); }
        }

        public ChartUpdateStatusViewModel UpdateAllChartsTileVM
        {
            get { return updateAllChartsTileVM; }
            set { SetProperty(ref updateAllChartsTileVM, value, ResourceStrings.GetString(26483)); }
        }

        /// <summary>
        /// SelectedTemplate is dereferenced directly here, so a template must be selected.
        /// Reloading it and then applying it rebuilds the field collections and plans from its
        /// fresh data.
        /// </summary>
        internal void RefreshRouteTemplate()
        {
            var template = TemplateManager.SelectedTemplate;
            template.Reload();
            ApplyTemplate(template);
        }

        /// <summary>
        /// With no template or no route, the checklist is hidden and replaced by an empty view
        /// model, while RouteCustomFieldsVM keeps its previous value. Otherwise both field
        /// collections are rebuilt against a context for the current route, the plans are rebuilt
        /// to carry the template, and refreshing is offered only for a template in development.
        /// </summary>
        private void ApplyTemplate(DocumentSource template)
        {
            if (template == null || CurrentRoute == null)
            {
                HasChecklist = false;
                CanRefreshRouteTemplate = false;
                CheckListCustomFieldsVM = new ChartCollectionViewModel();
                return;
            }

            List<MissionField> checklistFields = template.Data.ChecklistFields;

            HasChecklist = checklistFields.Any();
            RouteViewModel3 context = CreateTemplateContext(template);
            CheckListCustomFieldsVM = new ChartCollectionViewModel(checklistFields, context.Route, template.Data.ChecklistFieldsTitle,
                template.Data.ChecklistFieldsSubtitle, messenger, new RouteItem(currentRoute));
            RouteCustomFieldsVM = new ChartCollectionViewModel(template.Data.RouteFields, context.Route, template.Data.RouteFieldsTitle,
                template.Data.RouteFieldsSubtitle, messenger, new RouteItem(currentRoute));

            RebuildRoutePlans();
            CanRefreshRouteTemplate = template.IsInDevelopment;
        }

        private void OnTemplateChanged()
        {
            ApplyTemplate(TemplateManager.SelectedTemplate);
        }

        public bool ShowAutoRouteTab
        {
            get
            {
                if (CanAutoRoute)
                {
                    return AutoRoute || StartedRoute;
                }

                return false;
            }
        }

        public bool ShowVoyageTab
        {
            get { return showVoyageTab; }
            set { SetProperty(ref showVoyageTab, value, ResourceStrings.GetString(26526)); }
        }

        public List<ViewSwitchItem> VoyageRoutes
        {
            get { return voyageRoutes; }
            set { SetProperty(ref voyageRoutes, value, ResourceStrings.GetString(26553)); }
        }

        /// <summary>
        /// Filter changes matter only once route data exists. They re-filter routeInfo in place and
        /// rebuild both plans from it.
        /// </summary>
        private void OnFilterChanged()
        {
            if (routeInfo == null)
            {
                return;
            }

            routeInfo.ApplyFilter(layerFilter);
            RebuildRoutePlans();
        }

        /// <summary>
        /// Re-runs everything gated by the licence: command availability, the auto-route and
        /// passage-planning flags, and the route data. LoadRouteData reparses the kept routeData,
        /// so an expiry or a changed environmental permission takes effect. The optimise tab is
        /// re-evaluated only while a route is loaded.
        /// </summary>
        private void OnLicenceChanged(Licence licence)
        {
            DownloadWeatherCommand.RaiseCanExecuteChanged();
            CanAutoRoute = licence.AutoRouting;
            UpdatePassagePlanningLicence(licence);

            LoadRouteData(routeData);

            OnPropertyChanged(ResourceStrings.GetString(26578));
            OnPropertyChanged(ResourceStrings.GetString(26633));
            OnPropertyChanged(ResourceStrings.GetString(26656));

            if (currentRoute != null)
            {
                UpdateOptimizeTab(licence.WeatherRouteOptimization);
            }
        }

        public enum RouteLoadResult
        {
            Failed,
            ChangedRoute,
            SameRoute,
            NewRoute
        }

        /// <summary>
        /// Loads a route from XML and refreshes every dependent view. Empty or whitespace XML
        /// clears the pane and returns Failed. NewRoute means no route was loaded before,
        /// ChangedRoute means the route Id differs from the previously loaded one, and SameRoute
        /// means a reload of the same Id. Parse errors return
        /// Failed with a message.
        /// </summary>
        public RouteLoadResult LoadRoute(string routeXml)
        {
            // Resets every route-dependent view, including the optimiser's checked route and the
            // draft-and-trim model, so no tab keeps data from the previous route.
            if (string.IsNullOrWhiteSpace(routeXml))
            {
                ClearRoute(false);
                ChartsOnRoute.List = new List<OBBEBEX.Charts.InstalledChartEntry>();
                PRIRORIOAreas.AreasOnRoute = new ObservableCollection<LicenceEntry>();
                aenpPublications.Publications = new ObservableCollection<PublicationItem>();
                WeatherRoutingLink.CheckRoute(null);

                ShowOptimizeTab = false;
                ShowVentoInformation = false;
                ShowVoyageTab = false;
                PlannedDraftAndTrimVM = new DraftPlanViewModel();
                return RouteLoadResult.Failed;
            }

            try
            {
                ErrorMessage = string.Empty;
                StartedRoute = false;
                // -1 marks that no route was loaded before. The final return uses it to choose
                // NewRoute.
                int previousId = -1;

                if (currentRoute != null)
                {
                    previousId = currentRoute.Id;
                }

                var route = RouteXmlReader.ParseRoute(routeXml);

                // Decided before currentRoute is replaced, because the comparison needs the old
                // route. A first load always counts as changed.
                bool waypointsChanged = currentRoute == null || WaypointsDiffer(currentRoute, route);

                currentRoute = route;
                bool idChanged = currentRoute.Id != previousId;

                // A different route discards any unsaved comment edit. The reset command restores
                // savedRouteComment and leaves editing mode before the new comment is loaded.
                if (idChanged)
                {
                    ResetRouteComment?.Execute(null);
                }

                var otherRoutes = OrderByOriginalRoute(route.OtherRoutesInVoyage);
                VoyageRoutes = otherRoutes.Select(delegate(OtherRoute other)
                {
                    return new ViewSwitchItem(other, route.Id == other.Id, OnVoyageRouteAction);
                }).ToList();

                ShowVoyageTab = VoyageRoutes.Any();
                // The plans must be rebuilt before Waypoints is taken from the full plan's ETA
                // rows. The comment conversion, RouteOptions and the duration below all use that
                // list.
                RebuildRoutePlans();
                Waypoints = fullRoutePlan.Items.OfType<EtaRowViewModel>().ToList();
                ShowPlan = true;
                RouteName = currentRoute.Name;
                Title = RouteName;

                // The stored comment is markdown. It is converted to a rich document resolved
                // against the waypoint rows, then exported as XAML, which is the form RouteComment
                // holds and SendRouteComment converts back.
                var commentDocument = MarkdownConverter.FromMarkdown(currentRoute.Comment, Waypoints);
                IsRouteCommentEmpty = string.IsNullOrEmpty(currentRoute.Comment);

                RouteComment = new Telerik.Windows.Documents.FormatProviders.Xaml.XamlFormatProvider()
                    .Export(commentDocument);

                savedRouteComment = RouteComment;

                RouteOptions = new RoutingViewModel(routingManager, route, Waypoints, messenger);
                RouteLength = RouteExtensions2.GetTotalDistance(currentRoute);

                // First() and Last() throw when the plan has no ETA rows. That lands in the catch
                // and the method returns Failed.
                DateTime? firstEta = Waypoints.First().Eta;
                DateTime? lastEta = Waypoints.Last().Eta;

                // Duration prefers the span between the first and last ETA. Without both, it sums
                // distance divided by speed, read as seconds, over legs whose speed is valid and
                // non-zero. For example, a leg with Distance.Value 7200 and Speed.Value 2 adds
                // 3600 seconds, one hour. Zero-speed legs are skipped, so there is no division by
                // zero.
                if (firstEta.HasValue && lastEta.HasValue)
                {
                    RouteDuration = lastEta.Value - firstEta.Value;
                }
                else
                {
                    RouteDuration = TimeSpan.FromSeconds(fullRoutePlan.Items.OfType<LegViewModel>()
                        .Where(delegate(LegViewModel leg)
                        {
                            return leg.Speed.IsValid && Angle3.NotEqual(leg.Speed, Angle3.Zero);
                        })
                        .Sum(delegate(LegViewModel leg) { return leg.Distance.Value / leg.Speed.Value; }));
                }

                AutoRoute = currentRoute.AutoRoute;
                DistanceTablesDate = currentRoute.DistanceTablesDate;

                PlannedDraftAndTrimVM = new DraftPlanViewModel(currentRoute, messenger);

                // Applying the template rebuilds the plans again so the custom fields are bound to
                // the new route.
                ApplyTemplate(TemplateManager.SelectedTemplate);

                OnPropertyChanged(ResourceStrings.GetString(26689));
                OnPropertyChanged(ResourceStrings.GetString(26704));

                // Chart coverage is recomputed only when positions or great-circle flags changed.
                // A reload of identical waypoints keeps the current chart list.
                if (waypointsChanged)
                {
                    RefreshChartsOnRoute(false);
                }

                UpdateOptimizeTab(licenseManager.CurrentLicence.WeatherRouteOptimization);
                // Example: the first load gives NewRoute, loading Id 7 after Id 5 gives
                // ChangedRoute, and reloading Id 7 gives SameRoute.
                return previousId == -1 ? RouteLoadResult.NewRoute : idChanged ? RouteLoadResult.ChangedRoute : RouteLoadResult.SameRoute;
            }
            catch (Exception e)
            {
                // A failure after currentRoute was assigned leaves the new route in place even
                // though Failed is returned.
                ErrorMessage = ResourceStrings.GetString(26725);
                CrashLogger.WriteToFile(
                    ErrorReport.FromException(ResourceStrings.GetString(26776), e));
            }

            return RouteLoadResult.Failed;
        }

        /// <summary>
        /// Translates a voyage list action into a host message carrying the route Id. The active
        /// and showing toggles also carry the new flag value, and a switch goes through
        /// SendVoyageSwitch. Failures are only logged.
        /// </summary>
        private void OnVoyageRouteAction(ViewSwitchItem.ViewChange change, int routeId, bool value)
        {
            try
            {
                switch (change)
                {
                    case ViewSwitchItem.ViewChange.ActiveChanged:
                        messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(26805))
                            .AddField(ResourceStrings.GetString(22473), routeId).AddField(ResourceStrings.GetString(26830), value));
                        break;
                    case ViewSwitchItem.ViewChange.ShowingChanged:
                        messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(26841))
                            .AddField(ResourceStrings.GetString(22473), routeId).AddField(ResourceStrings.GetString(26830), value));
                        break;
                    case ViewSwitchItem.ViewChange.Opened:
                        messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(26874))
                            .AddField(ResourceStrings.GetString(22473), routeId));
                        break;
                    case ViewSwitchItem.ViewChange.Switched:
                        SendVoyageSwitch(routeId);
                        break;
                }
            }
            catch (Exception e)
            {
                CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(26891), e));
            }
        }

        /// <summary>
        /// When licensed, CheckRoute runs before the commands re-evaluate, because their predicates
        /// read the optimiser's CanOptimize and CanFullOptimize. The start-waypoint list is rebuilt
        /// against the current UTC time and defaults to the first entry flagged After, or else to
        /// the first entry. Any earlier result text is cleared.
        /// </summary>
        private void UpdateOptimizeTab(bool optimizationLicensed)
        {
            if (optimizationLicensed)
            {
                WeatherRoutingLink.CheckRoute(currentRoute);
                ProposedRouteOptimizationNotes = WeatherRoutingLink.Notes;
            }

            ShowOptimizeTab = optimizationLicensed;
            OptimizeRouteCommand.RaiseCanExecuteChanged();
            OptimizeRouteScheduleCommand.RaiseCanExecuteChanged();
            OptimizationResultText = string.Empty;

            if (optimizationLicensed)
            {
                OptimizeFromWaypoints = ArrivalListItem.BuildArrivalList(currentRoute.Waypoints, DateTimeOffset.UtcNow);
                var firstAfter = OptimizeFromWaypoints.Where(delegate(ArrivalListItem item) { return item.After; }).FirstOrDefault();
                SelectedWaypointToOptimizeFrom = firstAfter ?? OptimizeFromWaypoints.First();
                // Vento information shows when the route properties carry either of two
                // attributes. It is always hidden without the optimisation licence.
                ShowVentoInformation = currentRoute.Properties.HasAttribute(ResourceStrings.GetString(26938)) || currentRoute.Properties.HasAttribute(ResourceStrings.GetString(26971));
            }
            else
            {
                ShowVentoInformation = false;
            }
        }

        /// <summary>
        /// Every assignment is written to the routing configuration section, even when the value
        /// has not changed.
        /// </summary>
        public bool EnsureWeatherUpdated
        {
            get { return ensureWeatherUpdated; }
            set
            {
                SetProperty(ref ensureWeatherUpdated, value, ResourceStrings.GetString(27004));

                AppConfiguration.WriteEntry(AppConfiguration.RoutingSection,
                    ResourceStrings.GetString(27045), value);
            }
        }

        public bool ExcludeShallowLegs
        {
            get { return excludeShallowLegs; }
            set
            {
                SetProperty(ref excludeShallowLegs, value, ResourceStrings.GetString(27092));

                AppConfiguration.WriteEntry(AppConfiguration.RoutingSection,
                    ResourceStrings.GetString(27129), value);
            }
        }

        /// <summary>
        /// Two routes differ when their waypoint sequences differ in length, order, position or
        /// per-leg great-circle flag, as judged by WaypointEqualityComparer.
        /// </summary>
        private bool WaypointsDiffer(Route5 first, Route5 second)
        {
            var comparer = new WaypointEqualityComparer();
            return !first.Waypoints.SequenceEqual(second.Waypoints, comparer);
        }

        /// <summary>
        /// Cancels any refresh still running, marks the chart list and the update tile busy, then
        /// recomputes charts on a thread-pool thread. Cancellation is checked between steps so a
        /// superseded run does not overwrite newer results. A cancelled run exits without clearing
        /// the busy flags and leaves that to the run that replaced it.
        /// </summary>
        private void RefreshChartsOnRoute(bool environmental)
        {
            if (chartsRefreshCancellation != null)
            {
                chartsRefreshCancellation.Cancel();
                chartsRefreshCancellation.Dispose();
            }

            chartsRefreshCancellation = new CancellationTokenSource();

            ChartsOnRoute.WorkingHard = true;
            if (UpdateAllChartsTileVM != null)
            {
                UpdateAllChartsTileVM.Busy = true;
            }

            Task.Run(async delegate
            {
                try
                {
                    CancellationToken token = chartsRefreshCancellation.Token;

                    token.ThrowIfCancellationRequested();

                    // With no route loaded, the list is emptied instead of refreshed.
                    if (currentRoute != null)
                    {
                        chartCatalog.Refresh(currentRoute.Waypoints, environmental, token);

                        token.ThrowIfCancellationRequested();

                        ChartsOnRoute.List = chartCatalog.Entries;

                        token.ThrowIfCancellationRequested();

                        UpdateAllChartsTileVM?.RefreshStatus(chartCatalog.Report);
                    }
                    else
                    {
                        ChartsOnRoute.List = new List<OBBEBEX.Charts.InstalledChartEntry>();
                    }

                    ChartsOnRoute.WorkingHard = false;

                    if (UpdateAllChartsTileVM != null)
                    {
                        UpdateAllChartsTileVM.Busy = false;
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    CrashLogger.LogWarning(ResourceStrings.GetString(470565), e);
                }
            });
        }

        /// <summary>
        /// Launches the viewer with the permit for the catalogue number, or null when the licence
        /// has no permits. A non-zero exit code is shown as an error built from that code and
        /// logged with the viewer's details and the catalogue number.
        /// </summary>
        internal void OpenPublication(string catalogueNumber)
        {
            ErrorMessage = string.Empty;
            var result = ViewerLauncher.LaunchViewer(licenseManager.AENPFolders,
                licenseManager.CurrentLicence.AENPPermits?.GetPermit(catalogueNumber), catalogueNumber);

            if (result.ExitCode != 0)
            {
                string detail =
                    string.Format(ResourceStrings.GetString(17704), result.Details, result.ExitCode, catalogueNumber);
                var report = new ErrorReport
                {
                    Message = string.Format(ResourceStrings.GetString(17785), result.ExitCode),
                    Detail = detail,
                    Origin = ResourceStrings.GetString(27172)
                };

                ErrorMessage = report.Message;
                CrashLogger.WriteToFile(report);
            }
        }

        /// <summary>
        /// Rebuilds both plans from currentRoute, routeInfo and the selected template, then
        /// announces the plan-related properties. It does nothing without a route, so callers that
        /// clear the route keep the old plans.
        /// </summary>
        private void RebuildRoutePlans()
        {
            if (currentRoute == null)
            {
                return;
            }

            fullRoutePlan = new RouteViewModel2(currentRoute, routeInfo, false, messenger, licenseManager,
                TemplateManager.SelectedTemplate);

            condensedRoutePlan = new RouteViewModel2(currentRoute, routeInfo, true, messenger, licenseManager,
                TemplateManager.SelectedTemplate);

            OnPropertyChanged(ResourceStrings.GetString(27203));
            OnPropertyChanged(ResourceStrings.GetString(5689));
            OnPropertyChanged(ResourceStrings.GetString(27222));
        }

        /// <summary>
        /// Drops the current route and hides the plan. started tells whether this begins building a
        /// new auto-route. Plans, charts and other views are left as they are; LoadRoute's
        /// empty-XML path does the fuller reset.
        /// </summary>
        internal void ClearRoute(bool started)
        {
            StartedRoute = started;
            ShowPlan = false;
            currentRoute = null;
            OnPropertyChanged(ResourceStrings.GetString(26689));
            OnPropertyChanged(ResourceStrings.GetString(26704));
        }

        /// <summary>
        /// Builds routeInfo from the XML unless the licence is out of date, in which case routeData
        /// and routeInfo are cleared. A missing licence yields the enum default, which passes
        /// unless that default is OutOfDate. The plans are then rebuilt, the stored selection is
        /// reapplied, and zone totals are parsed only for environmental licences; otherwise they
        /// reset to zero and an empty list.
        /// </summary>
        public void LoadRouteData(string routeXml)
        {
            try
            {
                OBBEBEX.Enums.Expiry? expiry = licenseManager?.CurrentLicence?.LicenceExpiry;

                if (expiry.GetValueOrDefault() != OBBEBEX.Enums.Expiry.OutOfDate)
                {
                    routeData = routeXml;

                    routeInfo = new RouteInfo(routeXml,
                        layerFilter, licenseManager?.CurrentLicence?.Environmental ?? false);
                }
                else
                {
                    routeData = null;

                    routeInfo = null;
                }

                RebuildRoutePlans();

                ApplySelectedWaypoints(selectedWaypointIds);

                Length2 totalDistance = Length2.Zero;
                TimeSpan totalTime = TimeSpan.Zero;

                if (licenseManager?.CurrentLicence?.Environmental ?? false)
                {
                    ZoneSummaries = ZoneCrossing.ParseZoneCrossings(routeXml, out totalDistance, out totalTime);
                }
                else
                {
                    ZoneSummaries = new List<ZoneCrossing>();
                }

                TotalZoneDistance = totalDistance;
                TotalZoneTime = totalTime;
            }
            catch (Exception e)
            {
                ErrorMessage = ResourceStrings.GetString(26725);
                CrashLogger.WriteToFile(
                    ErrorReport.FromException(ResourceStrings.GetString(26776), e));
            }
        }

        /// <summary>
        /// Stores the Id list even when no plan is shown, so LoadRouteData can reapply it later.
        /// Only the plan chosen by FullWaypointView is marked. Example: "3,,7" splits to 3 and 7,
        /// so only rows with those Ids are selected. A non-numeric entry makes int.Parse throw,
        /// which shows the selection error.
        /// </summary>
        public void ApplySelectedWaypoints(string waypointIds)
        {
            try
            {
                selectedWaypointIds = waypointIds;

                if (HasPlan)
                {
                    if (RoutePlan != null)
                    {
                        var ids = waypointIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(delegate(string id) { return int.Parse(id); });

                        foreach (var waypoint in RoutePlan?.Items.OfType<EtaRowViewModel>())
                        {
                            waypoint.Selected = ids.Contains(waypoint.Id);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorMessage = ResourceStrings.GetString(27239);
                CrashLogger.WriteToFile(
                    ErrorReport.FromException(ResourceStrings.GetString(26776), e));
            }
        }

        /// <summary>
        /// Runs only with a loaded plan. It asks for a file name (dots in the route name become
        /// underscores) and builds the report from the full plan, the charts and, while the areas
        /// feature is available, the areas on the route. It then saves the report and opens it
        /// through the shell. A cancelled dialog does nothing.
        /// </summary>
        public void ExportRouteReport()
        {
            ErrorMessage = string.Empty;

            try
            {
                if (HasPlan)
                {
                    var dialog = new Microsoft.Win32.SaveFileDialog
                    {
                        DefaultExt = ResourceStrings.GetString(27314),
                        AddExtension = true,
                        Filter = ResourceStrings.GetString(27321),
                        FileName = RouteName.Replace('.', '_')
                    };

                    if (dialog.ShowDialog().Value)
                    {
                        var commentDocument = new Telerik.Windows.Documents.FormatProviders.Xaml.XamlFormatProvider().Import(routeComment);
                        RouteViewModel3 context = CreateTemplateContext(TemplateManager.SelectedTemplate);

                        ChartReportBuilder report;
                        if (prirorioAvailable)
                        {
                            report = new ChartReportBuilder(fullRoutePlan, licenseManager, context, TemplateManager.SelectedTemplate, ChartsOnRoute.List, PRIRORIOAreas.AreasOnRoute);
                        }
                        else
                        {
                            report = new ChartReportBuilder(fullRoutePlan, licenseManager, context, TemplateManager.SelectedTemplate, ChartsOnRoute.List, null);
                        }

                        report.Save(dialog.FileName);
                        Process.Start(new ProcessStartInfo(dialog.FileName) { UseShellExecute = true });
                    }
                }
            }
            catch (IOException e)
            {
                // An I/O failure whose formatted HResult matches one resource value gets an extra
                // explanation appended to the system message. Other I/O failures get the generic
                // export error.
                if (e.HResult.ToString(ResourceStrings.GetString(27342)) == ResourceStrings.GetString(27345))
                {
                    ErrorMessage = e.Message + ResourceStrings.GetString(27362);
                }
                else
                {
                    ErrorMessage = ResourceStrings.GetString(27437);
                }

                CrashLogger.WriteToFile(
                    ErrorReport.FromException(ResourceStrings.GetString(26776), e));
            }
            catch (Exception e)
            {
                ErrorMessage = ResourceStrings.GetString(27437);
                CrashLogger.WriteToFile(
                    ErrorReport.FromException(ResourceStrings.GetString(26776), e));
            }
        }

        /// <summary>
        /// Dereferences template.Data, so the template must not be null.
        /// </summary>
        private RouteViewModel3 CreateTemplateContext(DocumentSource template)
        {
            return new RouteViewModel3(licenseManager, template.Data, CurrentRoute,
                routeInfo);
        }

        public Route5 CurrentRoute
        {
            get { return currentRoute; }
        }

        public List<EtaRowViewModel> Waypoints
        {
            get { return waypoints; }
            set
            {
                waypoints = value;
                OnPropertyChanged(ResourceStrings.GetString(4596));
            }
        }

        public OBBEBEX.Planning.FilterVM FilterVM
        {
            get { return filterVM; }
            set { filterVM = value; }
        }

        public RouteRepository RoutingManager
        {
            get { return routingManager; }
        }

        /// <summary>
        /// Voyage switching is recomputed only when the flag actually changes.
        /// </summary>
        public bool BusyAutoRouting
        {
            get { return busyAutoRouting; }
            set
            {
                if (SetProperty(ref busyAutoRouting, value, ResourceStrings.GetString(27508)))
                {
                    UpdateCanSwitchRoutes();
                }
            }
        }

        /// <summary>
        /// Built once on first read from the distance tables, under a busy cursor, and then cached
        /// for the life of the view model.
        /// </summary>
        public List<PortInComboVM> Ports
        {
            get
            {
                if (ports == null)
                {
                    var stopwatch = new Stopwatch();
                    stopwatch.Start();

                    using (new BusyCursor())
                    {
                        ports = RoutingManager.DistanceTables.Select(delegate(Port2 port)
                        {
                            return new PortInComboVM(port);
                        }).ToList();
                    }

                    stopwatch.Stop();
                }

                return ports;
            }
        }

        public PortInComboVM SelectedPort
        {
            get { return selectedPort; }
            set
            {
                // Only a real change re-evaluates the add-port command, whose predicate reads
                // SelectedPort.
                if (SetProperty(ref selectedPort, value, ResourceStrings.GetString(27539)))
                {
                    AddPortFromComboCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public ObservableCollection<PortEntry> AutoRouteStops
        {
            get { return autoRouteStops; }
            set { SetProperty(ref autoRouteStops, value, ResourceStrings.GetString(27564)); }
        }

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged(ResourceStrings.GetString(27593));
            }
        }

        internal string RouteName
        {
            get { return routeName; }
            set
            {
                routeName = value;
                OnPropertyChanged(ResourceStrings.GetString(22417));
            }
        }

        /// <summary>
        /// Reports true only while the plan is also shown, which is why ShowPlan's setter raises
        /// this property's key as well.
        /// </summary>
        public bool HasChecklist
        {
            get { return hasChecklist && ShowPlan; }
            set { SetProperty(ref hasChecklist, value, ResourceStrings.GetString(27604)); }
        }

        public ChartCollectionViewModel CheckListCustomFieldsVM
        {
            get { return checkListCustomFieldsVM; }
            set { SetProperty(ref checkListCustomFieldsVM, value, ResourceStrings.GetString(27629)); }
        }

        public ChartCollectionViewModel RouteCustomFieldsVM
        {
            get { return routeCustomFieldsVM; }
            set { SetProperty(ref routeCustomFieldsVM, value, ResourceStrings.GetString(27676)); }
        }

        public DraftPlanViewModel PlannedDraftAndTrimVM
        {
            get { return plannedDraftAndTrimVM; }
            set { SetProperty(ref plannedDraftAndTrimVM, value, ResourceStrings.GetString(27715)); }
        }

        public bool CanRefreshRouteTemplate
        {
            get { return canRefreshRouteTemplate; }
            set { SetProperty(ref canRefreshRouteTemplate, value, ResourceStrings.GetString(27758)); }
        }

        /// <summary>
        /// True for a loaded route with a non-zero Id. A null route and an Id of 0 both give false.
        /// </summary>
        public bool HasPlan
        {
            get { return (currentRoute?.Id).GetValueOrDefault(0) != 0; }
        }

        public EtaRowViewModel SelectedWaypoint
        {
            get { return selectedWaypoint; }
            set
            {
                selectedWaypoint = value;
                OnPropertyChanged(ResourceStrings.GetString(27805));
            }
        }

        /// <summary>
        /// Holds XAML, not markdown. The second notification key is the one IsRouteCommentEmpty
        /// raises, because that property's result depends on the comment.
        /// </summary>
        public string RouteComment
        {
            get { return routeComment; }
            set
            {
                if (routeComment != value)
                {
                    routeComment = value;
                    OnPropertyChanged(ResourceStrings.GetString(27838));
                    OnPropertyChanged(ResourceStrings.GetString(27863));
                }
            }
        }

        public ICommand EditRouteComment
        {
            get { return editRouteComment; }
            set { editRouteComment = value; }
        }

        public ICommand SaveRouteComment
        {
            get { return saveRouteComment; }
            set { saveRouteComment = value; }
        }

        public ICommand ResetRouteComment
        {
            get { return resetRouteComment; }
            set { resetRouteComment = value; }
        }

        public RelayCommand2 AddPortFromComboCommand
        {
            get { return addPortFromComboCommand; }
            set { addPortFromComboCommand = value; }
        }

        public RelayCommand2 GenerateAutoRouteCommand
        {
            get { return generateAutoRouteCommand; }
            set { generateAutoRouteCommand = value; }
        }

        public bool CanAutoRoute
        {
            get { return canAutoRoute; }
            set
            {
                if (canAutoRoute != value)
                {
                    canAutoRoute = value;
                    OnPropertyChanged(ResourceStrings.GetString(27902));
                }
            }
        }

        public bool PassagePlanningLicensed
        {
            get { return passagePlanningLicensed; }
            set { SetProperty(ref passagePlanningLicensed, value, ResourceStrings.GetString(27927)); }
        }

        public string PassagePlanningTooltip
        {
            get { return passagePlanningTooltip; }
            set { SetProperty(ref passagePlanningTooltip, value, ResourceStrings.GetString(27974)); }
        }

        /// <summary>
        /// Reports empty only for a route with no comment that is not being edited. That is why
        /// IsRouteCommentEditable's setter also raises this key.
        /// </summary>
        public bool IsRouteCommentEmpty
        {
            get { return isRouteCommentEmpty && !isRouteCommentEditable; }
            set
            {
                if (isRouteCommentEmpty != value)
                {
                    isRouteCommentEmpty = value;
                    OnPropertyChanged(ResourceStrings.GetString(27863));
                }
            }
        }

        public bool IsRouteCommentEditable
        {
            get { return isRouteCommentEditable; }
            set
            {
                if (isRouteCommentEditable != value)
                {
                    isRouteCommentEditable = value;
                    OnPropertyChanged(ResourceStrings.GetString(28019));
                    OnPropertyChanged(ResourceStrings.GetString(27863));
                }
            }
        }

        public Length2 RouteLength
        {
            get { return routeLength; }
            set
            {
                routeLength = value;
                OnPropertyChanged(ResourceStrings.GetString(28064));
                OnPropertyChanged(ResourceStrings.GetString(28087));
                OnPropertyChanged(ResourceStrings.GetString(28120));
            }
        }

        /// <summary>
        /// Requires a value strictly above zero; a length with no value is invalid.
        /// </summary>
        public bool RouteLengthValid
        {
            get
            {
                if (RouteLength.HasValue)
                {
                    return RouteLength.Value > 0d;
                }

                return false;
            }
        }

        public TimeSpan RouteDuration
        {
            get { return routeDuration; }
            set
            {
                routeDuration = value;
                OnPropertyChanged(ResourceStrings.GetString(28171));
                OnPropertyChanged(ResourceStrings.GetString(28198));
                OnPropertyChanged(ResourceStrings.GetString(28120));
            }
        }

        /// <summary>
        /// Requires a positive duration and a plan without errors. A missing plan counts as having
        /// errors, so the result is false.
        /// </summary>
        public bool RouteDurationValid
        {
            get
            {
                if (RouteDuration > TimeSpan.Zero)
                {
                    bool? hasErrors = RoutePlan?.HasErrors;
                    return !hasErrors.GetValueOrDefault(true);
                }

                return false;
            }
        }

        public string CombinedRouteInfoAsString
        {
            get { return ZoneFormatter.DescribeCrossing(RouteLength, RouteDuration, SelectedDistanceUnit); }
        }

        public bool StartedRoute
        {
            get { return startedRoute; }
            set
            {
                startedRoute = value;
                OnPropertyChanged(ResourceStrings.GetString(28235));
                OnPropertyChanged(ResourceStrings.GetString(26656));
            }
        }

        public bool FullWaypointView
        {
            get { return fullWaypointView; }
            set
            {
                fullWaypointView = value;
                OnPropertyChanged(ResourceStrings.GetString(28260));
                OnPropertyChanged(ResourceStrings.GetString(27203));
            }
        }

        /// <summary>
        /// Any text that IsEmptyText does not treat as empty also notifies the host through the
        /// messenger. The null-conditional call skips this when no messenger is set.
        /// </summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                errorMessage = value;
                OnPropertyChanged(ResourceStrings.GetString(9703));
                OnPropertyChanged(ResourceStrings.GetString(8448));

                if (!StringExtensions.IsEmptyText(errorMessage))
                {
                    messenger?.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(28293)));
                }
            }
        }

        /// <summary>
        /// Whitespace-only messages count as no error.
        /// </summary>
        public bool HasError
        {
            get { return !string.IsNullOrWhiteSpace(ErrorMessage); }
        }

        public bool ShowPlan
        {
            get { return showPlan; }
            set
            {
                showPlan = value;
                OnPropertyChanged(ResourceStrings.GetString(28326));
                OnPropertyChanged(ResourceStrings.GetString(27604));
            }
        }

        public bool AutoRoute
        {
            get { return autoRoute; }
            set
            {
                autoRoute = value;
                OnPropertyChanged(ResourceStrings.GetString(28343));
                OnPropertyChanged(ResourceStrings.GetString(26656));
            }
        }

        public DateTime DistanceTablesDate
        {
            get { return distanceTablesDate; }
            set
            {
                distanceTablesDate = value;
                OnPropertyChanged(ResourceStrings.GetString(28362));
                OnPropertyChanged(ResourceStrings.GetString(28399));
            }
        }

        /// <summary>
        /// Formats DistanceTablesDate with a resource pattern in the current culture.
        /// </summary>
        public string AToBDisclaimer
        {
            get
            {
                string format = ResourceStrings.GetString(28428);
                DateTime date = DistanceTablesDate;
                return string.Format(format, date.ToString(ResourceStrings.GetString(28834), CultureInfo.CurrentCulture));
            }
        }

        /// <summary>
        /// A change re-announces the length-dependent texts and pushes the unit into both plans.
        /// Assigning the current value does nothing.
        /// </summary>
        public Length2.LengthUnit SelectedDistanceUnit
        {
            get { return selectedDistanceUnit; }
            set
            {
                if (selectedDistanceUnit != value)
                {
                    selectedDistanceUnit = value;
                    OnPropertyChanged(ResourceStrings.GetString(28837));
                    OnPropertyChanged(ResourceStrings.GetString(28120));
                    OnPropertyChanged(ResourceStrings.GetString(28878));
                    OnPropertyChanged(ResourceStrings.GetString(28927));
                    ApplyDistanceUnit();
                }
            }
        }

        public Length2.LengthUnit SelectedDepthUnit
        {
            get { return selectedDepthUnit; }
            set
            {
                if (selectedDepthUnit != value)
                {
                    selectedDepthUnit = value;
                    OnPropertyChanged(ResourceStrings.GetString(28962));
                    ApplyDepthUnit();
                }
            }
        }

        /// <summary>
        /// Pushes the unit into both plans without raising a notification of its own.
        /// </summary>
        public Angle3.AngleUnit SelectedSpeedUnit
        {
            get { return selectedSpeedUnit; }
            set
            {
                if (selectedSpeedUnit != value)
                {
                    selectedSpeedUnit = value;
                    ApplySpeedUnit();
                }
            }
        }

        private void ApplyDistanceUnit()
        {
            condensedRoutePlan?.SetDistanceUnits(selectedDistanceUnit);
            fullRoutePlan?.SetDistanceUnits(selectedDistanceUnit);
        }

        private void ApplySpeedUnit()
        {
            condensedRoutePlan?.SetSpeedUnits(selectedSpeedUnit);
            fullRoutePlan?.SetSpeedUnits(selectedSpeedUnit);
        }

        private void ApplyDepthUnit()
        {
            condensedRoutePlan?.SetDepthUnits(selectedDepthUnit);
            fullRoutePlan?.SetDepthUnits(selectedDepthUnit);
        }

        public RoutingViewModel RouteOptions
        {
            get { return routeOptions; }
            set
            {
                routeOptions = value;
                OnPropertyChanged(ResourceStrings.GetString(28997));
            }
        }

        public Length2 TotalZoneDistance
        {
            get { return totalZoneDistance; }
            set
            {
                totalZoneDistance = value;
                OnPropertyChanged(ResourceStrings.GetString(28878));
                OnPropertyChanged(ResourceStrings.GetString(29022));
            }
        }

        public TimeSpan TotalZoneTime
        {
            get { return totalZoneTime; }
            set
            {
                totalZoneTime = value;
                OnPropertyChanged(ResourceStrings.GetString(28878));
            }
        }

        /// <summary>
        /// With zero zone distance a fixed resource text is shown. Otherwise a synthetic total
        /// crossing is described in the selected unit.
        /// </summary>
        public string ZoneDistanceExpanderText
        {
            get
            {
                if (TotalZoneDistance.Equals(Length2.Zero))
                {
                    return ResourceStrings.GetString(29077);
                }

                var total = new ZoneCrossing(ResourceStrings.GetString(29108), TotalZoneDistance, TotalZoneTime);
                return total.DescribeCrossing(SelectedDistanceUnit);
            }
        }

        public bool ZoneDistanceExpanderVisible
        {
            get { return licenseManager?.CurrentLicence?.Environmental ?? false; }
        }

        public bool ZoneDistanceExpanderEnabled
        {
            get { return !TotalZoneDistance.Equals(Length2.Zero); }
        }

        public List<ZoneCrossing> ZoneSummaries
        {
            get { return zoneSummaries; }
            set
            {
                zoneSummaries = value;
                OnPropertyChanged(ResourceStrings.GetString(28927));
            }
        }

        /// <summary>
        /// Null until LoadRouteData has set ZoneSummaries. Each crossing is described in the
        /// current distance unit at read time.
        /// </summary>
        public List<string> ZoneDistanceItems
        {
            get
            {
                if (zoneSummaries == null)
                {
                    return null;
                }

                return zoneSummaries.Select(DescribeZone).ToList();
            }
        }

        private RouteOptimizer WeatherRoutingLink
        {
            get { return weatherRoutingLink; }
            set { weatherRoutingLink = value; }
        }

        public bool ShowOptimizeTab
        {
            get { return showOptimizeTab; }
            set { SetProperty(ref showOptimizeTab, value, ResourceStrings.GetString(29127)); }
        }

        public string ProposedRouteOptimizationNotes
        {
            get { return proposedRouteOptimizationNotes; }
            set { SetProperty(ref proposedRouteOptimizationNotes, value, ResourceStrings.GetString(29158)); }
        }

        public bool BusyoptimizingRoute
        {
            get { return busyOptimizingRoute; }
            set
            {
                // Only a real change re-evaluates cancellation and voyage switching.
                if (SetProperty(ref busyOptimizingRoute, value, ResourceStrings.GetString(29219)))
                {
                    CancelOptimizeCommand.RaiseCanExecuteChanged();
                    UpdateCanSwitchRoutes();
                }
            }
        }

        /// <summary>
        /// While auto-routing or optimising, no voyage route can be switched to; otherwise every
        /// route except the one currently shown can.
        /// </summary>
        private void UpdateCanSwitchRoutes()
        {
            bool canSwitch = !BusyAutoRouting && !BusyoptimizingRoute;

            foreach (var route in VoyageRoutes)
            {
                if (canSwitch)
                {
                    route.CanSwitch = !route.IsCurrentView;
                }
                else
                {
                    route.CanSwitch = false;
                }
            }
        }

        public string OptimizationResultText
        {
            get { return optimizationResultText; }
            set { SetProperty(ref optimizationResultText, value, ResourceStrings.GetString(29258)); }
        }

        public int OptimizationCurrentProgress
        {
            get { return optimizationCurrentProgress; }
            set { SetProperty(ref optimizationCurrentProgress, value, ResourceStrings.GetString(29303)); }
        }

        public bool OptimizationProgressIndeterminate
        {
            get { return optimizationProgressIndeterminate; }
            set { SetProperty(ref optimizationProgressIndeterminate, value, ResourceStrings.GetString(29358)); }
        }

        private void OptimizeRoute()
        {
            RunOptimization(true);
        }

        private void OptimizeRouteSchedule()
        {
            RunOptimization(false);
        }

        /// <summary>
        /// Holds a busy scope for the optimiser component for the whole run; CanOptimizeRoute,
        /// CanOptimizeSchedule and CanDownloadWeather check IsBusy for that kind. With
        /// EnsureWeatherUpdated, weather is downloaded first and the outcome reported, but
        /// optimisation proceeds either way. A returned route is published to the host. Any
        /// failure, cancellation included, ends in the result text, and the finally clears the busy
        /// state.
        /// </summary>
        private async void RunOptimization(bool useFullOptimization)
        {
            try
            {
                using (new BusyScope(BusynessSharer, ComponentKind.Option2,
                    ResourceStrings.GetString(457264) + currentRoute.Name, this))
                {
                    optimizeCancellation = new CancellationTokenSource();
                    OptimizationResultText = string.Empty;
                    OptimizationCurrentProgress = 0;
                    BusyoptimizingRoute = true;
                    CancelOptimizeCommand.RaiseCanExecuteChanged();
                    OptimizeRouteCommand.RaiseCanExecuteChanged();
                    OptimizeRouteScheduleCommand.RaiseCanExecuteChanged();

                    if (EnsureWeatherUpdated)
                    {
                        OptimizationResultText = ResourceStrings.GetString(457287);
                        var plan = DownloadPlan.FromRoute(currentRoute);

                        if (await StartWeatherDownload(plan))
                        {
                            OptimizationResultText = ResourceStrings.GetString(457414);
                        }
                        else
                        {
                            OptimizationResultText = ResourceStrings.GetString(457479);
                        }
                    }

                    // 0 is passed as the start waypoint Id when none is selected.
                    int fromWaypointId = SelectedWaypointToOptimizeFrom != null ? SelectedWaypointToOptimizeFrom.Id : 0;
                    var request = new OptimizationRequest(useFullOptimization ? Direction3.Route : Direction3.Schedule,
                        currentRoute, fromWaypointId, ExcludeShallowLegs, optimizeCancellation.Token);

                    Route5 optimizedRoute = await WeatherRoutingLink.OptimizeAsync(request);

                    if (optimizedRoute != null)
                    {
                        PublishRoute(optimizedRoute);
                    }
                }
            }
            catch (Exception e)
            {
                CrashLogger.LogWarning(ResourceStrings.GetString(457564), e);
                OptimizationResultText = ResourceStrings.GetString(153495) + e.Message;
            }
            finally
            {
                OptimizationProgressIndeterminate = false;
                BusyoptimizingRoute = false;
                OptimizeRouteCommand.RaiseCanExecuteChanged();
                OptimizeRouteScheduleCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Serialises the route and sends it under the update message key. PublishRoute does the
        /// same under its own key.
        /// </summary>
        internal void SendRouteUpdate(Route5 route)
        {
            XElement element = RouteXmlWriter2.ToXml(route);
            messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(29425), element));
        }

        internal void PublishRoute(Route5 route)
        {
            XElement element = RouteXmlWriter2.ToXml(route);
            messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(22128), element));
        }

        /// <summary>
        /// Wraps all leg routes under one element carrying the description text as an attribute.
        /// The element and the message use the same resource name.
        /// </summary>
        internal void SendExportText(List<Route5> routes, string text)
        {
            var element = new XElement(ResourceStrings.GetString(29470),
                new XAttribute(ResourceStrings.GetString(164), text),
                routes.Select(delegate(Route5 route) { return RouteXmlWriter2.ToXml(route); }));

            messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(29470), element));
        }

        /// <summary>
        /// A count switches the bar to determinate at that value, and a missing count makes it
        /// indeterminate. The step name replaces the result text either way.
        /// </summary>
        private void OnOptimizeProgress(object sender, SeriesKey progress)
        {
            if (progress.Count.HasValue)
            {
                OptimizationCurrentProgress = progress.Count.Value;
                OptimizationProgressIndeterminate = false;
            }
            else
            {
                OptimizationProgressIndeterminate = true;
            }

            OptimizationResultText = progress.Name;
        }

        /// <summary>
        /// Schedule optimisation needs CanOptimize from the optimiser, while full route
        /// optimisation below needs CanFullOptimize. Both are refused while the optimiser component
        /// is busy or no route is loaded.
        /// </summary>
        private bool CanOptimizeSchedule()
        {
            if (BusynessSharer.IsBusy(ComponentKind.Option2))
            {
                return false;
            }

            return !BusyoptimizingRoute && currentRoute != null && WeatherRoutingLink.CanOptimize;
        }

        private bool CanOptimizeRoute()
        {
            if (BusynessSharer.IsBusy(ComponentKind.Option2))
            {
                return false;
            }

            return !BusyoptimizingRoute && currentRoute != null && WeatherRoutingLink.CanFullOptimize;
        }

        /// <summary>
        /// Does nothing outside a run. Otherwise it cancels the token given to the optimisation
        /// request and disables itself.
        /// </summary>
        private void CancelOptimize()
        {
            if (BusyoptimizingRoute)
            {
                optimizeCancellation.Cancel();
                CancelOptimizeCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Allows one cancel per run: once cancellation is requested, the command stays disabled
        /// until a new run replaces the source.
        /// </summary>
        private bool CanCancelOptimize()
        {
            return !optimizeCancellation.IsCancellationRequested && BusyoptimizingRoute;
        }

        /// <summary>
        /// Only busy changes for the optimiser component affect these three commands.
        /// </summary>
        private void OnBusyChanged(object sender, ComponentKind kind, bool busy)
        {
            if (kind == ComponentKind.Option2)
            {
                OptimizeRouteCommand.RaiseCanExecuteChanged();
                OptimizeRouteScheduleCommand.RaiseCanExecuteChanged();
                DownloadWeatherCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Requires weather to be available under the licence and the optimiser component to be
        /// idle.
        /// </summary>
        private bool CanDownloadWeather()
        {
            if (!licenseManager.CurrentLicence.IsWeatherAvailable)
            {
                return false;
            }

            return !BusynessSharer.IsBusy(ComponentKind.Option2);
        }

        /// <summary>
        /// Downloads weather for the current route outside an optimisation run. Failures are shown
        /// and logged.
        /// </summary>
        private async void DownloadWeather()
        {
            try
            {
                var plan = DownloadPlan.FromRoute(currentRoute);
                await StartWeatherDownload(plan);
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                CrashLogger.WriteToFile(
                    ErrorReport.FromException(ResourceStrings.GetString(26776), e));
            }
        }

        public RelayCommand2 DownloadWeatherCommand
        {
            get { return downloadWeatherCommand; }
            set { downloadWeatherCommand = value; }
        }

        public Func<DownloadPlan, Task<bool>> StartWeatherDownload
        {
            get { return startWeatherDownload; }
        }

        public RelayCommand2 OptimizeRouteCommand
        {
            get { return optimizeRouteCommand; }
            set { optimizeRouteCommand = value; }
        }

        public RelayCommand2 OptimizeRouteScheduleCommand
        {
            get { return optimizeRouteScheduleCommand; }
            set { optimizeRouteScheduleCommand = value; }
        }

        public RelayCommand2 CancelOptimizeCommand
        {
            get { return cancelOptimizeCommand; }
            set { cancelOptimizeCommand = value; }
        }

        public List<ArrivalListItem> OptimizeFromWaypoints
        {
            get { return optimizeFromWaypoints; }
            set { SetProperty(ref optimizeFromWaypoints, value, ResourceStrings.GetString(29489)); }
        }

        public ArrivalListItem SelectedWaypointToOptimizeFrom
        {
            get { return selectedWaypointToOptimizeFrom; }
            set { SetProperty(ref selectedWaypointToOptimizeFrom, value, ResourceStrings.GetString(29532)); }
        }

        /// <summary>
        /// Asks the host to switch to another route of the voyage. Failures are only logged.
        /// </summary>
        internal void SendVoyageSwitch(int routeId)
        {
            try
            {
                messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(22462)).AddField(
                    ResourceStrings.GetString(22473), routeId));
            }
            catch (Exception e)
            {
                CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(29593), e));
            }
        }

        /// <summary>
        /// Converts the XAML comment back to markdown and sends it with the route Id. A null
        /// currentRoute or a conversion failure is only logged.
        /// </summary>
        private void SendRouteComment()
        {
            try
            {
                var routeId = currentRoute.Id;
                string markdown = MarkdownConverter.ToMarkdown(new Telerik.Windows.Documents.FormatProviders.Xaml.XamlFormatProvider().Import(routeComment));
                messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(29614)).AddField(
                    ResourceStrings.GetString(22473), routeId).AddField(
                    ResourceStrings.GetString(29653), markdown));
            }
            catch (Exception e)
            {
                CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(29668), e));
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Pane UI properties

        /// <summary>
        /// Either plan may be null before the first route loads.
        /// </summary>
        public RouteViewModel2 RoutePlan
        {
            get { return FullWaypointView ? fullRoutePlan : condensedRoutePlan; }
        }

        #endregion

        #region Catalogue and update all

        /// <summary>
        /// Publications report activity through activityProgress and start with the licensed-only
        /// filter turned off. A licence refresh request reloads them.
        /// </summary>
        private void InitialisePublications()
        {
            aenpPublications = new PublicationsViewModel(licenseManager, BusynessSharer,
                activityProgress);

            aenpPublications.PropertyChanged += OnPublicationsPropertyChanged;
            aenpPublications.EnableLicensedFilter = false;

            licenseManager.RefreshRequested += OnRefreshRequested;
        }

        public bool AENPEnabled
        {
            get { return licenseManager.CurrentLicence.AENP; }
        }

        /// <summary>
        /// Shows the areas tab only while the feature is still available and a plan is loaded.
        /// </summary>
        public bool ShowPrirorioTab
        {
            get
            {
                if (prirorioAvailable)
                {
                    return HasPlan;
                }

                return false;
            }
        }

        /// <summary>
        /// Every read reloads the publication list for the current plan, so each binding read
        /// repeats the catalogue work.
        /// </summary>
        public PublicationsViewModel AENPPublications
        {
            get
            {
                ReloadPublications();

                return aenpPublications;
            }
        }

        /// <summary>
        /// Reading this refreshes the areas for the current route. The first COM failure turns the
        /// areas feature off for this instance, because prirorioAvailable is never set back to true.
        /// </summary>
        public RouteAreasViewModel PRIRORIOAreas
        {
            get
            {
                try
                {
                    UpdateAreasOnRoute();
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    prirorioAvailable = false;
                }

                OnPropertyChanged(ResourceStrings.GetString(26704));
                return prirorioAreas;
            }
        }

        /// <summary>
        /// Skipped until the full plan exists, because the zone names come from it.
        /// </summary>
        private void ReloadPublications()
        {
            if (fullRoutePlan != null)
            {
                var numbers = GetPublicationNumbers();
                aenpPublications.ReloadPublications(numbers);
            }
        }

        private void UpdateAreasOnRoute()
        {
            if (currentRoute != null)
            {
                prirorioAreas?.SetRoute(currentRoute);
            }
        }

        /// <summary>
        /// Returns worldwide, for-sale catalogue entries followed by the zone names in the full
        /// plan. The index is read at once, but the filtering runs only when the result is
        /// enumerated.
        /// </summary>
        private IEnumerable<string> GetPublicationNumbers()
        {
            var index = new PublicationIndex(licenseManager.AENPFolders.CatalogueFile);

            return index.Entries.Where(delegate(PublicationEntry entry)
            {
                if (entry.ForSale)
                {
                    return entry.WorldWide;
                }

                return false;
            }).Select(delegate(PublicationEntry entry)
            {
                return entry.CatalogNumber;
            }).Concat(fullRoutePlan.GetZoneNames());
        }

        /// <summary>
        /// Mirrors the publications view model's Error into this one's Error when that property
        /// changes.
        /// </summary>
        private void OnPublicationsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ResourceStrings.GetString(4699))
            {
                Error = aenpPublications.Error;
            }
        }

        private void OnActivityProgress(object sender, UpdateProgress progress)
        {
            ActivityDescription = progress.ActivityDescription;
        }

        public string Error
        {
            get { return error; }
            set { SetProperty(ref error, value, ResourceStrings.GetString(4699)); }
        }

        public string ActivityDescription
        {
            get { return activityDescription; }
            set { SetProperty(ref activityDescription, value, ResourceStrings.GetString(5355)); }
        }

        #endregion

        public TemplateLibrary TemplateManager
        {
            get { return templateManager; }
            private set { templateManager = value; }
        }

        /// <summary>
        /// Assigns the value and raises the event only on a change under object.Equals. It returns
        /// whether the value changed so callers can chain side effects.
        /// </summary>
        private bool SetProperty<T>(ref T field,
            T value, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, value))
            {
                field = value;

                OnPropertyChanged(propertyName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the stop list with a new empty collection, so bindings see a property change
        /// rather than item removals. When licensed, ClearRoute(true) leaves StartedRoute true
        /// despite the reset above. When not licensed, only the error is shown and false is
        /// returned.
        /// </summary>
        public bool StartNewAutoRoute()
        {
            AutoRouteStops = new ObservableCollection<PortEntry>();

            SelectedPort = null;
            StartedRoute = false;
            Title = ResourceStrings.GetString(29717);

            if (licenseManager.CurrentLicence.AutoRouting)
            {
                GenerateAutoRouteCommand.RaiseCanExecuteChanged();
                ClearRoute(true);

                return true;
            }
            else
            {
                ShowAutoRoutingNotLicensed();
                return false;
            }
        }

        private void ShowAutoRoutingNotLicensed()
        {
            ErrorMessage = ResourceStrings.GetString(29746);
        }

        /// <summary>
        /// A format name that parses to FileFormat is written locally. Any other name goes to the
        /// host as a message with the path and the route Id. This Enum.TryParse overload is
        /// case-sensitive and also accepts numeric strings.
        /// </summary>
        public void ExportRoute(string path, Route5 route, string format)
        {
            ErrorMessage = string.Empty;
            Zalvedor.RouteFormats.FileFormat fileFormat;

            if (Enum.TryParse(format, out fileFormat))
            {
                try
                {
                    RouteFileWriter.Write(route, fileFormat, path);
                }
                catch (Exception e)
                {
                    ErrorMessage = ResourceStrings.GetString(29859) + e.Message + ResourceStrings.GetString(15645);
                    CrashLogger.WriteToFile(
                        ErrorReport.FromException(ResourceStrings.GetString(29908), e));
                }
            }
            else
            {
                messenger.QueueAndNotify(
                    new XmlMessage(ResourceStrings.GetString(29949))
                        .AddField(ResourceStrings.GetString(29972), path).AddField(
                            ResourceStrings.GetString(22473), route.Id));
            }
        }

        public string WeatherSupportSubject
        {
            get { return licenseManager.ApplicationName + ResourceStrings.GetString(29989); }
            set { }
        }

        public string WhiteLabelName
        {
            get { return licenseManager.ApplicationName; }
            set { }
        }

        public bool ShowVentoInformation
        {
            get { return showVentoInformation; }
            set { SetProperty(ref showVentoInformation, value, ResourceStrings.GetString(30022)); }
        }

        /// <summary>
        /// Marks the item as the current view when its Id matches the loaded route.
        /// </summary>
        private ViewSwitchItem CreateVoyageRouteItem(OtherRoute route)
        {
            return new ViewSwitchItem(route, currentRoute.Id == route.Id, OnVoyageRouteAction);
        }

        /// <summary>
        /// Removing the start position re-evaluates the generate command, since the stop count
        /// changed.
        /// </summary>
        private void RemoveStartPosition(PortEntry stop)
        {
            AutoRouteStops.Remove(stop);
            GenerateAutoRouteCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Removing a port can change both the last name and the count, so both commands
        /// re-evaluate.
        /// </summary>
        private void RemovePortStop(PortEntry stop)
        {
            AutoRouteStops.Remove(stop);
            AddPortFromComboCommand.RaiseCanExecuteChanged();
            GenerateAutoRouteCommand.RaiseCanExecuteChanged();
        }

        private string DescribeZone(ZoneCrossing zone)
        {
            return zone.DescribeCrossing(SelectedDistanceUnit);
        }

        private void OnRefreshRequested()
        {
            ReloadPublications();
        }

        /// <summary>
        /// Two waypoints are equal when their legs' great-circle flags match and their longitudes
        /// and latitudes are exactly equal. A missing leg reads as null and matches only another
        /// missing leg. GetHashCode uses the same three inputs, so equal waypoints hash alike.
        /// </summary>
        private class WaypointEqualityComparer : IEqualityComparer<Waypoint4>
        {
            public bool Equals(Waypoint4 x, Waypoint4 y)
            {
                bool? firstGreatCircle = x.Leg?.GreatCircle;
                bool? secondGreatCircle = y.Leg?.GreatCircle;

                if (firstGreatCircle == secondGreatCircle)
                {
                    if (x.Lon == y.Lon)
                    {
                        return x.Lat == y.Lat;
                    }
                }

                return false;
            }

            public int GetHashCode(Waypoint4 wp)
            {
                // Example: a waypoint without a leg hashes to the latitude hash times 13 plus the
                // longitude hash times 7, with 0 added for the leg.
                int hash = wp.Lat.GetHashCode() * 13 + wp.Lon.GetHashCode() * 7;
                int legHash = wp.Leg == null ? 0 : wp.Leg.GreatCircle.GetHashCode() * 17;
                return hash + legHash;
            }
        }
    }
}
