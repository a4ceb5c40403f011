/*
 * Supplies design-time chart data and plain-text licence reports for the routing UI.
 * InstalledChartsViewModel2 works only inside a designer. There its constructor fills List with
 * sample charts from CreateSampleEntries; anywhere else it throws. ChartReportFormatter receives
 * an array of licence options once, through its constructor. It turns that array into either a
 * column-aligned summary or a filtered report, and the two methods share nothing but the array.
 * ChartCatalogView attaches shared resources before it builds its XAML content.
 */
namespace Routing {
    internal partial class InstalledChartsViewModel2 : IChartInstallManager {
        
        /// <summary>
        /// Holds whatever List was last given; in the designer that is the sample list.
        /// </summary>
        private System.Collections.Generic.IEnumerable<OBBEBEX.Charts.InstalledChartEntry> list;
        
        private bool workingHard;
        
        public InstalledChartsViewModel2() {
            // Checking a new DependencyObject tells whether a designer host is running, without
            // needing an element in a visual tree.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject())) {
                List = CreateSampleEntries();
                return ;
            }
            // Any construction at run time ends here, so this parameterless constructor serves the
            // designer alone.
            throw new System.Exception(ResourceStrings.GetString(48806));
        }
        
        public bool AllowDelete {
            get {
                return true;
            }
        }
        
        public System.Collections.Generic.IEnumerable<OBBEBEX.Charts.InstalledChartEntry> List {
            get {
                return list;
            }
            set {
                list = value;
            }
        }
        
        public bool WorkingHard {
            get {
                return workingHard;
            }
            set {
                workingHard = value;
            }
        }
        
