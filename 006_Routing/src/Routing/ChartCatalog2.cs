using System;
using System.Collections.Generic;
using System.Linq;
using OBBEBEX.Charts;

namespace Routing
{
    using System;
    using System.Runtime.CompilerServices;

    public class OverviewPanel : 
        System.Windows.Controls.UserControl, 
        System.Windows.Markup.IComponentConnector {
        private bool _contentLoaded;

        public OverviewPanel() {
            this.Resources = ResourceLoader.OverviewResources;
            InitializeComponent();
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.GetString(35692), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            _contentLoaded = true;
        }
    }

    public class SummaryPanel : 
        System.Windows.Controls.UserControl, 
        System.Windows.Markup.IComponentConnector {
        private bool _contentLoaded;

        public SummaryPanel() {
            this.Resources = ResourceLoader.PanelResources;
            InitializeComponent();
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.GetString(35807), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            _contentLoaded = true;
        }
    }

    public partial class ItemsPanel : 
        System.Windows.Controls.UserControl, 
        System.Windows.Markup.IComponentConnector {
        public ItemsPanel() {
            this.Resources = ResourceLoader.PanelResources;
            InitializeComponent();
        }
    }

    internal class ChartCatalog2
    {
        private PublicationCatalog _catalog;

        private object _syncRoot = new object();

        private System.Collections.Generic.List<OBBEBEX.Charts.InstalledChartEntry> _entries = new List<OBBEBEX.Charts.InstalledChartEntry>();

        private EntryFilter _filter = EntryFilter.Intersection();

        private UpdateReport _report = new UpdateReport();

        private LegDictionary _legReports = new LegDictionary();
        #region constructors

        public ChartCatalog2(PublicationCatalog catalog)
        {
            _catalog = catalog;
        }

        #endregion

        #region methods

        internal void Refresh(System.Collections.Generic.List<Waypoint4> waypoints, bool reset, System.Threading.CancellationToken cancellationToken)
        {
            lock (_syncRoot) {
                if (!_catalog.Store.Exists(ProductGuids.ThirdTypeId)) {
                    _wants = new LegDictionary();
                    return;
                }
                if (reset) {
                    _wants = new LegDictionary();
                }
                UpdateLegs(waypoints, cancellationToken);
                _entries = EnumerableExtensions.DistinctBy(_wants.Values.SelectMany(report => report.AllCells), chart => chart.Name).OrderBy(chart => chart.Name).Select(CreateEntry).ToList();
                _filter = EntryFilter.Intersection(_wants.Keys.ToArray<RouteLeg>());
                _report = UpdateReport.Merge(_wants.Values);
            }
        }

        #endregion

        #region properties

        public EntryFilter Filter
        {
            get {
                return _filter;
            }
        }

        internal System.Collections.Generic.IList<OBBEBEX.Charts.InstalledChartEntry> Entries
        {
            get {
                return _entries;
            }
        }

        public UpdateReport Report
        {
            get {
                return _report;
            }
        }

        private LegDictionary _wants
        {
            get {
                return _legReports;
            }
            set {
                _legReports = value;
            }
        }

        #endregion

        private void UpdateLegs(System.Collections.Generic.List<Waypoint4> waypoints, System.Threading.CancellationToken cancellationToken)
        {
            Length2 corridorWidth = Length2.FromNullable(new System.Nullable<double>(new ShipDimensions(null).CorridorWidth));
            IEnumerable<RouteLeg> legs = RouteBuilder3.Pairwise<Waypoint4>(waypoints).Select(pair => CreateLeg(pair, corridorWidth, cancellationToken));
            List<RouteLeg> staleLegs = _wants.Keys.ToList<RouteLeg>();
            LegComparer comparer = new LegComparer();
            foreach (RouteLeg leg in legs) {
                cancellationToken.ThrowIfCancellationRequested();
                if (!this._wants.ContainsKey(leg)) {
                    this._wants.Add(leg, this._catalog.SelectPublications(leg));
                }
                else {
                    staleLegs.RemoveAll(existing => comparer.Equals(existing, leg));
                }
            }
            foreach (RouteLeg staleLeg in staleLegs) {
                cancellationToken.ThrowIfCancellationRequested();
                _wants.Remove(staleLeg);
            }
        }

