/*
 * Reads an XML survey document into one route schedule, which ParseRecords maps through
 * RouteMapper, so each stream yields exactly one route. Each matched line element becomes a
 * WayPoint2 built from a key/value table of its child elements. Lines that also carry the draft
 * entry add a WayPoint to a profile list kept in a field, and both lists are wrapped together at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    internal class CachedSurveyParser : IDocumentReader
    {
        /// <summary>
        /// A new list replaces this at the start of every read and is handed to the returned
        /// schedule. It can hold fewer entries than there are lines.
        /// </summary>
        private List<WayPoint> _ProfileData;

        public bool CanRead(string file)
        {
            return PathExtensions.GetLowerExtension(file) == ResourceStrings.GetString(103909);
        }

        public List<Route5> ParseRecords(Stream inputStream)
        {
            return (this.Read802CdfXteProfile(inputStream)).Select(ds => RouteMapper.MapRoute(ds)).ToList();
        }

        private List<RouteSchedule> Read802CdfXteProfile(Stream inputStream)
        {
            _ProfileData = new List<WayPoint>();
            var root = XDocument.Load(inputStream);

            var lines = root.Descendants(ResourceStrings.GetString(105224)).Descendants(ResourceStrings.GetString(105243));
            var lineData = new List<WayPoint2>();
            foreach (var line in lines)
            {
                // Keys are lower-cased but the lookups below use the resource strings unchanged,
                // so a lookup matches only if its string is lower-case. Duplicate keys make
                // ToDictionary throw, and a missing value attribute stores null.
                var keyValues = line.Elements(ResourceStrings.GetString(105264)).ToDictionary(kv => kv.Attribute(ResourceStrings.GetString(164)).Value.ToLowerInvariant(), kv => kv.Attribute(ResourceStrings.GetString(112958))?.Value);
                var season = keyValues[ResourceStrings.GetString(164)];
                var crs = keyValues[ResourceStrings.GetString(69907)];
                var latitude = keyValues[ResourceStrings.GetString(104624)];
                var longitude = keyValues[ResourceStrings.GetString(104641)];
                // A required key that is absent throws KeyNotFoundException. Latitude and
                // longitude are joined into one invariant-culture text before ParseDirection reads
                // it.
                var site = RouteParsing.ParseDirection(string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(81800), latitude, longitude), crs);
                var type = ProcessTypeValue(keyValues[ResourceStrings.GetString(105281)], crs);
                var line802 = new WayPoint2(season, crs, site, type);

                if (keyValues.ContainsKey(ResourceStrings.GetString(105298)))
                {
                    line802.PortXte = RouteParsing.ParseCoordinate(keyValues[ResourceStrings.GetString(105298)], crs);
                }

                if (keyValues.ContainsKey(ResourceStrings.GetString(105315)))
                {
                    line802.StbXte = RouteParsing.ParseCoordinate(keyValues[ResourceStrings.GetString(105315)], crs);
                }
                if (keyValues.ContainsKey(ResourceStrings.GetString(105332)))
                {
                    // double.Parse means bad text or a null value aborts the whole read instead of
                    // skipping the entry.
                    var staticDraftM = double.Parse(keyValues[ResourceStrings.GetString(105332)], CultureInfo.InvariantCulture);
                    _ProfileData.Add(new WayPoint() { Name = crs, Kind = new Angle3(staticDraftM, Angle3.AngleUnit.Minutes) });
                }

                lineData.Add(line802);
            }

            var captureMethodData = new Route4(lineData);

            return new List<RouteSchedule>() { new RouteSchedule(captureMethodData, _ProfileData) };
        }

        /// <summary>
        /// For example, "2" gives Rhumb, while "3" or "x" throws NotSupportedException naming the
        /// value and crs.
        /// </summary>
        private static RouteLeg2.LegKind ProcessTypeValue(string textValue, string crs)
        {
            int typeInt;
            if (!int.TryParse(textValue, out typeInt))
            {
                throw new NotSupportedException(string.Format(ResourceStrings.GetString(105339), textValue, crs));
            }

            switch (typeInt)
            {
                case 1:
                    return RouteLeg2.LegKind.Geodesic;
                case 2:
                    return RouteLeg2.LegKind.Rhumb;
                default:
                    {
                        throw new NotSupportedException(string.Format(ResourceStrings.GetString(105426), typeInt, crs));
                    }
            }
        }
    }
}
