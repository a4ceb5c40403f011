/*
 * Reads an XML survey document whose matched elements each describe one way point, building two
 * lists in document order. One list holds WayPoint2 entries with position, leg kind and optional
 * cross-track and depth values. The other holds plain WayPoint entries carrying only the name. A
 * second pass over the first track copies per-point angle and time onto the plain entries by
 * index. Both lists go into one RouteSchedule, so ParseRecords returns one route per stream.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    internal class SurveyParser : IDocumentReader
    {
        public bool CanRead(string file)
        {
            return PathExtensions.GetLowerExtension(file) == ResourceStrings.GetString(103864);
        }

        public List<Route5> ParseRecords(Stream inputStream)
        {
            return Read7CdfXteProfile(inputStream).Select(ds => RouteMapper.MapRoute(ds)).ToList();
        }

        private List<RouteSchedule> Read7CdfXteProfile(Stream inputStream)
        {
            var root = XDocument.Load(inputStream);
            var seasons = root.Descendants(ResourceStrings.GetString(105521)).Descendants(ResourceStrings.GetString(105540)).ToList();
            var lineData802 = new List<WayPoint2>();
            var lineData = new List<WayPoint>();

            foreach (var season in seasons)
            {
                // The id, latitude, longitude and type attributes are required; reading .Value on
                // a missing one throws NullReferenceException.
                var seasonId = season.Attribute(ResourceStrings.GetString(105035)).Value;
                var siteName = season.Attribute(ResourceStrings.GetString(22473))?.Value ?? "";
                // A name entry is added for every element, even an unnamed one, which keeps
                // lineData index-aligned with lineData802. The track pass below relies on that
                // alignment.
                lineData.Add(new WayPoint() { Name = siteName });
                var lat = season.Attribute(ResourceStrings.GetString(34722)).Value;
                var lon = season.Attribute(ResourceStrings.GetString(34729)).Value;
                var site = ParsePosition(lat, lon, siteName);
                var typeDesignator = GetTypeInternal(season.Attribute(ResourceStrings.GetString(104878)).Value, siteName);
                var seasonData = new WayPoint2(seasonId, siteName, site, typeDesignator);
                // The three optional values are parsed only when present, and ParseCoordinate
                // errors are not caught here.
                var portXte = season.Attribute(ResourceStrings.GetString(105557))?.Value;
                var stbXte = season.Attribute(ResourceStrings.GetString(105572))?.Value;
                var safeDepth = season.Attribute(ResourceStrings.GetString(105585))?.Value;
                if (portXte != null)
                {
                    seasonData.PortXte = RouteParsing.ParseCoordinate(portXte, siteName);
                }

                if (stbXte != null)
                {
                    seasonData.StbXte = RouteParsing.ParseCoordinate(stbXte, siteName);
                }
                if (safeDepth != null)
                {
                    seasonData.SafeDepth = RouteParsing.ParseCoordinate(safeDepth, siteName);
                }

                lineData802.Add(seasonData);
            }

            var tracks = root.Descendants(ResourceStrings.GetString(105608));
            if (tracks.Any())
            {
                // Only the first track and its first nested element are used, and later tracks are
                // ignored.
                var track = tracks.First().Descendants(ResourceStrings.GetString(105633)).FirstOrDefault();
                if (track != null)
                {
                    // If the expected child element is missing, Element returns null and this line
                    // throws.
                    var points = track.Element(ResourceStrings.GetString(105656)).Descendants(ResourceStrings.GetString(105679)).ToList();
                    // Track values are applied only when the point count equals the way point
                    // count. Any mismatch skips the whole track and leaves Kind and Timestamp
                    // unset.
                    if (points.Count == lineData.Count)
                    {
                        for (int index = 0; index < points.Count; index++)
                        {
                            var wayPoint = lineData[index];
                            var point = points[index];
                            var kindText = point.Attribute(ResourceStrings.GetString(105700))?.Value;
                            double kindValue;
                            // AllowDecimalPoint alone rejects signs, exponents and group
                            // separators, so "-12.5" fails and Kind stays unset. Angles here are
                            // stored in degrees, while CachedSurveyParser stores minutes.
                            if (kindText != null && double.TryParse(kindText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out kindValue))
                            {
                                wayPoint.Kind = new Angle3(kindValue, Angle3.AngleUnit.Degrees);
                            }

                            var timeText = point.Attribute(ResourceStrings.GetString(105711))?.Value;
                            DateTime time;
                            // A time that cannot be parsed is skipped rather than raising an
                            // error.
                            if (timeText != null && DateTime.TryParse(timeText, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                            {
                                wayPoint.Timestamp = time;
                            }
                        }
                    }
                }
            }

            var captureMethodData = new Route4(lineData802);
            return new List<RouteSchedule>() { new RouteSchedule(captureMethodData, lineData) };
        }

        /// <summary>
        /// Both texts are parsed with NumberStyles.Any under the invariant culture, and each value
        /// is divided by 60 before FromAngles. For example, 3000 and -450 become 50.0 and -7.5.
        /// Failure throws a plain Exception with the site name appended.
        /// </summary>
        private static Coordinate3 ParsePosition(string latText, string lonText, string siteName)
        {
            double lat;
            if (!double.TryParse(latText, NumberStyles.Any, CultureInfo.InvariantCulture, out lat))
            {
                throw new Exception(ResourceStrings.GetString(105718) + siteName);
            }

            double lon;
            if (!double.TryParse(lonText, NumberStyles.Any, CultureInfo.InvariantCulture, out lon))
            {
                throw new Exception(ResourceStrings.GetString(105777) + siteName);
            }

            var latDec = lat / 60.0;
            var lonDec = lon / 60.0;
            return Coordinate3.FromAngles(latDec, lonDec, Severity2.None);
        }

        /// <summary>
        /// Here 0 gives Geodesic and 1 gives Rhumb, one lower than CachedSurveyParser. The text "1"
        /// therefore yields Rhumb here but Geodesic there, and anything else throws
        /// NotSupportedException.
        /// </summary>
        private static RouteLeg2.LegKind GetTypeInternal(string textValue, string siteName)
        {
            int typeInt;
            if (!int.TryParse(textValue, out typeInt))
            {
                throw new NotSupportedException(string.Format(ResourceStrings.GetString(105339), textValue, siteName));
            }

            switch (typeInt)
            {
                case 0:
                    return RouteLeg2.LegKind.Geodesic;
                case 1:
                    return RouteLeg2.LegKind.Rhumb;
                default:
                    {
                        throw new NotSupportedException(string.Format(ResourceStrings.GetString(105426), typeInt, siteName));
                    }
            }
        }
    }
}
