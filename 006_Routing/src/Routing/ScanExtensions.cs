/*
 * Fits a leg to an area by searching a zoom table for the best level at which the leg's visible
 * area overlaps the area, and turns a projected point plus a margin back into a geographic
 * rectangle.
 */
using System;
using System.Linq;

namespace Routing
{
    internal static class ScanExtensions
    {
        public static void FindLowestZoomLevel(this IVoyageLeg leg, LatLngRect area)
        {
            // First() throws on an empty table before the loop runs, and the do-while body runs at
            // least once.
            int[] table = SearchTables.GetTable((SearchTables.Direction2)Constants.GetInt(7916));
            int low = Constants.GetInt(7920);
            int high = table.Length;
            int best = table.First();
            do
            {
                // Halves the range [low, high); a passing level moves low past middle, and a
                // failing one makes middle the new exclusive bound.
                int middle = (low + high) / Constants.GetInt(7924);
                int value = table[middle];
                if (TestZoomLevel(leg, area, value))
                {
                    // best only gets smaller, starting from the table's first entry.
                    best = Math.Min(best, value);
                    low = middle + Constants.GetInt(7928);
                }
                else
                {
                    high = middle;
                }
            }
            while (low < high);
            // TestZoomLevel changes the leg's state, so the centre and the best level are applied
            // again after the search.
            leg.SetCenter(area.Center.ToGeoPoint(), GridPoint.Zero);
            leg.SetZoomLevel(best, GridPoint.Zero);
        }

        private static bool TestZoomLevel(IVoyageLeg leg, LatLngRect area, int zoomLevel)
        {
            // Each test moves the leg itself, so it leaves the leg at the level it last tried.
            leg.SetCenter(area.Center.ToGeoPoint(), GridPoint.Zero);
            leg.SetZoomLevel(zoomLevel, GridPoint.Zero);
            return leg.VisibleArea.Overlaps(ref area);
        }

        public static LatLngRect ComputeOverlap(this IVoyageLeg leg, FloatPoint point, int margin)
        {
            HexCoordinate lower;
            // Corners are taken in projected space, one margin below and one margin above the
            // point on both axes.
            FloatPoint corner = new FloatPoint(point.X - margin, point.Y - margin);
            // Both corners must convert back to coordinates, otherwise the result falls back to
            // the leg's visible area.
            bool hasLower = ((ILegacyReader)leg).TryUnproject(out lower, ref corner);
            corner = new FloatPoint(point.X + margin, point.Y + margin);
            HexCoordinate upper;
            bool hasUpper = ((ILegacyReader)leg).TryUnproject(out upper, ref corner);
            LatLngRect bounds;
            LatLngRect result;
            // Both TryUnproject calls have already run, so `&` combines two flags that are already
            // computed.
            if (hasLower & hasUpper)
            {
                // Unioning both corners into an empty rectangle gives their bounding box, whatever
                // their order.
                bounds = LatLngRect.Empty;
                bounds = bounds.Union(lower);
                result = bounds.Union(upper);
            }
            else
            {
                result = leg.VisibleArea;
            }
            return result;
        }
    }
}