        /// <summary>
        /// Builds three entries: a current chart at scale 10000, a current chart at scale 200000,
        /// and a withdrawn chart at 200000 with two replacement names. All issue dates are taken at
        /// the moment of the call.
        /// </summary>
        private System.Collections.Generic.List<OBBEBEX.Charts.InstalledChartEntry> CreateSampleEntries() {
            System.Collections.Generic.List<OBBEBEX.Charts.InstalledChartEntry> entries = new System.Collections.Generic.List<OBBEBEX.Charts.InstalledChartEntry>() {
                    OBBEBEX.Charts.InstalledChartEntry.Installed(new CellRecord() {
                                CellName = ResourceStrings.GetString(48661), 
                                Description = ResourceStrings.GetString(48682), 
                                Scale = 10000, 
                                Edition = 99, 
                                Update = 100, 
                                Issued = new System.Nullable<System.DateTimeOffset>(System.DateTimeOffset.Now), 
                                BaseIssued = new System.Nullable<System.DateTimeOffset>(System.DateTimeOffset.Now), 
                                Withdrawn = false})};
            entries.Add(OBBEBEX.Charts.InstalledChartEntry.Installed(new CellRecord() {
                            CellName = ResourceStrings.GetString(48691), 
                            Description = ResourceStrings.GetString(48712), 
                            Scale = 200000, 
                            Edition = 1, 
                            Update = 1, 
                            Issued = new System.Nullable<System.DateTimeOffset>(System.DateTimeOffset.Now), 
                            BaseIssued = new System.Nullable<System.DateTimeOffset>(System.DateTimeOffset.Now), 
                            Withdrawn = false}));
            OBBEBEX.Charts.InstalledChartEntry withdrawnEntry = OBBEBEX.Charts.InstalledChartEntry.Installed(new CellRecord() {
                            CellName = ResourceStrings.GetString(48739), 
                            Description = ResourceStrings.GetString(48712), 
                            Scale = 200000, 
                            Edition = 1, 
                            Update = 1, 
                            Issued = new System.Nullable<System.DateTimeOffset>(System.DateTimeOffset.Now), 
                            BaseIssued = new System.Nullable<System.DateTimeOffset>(System.DateTimeOffset.Now), 
                            Withdrawn = true});
            withdrawnEntry.Replacements = new System.Collections.Generic.List<string>() {
                                ResourceStrings.GetString(48760), 
                                ResourceStrings.GetString(48771)};
            entries.Add(withdrawnEntry);
            // Runs after all three entries are added, so Latest, UpdatedToWeek and Expiry get the
            // same values on each, including the withdrawn one.
            foreach (OBBEBEX.Charts.InstalledChartEntry entry in entries) {
                entry.Latest = ResourceStrings.GetString(48782);
                entry.UpdatedToWeek = ResourceStrings.GetString(48791);
                entry.Expiry = new System.Nullable<System.DateTimeOffset>(System.DateTimeOffset.Now);
            }

            return entries;
        }
    }
    
    internal class ChartReportFormatter {
        
        private ChartLicenceOption[] options;
        
        public ChartReportFormatter(ChartLicenceOption[] options) {
            this.options = options;
        }
        
        public string FormatSummary(bool includePrices) {
            // An empty array gives a single resource message instead of an empty string; a null
            // array would make Any throw ArgumentNullException.
            if ((System.Linq.Enumerable.Any(options) == false)) {
                return ResourceStrings.GetString(48921);
            }
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            foreach (ChartLicenceOption period in options) {
                // SelectedPeriod is cast to int, so the format receives its numeric value. Padding
                // to 8 aligns the next column for shorter values, but longer text is not cut.
                string periodText = string.Format(ResourceStrings.GetString(48988), ((int)(period.SelectedPeriod))).PadRight(8, ' ');
                if (includePrices) {
                    System.Nullable<decimal> rrp = period.Rrp;
                    // When Rrp has no value, twelve blanks take the place of the price column, so
                    // the expiry column still follows.
                    string priceText = (rrp.HasValue) ? period.FormattedRrp.PadLeft(8) + ResourceStrings.GetString(49009) : string.Empty.PadLeft(12);
                    result.AppendLine(period.Name.PadRight(8) + ResourceStrings.GetString(7748) + period.Usage.PadRight(8, ' ') + ResourceStrings.GetString(7748) + periodText + ResourceStrings.GetString(7748) + priceText + ResourceStrings.GetString(7748) + period.ExpiryString.PadRight(12, ' ') + ResourceStrings.GetString(7748) + period.Title);
                    // Skips the price-less line below, so each option yields exactly one line
                    // either way.
                    continue;
                }
                result.AppendLine(period.Name.PadRight(8) + ResourceStrings.GetString(7748) + period.Usage.PadRight(8, ' ') + ResourceStrings.GetString(7748) + periodText + ResourceStrings.GetString(7748) + period.ExpiryString.PadRight(12, ' ') + ResourceStrings.GetString(7748) + period.Title);
            }

            return result.ToString();
        }
        
        /// <summary>
        /// Writes a header, then one line per option whose name does not begin with the resource
        /// prefix, compared with invariant culture and ignoring case, then an optional closing
        /// line.
        /// </summary>
        public string FormatReport(string additionalText) {
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            result.AppendLine(ResourceStrings.GetString(49018));
            foreach (ChartLicenceOption period in options) {
                if ((period.Name.StartsWith(ResourceStrings.GetString(18806), System.StringComparison.InvariantCultureIgnoreCase) == false)) {
                    result.AppendLine(ResourceStrings.GetString(49101) + period.Name + ResourceStrings.GetString(7748) + period.Title);
                }
            }
            // Null, empty or whitespace-only additionalText adds no line.
            if (System.String.IsNullOrWhiteSpace(additionalText) == false) {
                result.AppendLine(ResourceStrings.GetString(49122) + additionalText);
            }
            return result.ToString();
        }
    }
    
    public partial class ChartCatalogView : System.Windows.Controls.UserControl {
        
        public ChartCatalogView() {
            // Resources is replaced before InitializeComponent, so resource references in the XAML
            // resolve against the shared dictionary while the content is built; the reverse order
            // would leave those lookups without it.
            this.Resources = ResourceLoader.SharedResources;
            this.InitializeComponent();
        }
    }
}