        private static RouteLeg CreateLeg(System.Tuple<Waypoint4, Waypoint4> pair, Length2 corridorWidth, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            GeoPoint start = GeoPoint.FromDegrees(pair.Item1.Lat, pair.Item1.Lon);
            GeoPoint end = GeoPoint.FromDegrees(pair.Item2.Lat, pair.Item2.Lon);
            OptionState legType = pair.Item1.Leg.GreatCircle ? OptionState.Enabled : OptionState.Disabled;
            return new RouteLeg(pair.Item1.Id, pair.Item2.Id, start, end, legType, corridorWidth);
        }

        private OBBEBEX.Charts.InstalledChartEntry CreateEntry(IDataSeries chart)
        {
            CellRecord record = new CellRecord() {
                CellName = chart.Name,
                Description = chart.Title
            };
            record.Scale = chart.Scale.HasValue ? (int)chart.Scale.Value : 0;
            IRateRecord latest = chart.Items.Last();
            record.Edition = latest.VersionNumber.Major;
            record.Update = latest.VersionNumber.Minor;
            record.Issued = latest.IssueDate.HasValue ? new System.Nullable<System.DateTimeOffset>(latest.IssueDate.Value) : null;
            IRateRecord baseVersion = chart.Items.Last(version => version.IsBase);
            record.BaseIssued = baseVersion.IssueDate.HasValue ? new System.Nullable<System.DateTimeOffset>(baseVersion.IssueDate.Value) : null;
            OBBEBEX.Charts.InstalledChartEntry installedChartEntry = OBBEBEX.Charts.InstalledChartEntry.Available(record);
            VersionSet heldVersions = this._catalog.Holdings.Holding.GetPackage(record.CellName);
            if (heldVersions.LatestVersion.IsNonZero) {
                installedChartEntry.Held = heldVersions.LatestVersion.ToString();
            }
            if (_catalog.Permits.Matches(chart)) {
                installedChartEntry.Expiry = this._catalog.Permits.Permits.First(permit => permit.Key == chart.Name).Expiry;
            }
            installedChartEntry.UpdatedToWeek = ((installedChartEntry.Held == installedChartEntry.Latest) ? this._catalog.Store.GetDocument(ProductGuids.ThirdTypeId).WeekNumber.ToString() : "");
            return installedChartEntry;
        }

        private class LegDictionary : System.Collections.Generic.Dictionary<RouteLeg, UpdateReport>
        {
            public LegDictionary()
                : base(new LegComparer())
            {
            }
        }

        private class LegComparer : System.Collections.Generic.IEqualityComparer<RouteLeg>
        {
            #region IEqualityComparer implementation members

            public bool Equals(RouteLeg x, RouteLeg y)
            {
                if (x.LegType == y.LegType) {
                    if (GeoPoint.Matches(x.StartPosition, y.StartPosition)) {
                        return GeoPoint.Matches(x.EndPosition, y.EndPosition);
                    }
                    return false;
                }
                return false;
            }

            public int GetHashCode(RouteLeg obj)
            {
                return obj.StartPosition.GetHashCode() * 13 + obj.EndPosition.GetHashCode() * 7 + obj.LegType.GetHashCode() * 17;
            }

            #endregion
        }
    }

    internal class WaypointItem : ILogSink
    {
        private readonly Waypoint4 waypoint;

        #region constructors

        public WaypointItem(Waypoint4 waypoint)
        {
            this.waypoint = waypoint;
        }

        #endregion

        #region methods

        public void SetProperty(string key, string value)
        {
            _waypoint.SetProperty(key, value);
        }

        #endregion

        #region properties

        private Waypoint4 _waypoint
        {
            get {
                return waypoint;
            }
        }

        public int Id
        {
            get {
                return _waypoint.Id;
            }
        }

        #endregion
    }

    internal class RouteItem : ILogSink
    {
        private readonly Route5 route;

        #region constructors

        public RouteItem(Route5 route)
        {
            this.route = route;
        }

        #endregion

        #region methods

        public void SetProperty(string key, string value)
        {
            _route.SetProperty(key, value);
        }

        #endregion

        #region properties

        private Route5 _route
        {
            get {
                return route;
            }
        }

        public int Id
        {
            get {
                return _route.Id;
            }
        }

        #endregion
    }
}
