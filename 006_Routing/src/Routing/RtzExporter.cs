/*
 * Builds an RTZ route document for one of four FileFormat values: a routeInfo named after the
 * target file, a waypoints list with ids counting from 1, an optional calculated schedule when
 * every waypoint has a valid ETA, and a planned schedule that refers to each waypoint id in turn.
 * The format chosen at construction fixes the namespace, and for MarisRtz only it also changes how
 * waypoint names are rewritten and what the calculated-schedule entries are called. Write builds
 * the whole tree in memory and saves it once at the end.
 */
using System;
using System.Xml.Linq;
using System.Globalization;
using System.Text.RegularExpressions;
using System.IO;
using System.IO.Compression;
using Zalvedor.RouteFormats;

namespace Routing
{
    class RtzExporter : ILogWriter
    {
        /// <summary>
        /// Read by FormatWaypointName and ScheduleElementName on every write, so one instance
        /// always writes the same variant.
        /// </summary>
        private FileFormat format;
        private XNamespace ns;

        public RtzExporter(FileFormat format)
        {
            this.format = format;
            // Resolving the namespace here makes an unsupported format fail with ArgumentException
            // in the constructor rather than during Write.
            ns = GetNamespace(format);
        }

        /// <summary>
        /// For MarisRtz, names of the exact form "point" plus digits become "p" plus the digits
        /// padded to at least three, e.g. "point7" gives "p007" while "point1234" gives "p1234".
        /// The match is case-sensitive, so "Point7" is left unchanged, and other formats return
        /// every name as is.
        /// </summary>
        private string FormatWaypointName(string name)
        {
            if (format != FileFormat.MarisRtz)
            {
                return name;
            }
            var match = Regex.Match(name, "^point(\\d+)$");
            if (match.Success)
            {
                return "p" + match.Groups[1].Value.PadLeft(3, '0');
            }
            return name;
        }

        /// <summary>
        /// MarisRtz, Rtz and RTZ11 share the 1/1 namespace; only RTZ12 uses 1/2.
        /// </summary>
        private static XNamespace GetNamespace(FileFormat format)
        {
            switch (format)
            {
                case FileFormat.MarisRtz:
                    return XNamespace.Get("http://www.cirm.org/RTZ/1/1");
                case FileFormat.Rtz:
                    return XNamespace.Get("http://www.cirm.org/RTZ/1/1");
                case FileFormat.RTZ11:
                    return XNamespace.Get("http://www.cirm.org/RTZ/1/1");
                case FileFormat.RTZ12:
                    return XNamespace.Get("http://www.cirm.org/RTZ/1/2");
            }
            throw new ArgumentException("Invalid FileFormat");
        }

