/*
 * Turns a chart cell record, or a bare cell name with a permit expiry, into a display row carrying
 * version, scale, dates, status flags and tooltip text. Three factories choose how a row is
 * seeded. Available fills Latest, Installed fills Held and shows a missing expiry as not fully
 * authorised, and OnlyHavePermit has no record at all, so record-backed properties fall back to 0,
 * null or false. NotHeld, Replaced and Withdrawn drive the tooltip and HeldPlus wording.
 * IsExpiring compares against one static threshold shared by every row, which only moves when
 * RefreshExpiryThreshold is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Routing;

namespace OBBEBEX.Charts
{
    internal class InstalledChartEntry
    {
        private InstalledChartEntry( CellRecord chartEntry )
        {
            this._chartEntry = chartEntry;
            this.CellName = this._chartEntry.CellName;
            this.Description = chartEntry.Description;
            this.IsUpdated = false;
            this.UpdatedToWeek = string.Empty;
        }

        /// <summary>
        /// Permit-only rows leave _chartEntry null and never set Held or Latest, so NotHeld is
        /// true, Withdrawn is false, Scale is 0, Issued is null and IsUpToDate returns false.
        /// </summary>
        private InstalledChartEntry( string cellName, DateTimeOffset expiry )
        {
            this.CellName = cellName;
            this.Expiry = expiry;
            this.Description = string.Empty;
            this.IsUpdated = false;
            this.UpdatedToWeek = string.Empty;
        }

        public List<string> Replacements { get; set; } = new List<string>();

        CellRecord _chartEntry;

        /// <summary>
        /// Computed once when the type is first used and shared by all rows; without a
        /// RefreshExpiryThreshold call, a long-running session keeps judging expiry against a stale
        /// "one month from then".
        /// </summary>
        static DateTimeOffset ExpiringThreshold { get; set; } = DateTimeOffset.UtcNow.AddMonths( 1 );

        public static void RefreshExpiryThreshold()
        {
            ExpiringThreshold = DateTimeOffset.UtcNow.AddMonths( 1 );
        }

        static string VersionFromChartEntry( CellRecord chartEntry )
        {
            if ( chartEntry == null )
                return string.Empty;
            // Edition 3 with Update 12 gives "3.12", the text the sorting properties later parse
            // as a double.
            return $"{chartEntry.Edition}.{chartEntry.Update}";
        }

        public static InstalledChartEntry Available( CellRecord chartEntry )
        {
            return new InstalledChartEntry( chartEntry ) { Latest = VersionFromChartEntry( chartEntry ) };
        }
        public static InstalledChartEntry Installed( CellRecord chartEntry )
        {
            // Only installed rows set this flag, so only they show Lang.NotFullyAuthorised instead
            // of "----" when Expiry is null.
            return new InstalledChartEntry( chartEntry ) { _displayNoExpiryAsExpired = true, Held = VersionFromChartEntry( chartEntry ) };
        }
        public static InstalledChartEntry OnlyHavePermit( string cellName, DateTimeOffset expiry )
        {
            return new InstalledChartEntry( cellName, expiry );
        }

        public string ToolTip
        {
            get
            {
                var valid = this.Expiry.HasValue ? Lang.ValidUntil + this.ExpiryString : Lang.NotFullyAuthorised;
                // The checks run in a fixed order, so a held entry that is both replaced and
                // withdrawn shows only its replacements and no validity text.
                if ( this.NotHeld )
                    return this.CellName + Lang.Colon + this.Description + Lang.NewLine + Lang.ReadyForDownload + valid;
                if ( this.Replaced )
                    return this.CellName + Lang.Colon + this.Description + Lang.NewLine + Lang.ReplacedBy + string.Join( ",", this.Replacements );
                if ( this.Withdrawn )
                    return this.CellName + Lang.Colon + this.Description + Lang.Comma + this.Held + Lang.NewLine + Lang.WithdrawnExpiredFmt + valid;
                return this.CellName + Lang.Colon + this.Description + Lang.Comma + this.Held + Lang.NewLine + Lang.EditionPrefix + valid;
            }
        }

        public bool NotHeld { get { return String.IsNullOrEmpty( Held ); } }
        public bool Withdrawn { get { if ( this._chartEntry == null ) return false; return this._chartEntry.Withdrawn; } }
        public bool Replaced { get { return Replacements.Any(); } }
        public string CellName { get; private set; }

        public bool IsUpdated { get; set; }
        public string UpdatedToWeek { get; set; }

        public string ScaleString
        {
            get
            {
                if ( this.Scale <= 1 )
                    return string.Empty;
                return $"1:{this.Scale}";
            }
        }
        public int Scale
        {
            get
            {
                if ( this._chartEntry == null )
                    return 0;
                return this._chartEntry.Scale;
            }
        }
        public string Description { get; set; }



        public string Held { get; set; }
        public string HeldPlus
        {
            get
            {
                if ( Replaced )
                {
                    // One replacement is named directly; two or more fall back to the generic
                    // Lang.ReplacedByAlt text instead of a list.
                    if ( Replacements.Count == 1 )
                        return Held + Lang.ReplacedBy + Replacements.First();
                    return Held + Lang.ReplacedByAlt;
                }

                if ( Withdrawn )
                    return Held + Lang.IsWithdrawn;

                return Held;
            }
        }

        public string Latest { get; set; }

        public bool IsUpToDate( IRateRecord version )
        {
            if ( this._chartEntry == null )
                return false;
            // Up to date only when both the record's Edition matches the version's Major and its
            // Update matches Minor; a row with no record never counts as up to date.
            if ( this._chartEntry.Edition == version.VersionNumber.Major )
                if ( this._chartEntry.Update == version.VersionNumber.Minor )
                    return true;
            return false;
        }


        public double HeldAsDoubleForSorting
        {
            get
            {
                double result;
                // The TryParse result is ignored: a null, empty or unparsable Held leaves result
                // at 0, so such rows sort together at the bottom. Invariant culture keeps "3.12"
                // as 3.12 whatever the user's locale.
                double.TryParse( Held, NumberStyles.Float, CultureInfo.InvariantCulture, out result );
                return result;
            }
        }

        public double LatestAsDoubleForSorting
        {
            get
            {
                double result;
                double.TryParse( Latest, NumberStyles.Float, CultureInfo.InvariantCulture, out result );
                return result;
            }
        }

        public string ExpiryString
        {
            get
            {
                if ( this.Expiry.HasValue )
                    return this.Expiry.Value.ToString( "dd'/'MM'/'yy" );
                if ( this._displayNoExpiryAsExpired == false )
                    return "----";
                return Lang.NotFullyAuthorised;
            }
        }

        public string IssuedString
        {
            get
            {
                if ( !Issued.HasValue )
                    return String.Empty;
                return this.Issued.Value.ToString( "dd'/'MM'/'yy" );
            }
        }
        public string BaseIssuedString
        {
            get
            {
                if ( !BaseIssued.HasValue )
                    return String.Empty;
                return this.BaseIssued.Value.ToString( "dd'/'MM'/'yy" );
            }
        }

        public DateTimeOffset? Expiry { get; set; }

        public DateTimeOffset? Issued
        {
            get
            {
                if ( this._chartEntry == null )
                    return null;
                return this._chartEntry.Issued;
            }
        }

        public DateTimeOffset? BaseIssued
        {
            get
            {
                if ( this._chartEntry == null )
                    return null;
                return this._chartEntry.BaseIssued;
            }
        }

        public bool IsExpiring
        {
            get
            {
                if ( this.Expiry.HasValue == false )
                    return false;
                // Strictly earlier than the threshold counts as expiring; a row with no Expiry is
                // never expiring, even when ExpiryString shows it as not fully authorised.
                return ExpiringThreshold > this.Expiry.Value;
            }
        }
        bool _displayNoExpiryAsExpired;
    }
}
