/*
 * Builds a sorted list of licence summaries for data series whose permits expire within the next
 * month, with an option to add series reported as missing licences. The constructor runs the steps
 * in a fixed order. CollectSeries fills m_Series and m_Permits, and AddMissingLicences may then
 * append more series. A ResolvedPriceList then groups the series, and BuildSummary turns each
 * group into one summary. CollectSeries must run first because EarliestExpiry reads m_Permits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    class LicenceSummaryBuilder
    {
        private List<IDataSeries> m_Series;
        /// <summary>
        /// Permits expiring before one month from now; set in CollectSeries.
        /// </summary>
        private IEnumerable<PermitRegistry.Permit2> m_Permits;

        public enum MissingLicenceMode
        {
            Include = 0,
            Exclude = 1
        };

        public LicenceSummaryBuilder(UpdateReport extractResult, PermitRegistry activeConfig, OBBEBEX.Model.LicencePeriodOption licencePeriodOption, MissingLicenceMode mode, Catalog settings)
        {
            Summaries = new List<ChartLicenceOption>();
            m_Series = new List<IDataSeries>();

            CollectSeries(extractResult, activeConfig);

            if (mode == MissingLicenceMode.Include)
                AddMissingLicences(extractResult);

            // Each series is referenced by its name, with the requested period cast to int.
            var priceList = new ResolvedPriceList(m_Series.Select(a => new ItemReference(a.Name, (int)licencePeriodOption)), settings);

            Summaries = priceList.Groups.Select(group => BuildSummary(group, activeConfig, settings)).ToList();

            SortSummaries();
        }

        private ChartLicenceOption BuildSummary(ResolvedItem group, PermitRegistry activeConfig, Catalog settings)
        {
            var options = OptionsFor(group);
            string provider = settings.Provider.Guid.ToString();
            var period = (OBBEBEX.Model.LicencePeriodOption)group.Revision;
            DateTimeOffset? expiry = EarliestExpiry(options, activeConfig);
            // Coverage is every member's bounds merged by pairwise Union.
            GeoBox coverage = options.Select(a => a.Extent.Bounds).Aggregate((a, b) => a.Union(b));

            return new ChartLicenceOption(group, provider, period, expiry, coverage);
        }

        private DateTimeOffset? EarliestExpiry(IEnumerable<IDataSeries> series, PermitRegistry activeConfig)
        {
            var permits = m_Permits.Where(p => series.Any(s => s.Name == p.Key));

            // Any mismatch between matched permits and series counts gives no expiry; for example,
            // 3 series with 2 matching permits returns null.
            if (permits.Count() != series.Count())
                return null;

            if (permits.Any())
                return (DateTimeOffset)permits.Min(p => p.Expiry);

            return null;
        }

        private IEnumerable<IDataSeries> OptionsFor(ResolvedItem group)
        {
            return m_Series.Where(a => group.References.Select(r => r.Name).Contains(a.Name));
        }

        private void CollectSeries(UpdateReport extractResult, PermitRegistry activeConfig)
        {
            var globalDate = DateTimeOffset.UtcNow;
            var nextMonth = globalDate.AddMonths(1);

            m_Permits = activeConfig.PermitsExpiredBefore(nextMonth);

            // Updated and up-to-date cells are merged, de-duplicated and keyed by name for permit
            // lookup.
            var cells = extractResult.UpdatedVersions.Select(a => a.Cell).Concat(extractResult.UpToDateCells).Distinct().ToDictionary(a => a.Name);

            foreach (var permit in m_Permits)
            {
                IDataSeries cell;
                if (!cells.TryGetValue(permit.Key, out cell)) continue; // can't find a record for this permit

                // Withdrawn or suppressed cells are left out.
                if (!SeriesExtensions.IsLatestWithdrawn(cell) && !cell.Suppressed)
                    m_Series.Add(cell);
            }
        }

        private void AddMissingLicences(UpdateReport extractResult)
        {
            // Missing licences skip the permit and withdrawal checks.
            foreach (var cell in extractResult.MissingLicenses)
                m_Series.Add(cell);
        }

        private void SortSummaries()
        {
            // Ordering uses only the third character of Name; List.Sort is unstable, so ties have
            // no fixed order.
            Summaries.Sort((a, b) => a.Name[2].CompareTo(b.Name[2]));
        }

        public List<ChartLicenceOption> Summaries { get; private set; }
    }
}