        public void Write(Route5 route, string path)
        {
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
            XDocument xDocument = new XDocument();
            XElement routeElement = new XElement(ns + "route");
            routeElement.Add(new XAttribute("version", "1.0"));
            routeElement.Add(new XElement(ns + "routeInfo", new XAttribute("routeName", fileNameWithoutExtension)));

            XElement waypointsElement = new XElement(ns + "waypoints");
            // These ids run from 1 to Count in waypoint order, which the reference attributes in
            // both schedules rely on.
            int waypointId = 1;
            Waypoint4 previous = null;
            foreach (var current in route.Waypoints)
            {
                string name = FormatWaypointName(current.Name);
                var waypointElement = new XElement(ns + "waypoint", new XAttribute("id", waypointId), new XAttribute("name", name));

                waypointElement.Add(new XElement(ns + "position", new XAttribute("lat", current.Lat), new XAttribute("lon", current.Lon)));

                // Each waypoint after the first takes its turnRadius from the leg stored on the
                // preceding waypoint, so the first waypoint never has one. The port and starboard
                // distances are added only when set, in nautical miles.
                if (previous != null)
                {
                    XElement turnRadiusElement = new XElement(ns + "turnRadius", new XAttribute("style", GetLegStyle(previous)));
                    var cross = previous.Leg.PlannedPortCrossTrack;
                    if (cross.IsSet)
                    {
                        turnRadiusElement.Add(new XAttribute("distancePort", cross.ValueIn(Length2.LengthUnit.NauticalMiles)));
                    }
                    cross = previous.Leg.PlannedStbdCrossTrack;
                    if (cross.IsSet)
                    {
                        turnRadiusElement.Add(new XAttribute("distanceStarboard", cross.ValueIn(Length2.LengthUnit.NauticalMiles)));
                    }
                    waypointElement.Add(turnRadiusElement);
                }
                waypointsElement.Add(waypointElement);
                waypointId++;
                previous = current;
            }
            routeElement.Add(waypointsElement);
            // Null when any ETA is invalid, and then the route carries only the planned schedule.
            XElement calculatedSchedules = CreateCalculatedSchedules(route);
            if (calculatedSchedules != null)
            {
                routeElement.Add(calculatedSchedules);
            }
            XElement schedulesElement = new XElement(ns + "schedules");
            XElement scheduleElement = new XElement(ns + "schedule", new XAttribute("name", "Planned Schedule"), new XAttribute("scheduleID", "1"));
            XElement etaElement = new XElement(ns + "waypointETA");
            // Lists references 1 through Count with no times, e.g. three waypoints give references
            // 1, 2 and 3.
            for (int i = 1; i <= route.Waypoints.Count; i++)
            {
                etaElement.Add(new XElement(ns + "waypointReference", new XAttribute("reference", i)));
            }
            scheduleElement.Add(new XElement(ns + "waypointETAList", etaElement));
            schedulesElement.Add(scheduleElement);
            routeElement.Add(schedulesElement);
            xDocument.Add(routeElement);
            xDocument.Save(path);
        }

        /// <summary>
        /// Reads Eta.Value for every waypoint, so the AllEtasValid check must come first. The ETA
        /// is formatted as it stands, with no time zone conversion, and a literal "Z" is appended.
        /// </summary>
        private XElement CreateCalculatedSchedules(Route5 route)
        {
            if (!RouteExtensions2.AllEtasValid(route))
            {
                return null;
            }
            XElement schedulesElement = new XElement(ns + "schedules");

            XElement scheduleElement = new XElement(ns + "schedule", new XAttribute("id", 1), new XAttribute("name", "Plan Schedule"));
            XElement calculatedElement = new XElement(ns + "calculatedSchedule");
            for (int i = 0; i < route.Waypoints.Count; i++)
            {
                Waypoint4 current = route.Waypoints[i];
                XElement scheduleEntry = new XElement(ns + ScheduleElementName, new XAttribute("reference", i + 1));

                scheduleEntry.Add(new XAttribute("xeta", current.Eta.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "Z"));
                Leg3 previousLeg = GetPreviousLeg(route, i);
                // The speed comes from the previous waypoint's leg, so the first entry never has
                // one, and it is written only when strictly greater than zero.
                if (previousLeg != null && Angle3.GreaterThan(previousLeg.Speed, Angle3.Zero))
                {
                    scheduleEntry.Add(new XAttribute("speed", previousLeg.Speed.ValueIn(Angle3.AngleUnit.Minutes)));
                }
                calculatedElement.Add(scheduleEntry);
            }
            scheduleElement.Add(calculatedElement);
            schedulesElement.Add(scheduleElement);
            return schedulesElement;
        }

        /// <summary>
        /// Index 0 gives null; any other index gives the leg of the waypoint at index - 1.
        /// </summary>
        private Leg3 GetPreviousLeg(Route5 route, int index)
        {
            if (index == 0)
            {
                return null;
            }
            return route.Waypoints[index - 1].Leg;
        }

        private string ScheduleElementName
        {
            get
            {
                if (format != FileFormat.MarisRtz)
                {
                    return "waypoint";
                }
                return "waypointReference";
            }
        }

        /// <summary>
        /// Expects the waypoint to have a leg; Write only passes the preceding waypoint here.
        /// </summary>
        private static string GetLegStyle(Waypoint4 waypoint)
        {
            if (!waypoint.Leg.GreatCircle)
            {
                return "rhumb";
            }
            return "orthodrome";
        }
    }
}
