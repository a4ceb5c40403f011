/*
 * Fits an IWeatherSource's view to a box and derives boxes around projected cells. FitToZoom
 * probes scales by repeatedly setting the center and scale on the source and reading back its
 * visible area. The source's state therefore changes while it runs, and it is set to the chosen
 * result at the end.
 */
using System;
using System.IO.Compression;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Linq;

namespace Routing {
    internal static class TileLoadExtensions {
        public static void FitToZoom(this IWeatherSource source, GeoBox box) {
            // Floor order is descending, from 750,000,000 down to 1000. The search assumes that a
            // step fits at every index before the last fitting one.
            int[] steps = MapScale.GetSteps(MapScale.Rounding.Floor);
            int low = 0;
            int high = steps.Length;
            // Starts at the largest step, which stays the result if no probe fits.
            int best = steps.First();
            do {
                // The first probe is index 15 of 30, the 750,000 step. A fit moves the search
                // toward smaller steps and a miss moves it toward larger ones.
                int middle = (low + high) / 2;
                int step = steps[middle];
                if (FitsAt(source, box, step)) {
                    best = Math.Min(best, step);
                    low = middle + 1;
                } else {
                    high = middle;
                }
            } while (low < high);
            // The last probe may have left a different scale on the source, so the best one is
            // applied again.
            source.SetCenter(box.Center.ToCoordinate3(), CellIndex.Invalid);
            source.SetScale(best, CellIndex.Invalid);
        }

        static bool FitsAt(IWeatherSource source, GeoBox box, int step) {
            source.SetCenter(box.Center.ToCoordinate3(), CellIndex.Invalid);
            source.SetScale(step, CellIndex.Invalid);
            return source.VisibleArea.IsBefore(box);
        }

        /// <summary>
        /// Box spanning radius cells on each side of the cell. If either corner cannot be mapped
        /// back, the source's visible area is returned.
        /// </summary>
        public static GeoBox GetNeighborhood(this IWeatherSource source, Vector2 cell, int radius) {
            GeoPoint lower;
            bool hasLower = source.TryUnproject(out lower, new Vector2(cell.X - radius, cell.Y - radius));
            GeoPoint upper;
            bool hasUpper = source.TryUnproject(out upper, new Vector2(cell.X + radius, cell.Y + radius));
            GeoBox box, result;
            // Both corners are unprojected before this test, so a failure in either one falls back
            // to the whole visible area.
            if (hasLower & hasUpper) {
                box = GeoBox.Invalid();
                box = box.Union(lower);
                result = box.Union(upper);
            } else {
                result = source.VisibleArea;
            }
            return result;
        }
    }
}
