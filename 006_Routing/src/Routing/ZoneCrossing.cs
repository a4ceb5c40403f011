/*
 * Parses an XML route response into zone crossings, each carrying a name and the distance and time
 * spent inside that zone. Parsing descends from the root to a body element and then to a response
 * element. It returns an empty list with zero totals when the source is empty or any level is
 * missing. Only ERPositionOnRoute elements marked Inside are counted, and their figures are summed
 * into the out totals. An entry named DestinationPoint stays in the list, but its figures are
 * taken back out of the totals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Routing
{
	[ComVisible(false)]
	internal class ZoneCrossing
	{
		public ZoneCrossing(string name, Length2 distanceInZone, TimeSpan timeInZone)
		{
			Name = name;
			DistanceInZone = distanceInZone;
			TimeInZone = timeInZone;
		}

		public string Name { get; private set; }

		public Length2 DistanceInZone { get; private set; }

		public TimeSpan TimeInZone { get; private set; }

		public string DescribeCrossing(Length2.LengthUnit unit)
		{
			return Name + ZoneFormatter.DescribeCrossing(DistanceInZone, TimeInZone, unit);
		}

		public static List<ZoneCrossing> ParseZoneCrossings(string source, out Length2 destinationDistance, out TimeSpan destinationTime)
		{
			destinationDistance = Length2.Zero;
			destinationTime = TimeSpan.Zero;
			var result = new List<ZoneCrossing>();
			if (String.IsNullOrEmpty(source))
			{
				return result;
			}

			XElement root = XDocument.Parse(source).Root;
			if (root == null)
			{
				return result;
			}

			XElement body = root.Element(ResourceStrings.GetString(31147));
			if (body == null)
			{
				return result;
			}

			XElement response = body.Element(ResourceStrings.GetString(31063));
			if (response == null)
			{
				return result;
			}
			foreach (XElement e in response.Descendants("ERPositionOnRoute"))
			{
				XAttribute att = e.Attribute("Inside");
				// The bool cast throws FormatException when the attribute text is not a boolean.
				if ((att != null) && ((bool)att))
				{
					// The figure is in nautical miles, so 12.5 in the attribute becomes 12.5 NM.
					var distance = Length2.Multiply(Convert.ToDouble(e.Attribute("DistanceOverGroundNM").Value, CultureInfo.InvariantCulture), Length2.NauticalMile);
					XAttribute timeAtt = e.Attribute("TimeSpentNS");
					TimeSpan time = TimeSpan.Zero;
					if (timeAtt != null)
					{
						// A "NaN" or absent time leaves the crossing at zero time, though its
						// distance still counts.
						if (timeAtt.Value != "NaN")
						{
							// The value is in seconds; "90" gives 1.5 minutes.
							time = TimeSpan.FromSeconds(Convert.ToDouble(e.Attribute("TimeSpentNS").Value, CultureInfo.InvariantCulture));
						}
					}

					destinationDistance = Length2.Add(destinationDistance, distance);
					destinationTime = destinationTime + time;

					// A missing Name attribute makes this throw NullReferenceException.
					var id = e.Attribute("Name").Value;

					result.Add(new ZoneCrossing(id, distance, time));
				}
			}

			// Remove destiation
			AdjustDestinationIfPresent(result, ref destinationDistance, ref destinationTime);

			return result;
		}

		private static void AdjustDestinationIfPresent(List<ZoneCrossing> data, ref Length2 destinationDistance, ref TimeSpan destinationTime)
		{
			// Only the first case-insensitive match is used. For example, zone A at 10 NM plus
			// DestinationPoint at 4 NM sum to 14 NM, which drops back to 10 NM.
			var datum = data.Find(d => d.Name.Equals("DestinationPoint", StringComparison.InvariantCultureIgnoreCase));
			if (datum != null)
			{
				destinationDistance = Length2.Subtract(destinationDistance, datum.DistanceInZone);
				destinationTime = destinationTime - datum.TimeInZone;
			}
		}
	}
}
