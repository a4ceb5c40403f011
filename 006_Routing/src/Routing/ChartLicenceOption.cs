/*
 * View model for one basket item's licence choice, built from a ResolvedItem together with
 * provider, period, expiry and bounding box. The constructor derives everything displayed once:
 * relevant cell names, selectable periods, name, title, a usage label from cell names, and expiry
 * text. Only SelectedPeriod, Included and Suggested change afterwards. The first two also announce
 * FormattedRrp and raise the parameterless Changed event, and Rrp looks up the item's price for
 * the selected period's integer value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using OBBEBEX.Model;

namespace Routing
{
    class ChartLicenceOption : NotifyPropertyChangedBase
    {
        public ChartLicenceOption( ResolvedItem basketEntry, string provider, LicencePeriodOption period, DateTimeOffset? expiry, GeoBox boundingRect )
        {
            Provider = provider;
            SelectedPeriod = period;
            Included = true;
            m_expiry = expiry;
            BoundingRect = boundingRect;
            BasketEntry = basketEntry;
            // Must be filled before GetUsage runs below, because GetUsage reads RelevantCellNames.
            this.m_relevantCellNames = this.BasketEntry.References.Select( reference => reference.Name ).ToArray();

            // Periods come from the weeks that have prices. With no prices, codes starting with
            // Lang.BasketManager get an empty set and others get the default LicencePeriodOptions.
            if ( BasketEntry.Detail.HasAnyPrice )
                this.AvailablePeriods = new LicencePeriodOptions( BasketEntry.Detail.Prices.Select( price => price.Week ) );
            else
            {
                if ( basketEntry.Code.StartsWith( Lang.BasketManager, StringComparison.InvariantCultureIgnoreCase ) )
                    this.AvailablePeriods = new LicencePeriodOptions( new int[] { } );
                else
                    this.AvailablePeriods = new LicencePeriodOptions();
            }
            Name = BasketEntry.Code;
            Title = BasketEntry.Title;
            Usage = GetUsage();
            ExpiryString = GetExpiry();
            Suggested = true;
        }


        public delegate void ChangedHandler();

        public event ChangedHandler Changed;

        public ResolvedItem BasketEntry { get; private set; }

        readonly string[] m_relevantCellNames;
        internal string[] RelevantCellNames { get { return this.m_relevantCellNames; } }
        string m_name;
        public string Name { get { return this.m_name; } private set { this.m_name = value; } }
        string m_usage;
        public string Usage { get { return this.m_usage; } private set { this.m_usage = value; } }
        string m_title;
        public string Title { get { return this.m_title; } private set { this.m_title = value; } }
        string m_expiryString;
        public string ExpiryString { get { return this.m_expiryString; } private set { this.m_expiryString = value; } }

        string m_provider;
        public string Provider { get { return this.m_provider; } private set { this.m_provider = value; } }

        GeoBox m_boundingRect;
        public GeoBox BoundingRect { get { return this.m_boundingRect; } private set { this.m_boundingRect = value; } }

        LicencePeriodOption m_selectedPeriod;
        public LicencePeriodOption SelectedPeriod
        {
            get { return this.m_selectedPeriod; }
            set
            {
                // Extra notifications fire only when SetProperty reports a change, so assigning
                // the same period twice raises nothing.
                if ( this.SetProperty( ref this.m_selectedPeriod, value, "SelectedPeriod" ) )
                {
                    OnPropertyChanged( "FormattedRrp" );
                    RaiseChanged();
                }
            }
        }

        LicencePeriodOptions m_availablePeriods;
        public LicencePeriodOptions AvailablePeriods { get { return this.m_availablePeriods; } private set { this.m_availablePeriods = value; } }

        bool m_included = true;
        public bool Included { get { return this.m_included; } set
            {
                if ( this.SetProperty( ref this.m_included, value, "Included" ) )
                {
                    OnPropertyChanged( "FormattedRrp" );
                    RaiseChanged();
                }
            }
        }

        public decimal? Rrp { get { return this.BasketEntry.Detail.GetPrice( (int)SelectedPeriod ); } }

        /// <summary>
        /// The "c" format with invariant culture uses the generic currency sign, e.g. 12.5 becomes
        /// "¤12.50"; no price gives an empty string.
        /// </summary>
        public string FormattedRrp { get { var value = this.Rrp; return value.HasValue ? value.Value.ToString( "c", CultureInfo.InvariantCulture ) : string.Empty; } }

        /// <summary>
        /// No separate change notice is raised for this when Included flips; only Included and
        /// FormattedRrp are announced.
        /// </summary>
        public bool AllowLicenceChange { get { return !Included; } }

        bool m_suggested;
        public bool Suggested { get { return this.m_suggested; } set { this.SetProperty( ref this.m_suggested, value, "Suggested" ); } }
        private DateTimeOffset? m_expiry;

        void RaiseChanged()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var handler = this.Changed;
            if ( handler == null )
                return;
            handler();
        }

        string InformationSourcesForTooltip()
        {
            string output = Lang.InformationSources;
            string newLine = Environment.NewLine + Lang.Bullet;
            output += newLine;

            // At most five names are listed: seven names give five bullet lines followed by a
            // bullet with Lang.Etc.
            if ( RelevantCellNames.Length > 5 )
            {
                output += string.Join( newLine, RelevantCellNames.Take( 5 ) );
                output += newLine + Lang.Etc;
            }
            else
                output += string.Join( newLine, RelevantCellNames );
            return output;
        }
        string GetUsage()
        {
            var weeks = new List<int>();

            // Compares only the first three characters of the code, unlike the constructor's
            // StartsWith test. Matching items get a fixed commercial label instead of band labels.
            if ( this.BasketEntry.Code.Substring( 0, 3 ).Equals( Lang.BasketManager, StringComparison.InvariantCultureIgnoreCase ) )
                return Lang.CommercialChart;

            foreach ( string name in RelevantCellNames )
            {
                // The third character of each cell name is read as a band digit. Names shorter
                // than three characters, or whose third character is not a digit, add nothing.
                if ( name.Length < 3 )
                    continue;
                if ( int.TryParse( name.Substring( 2 , 1 ), out int value ) )
                    weeks.Add( value );
            }
            // Duplicates are dropped and bands sorted, so bands 5, 3, 3 become 3, 5 and print as
            // the coastal label, a comma, then the berthing label.
            weeks = weeks.Distinct().OrderBy( x => x ).ToList();

            return string.Join( ",", weeks.Select( CellNumberLabel ) );
        }

        /// <summary>
        /// Maps bands 1 to 6 to their labels; any other number gives an empty string.
        /// </summary>
        internal static string CellNumberLabel( int band )
        {
            switch ( band )
            {
            case 1:
                return Lang.HighDefinitionNavigationChart;
            case 2:
                return Lang.ChartDetailApproach;
            case 3:
                return Lang.ChartDetailCoastal;
            case 4:
                return Lang.ChartDetailHarbour;
            case 5:
                return Lang.ChartDetailBerthing;
            case 6:
                return Lang.GeneralChart;
            default:
                return string.Empty;
            }
        }
        string GetExpiry()
        {
            // Uses the same literal-slash day/month/two-digit-year format as the chart rows; no
            // expiry gives an empty string.
            if ( this.m_expiry.HasValue )
                return m_expiry.Value.ToString( "dd'/'MM'/'yy" );

            return string.Empty;
        }
    }
}
