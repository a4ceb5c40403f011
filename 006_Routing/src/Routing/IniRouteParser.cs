/*
 * Reads an INI-style route stream into route records. Bracketed sections of key=value pairs become
 * one waypoint each, and the waypoints form a single route. StreamToParts yields the sections
 * lazily, and SectionToWaypoint turns each one into a waypoint or null. ReadFile drops the nulls
 * and wraps the route in one schedule, which ParseRecords maps to Route5.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    class IniRouteParser : IDocumentReader
    {
        #region IDocumentReader
        public bool CanRead(string path)
        {
            return PathExtensions.GetLowerExtension(path) == ResourceStrings.GetString(103965);
        }
        #endregion

        #region Parse ini sections

        private class IniSection
        {
            public string Name;
            public IReadOnlyList<Tuple<string, string>> Pairs;
        }

        /// <summary>
        /// Lines before the first header and lines with no '=' are dropped. A line such as "a=b=c"
        /// is split only at the first '=', giving key "a" and value "b=c", with no trimming. Being
        /// an iterator, it reads the stream only as the result is enumerated, and disposing the
        /// reader closes the stream.
        /// </summary>
        private static IEnumerable<IniSection> StreamToParts(System.IO.Stream stream)
        {
            List<Tuple<string, string>> header = new List<Tuple<string, string>>();

            using (StreamReader sr = new StreamReader(stream))
            {
                string name = null;
                string input;

                while (!sr.EndOfStream && (input = sr.ReadLine()) != null)
                {
                    if (input.StartsWith("[") && input.EndsWith("]"))
                    {
                        // new station begins

                        if (name != null)
                        {
                            yield return new IniSection() { Name = name, Pairs = header.AsReadOnly() };
                            // AsReadOnly wraps the list rather than copying it, so a fresh list
                            // keeps the next section's pairs out of the section just yielded.
                            header = new List<Tuple<string, string>>();
                        }
                        name = input.Trim(new char[] { '[', ']' });
                    }
                    else
                    {
                        // next attribute
                        var fields = input.Split(new char[] { '=' }, 2);
                        if (fields.Length == 2 && name != null)
                        {
                            header.Add(Tuple.Create(fields[0], fields[1]));
                        }
                    }
                }

                // The last section has no following header to flush it, so it is yielded here.
                if (name != null)
                {
                    yield return new IniSection() { Name = name, Pairs = header.AsReadOnly() };
                }
            }
        }

        private static WayPoint2 SectionToWaypoint(IniSection section)
        {
            if (!section.Name.StartsWith(ResourceStrings.GetString(107145)))
            {
                return null;
            }

            // A key repeated within one section makes ToDictionary throw.
            Dictionary<string, string> values = section.Pairs.ToDictionary(x => x.Item1, x => x.Item2);
            if (!values.ContainsKey(ResourceStrings.GetString(107162)))
            {
                return null;
            }

            // Coordinates are read as radians, and a missing key throws KeyNotFoundException.
            Angle4 lat = Angle4.Multiply(RouteParsing.ParseDouble(values[ResourceStrings.GetString(150)]), Angle4.OneRadian);
            Angle4 lon = Angle4.Multiply(RouteParsing.ParseDouble(values[ResourceStrings.GetString(157)]), Angle4.OneRadian);
            Length2 xte = Length2.Multiply(RouteParsing.ParseDouble(values[ResourceStrings.GetString(107177)]), Length2.Meter);
            // A parsed value of 1 selects a rhumb line leg, and any other value selects great
            // circle.
            RouteLeg2.LegKind kind = RouteParsing.ParseInvariantOr<int>(values[ResourceStrings.GetString(107200)], int.Parse, 1) == 1
                ? RouteLeg2.LegKind.RhumbLine
                : RouteLeg2.LegKind.GreatCircle;
            string id = values[ResourceStrings.GetString(107162)];
            string name = section.Name;

            // The same cross-track distance, in meters, is used for both port and starboard.
            return new WayPoint2(id, name, Coordinate3.FromAngles(lat, lon), kind) { PortXte = xte, StbXte = xte };
        }

        internal List<RouteSchedule> ReadFile(System.IO.Stream stream)
        {
            // OfType drops the nulls returned for sections that are not waypoints.
            Route4 route = new Route4(StreamToParts(stream).Select(SectionToWaypoint).OfType<WayPoint2>().ToList());
            return new List<RouteSchedule>() { new RouteSchedule(route, null) };
        }
        #endregion

        #region IDocumentReader
        public List<Route5> ParseRecords(System.IO.Stream stream)
        {
            return ReadFile(stream).Select(x => RouteMapper.MapRoute(x)).ToList();
        }
        #endregion
    }
}
