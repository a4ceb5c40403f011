/*
 * Reads a bracket-keyed text format of fuel entries into one route schedule. readCSVFile turns
 * lines into key/value pairs, with null marking a blank line or end of input. readBunkeringEvents
 * folds the pairs into one WayPoint2 per entry and, while it is being enumerated, adds PortStart
 * waypoints to the bunkeringEvents field. BuildTrackGroups resets that field, then pairs the route
 * with it; ParseRecords maps the result to Route5.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace Routing
{
    class GpsTrackReader : IDocumentReader
    {
        /// <summary>
        /// Filled only while readBunkeringEvents is enumerated; names come from the same running
        /// count as the WayPoint2 items.
        /// </summary>
        List<WayPoint> bunkeringEvents;

        private static IEnumerable<Tuple<string, string>> readCSVFile(Stream streamIn)
        {
            using (var steamReader = new StreamReader(streamIn))
            {
                string line;
                while (!steamReader.EndOfStream)
                {
                    line = steamReader.ReadLine();
                    if (line == null) break;
                    // Semicolon lines are skipped and do not end an entry.
                    if (line.StartsWith(";")) continue;
                    if (string.IsNullOrEmpty(line))
                    {
                        yield return null;
                        continue;
                    }
                    // Only the first space splits, so "[MassUnits] mt" gives key "MassUnits" and
                    // value "mt"; a key alone gets a null value.
                    var split = line.Split(new[] { ' ' }, 2);
                    if (split.Length == 0) continue;
                    var outerValue = split[0].Trim('[', ']');
                    // Trim strips brackets at either end, so only a key with no bracket at either
                    // end is dropped.
                    if (split[0] == outerValue) continue;
                    yield return Tuple.Create(outerValue, split.Length == 2 ? split[1] : null);
                }
                // Lets the caller close the last entry when no blank line follows it.
                yield return null;
            }
        }

        private IEnumerable<WayPoint2> readBunkeringEvents(Stream streamIn)
        {
            bool foundEntry = false;
            Coordinate3 position = Coordinate3.Invalid();
            Length2 crossTrack = Length2.Empty;
            // These values are not reset between entries, so an entry lacking -ID, PortFuel or
            // MassUnits keeps the previous entry's value.
            RouteLeg2.LegKind unit = RouteLeg2.LegKind.Geodesic;
            string cableName = "";
            int bunkeringCount = 0;

            foreach(var tuple in readCSVFile(streamIn))
            {
                // A blank line ends an entry, as does the end of the file.
                if (tuple == null)
                {
                    if (foundEntry)
                    {
                        // An entry without a valid position stops parsing with
                        // InvalidDataException.
                        if (!position.IsValid)
                        {
                            string msg = "Bunkering Entry is incomplete";
                            throw new InvalidDataException(msg);
                        }
                        WayPoint2 data = new WayPoint2(cableName, bunkeringCount.ToString(), position, unit);
                        // The one PortFuel value serves as both port and starboard cross-track.
                        data.PortXte = crossTrack;
                        data.StbXte = crossTrack;
                        yield return data;
                    }
                    foundEntry = false;
                    continue;
                }
                switch (tuple.Item1)
                {
                    case "Fuel":
                        foundEntry = true;
                        // Item2 is trimmed here, so a Fuel line must carry a value.
                        cableName = tuple.Item2.Trim('"');
                        bunkeringCount++;
                        continue;
                    case "-ID":
                        position = ParseBunkeringID(tuple.Item2);
                        continue;
                    case "PortFuel":
                        crossTrack = Length2.FromNullable(RouteParsing.ParseDouble(tuple.Item2));
                        continue;
                    case "MassUnits":
                        // Only exactly "mt" gives Geodesic; any other value gives Rhumb.
                        unit = tuple.Item2 == "mt" ? RouteLeg2.LegKind.Geodesic : RouteLeg2.LegKind.Rhumb;
                        continue;
                    case "PortStart":
                        // Added at once, not when the entry closes, named with the current fuel
                        // count.
                        bunkeringEvents.Add(new WayPoint
                        {
                            Name = bunkeringCount.ToString(),
                            Kind = new Angle3(double.Parse(tuple.Item2, CultureInfo.InvariantCulture), Angle3.AngleUnit.Degrees)
                        });
                        continue;
                }
            }
        }

        private static Coordinate3 ParseBunkeringID(string id)
        {
            // For "-123015 0453000" the first field (two degree digits) gives −(12°30′15″) and the
            // second (three digits) gives 45°30′00″.
            string[] split = id.Split(' ');
            string endingTimestamp = split[1];
            string startingTimestamp = split[0];
            int startDirection = startingTimestamp[0] == '-' ? -1 : 1;
            int endDirection = endingTimestamp[0] == '-' ? -1 : 1;
            if (startDirection < 0)
            {
                startingTimestamp = startingTimestamp.Substring(1);
            }
            if (endDirection < 0)
            {
                endingTimestamp = endingTimestamp.Substring(1);
            }
            Angle4 startingIsd = Angle4.Multiply(ParseISDTimestamp(startingTimestamp, 2), startDirection);
            Angle4 endingIsd = Angle4.Multiply(ParseISDTimestamp(endingTimestamp, 3), endDirection);

            return Coordinate3.FromAngles(startingIsd, endingIsd);
        }

        private static Angle4 ParseISDTimestamp(string id, int endPos)
        {
            // Minutes are the two characters after the degrees and seconds take the rest; a string
            // shorter than endPos + 2 makes Substring throw.
            double degrees = RouteParsing.ParseDouble(id.Substring(0, endPos));
            double minutes = RouteParsing.ParseDouble(id.Substring(endPos, 2));
            double seconds = RouteParsing.ParseDouble(id.Substring(endPos + 2));
            return Angle4.Add(
                Angle4.Add(Angle4.Multiply(Angle4.OneDegree, degrees), Angle4.Multiply(Angle4.OneArcminute, minutes)),
                Angle4.Multiply(Angle4.OneArcsecond, seconds));
        }

        public bool CanRead(string path)
        {
            // Only the extension is checked, never the content.
            if (PathExtensions.GetLowerExtension(path) != ResourceStrings.GetString(103929))
            {
                return false;
            }
            return true;
        }

        internal List<RouteSchedule> BuildTrackGroups(Stream outerStream)
        {
            // Must be created before the lazy sequence is enumerated, since PortStart lines add to
            // it then.
            bunkeringEvents = new List<WayPoint>();
            Route4 sys = new Route4(readBunkeringEvents(outerStream));
            return new List<RouteSchedule>() { new RouteSchedule(sys, bunkeringEvents) };
        }

        public List<Route5> ParseRecords(Stream outerStream)
        {
            var bunkeringSystemData = BuildTrackGroups(outerStream);

            return bunkeringSystemData.Select(n => RouteMapper.MapRoute(n)).ToList();
        }
    }
}
