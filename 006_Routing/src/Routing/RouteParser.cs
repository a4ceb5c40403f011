/*
 * Reads a CSV route document from a stream, checks its three header records, turns every later
 * record into a waypoint, and builds one Route4 from them. BuildRoutes wraps that route in a
 * single-element RouteSchedule list, and ParseRecords maps each schedule to a Route5 through
 * RouteMapper. Waypoints are yielded lazily, but Route4 copies them into a list at once, so the
 * whole stream is read, and any header error is thrown, while the route is being built.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Routing
{
    internal class RouteParser : IDocumentReader
    {
        internal List<RouteSchedule> BuildRoutes(Stream fileStream)
        {
            // A bad header raises InvalidDataException here, and fewer than two data records raise
            // ArgumentException from Route4.
            var route = new Route4(WayPointsFromStream(fileStream));
            var routeSchedules = new List<RouteSchedule>() { new RouteSchedule(route, null) };

            return routeSchedules;
        }

        public List<Route5> ParseRecords(Stream fileStream)
        {
            var routeSchedules = BuildRoutes(fileStream);

            return routeSchedules.Select(c => RouteMapper.MapRoute(c)).ToList();
        }

        /// <inheritdoc />
        public bool CanRead(string path)
        {
            return PathExtensions.GetLowerExtension(path) == ResourceStrings.GetString(103824);
        }

        private static IEnumerable<WayPoint2> WayPointsFromStream(Stream stream)
        {
            var reader = new CsvFileReader(stream);
            // Counts down, so the first record is checked against case 3, the second against case
            // 2 and the third against case 1.
            var headerLines = 3;

            foreach (var lineItems in reader.Records)
            {
                if (headerLines > 0)
                {
                    switch (headerLines)
                    {
                        case 1:
                            ValidateHeader(lineItems.Fields[0] == ResourceStrings.GetString(114099));
                            break;
                        case 2:
                            ValidateHeader(lineItems.Fields[0] == ResourceStrings.GetString(113990));
                            break;
                        case 3:
                            ValidateHeader(lineItems.Fields[0] == ResourceStrings.GetString(113967));
                            break;
                    }

                    // Header records are consumed without producing a waypoint.
                    headerLines--;
                    continue;
                }

                // No position is given; RouteBuilder.Create receives latitude and longitude
                // instead, and the cross-track limits and safe depth are passed as null.
                Coordinate3? position = null;
                // Field 0 is the waypoint id, fields 1 and 2 the coordinates and field 8 the leg
                // kind, so a data record needs at least nine fields.
                Angle4? latitude = ParseAngle(lineItems.Fields[1]);
                Angle4? longitude = ParseAngle(lineItems.Fields[2]);
                // Only an exact match selects Rhumb; any other text, including an empty field,
                // selects Geodesic.
                RouteLeg2.LegKind? routeLegType = lineItems.Fields[8] == ResourceStrings.GetString(74469) ? RouteLeg2.LegKind.Rhumb : RouteLeg2.LegKind.Geodesic;
                Length2? portXte = null;
                Length2? stbXte = null;
                Length2? safeDepth = null;

                WayPoint2 wayPoint = RouteBuilder.Create(null, lineItems.Fields[0],
                    position,
                    latitude,
                    longitude,
                    routeLegType,
                    portXte,
                    stbXte,
                    safeDepth);

                yield return wayPoint;
            }
        }

        /// <summary>
        /// Pre-parse validation
        /// </summary>
        private static void ValidateHeader(bool condition)
        {
            if (!condition)
            {
                throw new InvalidDataException(ResourceStrings.GetString(107476));
            }
        }

        private static Angle4 ParseAngle(string text)
        {
            // Text such as 12-30.5'N splits into 12, 30.5 and N, giving 12 degrees plus 30.5
            // arcminutes, multiplied by the factor ParseHemisphere returns for N; text with fewer
            // than three parts fails on indexing.
            string[] parts = text.Split(new char[] { '-', '\'' });

            return Angle4.Multiply(
                Angle4.Add(
                    Angle4.Multiply(RouteParsing.ParseDouble(parts[0]), Angle4.OneDegree),
                    Angle4.Multiply(RouteParsing.ParseDouble(parts[1]), Angle4.OneArcminute)),
                (double)RouteParsing.ParseHemisphere(parts[2]));
        }

    }
}
