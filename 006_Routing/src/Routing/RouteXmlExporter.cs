/*
 * Serializes a route into an XML file: a root element holding a parsed schema fragment, then a
 * header with route-level values, then one element per waypoint, saved to the given path. Write
 * builds the whole document in memory and calls FormatDegrees for coordinates, AddSchema for the
 * schema fragment and GetLegType for each waypoint's leg kind. The order of the root.Add calls
 * sets the element order in the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using System.Globalization;

namespace Routing
{
	internal class RouteXmlExporter : ILogWriter
	{
		public RouteXmlExporter()
		{
		}

		public void Write(Route5 route, string fileName)
		{
			// The file name without its folder or extension serves as the route name, written both
			// in the header and inside every waypoint element.
			string routeName = Path.GetFileNameWithoutExtension(fileName);
			XDocument document = new XDocument();
			XElement root = new XElement((XName)ResourceStrings.GetString(107217));
			AddSchema(root);
			XElement header = new XElement((XName)ResourceStrings.GetString(107323));
			// First() throws on a route with no waypoints, so Write needs at least one. A null ETA
			// produces an empty element rather than a formatted time.
			DateTime? eta = route.Waypoints.First().Eta;
			header.Add(new XElement((XName)ResourceStrings.GetString(11696), routeName));
			header.Add(new XElement((XName)ResourceStrings.GetString(36817), (!eta.HasValue ? null : eta.Value.ToString(ResourceStrings.GetString(48327), CultureInfo.InvariantCulture))));
			// The header's total distance is written in meters.
			header.Add(new XElement((XName)ResourceStrings.GetString(113149), RouteExtensions2.GetTotalDistance(route).ValueIn(Length2.LengthUnit.Meters)));
			header.Add(new XElement((XName)ResourceStrings.GetString(4019)));
			header.Add(new XElement((XName)ResourceStrings.GetString(113138)));
			header.Add(new XElement((XName)ResourceStrings.GetString(113166))
			{
				Value = ResourceStrings.GetString(43001)
			});
			// The export time uses UTC and invariant culture, so the text doesn't depend on the
			// machine's time zone or locale.
			header.Add(new XElement((XName)ResourceStrings.GetString(113177), DateTime.UtcNow.ToString(ResourceStrings.GetString(113202), CultureInfo.InvariantCulture)));
			header.Add(new XElement((XName)ResourceStrings.GetString(113205), false));
			root.Add(header);
			// Waypoint sequence numbers are 1-based, so a three-waypoint route gets 1, 2 and 3.
			int index = 1;
			using (List<Waypoint4>.Enumerator enumerator = route.Waypoints.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Waypoint4 waypoint = enumerator.Current;
					XElement waypointElement = new XElement((XName)ResourceStrings.GetString(107342));
					waypointElement.Add(new XElement((XName)ResourceStrings.GetString(22417))
					{
						Value = routeName
					});
					waypointElement.Add(new XElement((XName)ResourceStrings.GetString(113222))
					{
						Value = index.ToString()
					});
					// For an unnamed waypoint the name element is left out, not written empty.
					if (!string.IsNullOrEmpty(waypoint.Name))
					{
						waypointElement.Add(new XElement((XName)ResourceStrings.GetString(11696), waypoint.Name));
					}
					waypointElement.Add(new XElement((XName)ResourceStrings.GetString(37018), FormatDegrees(waypoint.Lat)));
					waypointElement.Add(new XElement((XName)ResourceStrings.GetString(37035), FormatDegrees(waypoint.Lon)));
					// These elements carry the same constant values for every waypoint. Only the
					// index, name, position and leg type vary from one waypoint to the next.
					waypointElement.Add(new XElement((XName)ResourceStrings.GetString(113251), ResourceStrings.GetString(70079)));
					waypointElement.Add(new XElement((XName)ResourceStrings.GetString(113272), ResourceStrings.GetString(113291)));
					waypointElement.Add(new XElement((XName)ResourceStrings.GetString(113296), ResourceStrings.GetString(70079)));
					waypointElement.Add(new XElement((XName)ResourceStrings.GetString(107437), ResourceStrings.GetString(70079)));
					waypointElement.Add(new XElement((XName)ResourceStrings.GetString(113347), ResourceStrings.GetString(70079)));
					waypointElement.Add(new XElement((XName)ResourceStrings.GetString(107369), GetLegType(waypoint)));
					root.Add(waypointElement);
					index++;
				}
			}
			document.Add(root);
			// XDocument.Save overwrites any existing file at this path.
			document.Save(fileName);
		}

		/// <summary>
		/// Passes the raw degree value through Angle4 and prints the result with invariant culture,
		/// so the decimal separator is always a period.
		/// </summary>
		private static string FormatDegrees(double value)
		{
			double degrees = Angle4.FromDegrees(value).Degrees;
			return degrees.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Parses the schema XML held in resources and appends it as a child. Write calls this
		/// before adding the header, so the schema comes first under the root.
		/// </summary>
		private static void AddSchema(XElement element)
		{
			element.Add(XElement.Parse(RouteResources.SperryRouteSchema));
		}

		/// <summary>
		/// A waypoint without a leg gets the same value as a non-great-circle leg. Only a
		/// great-circle leg gets the other value.
		/// </summary>
		private static string GetLegType(Waypoint4 waypoint)
		{
			if ((waypoint.Leg == null))
			{
				return (ResourceStrings.GetString(113050));
			}
			if (!waypoint.Leg.GreatCircle)
			{
				return (ResourceStrings.GetString(113050));
			}
			return (ResourceStrings.GetString(113418));
		}
	}
}
