/*
 * Serialises a route to an XML file by building the whole document in memory with LINQ to XML and
 * saving it in one step at the end. Write walks the route's waypoints twice: once for per-waypoint
 * geometry and leg limits, and a second time, only when every ETA is valid, for a schedule of
 * times and speeds. GetGreatCircleFlag turns each waypoint's leg setting into 0 or 1. Every
 * element and attribute name comes from ResourceStrings lookups, so the output format depends on
 * those entries. Missing legs or invalid leg values become 0 rather than omitted attributes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Routing
{
    /// <summary>
    /// Holds no state, so one instance can be reused for any number of routes and files.
    /// </summary>
    internal class RouteXmlWriter : ILogWriter
    {
        public RouteXmlWriter()
        {
        }

        /// <summary>
        /// Builds root, waypoint list, schedules and extensions in that order, and touches the file
        /// only at the final Save. An exception thrown while building therefore leaves any existing
        /// file unchanged.
        /// </summary>
        public void Write(
            Route5 route,
            string fileName)
        {
            XDocument document = new XDocument();
            // The root is tagged with the output file's name stem, so "routes/north.xml" yields
            // "north"; renaming the file changes this value.
            XElement root = new XElement(
                XName.Get(ResourceStrings.GetString(112181)),
                new XAttribute(
                    XName.Get(ResourceStrings.GetString(110488)),
                    Path.GetFileNameWithoutExtension(fileName)),
                new XAttribute(
                    XName.Get(ResourceStrings.GetString(112200)),
                    ResourceStrings.GetString(112219))
                );
            // Both attributes derive from the waypoint count: a three-waypoint route writes 3 and
            // 4.
            XElement waypointsElement = new XElement(
                XName.Get(ResourceStrings.GetString(105521)),
                new XAttribute(
                    XName.Get(ResourceStrings.GetString(110543)),
                    route.Waypoints.Count),
                new XAttribute(
                    XName.Get(ResourceStrings.GetString(112222)),
                    route.Waypoints.Count + 1)
                );
            // First pass; waypoint elements keep the order of route.Waypoints.
            foreach (Waypoint4 waypoint in route.Waypoints)
            {
                XElement waypointElement = new XElement(
                    XName.Get(ResourceStrings.GetString(105540)));
                waypointElement.Add(
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(105035)),
                        waypoint.Name)
                    );
                waypointElement.Add(
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(22473)),
                        waypoint.Id)
                    );
                // Latitude and longitude are scaled by 60 here, so 1.5 is written as 90.
                // SimpleRouteWriter writes the same fields unscaled.
                waypointElement.Add(
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(34722)),
                        waypoint.Lat * 60)
                    );
                waypointElement.Add(
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(34729)),
                        waypoint.Lon * 60)
                    );
                // Written as 1 or 0 by GetGreatCircleFlag, which also covers a null Leg.
                waypointElement.Add(
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(104878)),
                        GetGreatCircleFlag(waypoint))
                    );
                // Leg is the only source of the three limit values, so it must be checked before
                // any of them is read.
                if (waypoint.Leg != null)
                {
                    XElement portElement;
                    // These locals are aliases of waypointElement, not new elements, so the port,
                    // starboard and depth attributes all land on the waypoint element itself.
                    portElement = waypointElement;
                    XName portName;
                    portName = XName.Get(ResourceStrings.GetString(105557));
                    double portCrossTrack;
                    // An invalid value is written as 0 instead of being left out, which keeps the
                    // attribute set identical on every waypoint.
                    if (!waypoint.Leg.PlannedPortCrossTrack.IsValid)
                    {
                        portCrossTrack = 0;
                    }
                    else
                    {
                        portCrossTrack = waypoint.Leg.PlannedPortCrossTrack.ValueIn(Length2.LengthUnit.NauticalMiles);
                    }
                    portElement.Add(
                        new XAttribute(
                            portName,
                            portCrossTrack)
                        );

                    XElement stbdElement;
                    stbdElement = waypointElement;
                    XName stbdName;
                    stbdName = XName.Get(ResourceStrings.GetString(105572));
                    double stbdCrossTrack;
                    if (!waypoint.Leg.PlannedStbdCrossTrack.IsValid)
                    {
                        stbdCrossTrack = 0;
                    }
                    else
                    {
                        stbdCrossTrack = waypoint.Leg.PlannedStbdCrossTrack.ValueIn(Length2.LengthUnit.NauticalMiles);
                    }
                    stbdElement.Add(
                        new XAttribute(
                            stbdName,
                            stbdCrossTrack)
                        );

                    XElement depthElement;
                    depthElement = waypointElement;
                    XName depthName;
                    depthName = XName.Get(ResourceStrings.GetString(105585));
                    double safeDepth;
                    if (!waypoint.Leg.PlannedSafeDepth.IsValid)
                    {
                        safeDepth = 0;
                    }
                    else
                    {
                        // Converted with the same ValueIn unit as the two cross-track values
                        // above.
                        safeDepth = waypoint.Leg.PlannedSafeDepth.ValueIn(Length2.LengthUnit.NauticalMiles);
                    }
                    depthElement.Add(
                        new XAttribute(
                            depthName,
                            safeDepth)
                        );
                }
                else
                {
                    // Same three names as in the leg branch, all 0, so waypoints without a leg
                    // still carry the full attribute set. Each name is added once per element, as
                    // XElement does not accept a duplicate attribute name.
                    waypointElement.Add(
                        new XAttribute(
                            XName.Get(ResourceStrings.GetString(105557)),
                            0)
                        );
                    waypointElement.Add(
                        new XAttribute(
                            XName.Get(ResourceStrings.GetString(105572)),
                            0)
                        );
                    waypointElement.Add(
                        new XAttribute(
                            XName.Get(ResourceStrings.GetString(105585)),
                            0)
                        );
                }

                waypointsElement.Add(waypointElement);
            }

            root.Add(waypointsElement);
            // Any waypoint without a valid ETA drops the whole schedule, leaving only an empty
            // schedules element with a count of 0 in the else branch.
            if (RouteExtensions2.AllEtasValid(route))
            {
                XElement schedulesElement;
                // The count of 1 matches the single schedule element added to it below.
                schedulesElement = new XElement(
                    XName.Get(
                        ResourceStrings.GetString(105608)),
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(112241)),
                        1));
                XElement scheduleElement;
                scheduleElement = new XElement(
                    XName.Get(
                        ResourceStrings.GetString(105633)),
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(112260)),
                        ResourceStrings.GetString(112277)),
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(112310)),
                        0),
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(112333)),
                        0),
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(112358)),
                        0)
                    );
                XElement calculatedElement = new XElement(
                    XName.Get(ResourceStrings.GetString(105656)));
                // Second pass over the same waypoints, so the entries match the waypoint elements
                // one for one and in the same order.
                foreach (Waypoint4 scheduledWaypoint in route.Waypoints)
                {
                    XElement entryElement = new XElement(
                        XName.Get(ResourceStrings.GetString(105679)));
                    entryElement.Add(
                        new XAttribute(
                            XName.Get(ResourceStrings.GetString(112375)),
                            0)
                        );
                    entryElement.Add(
                        new XAttribute(
                            XName.Get(ResourceStrings.GetString(112398)),
                            0)
                        );
                    // Formatted with the invariant culture so the text does not change with the
                    // machine's locale. The null check still supplies a fallback string even
                    // though AllEtasValid guards this branch.
                    entryElement.Add(
                        new XAttribute(
                            XName.Get(ResourceStrings.GetString(105711)),
                            scheduledWaypoint.Eta != null
                                ? scheduledWaypoint.Eta.Value.ToString(
                                    CultureInfo.InvariantCulture)
                                : ResourceStrings.GetString(70079))
                        );
                    entryElement.Add(
                        new XAttribute(
                            XName.Get(ResourceStrings.GetString(112415)),
                            ResourceStrings.GetString(112424))
                        );
                    entryElement.Add(
                        new XAttribute(
                            XName.Get(ResourceStrings.GetString(112441)),
                            ResourceStrings.GetString(112424))
                        );
                    entryElement.Add(
                        new XAttribute(
                            XName.Get(ResourceStrings.GetString(112448)),
                            ResourceStrings.GetString(112424))
                        );
                    // Stays 0 when the waypoint has no leg or its speed is invalid.
                    double speed = 0;
                    if (scheduledWaypoint.Leg != null)
                    {
                        if (scheduledWaypoint.Leg.Speed.IsValid)
                        {
                            speed = scheduledWaypoint.Leg.Speed.Value;
                        }
                    }
                    entryElement.Add(
                        new XAttribute(
                            XName.Get(ResourceStrings.GetString(105700)),
                            speed));
                    calculatedElement.Add(entryElement);
                }

                scheduleElement.Add(calculatedElement);
                schedulesElement.Add(scheduleElement);
                root.Add(schedulesElement);
            }
            else
            {
                // Keeps the schedules element present with a count of 0, so the document has the
                // same top-level layout whether or not a schedule is written.
                root.Add(
                    new XElement(
                        XName.Get(ResourceStrings.GetString(105608)),
                        new XAttribute(
                            XName.Get(ResourceStrings.GetString(112241)),
                            0)
                        )
                    );
            }

            // Nine child elements are added empty, with no attributes or content.
            XElement extensionsElement = new XElement(
                XName.Get(ResourceStrings.GetString(112467)));
            extensionsElement.Add(
                new XElement(
                    XName.Get(ResourceStrings.GetString(112482)))
                );
            extensionsElement.Add(
                new XElement(
                    XName.Get(ResourceStrings.GetString(112507)))
                );
            extensionsElement.Add(
                new XElement(
                    XName.Get(ResourceStrings.GetString(112526)))
                );
            extensionsElement.Add(
                new XElement(
                    XName.Get(ResourceStrings.GetString(112559)))
                );
            extensionsElement.Add(
                new XElement(
                    XName.Get(ResourceStrings.GetString(112576)))
                );
            extensionsElement.Add(
                new XElement(
                    XName.Get(ResourceStrings.GetString(112595)))
                );
            extensionsElement.Add(
                new XElement(
                    XName.Get(ResourceStrings.GetString(112610)))
                );
            extensionsElement.Add(
                new XElement(
                    XName.Get(ResourceStrings.GetString(112621)))
                );
            extensionsElement.Add(
                new XElement(
                    XName.Get(ResourceStrings.GetString(112636)))
                );
            root.Add(extensionsElement);
            document.Add(root);
            // XDocument.Save creates the file or overwrites an existing one at that path.
            document.Save(fileName);
        }

        /// <summary>
        /// Returns 1 only when a leg exists and its GreatCircle is true; a missing leg counts as 0.
        /// </summary>
        private static int GetGreatCircleFlag(
            Waypoint4 waypoint)
        {
            if (waypoint.Leg == null)
            {
                return 0;
            }
            if (!waypoint.Leg.GreatCircle)
            {
                return 0;
            }
            return 1;
        }
    }
}
