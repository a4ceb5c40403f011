/*
 * Keeps only data series whose names appear as cell names in the first block of a permit report,
 * optionally restricted to one provider. Each constructor loads or takes the report and copies its
 * cell names into a sorted set once; after that, Matches only reads that set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Routing
    {
    internal class CellNameFilter : IFilter
        {
        private SortedSet<string> oAttributeNames = new SortedSet<string>();
        private Guid gProviderID = Guid.Empty;

        public CellNameFilter(Guid gProviderID, string sFilterWKT)
            {
            this.gProviderID = gProviderID;

            PermitReport oGeoFilter = PermitReport.FromFile(sFilterWKT);
            oAttributeNames = new SortedSet<string>(oGeoFilter.FirstBlockLines.Select(_ => _.CellName));
            }

        public CellNameFilter(Guid gProviderID, Stream oStream)
            {
            this.gProviderID = gProviderID;

            PermitReport oGeoFilter = PermitReport.FromStream(oStream);
            oAttributeNames = new SortedSet<string>(oGeoFilter.FirstBlockLines.Select(_ => _.CellName));
            }

        public CellNameFilter(Guid gProviderID, PermitReport geoFilter)
            {
            this.gProviderID = gProviderID;

            oAttributeNames = new SortedSet<string>(geoFilter.FirstBlockLines.Select(_ => _.CellName));
            }

        bool IFilter.Matches(IDataSeries item)
            {
            // An empty provider ID accepts series from any provider. The series name is uppercased
            // before lookup, so a set entry such as "ab1" can only match if it was stored as
            // "AB1".
            if (Guid.Empty == gProviderID || item.Provider.Guid == gProviderID)
                return oAttributeNames.Contains(item.Name.ToUpperInvariant());
            else
                return false;
            }
        }
    }
