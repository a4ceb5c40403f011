/*
 * Reads a line-based route file of "key: value" records and turns it into route schedules. The
 * stream's first eight bytes choose UTF-8 or UTF-16 decoding, and each line is split into a
 * key/value pair; blank lines and the end of input arrive as null markers. ReadLinesFromStream
 * collects keys into a section and emits one WayPoint2 when a null marker closes it, adding a
 * matching WayPoint to the shared waypoints list. ParseSections must reset that list before
 * enumeration, and ParseRecords maps the single resulting schedule.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Routing
{
    internal class RecordParser : IDocumentReader
    {
        /// <summary>
        /// Filled only while the WayPoint2 sequence is enumerated, one entry per emitted section,
        /// so its contents depend on how far Route4 has consumed that sequence.
        /// </summary>
        private List<WayPoint> waypoints;
        public RecordParser() { }
        /// <summary>
        /// Both signatures are compared byte for byte with the stream's first eight bytes; any
        /// other header is rejected.
        /// </summary>
        private static readonly byte[] utf16Bom = { 0x43, 0x00, 0x68, 0x00, 0x61, 0x00, 0x72, 0x00 };
        private static readonly byte[] utf8NoBom = { 0x43, 0x68, 0x61, 0x72, 0x74, 0x20, 0x73, 0x79 };
        private IEnumerable<WayPoint2> ReadLinesFromStream(Stream stream)
        {
            // These values are not reset between sections, so a section missing a key keeps the
            // previous section's value.
            double latitude = double.NaN;
            double longitude = double.NaN;
            Length2 crossTrack = Length2.Empty;
            RouteLeg2.LegKind legKind = RouteLeg2.LegKind.Geodesic;
            string name = "";
            string rawName = "";
            WayPoint wayPoint = new WayPoint();
            bool inSection = false;
            foreach (Tuple<string, string> line in ReadFromStream(stream))
            {
                if (line == null)
                {
                    // A waypoint is produced when a blank line or the end of the file closes an
                    // open section. Blank lines outside a section are ignored.
                    if (inSection)
                    {
                        Coordinate3 position = Coordinate3.FromAngles(latitude, longitude, Severity2.None);
                        // One cross-track length is applied to both the port and starboard sides.
                        WayPoint2 result = new WayPoint2(name, rawName, position, legKind)
                        {
                            PortXte = crossTrack,
                            StbXte = crossTrack,
                        };
                        waypoints.Add(wayPoint);
                        wayPoint = new WayPoint();
                        yield return result;
                    }
                    inSection = false;
                    continue;
                }

                // Keys are compared untrimmed, while values were already trimmed by the line
                // reader.
                string key = line.Item1;
                if (key == ResourceStrings.GetString(107145))
                {
                    inSection = true;
                    rawName = line.Item2;
                    // The quoted form is kept as the raw name and the unquoted form as the display
                    // name, which a later name key in the same section can replace.
                    name = line.Item2.Trim('"');
                    wayPoint.Name = rawName;
                }
                else if (inSection)
                {
                    if (key == ResourceStrings.GetString(37018))
                    {
                        latitude = RouteParsing.ParseDouble(line.Item2);
                    }
                    else if (key == ResourceStrings.GetString(37035))
                    {
                        longitude = RouteParsing.ParseDouble(line.Item2);
                    }
                    else if (key == ResourceStrings.GetString(11696))
                    {
                        name = line.Item2;
                    }
                    else if (key == ResourceStrings.GetString(114252))
                    {
                        // The number is taken as nautical miles, so a value of 0.5 becomes half of
                        // one nautical mile.
                        crossTrack = Length2.Multiply(Length2.NauticalMile, RouteParsing.ParseDouble(line.Item2));
                    }
                    else if (key == ResourceStrings.GetString(465908))
                    {
                        // Only an exact match selects geodesic legs; any other value, including a
                        // missing one, selects rhumb lines.
                        legKind = line.Item2 == ResourceStrings.GetString(368644) ? RouteLeg2.LegKind.Geodesic : RouteLeg2.LegKind.RhumbLine;
                    }
                    else if (key == ResourceStrings.GetString(114639))
                    {
                        // Unlike the other numeric keys, this uses double.Parse directly, so a
                        // malformed value throws a FormatException.
                        wayPoint.Kind = new Angle3(double.Parse(line.Item2, CultureInfo.InvariantCulture), Angle3.AngleUnit.Degrees);
                    }
                    else if (key == ResourceStrings.GetString(105711))
                    {
                        DateTime timestamp;
                        // An unparseable timestamp is skipped and leaves the waypoint's timestamp
                        // unset.
                        if (DateTime.TryParse(line.Item2, CultureInfo.InvariantCulture, DateTimeStyles.None, out timestamp))
                        {
                            wayPoint.Timestamp = timestamp;
                        }
                    }
                }
            }
        }

        private static IEnumerable<Tuple<string, string>> ReadFromStream(Stream stream)
        {
            byte[] header = new byte[8];
            // Reading and then seeking back eight bytes requires a seekable stream, so decoding
            // starts from the first byte again.
            stream.Read(header, 0, 8);
            stream.Seek(-8L, SeekOrigin.Current);
            Encoding encoding;
            if (utf8NoBom.SequenceEqual(header))
            {
                encoding = Encoding.UTF8;
            }
            else if (utf16Bom.SequenceEqual(header))
            {
                encoding = Encoding.Unicode;
            }
            else
            {
                throw new InvalidDataException(ResourceStrings.GetString(465925));
            }
            using (StreamReader reader = new StreamReader(stream, encoding))
            {
                foreach (Tuple<string, string> pair in ReadFromStream(reader))
                {
                    yield return pair;
                }
            }
        }

        private static IEnumerable<Tuple<string, string>> ReadFromStream(StreamReader reader)
        {
            string line;
            while (!reader.EndOfStream && (line = reader.ReadLine()) != null)
            {
                if (string.IsNullOrEmpty(line))
                {
                    yield return null;
                    continue;
                }
                // Splitting at most once keeps any further colons inside the value; a line without
                // a colon gives a null value.
                string[] parts = line.Split(new[] { ':' }, 2);
                if (parts.Length == 0)
                {
                    continue;
                }
                yield return Tuple.Create(parts[0], parts.Length == 2 ? parts[1].Trim() : null);
            }
            // This final null closes a section still open at end of input so its last waypoint is
            // emitted.
            yield return null;
        }

        public bool CanRead(string path)
        {
            string extension = PathExtensions.GetLowerExtension(path);
            return extension == ResourceStrings.GetString(103833) || extension == ResourceStrings.GetString(105048);
        }

        internal List<RouteSchedule> ParseSections(Stream stream)
        {
            // The list is recreated on every call so waypoints from an earlier stream do not carry
            // over.
            this.waypoints = new List<WayPoint>();
            Route4 route = new Route4(ReadLinesFromStream(stream));
            return new List<RouteSchedule> { new RouteSchedule(route, waypoints) };
        }

        public List<Route5> ParseRecords(Stream stream)
        {
            return ParseSections(stream).Select(schedule => RouteMapper.MapRoute(schedule)).ToList();
        }
    }
}
