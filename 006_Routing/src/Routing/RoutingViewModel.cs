/*
 * Holds a route's options in two lists, open and closed, and lets the user flip an option between
 * them. The lists come either from the XML in a route's properties or from Harbour lists passed to
 * LoadRoutes. Toggling an option or changing the anti-piracy flag turns both lists into fresh
 * Harbour entries and asks the repository to build a new route. The new route is then published as
 * XML through the messenger, and the lists are reloaded from the same harbours. Start and end
 * waypoint, route id and start location are set only by the route constructor and are reused on
 * every rebuild.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Routing
{
    internal class RoutingViewModel : INotifyPropertyChanged
    {
        private Route5 _routeDefinition;
        private string _startWaypoint;
        private string _endWaypoint;
        private int _routeId;
        /// <summary>
        /// Coordinates of the route's first waypoint, used in place of the start name when that
        /// name is not a code in the catalog's stops.
        /// </summary>
        private Coordinate3 _location;
        private IEnumerable<RouteViewModel> _openOptions;
        private IEnumerable<RouteViewModel> _closedOptions;
        private bool _antiPiracyRouting;
        private RouteRepository _sqliteRepo;
        private WindowMessenger _messenger;
        private bool _showAntiPiracy;

        /// <summary>
        /// Shared by all instances; supplies stop codes for IsKnownPort and routing-point names for
        /// ParseRouteCode.
        /// </summary>
        private static InstrumentCatalog _catalog = new InstrumentCatalog();

        #region Constructor

        /// <summary>
        /// Designer-only constructor that fills three sample options per list, with _messenger
        /// still null. Outside design mode it throws.
        /// </summary>
        public RoutingViewModel()
        {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                _openOptions = new List<RouteViewModel>()
                {
                    new RouteViewModel(ResourceStrings.GetString(22142), true, "", (ICommand)null, Coordinate3.Invalid(), _messenger),
                    new RouteViewModel(ResourceStrings.GetString(22155), true, "", (ICommand)null, Coordinate3.Invalid(), _messenger),
                    new RouteViewModel(ResourceStrings.GetString(22168), true, "", (ICommand)null, Coordinate3.Invalid(), _messenger)
                };
                _closedOptions = new List<RouteViewModel>()
                {
                    new RouteViewModel(ResourceStrings.GetString(22181), false, "", (ICommand)null, Coordinate3.Invalid(), _messenger),
                    new RouteViewModel(ResourceStrings.GetString(22194), false, "", (ICommand)null, Coordinate3.Invalid(), _messenger),
                    new RouteViewModel(ResourceStrings.GetString(22207), false, "", (ICommand)null, Coordinate3.Invalid(), _messenger)
                };
                return;
            }
            throw new NotImplementedException(ResourceStrings.GetString(22220));
        }

        /// <summary>
        /// Starts with empty lists and the configured anti-piracy flag; route fields keep their
        /// defaults, and LoadRoutes fills the lists later.
        /// </summary>
        public RoutingViewModel(RouteRepository repository, WindowMessenger messenger)
        {
            _sqliteRepo = repository;
            _closedOptions = new List<RouteViewModel>();
            _openOptions = new List<RouteViewModel>();
            _antiPiracyRouting = GetAntiPiracySetting();
            _messenger = messenger;
        }

        public RoutingViewModel(RouteRepository repository, Route5 route, List<EtaRowViewModel> etaRows, WindowMessenger messenger)
        {
            _messenger = messenger;
            _sqliteRepo = repository;
            // If the route has no such property, a fallback XML string from the resource table is
            // parsed instead; malformed XML makes XElement.Parse throw.
            var phs = route.Properties.GetString(ResourceStrings.GetString(22279));
            if (string.IsNullOrEmpty(phs))
            {
                phs = ResourceStrings.GetString(22302);
            }
            var parsefrom = XElement.Parse(phs);
            _routeDefinition = route;
            // First and Last throw on a route with no waypoints.
            _startWaypoint = route.Waypoints.First().Name;
            _endWaypoint = route.Waypoints.Last().Name;
            _routeId = route.Id;
            _location = ToLocation(route.Waypoints.First());
            var options = parsefrom.XPathSelectElements(ResourceStrings.GetString(22333));
            _openOptions = options.Select(x => ParseOption(x, true)).ToList();

            var antipiracyElement = parsefrom.Element(ResourceStrings.GetString(22279))?.Element(ResourceStrings.GetString(22350));
            ShowAntiPiracy = antipiracyElement != null;
            // An anti-piracy element in the XML both shows the toggle and supplies the flag
            // through XElement's bool conversion; without it the toggle stays hidden and the
            // configured setting is used.
            _antiPiracyRouting = antipiracyElement == null ? GetAntiPiracySetting() : (bool)antipiracyElement;

            // Each open option takes the Id of the first ETA row that is not farther than
            // Length2.FromNullable(10d) from the option's location. Options with no such row keep
            // their WaypointId unchanged.
            foreach (var option in _openOptions)
            {
                var waypoint = etaRows.FirstOrDefault(x => !Coordinate3.FromAngles(x.Lat, x.Lon, Severity2.None)
                    .IsFartherThan(option.WaypointLocation, Length2.FromNullable(10d)));
                if (waypoint != null)
                {
                    option.WaypointId = waypoint.Id;
                }
            }

            // Closed options are parsed after the matching loop, so only open options get a
            // WaypointId.
            var closedElements = parsefrom.XPathSelectElements(ResourceStrings.GetString(22371));
            _closedOptions = closedElements.Select(x => ParseOption(x, false)).ToList();
        }

        /// <summary>
        /// Each harbour goes to the list matching its Open flag, with a new RelayCommand bound to
        /// ToggleRoute. The queries are stored unevaluated, so every enumeration (getter, Any,
        /// Count) runs Where and Select again and builds new RouteViewModel objects.
        /// </summary>
        public void LoadRoutes(IEnumerable<Harbour> harbours)
        {
            OpenRoutingOptions = harbours
                .Where(x => x.Open)
                .Select(x => new RouteViewModel(x, new RelayCommand(ToggleRoute), _messenger));
            ClosedRoutingOptions = harbours
                .Where(x => !x.Open)
                .Select(x => new RouteViewModel(x, new RelayCommand(ToggleRoute), _messenger));
        }

        /// <summary>
        /// Label and code attributes are required: a missing one makes .Value throw. Latitude and
        /// longitude count only as a pair; if either is absent the location stays Invalid.
        /// Invariant culture makes "51.5" parse the same under any locale, and text that isn't a
        /// number throws FormatException.
        /// </summary>
        private RouteViewModel ParseOption(XElement element, bool isOpen)
        {
            var label = element.Attribute(ResourceStrings.GetString(21938)).Value;
            var code = element.Attribute(ResourceStrings.GetString(21941)).Value;
            var latitude = element.Attribute(ResourceStrings.GetString(21944));
            var longitude = element.Attribute(ResourceStrings.GetString(21955));
            Coordinate3 location = Coordinate3.Invalid();
            if (latitude != null && longitude != null)
            {
                double lat = double.Parse(latitude.Value, CultureInfo.InvariantCulture);
                double lng = double.Parse(longitude.Value, CultureInfo.InvariantCulture);
                location = Coordinate3.FromAngles(lat, lng, Severity2.None);
            }
            return new RouteViewModel(label, isOpen, code, new RelayCommand(ToggleRoute), location, _messenger);
        }

        private Coordinate3 ToLocation(Waypoint4 waypoint)
        {
            return Coordinate3.FromAngles(waypoint.Lat, waypoint.Lon, Severity2.None);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Sorted by RouteName on every read. The setter raises two notifications, whose names come
        /// from the resource table.
        /// </summary>
        public IEnumerable<RouteViewModel> OpenRoutingOptions
        {
            get
            {
                return _openOptions.OrderBy(x => x.RouteName);
            }
            set
            {
                _openOptions = value;
                OnPropertyChanged(ResourceStrings.GetString(21966));
                OnPropertyChanged(ResourceStrings.GetString(22003));
            }
        }

        public IEnumerable<RouteViewModel> ClosedRoutingOptions
        {
            get
            {
                return _closedOptions.OrderBy(x => x.RouteName);
            }
            set
            {
                _closedOptions = value;
                OnPropertyChanged(ResourceStrings.GetString(22020));
                OnPropertyChanged(ResourceStrings.GetString(22061));
            }
        }

        /// <summary>
        /// Only a real change notifies and starts a rebuild with the new flag; the setter returns
        /// before the rebuild finishes.
        /// </summary>
        public bool AntiPiracyRouting
        {
            get
            {
                return _antiPiracyRouting;
            }
            set
            {
                if (value != _antiPiracyRouting)
                {
                    _antiPiracyRouting = value;
                    OnPropertyChanged(ResourceStrings.GetString(14707));
                    Task setRouteSelected = RefreshRoutes(GetRouteInfos());
                }
            }
        }

        public bool ShowOpen
        {
            get
            {
                return _openOptions.Any();
            }
        }

        public bool ShowClosed
        {
            get
            {
                return _closedOptions.Any();
            }
        }

        /// <summary>
        /// Set once by the route constructor; the setter raises no notification.
        /// </summary>
        public bool ShowAntiPiracy
        {
            get
            {
                return _showAntiPiracy;
            }
            set
            {
                _showAntiPiracy = value;
            }
        }

        /// <summary>
        /// True when either list has an option or the anti-piracy toggle is shown.
        /// </summary>
        public bool Show
        {
            get
            {
                return ShowOpen || ShowClosed || ShowAntiPiracy;
            }
        }

        public string OpenExpanderText
        {
            get
            {
                // Counts the options with a format string from the resource table, enumerating the
                // list once more.
                return string.Format(ResourceStrings.GetString(22082), _openOptions.Count());
            }
        }

        public string ClosedExpanderText
        {
            get
            {
                return string.Format(ResourceStrings.GetString(22103), _closedOptions.Count());
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Goes through the setters so that bindings receive the change notifications.
        /// </summary>
        internal void ResetRoutes()
        {
            OpenRoutingOptions = new List<RouteViewModel>();
            ClosedRoutingOptions = new List<RouteViewModel>();
        }

        //We need a void method to use as a command
        internal async void ToggleRoute(string code)
        {
            // Flips Open on every Harbour whose ShortCode equals code, so duplicate codes all
            // flip, then rebuilds. Any exception from building the list or the rebuild is logged
            // with the code instead of propagating out of the command.
            try
            {
                var routes = GetRouteInfos();
                foreach (var route in routes)
                {
                    if (route.ShortCode == code)
                    {
                        route.Open = !route.Open;
                    }
                }
                await RefreshRoutes(routes);
            }
            catch (Exception ex)
            {
                CrashLogger.LogWarning(ResourceStrings.GetString(456821) + code, ex);
            }
        }

        /// <summary>
        /// A start name found among the catalog's stops is sent by name; otherwise the first
        /// waypoint's latitude and longitude in degrees are sent. After publishing, LoadRoutes
        /// regroups the same harbour list, so a flipped option moves to the other list.
        /// </summary>
        private async Task RefreshRoutes(List<Harbour> routes)
        {
            Route5 route;
            if (IsKnownPort(_startWaypoint))
            {
                route = await _sqliteRepo.BuildRequestAsync(_startWaypoint, _endWaypoint, routes, _antiPiracyRouting, _routeId);
            }
            else
            {
                route = await _sqliteRepo.BuildRequestAsync(_location.Latitude.Degrees, _location.Longitude.Degrees, _endWaypoint, routes, _antiPiracyRouting, _routeId);
            }
            PublishRoute(route);
            LoadRoutes(routes);
        }

        /// <summary>
        /// The route is serialized and queued on the messenger under a message name taken from the
        /// resource table.
        /// </summary>
        internal void PublishRoute(Route5 route)
        {
            var node = RouteXmlWriter2.ToXml(route);
            _messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(22128), node));
        }

        /// <summary>
        /// Closed options first, then open ones. Each Harbour takes its Open flag from the option's
        /// RouteOpen rather than from the list the option sits in. New Harbour objects are built
        /// each time, so flipping them leaves the view models untouched.
        /// </summary>
        private List<Harbour> GetRouteInfos()
        {
            List<Harbour> harbours = new List<Harbour>();
            harbours.AddRange(_closedOptions.Select(x => new Harbour(x.RouteName, x.Code, x.RouteOpen, x.WaypointLocation)));
            harbours.AddRange(_openOptions.Select(x => new Harbour(x.RouteName, x.Code, x.RouteOpen, x.WaypointLocation)));
            return harbours;
        }

        public IEnumerable<Harbour> ReadRouteCodes()
        {
            // Entries are separated by ';' and empty ones are dropped, so "AB,x;;CD,y" gives two
            // entries. The result is lazy and is parsed each time it is enumerated.
            return PricingConfig.RouteState
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => ParseRouteCode(x));
        }

        public bool GetAntiPiracySetting()
        {
            return PricingConfig.LoadLibertyLytens;
        }

        /// <summary>
        /// Splits an entry such as "AB,x" into code "AB" and flag "x". The name comes from the
        /// catalog routing point with that short code, or is null if there is none. Open is true
        /// only when the flag equals a resource string. An entry with fewer than two non-empty
        /// fields throws IndexOutOfRangeException.
        /// </summary>
        private Harbour ParseRouteCode(string item)
        {
            string[] itemsplit = item.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var selectedItem = _catalog.RoutingPoints.FirstOrDefault(x => x.ShortCode == itemsplit[0]);
            string name = selectedItem == null ? null : selectedItem.Name;
            return new Harbour(name, itemsplit[0], itemsplit[1] == ResourceStrings.GetString(22139));
        }

        private bool IsKnownPort(string code)
        {
            return _catalog.Stops.Any(x => x.Code == code);
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region OnPropertyChanged

        /// <summary>
        /// Notifies bound views of the named property; does nothing when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region RoutingOption

        /// <summary>
        /// Passes the command parameter to the wrapped action as the option code.
        /// </summary>
        public class RelayCommand : ICommand
        {
            private Action<string> _execute;

            public RelayCommand(Action<string> execute)
            {
                _execute = execute;
            }

            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                // Always enabled, so CanExecuteChanged is never raised.
                return true;
            }

            public void Execute(object parameter)
            {
                // A non-string parameter throws InvalidCastException; null is passed on as a null
                // code.
                var code = (string)parameter;
                _execute.Invoke(code);
            }
        }

        #endregion
    }
}
