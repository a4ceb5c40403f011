/*
 * Turns one XML route document into a single Route5. ParseRecords checks the root name, namespace
 * and version, then stores the root's namespace in _xePolDataNamespace. ChildElement and every
 * later element lookup rely on that field, so the assignment must come before any child is read.
 * Default leg values from the junctions element seed a clone for each route point, and leg details
 * from each following point are copied onto the point before it. An optional current-course
 * section then overwrites speeds and arrival times. Malformed input surfaces as
 * FileFormatException, InvalidDataException or the exceptions raised by the XElement conversions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    internal class XmlRouteReader : IDocumentReader
    {
        /// <summary>
        /// Matches on the lower-cased extension, the same constant ZipRouteReader uses to find the
        /// entry inside an archive.
        /// </summary>
        public bool CanRead(string filename)
        {
            return PathExtensions.GetLowerExtension(filename) == userStrings.S_FILEFILTER_ROUTEIMPORT_KNT;
        }

        public List<Route5> ParseRecords(Stream stream)
        {
            var xDocument = XDocument.Load(stream);
            var xNode = xDocument.Root;
            // The root name is compared ignoring case, while VerifyNamespace below needs an exact
            // namespace match.
            if (!xNode.Name.LocalName.Equals(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_RouteName, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new FileFormatException(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_ROOT_RQD);
            }
            VerifyNamespace(xNode.Name.NamespaceName);
            _xePolDataNamespace = XNamespace.Get(xNode.Name.NamespaceName);
            // A missing version attribute casts to null and reaches VerifyVerison as null.
            VerifyVerison((string) xNode.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_VERSION));
            // The route name comes from the value attribute of the name child; if that child is
            // missing, ChildElement returns null and this line throws NullReferenceException.
            var routeName = (string) ChildElement(xNode, userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_NAME).Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_VALUE);
            var routeData = ChildElement(xNode, userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLROUTE);
            // Built before the points are read because ConvertWaypoint clones it for each point.
            var defaultLegProps = GetDefaultLegProperties(routeData);
            // The query is deferred and runs again for Any and for the Select and Skip inside
            // LoadRoute. It takes only direct children with the route point name in the root's
            // namespace.
            var knRouteElements = from xEl in routeData.Elements(_xePolDataNamespace + userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLROUTEPOINT)
                select xEl;
            // Rejecting an empty list here means LoadRoute always has at least one waypoint.
            if (!knRouteElements.Any())
            {
                throw new FileFormatException(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_EMPTY);
            }

            var route = LoadRoute(routeName, defaultLegProps, knRouteElements);
            var xeCurrentCourse = ChildElement(xNode, userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_CURRCOURSE);
            if (xeCurrentCourse != null)
            {
                // Only the first direction element under the current course is used; a course
                // without one leaves the route unchanged.
                var ePolDir = xeCurrentCourse.Elements(_xePolDataNamespace + userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLDIR).FirstOrDefault();
                if (ePolDir != null)
                {
                    LoadCourseToPoints(route, ePolDir);
                }
            }
            // The interface returns a list, and this reader fills it with exactly one route.
            return new List<Route5>(1){route};
        }

        private void VerifyNamespace(string ns)
        {
            // Uses default string equality, so the namespace must match one accepted value
            // character for character, including case; the message appends the rejected namespace.
            if (!new[]
                {
                    userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_NAMESPACE_10,
                    userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_NAMESPACE_21,
                    userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_NAMESPACE_22,
                    userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_NAMESPACE_29,
                }.Contains(ns))
            {
                throw new FileFormatException(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_NAMESPACE + ns);
            }
        }

        /// <summary>
        /// Example with points A, B, C: all three become waypoints, then Skip(1) gives B and C, so
        /// B's leg element fills A's leg and C's fills B's. C keeps the default leg cloned from
        /// defaultLegProps. The indexes line up because Waypoints and the query follow the same
        /// element order.
        /// </summary>
        private Route5 LoadRoute(string routeName, Waypoint4 defaultLegProps, IEnumerable<XElement> knRouteElements)
        {
            var result = new Route5 {Name = routeName};
            result.Waypoints = knRouteElements.Select(xel => ConvertWaypoint(xel, defaultLegProps)).ToList();
            var xLegs = knRouteElements.Skip(1).ToArray();
            for (var i = 0; i < xLegs.Length; ++i)
            {
                LoadLeg(result.Waypoints[i], xLegs[i]);
            }
            return result;
        }

        /// <summary>
        /// Each point starts as a clone of the default leg properties, so attributes absent from
        /// the element keep those defaults.
        /// </summary>
        private Waypoint4 ConvertWaypoint(XElement xWpt, Waypoint4 legProps)
        {
            var wpt = legProps.Clone();
            // The id is required: the explicit int conversion throws when the attribute is
            // missing, and the later course lookups match on it.
            wpt.Id = (int) xWpt.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLROUTE_ID);
            if (xWpt.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLROUTE_SEQ) != null)
            {
                var unused = (int)xWpt.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLROUTE_SEQ);
            }

            if (xWpt.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_NAME) != null)
            {
                wpt.Name = (string) xWpt.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_NAME);
            }
            if (xWpt.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLROUTE_TURNRADIUS) != null)
            {
                // Turn radius is read as nautical miles, the same unit ToDistance produces.
                wpt.TurnRadius = new Length2((double) xWpt.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLROUTE_TURNRADIUS), Length2.LengthUnit.NauticalMiles);
            }

            var polPos = ChildElement(xWpt, userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLPOS);
            // Elements coming from LoadRoute were selected by this local name, so their
            // coordinates are read. A point without the position child leaves polPos null, and the
            // attribute read then throws.
            if (xWpt.Name.LocalName.Equals(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLROUTEPOINT, StringComparison.InvariantCulture))
            {
                wpt.Lat = (double) polPos.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_LAT);
                wpt.Lon = (double) polPos.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_LON);
            }
            return wpt;
        }

        /// <summary>
        /// Leaves the waypoint's leg untouched when xLeg has no leg child, and sets great circle,
        /// starboard cross track or port cross track only when its attribute exists. It writes
        /// through wpt.Leg, so the waypoint must already carry a Leg object; CreateDefaultWaypoint
        /// supplies one.
        /// </summary>
        private void LoadLeg(Waypoint4 wpt, XElement xLeg)
        {
            // Load new leg for this waypoint.
            var xLegElement = ChildElement(xLeg, userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEG);
            if (xLegElement == null) return;
            if(xLegElement.HasAttribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEG_GCIRCLE))
                wpt.Leg.GreatCircle = ParseGreatCircle((string)xLegElement.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEG_GCIRCLE));
            // Cross-track values are plain numbers converted to nautical miles by ToDistance.
            if(xLegElement.HasAttribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEG_PLANNEDSTBDXTK))
                wpt.Leg.PlannedStbdCrossTrack = ToDistance((double)xLegElement.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEG_PLANNEDSTBDXTK));
            if(xLegElement.HasAttribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEG_PLANNEDPORTXTK))
                wpt.Leg.PlannedPortCrossTrack = ToDistance((double)xLegElement.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEG_PLANNEDPORTXTK));
        }

        /// <summary>
        /// Lower-cases the text with invariant rules and accepts two spellings that yield false and
        /// two that yield true. Anything else throws InvalidDataException quoting the original
        /// value, not the lower-cased one.
        /// </summary>
        private static bool ParseGreatCircle(string value)
        {
            var lower = value.ToLowerInvariant();
            if (lower == userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_GCIRCLE_FALSE || lower == userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_GCIRCLE_0)
            {
                return false;
            }
            if (lower == userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_GCIRCLE_TRUE || lower == userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_GCIRCLE_1)
            {
                return true;
            }
            throw new InvalidDataException(userStrings.S_FILEFORMAT_BAD_BOOLEAN + value);
        }

        /// <summary>
        /// Qualifies the child name with the root's namespace and returns null when no such child
        /// exists; callers check for null where the child is optional.
        /// </summary>
        private XElement ChildElement(XElement xe, string childName)
        {
            return xe.Element(_xePolDataNamespace + childName);
        }

        /// <summary>
        /// Only trailing lowercase z characters are trimmed, and a value holding only a time gets
        /// the current date from DateTime.Parse.
        /// </summary>
        private DateTime LoadDateTimeZ(XAttribute attr)
        {
            // The time format returned from PolData in KNT files is of the format 13:58:00.000z which is not recognized by .NET as a valid Universal Date and Time.
            // So, have to strip off the 'z' at the end and use the AssumeUniversal flag in the conversion to indicate this is a UTC time.
            return DateTime.Parse(attr.Value.TrimEnd('z'), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
        }

        /// <summary>
        /// Returns the waypoint before the one whose id matches, because the leg that ends at the
        /// matched point is stored on the earlier point. The search starts at index 1, so a match
        /// on the first waypoint, or no match at all, yields null. Example: with ids 10, 20 and 30,
        /// id 30 returns the waypoint with id 20.
        /// </summary>
        private Waypoint4 FindNextLegInfo(Route5 route, int id)
        {
            Waypoint4 result = null;
            for (var i = 1; i < route.Waypoints.Count; ++i)
            {
                if(route.Waypoints[i].Id == id)
                {
                   result = route.Waypoints[i-1];
                   break;
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike FindNextLegInfo, an unknown id is not skipped: First throws
        /// InvalidOperationException.
        /// </summary>
        private Waypoint4 FindWayPointById(Route5 route, int id)
        {
            return route.Waypoints.First(w => w.Id == id);
        }

        /// <summary>
        /// Neutral leg values used when the route gives no defaults: zero turn radius and cross
        /// tracks, great circle off, and an empty speed.
        /// </summary>
        private Waypoint4 CreateDefaultWaypoint()
        {
            return new Waypoint4{TurnRadius = Length2.Zero, Leg = new Leg3{GreatCircle = false, Speed = Angle3.Empty, PlannedPortCrossTrack = Length2.Zero, PlannedStbdCrossTrack = Length2.Zero}};
        }

        // Leg properties found in the polROUTE node.
        private Waypoint4 GetDefaultLegProperties(XElement ePolPrefs)
        {
            // The junctions element is looked up under the route element; when it is absent, the
            // plain defaults are returned.
            var eJuncts = ChildElement(ePolPrefs, userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLJUNCTS);
            if (eJuncts == null) return CreateDefaultWaypoint();
            var lp = CreateDefaultWaypoint();
            if(eJuncts.HasAttribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLROUTE_TURNRADIUS))
                lp.TurnRadius = ToDistance((double)eJuncts.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLROUTE_TURNRADIUS));
            // Leg defaults sit in a leg child of the junctions element and are read by the same
            // LoadLeg used for each point.
            LoadLeg(lp, eJuncts);
            return lp;
        }

        internal static Length2 ToDistance(double value)
        {
            return new Length2(value, Length2.LengthUnit.NauticalMiles);
        }

        /// <summary>
        /// Unlike the namespace check, the version match ignores case; the message appends the
        /// rejected value followed by a closing constant.
        /// </summary>
        private static void VerifyVerison(string version)
        {
            if (!new[]
                {
                    userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_VERSION_1,
                    userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_VERSION_3,
                    userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_VERSION_PLANEDGE,
                }.Contains(version, StringComparer.InvariantCultureIgnoreCase))
            {
                throw new FileFormatException(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_INVALID_VERSION + version + userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_DOT);
            }
        }

        // Load course information. Course is defined as the leg that follows the waypoint.
        private void LoadCourseToPoints(Route5 route, XElement xCurrCourse)
        {
            // When both leg lists exist, the planned-edge list is loaded first with its values
            // marked not fixed. The other list then overwrites any waypoint it also names and
            // marks it fixed. With only the planned-edge list present, its values count as fixed.
            var dirLegsXEl = ChildElement(xCurrCourse, userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEGS);
            var hasDirLegs = dirLegsXEl != null;
            var dirLegsXNode = ChildElement(xCurrCourse, userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEGS_PLANNEDGE);
            if (dirLegsXNode != null)
            {
                LoadCourseInformation(route, dirLegsXNode, !hasDirLegs);
            }
            if (hasDirLegs)
            {
                LoadCourseInformation(route, dirLegsXEl, true);
            }
        }

        /// <summary>
        /// Applies one leg list in document order, so a later entry for the same id wins. lowNumber
        /// becomes the SpeedFixed or EtaFixed flag of every value written.
        /// </summary>
        private void LoadCourseInformation(Route5 route, XElement dirLegsXNode, bool lowNumber)
        {
            using (var enumLegs = dirLegsXNode.Elements(_xePolDataNamespace + userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEG).GetEnumerator())
            {
                while (enumLegs.MoveNext())
                {
                    var xCourse = enumLegs.Current;
                    var wptId = (int)xCourse.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_ID);
                    if (xCourse.HasAttribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_SPEED))
                    {
                        // Speed for the leg that ends at waypoint wptId is stored on the waypoint
                        // before it, and ids with no earlier waypoint are ignored. Example: an
                        // entry with id 20 in the route 10, 20, 30 sets the leg speed of waypoint
                        // 10.
                        var prevWaypoint = FindNextLegInfo(route, wptId);
                        if (prevWaypoint != null)
                        {
                            // Speed is stored as an Angle3 in minutes.
                            prevWaypoint.Leg.Speed = new Angle3((double)xCourse.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_SPEED), Angle3.AngleUnit.Minutes);
                            prevWaypoint.Leg.SpeedFixed = lowNumber;
                        }
                    }
                    if (xCourse.HasAttribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_ETA))
                    {
                        var eta = LoadDateTimeZ(xCourse.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_ETA));
                        // An ETA for an id that is not in the route makes FindWayPointById throw.
                        var wpt = FindWayPointById(route, wptId);
                        wpt.Eta = eta;
                        wpt.EtaFixed = lowNumber;
                    }
                    // When both the eta and arrival attributes exist, the arrival time is written
                    // second and replaces the ETA just set.
                    if (!xCourse.HasAttribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_ATZ)) continue;
                    var arrivalTime = LoadDateTimeZ(xCourse.Attribute(userStrings.S_FILEFORMAT_ROUTEIMPORT_KNT_ATZ));
                    var arrivalWaypoint = FindWayPointById(route, wptId);
                    arrivalWaypoint.Eta = arrivalTime;
                    arrivalWaypoint.EtaFixed = lowNumber;
                }
            }
        }

        /// <summary>
        /// Namespace of the current document's root, reassigned on each ParseRecords call; every
        /// element lookup depends on it.
        /// </summary>
        private XNamespace _xePolDataNamespace;
    }
}
