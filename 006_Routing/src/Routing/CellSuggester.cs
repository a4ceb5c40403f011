/*
 * Suggests data cells along route legs: for each point sampled on a leg, it finds the unsuppressed
 * catalog cells whose outline contains that point and picks one by scale and by a digit in its
 * name. The constructor runs this once over the children of a group filter and stores the
 * deduplicated result, so callers read Suggested and SuggestionMade instead of calling the static
 * helpers themselves.
 */
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal class CellSuggester
    {
        private bool suggestionMade;
        private List<IDataSeries> suggested;

        public CellSuggester(EntryFilter filter, Catalog catalog, Length2 step)
        {
            suggested = new List<IDataSeries>();
            // Only a group filter yields suggestions; any other filter leaves Suggested empty and
            // SuggestionMade false.
            var group = filter as AnyPermitGroup;
            if (group != null)
            {
                Suggested = group.children.SelectMany(child => SuggestFromFilter(child, catalog, step)).Distinct().ToList();
                SuggestionMade = true;
            }
        }

        public bool SuggestionMade
        {
            get { return suggestionMade; }
            private set { suggestionMade = value; }
        }

        public List<IDataSeries> Suggested
        {
            get { return suggested; }
            private set { suggested = value; }
        }

        public System.Linq.ILookup<string, IDataSeries> GroupSuggestionsByName()
        {
            return Suggested.ToLookup(cell => cell.Name);
        }


        internal static IEnumerable<IDataSeries> FindMatchingCells(
            GeoPoint point, Catalog catalog)
        {
            // The box around the point gives a coarse spatial query; the exact ring test
            // afterwards removes cells whose box matches but whose outline does not contain the
            // point.
            var box = new GeoBox(point);
            return catalog.Cells.CellsIntersecting(box)
                .Where(cell => !cell.Suppressed && IsInsideExtent(cell, point));
        }

        private static bool IsInsideExtent(IDataSeries cell,
            GeoPoint point)
        {
            return (from route in cell.Extent.Routes
                select route.Outline).Any(
                    ring => MercatorGeometry.IsInsideRing(ref point, ring));
        }


        /// <summary>
        /// Reads the third character of the name as a digit, so a name like "AB5X" gives 5; a null
        /// name or a non-digit character gives 0.
        /// </summary>
        private static int ParseDigit(IDataSeries cell)
        {
            int digit;
            return int.TryParse(cell.Name?.Substring(2, 1), out digit) ? digit : 0;
        }


        internal static IDataSeries SelectBestCandidate(
            GeoPoint point, Catalog catalog)
        {
            var candidates = FindMatchingCells(point, catalog);
            // Smallest Scale wins; among cells of equal scale the higher name digit wins, and an
            // empty candidate set gives null.
            return candidates.OrderBy(cell => cell.Scale).ThenByDescending(cell => ParseDigit(cell))
                .FirstOrDefault();
        }

        private static IEnumerable<IDataSeries> SuggestFromFilter(
            EntryFilter filter, Catalog catalog, Length2 step)
        {
            // Children that are not route legs contribute no cells.
            var leg = filter as RouteLeg;
            return leg != null
                ? SuggestFromReference(leg, catalog, step)
                : Enumerable.Empty<IDataSeries>();
        }

        internal static IEnumerable<IDataSeries> SuggestFromReference(
            RouteLeg leg, Catalog catalog, Length2 step)
        {
            // Points where no cell matches give null, which is dropped after deduplication, so the
            // result holds each chosen cell once and no nulls.
            return
                leg.EnumerateRoutePoints(step).Select(point => SelectBestCandidate(point, catalog)).Distinct()
                    .Where(cell => cell != null);
        }
    }
}
