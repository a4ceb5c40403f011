/*
 * Exports a route as a one-sheet XLSX workbook with a header row, then one row per waypoint
 * numbered from 0. Write fills the first waypoint's row with fixed text. It then walks consecutive
 * waypoint pairs, building a spherical edge for each pair with CreateEdge and keeping a running
 * distance total. Positions are formatted by FormatPosition, and numbers use the invariant
 * culture. The workbook is written through the Telerik XLSX provider only after all rows exist.
 */
#pragma warning disable 1591

using System;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.IO;
using Telerik.Windows.Documents.Spreadsheet.Model;
using System.Threading;
using System.Globalization;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;

namespace Routing
{
    class XlsxVoyageExporter : ILogWriter
    {
        public void Write(Route5 route, string outputPath)
        {
            // Sets the calling thread's culture from a resource-named culture; nothing restores
            // it, so it stays in effect for later code on that thread.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(ResourceStrings.GetString(113956));

            Workbook workbook = new Workbook();
            Worksheet sheet = workbook.Worksheets.Add();

            sheet.Name = ResourceStrings.GetString(114170);

            sheet.Cells[0, 0].SetValue(ResourceStrings.GetString(114189));
            sheet.Cells[0, 1].SetValue(ResourceStrings.GetString(11696));
            sheet.Cells[0, 2].SetValue(ResourceStrings.GetString(114009));
            sheet.Cells[0, 3].SetValue(ResourceStrings.GetString(114069));
            sheet.Cells[0, 4].SetValue(ResourceStrings.GetString(114196));
            sheet.Cells[0, 5].SetValue(ResourceStrings.GetString(114225));
            sheet.Cells[0, 6].SetValue(ResourceStrings.GetString(114252));

            int row = 1;
            int number = 0;

            // First() throws InvalidOperationException for a route with no waypoints. Row 1 is
            // this start point, which has no incoming leg, so its course, distance and cross-track
            // cells hold fixed text.
            Waypoint4 first = route.Waypoints.First();

            sheet.Cells[row, 0].SetValue(number);
            sheet.Cells[row, 1].SetValue(first.Name);
            sheet.Cells[row, 2].SetValue(FormatPosition(first.Lat, first.Lon));

            sheet.Cells[row, 3].SetValue(ResourceStrings.GetString(114275));
            sheet.Cells[row, 4].SetValue(ResourceStrings.GetString(114294));

            sheet.Cells[row, 5].SetValue(ResourceStrings.GetString(114275));
            sheet.Cells[row, 6].SetValue(ResourceStrings.GetString(114294));

            row++;
            number++;

            Length2 total = Length2.Zero;

            // Each pass describes the leg arriving at index, using the leg stored on the previous
            // waypoint; with three waypoints, rows 2 and 3 cover legs 0→1 and 1→2.
            for (int count = route.Waypoints.Count, index = 1; index < count; index++)
            {
                Waypoint4 from = route.Waypoints[index - 1];
                Waypoint4 to = route.Waypoints[index];
                Leg3 leg = from.Leg;
                SphericalEdge edge = CreateEdge(from, to);

                // Running total for column 4; for example, legs of 10 and 4.5 nautical miles give
                // 10 and then 14.5 before formatting.
                total = Length2.Add(total, edge.GetLength());

                sheet.Cells[row, 0].SetValue(number);
                sheet.Cells[row, 1].SetValue(to.Name);
                sheet.Cells[row, 2].SetValue(FormatPosition(to.Lat, to.Lon));

                sheet.Cells[row, 3].SetValue(string.Format(ResourceStrings.GetString(114303), edge.Course, edge.GetLength().ValueIn(Length2.LengthUnit.NauticalMiles).ToString(ResourceStrings.GetString(110273), CultureInfo.InvariantCulture)));
                sheet.Cells[row, 4].SetValue(total.ValueIn(Length2.LengthUnit.NauticalMiles).ToString(ResourceStrings.GetString(110273), CultureInfo.InvariantCulture) + ResourceStrings.GetString(114324));

                sheet.Cells[row, 5].SetValue(leg.PlannedPortCrossTrack.ValueIn(Length2.LengthUnit.NauticalMiles).ToString(ResourceStrings.GetString(110273), CultureInfo.InvariantCulture) + ResourceStrings.GetString(114331) + leg.PlannedStbdCrossTrack.ValueIn(Length2.LengthUnit.NauticalMiles).ToString(ResourceStrings.GetString(110273), CultureInfo.InvariantCulture) + ResourceStrings.GetString(114324));
                sheet.Cells[row, 6].SetValue(ResourceStrings.GetString(114294));

                row++;
                number++;
            }

            // FileMode.Create overwrites any existing file at outputPath, and the using block
            // disposes the stream even if Export throws.
            XlsxFormatProvider provider = new XlsxFormatProvider();
            using (FileStream stream = new FileStream(outputPath, FileMode.Create))
            {
                provider.Export(workbook, stream);
            }
        }

        /// <summary>
        /// Picks the edge type from the departing waypoint's leg: a set GreatCircle flag gives a
        /// GeodesicLine, and otherwise a GreatCircleArc is used, both built from the endpoints'
        /// latitude and longitude angles.
        /// </summary>
        private SphericalEdge CreateEdge(Waypoint4 from, Waypoint4 to)
        {
            if (from.Leg.GreatCircle)
            {
                return new GeodesicLine(Coordinate3.FromAngles(from.Lat, from.Lon, Severity2.None), Coordinate3.FromAngles(to.Lat, to.Lon, Severity2.None));
            }

            return new GreatCircleArc(Coordinate3.FromAngles(from.Lat, from.Lon, Severity2.None), Coordinate3.FromAngles(to.Lat, to.Lon, Severity2.None));
        }

        private string FormatPosition(double lat, double lon)
        {
            // The int cast truncates toward zero, so -12.5 gives -12 degrees and -30 minutes,
            // which the sign flip below turns into 12 and 30.
            int latDegrees = (int)lat;
            double latMinutes = (lat - latDegrees) * 60;
            // The hemisphere comes from the sign of lat, not of the truncated degrees, so -0.5 has
            // degrees 0 but still takes the suffix for north being false.
            bool north = lat >= 0;

            if (!north)
            {
                latDegrees = -latDegrees;
                latMinutes = -latMinutes;
            }

            string latText = string.Format(ResourceStrings.GetString(114340), latDegrees, latMinutes.ToString(ResourceStrings.GetString(49277), CultureInfo.InvariantCulture), north ? ResourceStrings.GetString(109618) : ResourceStrings.GetString(2789));

            string lonText = "";

            int lonDegrees = (int)lon;
            double lonMinutes = (lon - lonDegrees) * 60;
            bool east = lon >= 0;

            if (!east)
            {
                lonDegrees = -lonDegrees;
                lonMinutes = -lonMinutes;
            }

            lonText = string.Format(ResourceStrings.GetString(114340), lonDegrees, lonMinutes.ToString(ResourceStrings.GetString(49277), CultureInfo.InvariantCulture), east ? ResourceStrings.GetString(2797) : ResourceStrings.GetString(109621));

            // Latitude and longitude text are joined by a resource separator.
            return latText + ResourceStrings.GetString(21530) + lonText;
        }
    }
}
