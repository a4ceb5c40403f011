/*
 * Writes a route as a text file with one value per line. A fixed identifier line comes first, then
 * records that each start with a "type,count,1" header followed by exactly count value lines.
 * Three fixed records come first, then one type 3 record per waypoint, whose first two values are
 * the normalized latitude and longitude.
 */
using System;
using System.IO;
using Zalvedor.RouteFormats;

namespace Routing
{
    class TextRouteExporter2 : ILogWriter
    {
        public TextRouteExporter2()
        {
        }

        public void Write(Route5 route, string path)
        {
            // A StreamWriter built from just a path overwrites any existing file, and the using
            // block flushes and closes it even if writing throws.
            using (StreamWriter streamWriter = new StreamWriter(path))
            {
                streamWriter.WriteLine("RIMCO_MARINE_NAVIGATION:Electronic_Chart_Area");
                // The count of 5 covers the next five lines, and the first of them is the file
                // name with its extension.
                streamWriter.WriteLine(FormatRecordHeader(0, 5));
                streamWriter.WriteLine(Path.GetFileName(path));
                streamWriter.WriteLine(0);
                streamWriter.WriteLine("");
                streamWriter.WriteLine(0);
                streamWriter.WriteLine(1);
                streamWriter.WriteLine(FormatRecordHeader(11, 1));
                streamWriter.WriteLine("");
                streamWriter.WriteLine(FormatRecordHeader(12, 3));
                streamWriter.WriteLine(0);
                streamWriter.WriteLine(0);
                streamWriter.WriteLine(0);

                foreach (var current in route.Waypoints)
                {
                    // The count of 28 must equal the number of lines written below for each
                    // waypoint; adding or removing a line without changing it shifts every later
                    // record.
                    streamWriter.WriteLine(FormatRecordHeader(3, 28));
                    streamWriter.WriteLine(NormalizeAngle(current.Lat));
                    streamWriter.WriteLine(NormalizeAngle(current.Lon));
                    streamWriter.WriteLine(0);
                    streamWriter.WriteLine("");
                    streamWriter.WriteLine("");
                    streamWriter.WriteLine("");
                    streamWriter.WriteLine("");
                    streamWriter.WriteLine("");
                    streamWriter.WriteLine("");
                    streamWriter.WriteLine(0);
                    streamWriter.WriteLine(1);
                    streamWriter.WriteLine(0);
                    streamWriter.WriteLine(1);
                    streamWriter.WriteLine(0);
                    streamWriter.WriteLine(0);
                    streamWriter.WriteLine("RM_ATON");
                    streamWriter.WriteLine(3);
                    streamWriter.WriteLine(0);
                    streamWriter.WriteLine(0);
                    streamWriter.WriteLine("");
                    streamWriter.WriteLine(0);
                    streamWriter.WriteLine(0);
                    streamWriter.WriteLine("");
                    streamWriter.WriteLine(0);
                    streamWriter.WriteLine(0);
                    streamWriter.WriteLine(0);
                    streamWriter.WriteLine("");
                    streamWriter.WriteLine(0);
                }
            }
        }

        private double NormalizeAngle(double degrees)
        {
            return Angle4.FromDegrees(degrees).Normalized;
        }

        /// <summary>
        /// Produces e.g. "3,28,1" for type 3 and count 28; the third field is always 1.
        /// </summary>
        private string FormatRecordHeader(int type, int count)
        {
            return String.Format("{0},{1},1", type, count);
        }
    }
}
