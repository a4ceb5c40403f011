/*
 * Reads a comma-separated route file into a single named route of waypoints. RouteReader accepts a
 * file by extension, and ParseRecords hands the stream to the nested RouteFileParser, which reads
 * every line in its constructor and dispatches each row by its first field. HEDGR and STATE rows
 * give column names and their default values, TABLE and VALUE rows name the columns of the LEG and
 * CUROS rows, and each LEG row starts a new waypoint. Row order matters: HEDGR must precede STATE,
 * and HEDGR and TABLE must precede any LEG row, or parsing throws. The parsed waypoints are then
 * turned into Waypoint4 objects whose ETA combines date and time and whose leg carries type and
 * speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.IO;

namespace Routing
{
    class RouteReader : IDocumentReader
    {
        public bool CanRead(string fileName)
        {
            // Only files with the ".seg" extension are accepted by this reader.
            var x = PathExtensions.GetLowerExtension(fileName);
            return x == ".seg";
        }

        /// <summary>
        /// Parsing happens entirely in the RouteFileParser constructor; this method only maps each
        /// parsed waypoint, in file order, to a Waypoint4.
        /// </summary>
        public List<Route5> ParseRecords(Stream fileStream)
        {
            RouteFileParser reader = new RouteFileParser(fileStream);

            List<Waypoint4> waypoints = new List<Waypoint4>();
            foreach (var waypoint in reader.RouteWaypoints)
            {
                //Nullable type : nullable ETA : ETA + Time :  DateTime? + TimeSpan
                DateTime? nullableEta =  waypoint.TOADate + waypoint.TOATime; //DateTime?
                //ETA With 0:00:00 time still returns a timespan rather than a null value.

                waypoints.Add(new Waypoint4
                {
                    Name = waypoint.Name,
                    Lat = waypoint.Lat,
                    Lon = waypoint.Lon,
                    Eta = nullableEta,
                    EtaFixed = nullableEta != null,
                    Leg = new Leg3
                    {
                        GreatCircle = waypoint.LegType == RouteLeg2.LegKind.Rhumb,
                        Speed = new Angle3(waypoint.PlannedSpeed, Angle3.AngleUnit.Minutes),
                        SpeedFixed = waypoint.PlannedSpeed > 0
                    }
                });
            }
            // Always one route; its name is null if the file has no RNAME row.
            return new List<Route5> { new Route5 ( waypoints) { Name = reader.RouteTitle } }; // needs a name
        }

        private class RouteFileParser
        {
            public class Waypoint3
            {
                public string Name { get; set; }
                public double Lat { get; set; }
                public double Lon { get; set; }
                public DateTime? TOADate { get; set; }
                public TimeSpan TOATime { get; set; }
                public RouteLeg2.LegKind LegType { get; set; }
                public double PlannedSpeed { get; set; }
            }
            /// <summary>
            /// Compared exactly against the third field of the VER row; any other string stops the
            /// import.
            /// </summary>
            readonly string RifVersion = "4.7b2".Trim();

            public RouteFileParser(Stream routeSegFileStream)
            {
                _waypoints = new List<Waypoint3>();

                // The degree sign in coordinates must decode to '°' under this encoding for
                // RouteWaypointToDouble to split it.
                using (var reader = new StreamReader(routeSegFileStream, Encoding.Default))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        ParseSegFileLine(line);
                    }
                }

                // LEG only flushes the previous waypoint, so the last one built is still pending
                // when the file ends.
                if (_currentSegment != null)
                {
                    _waypoints.Add(_currentSegment);
                }
            }

            public IReadOnlyList<Waypoint3> RouteWaypoints => _waypoints;

            private List<Waypoint3> _waypoints;
            public string RouteFileVersions { get; private set; }
            public string RouteTitle { get; private set; }
            public DateTime? DepartureTime { get; private set; }

            /// <summary>
            /// _headers holds the HEDGR column names, _headerValues the STATE defaults keyed by
            /// those names, _states the TABLE names for LEG columns and _values the VALUE names for
            /// CUROS columns.
            /// </summary>
            private List<string> _headers;
            private Dictionary<string, string> _headerValues;
            private List<string> _states;
            private List<string> _values;


            /// <summary>
            /// The waypoint under construction: a LEG row creates it and later CUROS rows fill in
            /// more of its columns.
            /// </summary>
            Waypoint3 _currentSegment = null;

            private void ParseSegFileLine(string line)
            {
                string[] fields = GetFields(line);
                if (fields.Length == 0) return;

                string rowHeader = fields[0];


                // Matching is case-sensitive and row tags not listed here are silently ignored.
                switch (rowHeader)
                {
                    case "VER":
                        VER(fields);
                        break;
                    case "RNAME":
                        RNAME(fields);
                        break;
                    case "SAIL":
                        SAIL(fields);
                        break;
                    case "HEDGR":
                        HEADER(fields);
                        break;
                    case "STATE":
                        HEADER_VALUES(fields);
                        break;
                    case "TABLE":
                        TABLE(fields);
                        break;
                    case "VALUE":
                        VALUE(fields);
                        break;
                    case "LEG":
                        LEG(fields);
                        break;
                    case "CUROS":
                        ROUTE(fields);
                        break;
                }
            }

            private void VER(string[] fields)
            {
                // Throws IndexOutOfRangeException if the VER row has fewer than three fields.
                RouteFileVersions = fields[2];
                if (RouteFileVersions != RifVersion)
                {
                    throw new Exception(RouteFileVersions + " needs to be "+ RifVersion + " for waypoint import to work.");
                }
            }
            private void RNAME(string[] fields)
            {
                RouteTitle = fields[1];
            }
            private void SAIL(string[] fields)
            {
                if (string.IsNullOrEmpty(fields[1]) || string.IsNullOrEmpty(fields[2]))
                {
                    DepartureTime = null;
                }
                else
                {
                    // Positions are fixed: day at 0–1, month at 3–4, year at 6–9, hour at 0–1 and
                    // minutes at 3–4; the separators are never checked, but short or non-digit
                    // input throws.
                    int day = Convert.ToInt32(fields[1].Substring(0, 2));
                    int month = Convert.ToInt32(fields[1].Substring(3, 2));
                    int year = Convert.ToInt32(fields[1].Substring(6, 4));
                    int hour = Convert.ToInt32(fields[2].Substring(0, 2));
                    int minutes = Convert.ToInt32(fields[2].Substring(3, 2));

                    DepartureTime = new DateTime(year, month, day, hour, minutes, 0, DateTimeKind.Utc);
                }
            }
            private void HEADER(string[] fields)
            {
                // Skip(1) drops the row tag, so name k in these lists pairs with fields[k + 1];
                // that is why the loops below start at i = 1.
                _headers = fields.Skip(1).ToList();
            }
            private void HEADER_VALUES(string[] fields)
            {
                if (_headers == null) throw new Exception("Header was null");

                _headerValues = new Dictionary<string, string>();

                int i = 1;
                foreach (var header in _headers)
                {
                    // Duplicate header names make Add throw, and a STATE row shorter than the
                    // header list throws IndexOutOfRangeException.
                    _headerValues.Add(header, fields[i]);
                    i++;
                }
            }
            private void TABLE(string[] fields)
            {
                _states = fields.Skip(1).ToList();
            }
            private void VALUE(string[] fields)
            {
                _values = fields.Skip(1).ToList();
            }
            private void LEG(string[] fields)
            {
                if (_headers == null || _states == null) throw new Exception("Header and State was null");

                if (_currentSegment != null)
                {
                    _waypoints.Add(_currentSegment);
                }

                // Each LEG column is applied in TABLE order, so a LEG row needs at least as many
                // fields as TABLE names.
                _currentSegment = new Waypoint3();
                int i = 1;
                foreach (var value in _states)
                {
                    ParseValue(value, fields[i], ref _currentSegment);
                    i++;
                }
            }
            private void ROUTE(string[] fields)
            {
                if (_headers == null || _values == null) throw new Exception("Values was null");

                int i = 1;
                foreach (var value in _values)
                {
                    // Writes into the same waypoint the last LEG row created, overriding any
                    // columns they share.
                    ParseValue(value, fields[i], ref _currentSegment);
                    i++;
                }
            }

            private void ParseValue(string current, string value, ref Waypoint3 waypoint)
            {
                // A blank cell falls back to the STATE default for the same column name, if one
                // exists.
                if (string.IsNullOrEmpty(value) && _headerValues.ContainsKey(current))
                {
                    value = _headerValues[current];
                }

                // Column names without a case here are ignored; the LIGHT column feeds longitude.
                switch (current)
                {
                    case "NAME":
                        waypoint.Name = value;
                        break;
                    case "LAT":
                        waypoint.Lat = RouteWaypointToDouble(value);
                        break;
                    case "LIGHT":
                        waypoint.Lon = RouteWaypointToDouble(value);
                        break;
                    case "TOADATE":
                        waypoint.TOADate = RouteWaypointToDate(value);
                        break;
                    case "TOATIME":
                        waypoint.TOATime = RouteWaypointToTime(value);
                        break;
                    case "LEG":
                        waypoint.LegType = RouteWaypointToLegType(value);
                        break;
                    case "SPEED":
                        waypoint.PlannedSpeed = RouteWaypointToSpeed(value);
                        break;
                }
            }

            private double RouteWaypointToDouble(string value)
            {
                // Example: "12°30.5N" splits into "12" and "30.5N"; deg 12, mod 1, min 30.5,
                // result 12 + 30.5/60 = 12.508333.
                string[] latlon = value.Split(new char[] { '°' },StringSplitOptions.RemoveEmptyEntries);
                int deg = Convert.ToInt32(latlon[0]);

                // Only a trailing N or E is positive; any other last letter, such as S or W, makes
                // the value negative, so "45°15.0W" gives -45.25.
                int mod = latlon[1].EndsWith("E") || latlon[1].EndsWith("N") ? 1 : -1;

                // The last character is always stripped as the hemisphere letter before parsing
                // minutes with '.' as decimal point.
                double min = Convert.ToDouble(latlon[1].Substring(0, latlon[1].Length - 1), System.Globalization.CultureInfo.InvariantCulture);
                return (deg + (min / 60)) *mod;
            }

            private DateTime? RouteWaypointToDate(string value)
            {
                if (string.IsNullOrEmpty(value)) return null;

                // Same fixed positions as SAIL: day, month and year at offsets 0, 3 and 6, taken
                // as midnight UTC.
                int day = Convert.ToInt32(value.Substring(0, 2));
                int month = Convert.ToInt32(value.Substring(3, 2));
                int year = Convert.ToInt32(value.Substring(6, 4));

                return new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);
            }

            private TimeSpan RouteWaypointToTime(string value)
            {
                if (string.IsNullOrEmpty(value)) return TimeSpan.Zero;

                int hour = Convert.ToInt32(value.Substring(0, 2));
                int mins = Convert.ToInt32(value.Substring(3, 2));
                // Example: "14:30" gives 14 * 60 + 30 = 870 minutes.
                return TimeSpan.FromMinutes(hour * 60 + mins);
            }

            private RouteLeg2.LegKind RouteWaypointToLegType(string value)
            {
                // Only the exact text "Rhumb Line" maps to Geodesic; every other value, including
                // blank, maps to Rhumb.
                return value == "Rhumb Line" ? RouteLeg2.LegKind.Geodesic : RouteLeg2.LegKind.Rhumb;
            }
            private double RouteWaypointToSpeed(string value)
            {
                return Convert.ToDouble(value.Replace(" knots", "").Replace("kn", ""), System.Globalization.CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Split the line into fields.
            /// </summary>
            /// <param name="line">The line.</param>
            /// <returns>
            /// An array of the fields on the line.
            /// </returns>
            private string[] GetFields(string line)
            {
                // Trimming lets padded names such as " LAT " match the switch cases; a comma
                // inside a value would split it into two fields.
                List<string> fieldsfromfile = line.Split(new char[] { ',' })
                    .Select(f => f.Trim()).ToList();

                // Split keeps empty entries, so every blank column, including a trailing one,
                // still reaches ParseValue in its own position and can fall back to the STATE
                // default. A line with no non-empty field produces no fields.
                if (fieldsfromfile.All(string.IsNullOrEmpty))
                    return new string[0];

                return fieldsfromfile.ToArray();
            }
        }
    }
}
