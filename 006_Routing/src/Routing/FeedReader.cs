using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Routing
{
	class FeedReader : IDocumentReader
	{
		public bool CanRead(string path)
		{
			// The path matches only when its lowercased extension equals the resource string
			// exactly.
			return PathExtensions.GetLowerExtension(path) == ResourceStrings.GetString(103938);
		}

		public List<Route5> ParseRecords(Stream stream)
		{
			List<RouteSchedule> schedules = ReadDocument(stream);

			// ReadDocument always returns one schedule, so the result holds one mapped route.
			return schedules.Select(schedule => RouteMapper.MapRoute(schedule)).ToList();
		}

		internal List<RouteSchedule> ReadDocument(Stream stream)
		{
			// All waypoints go into one route; the stream is read only when the waypoint sequence
			// is enumerated.
			Route4 route = new Route4(ReadWayPoints(stream));

			return new List<RouteSchedule>
			{
				new RouteSchedule(route, null)
			};
		}

		private IEnumerable<WayPoint2> ReadWayPoints(Stream stream)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Ignore;

			using(XmlReader reader = XmlReader.Create(stream, settings))
			{
				// MoveToContent skips the declaration and whitespace so the root element's name
				// can be checked.
				reader.MoveToContent();

				if(reader.Name != ResourceStrings.GetString(110471))
				{
					throw new InvalidDataException(ResourceStrings.GetString(465833));
				}

				do
				{
					// ReadFrom leaves the reader on the node after the element, so this loop
					// re-checks it; calling Read instead would skip a waypoint that directly
					// follows another.
					while(reader.NodeType == XmlNodeType.Element && reader.Name == ResourceStrings.GetString(105540))
					{
						yield return ReadWayPoint(reader);
					}
				}
				while(reader.Read());
			}
		}

		private WayPoint2 ReadWayPoint(XmlReader reader)
		{
			XElement element = (XElement)XNode.ReadFrom(reader);

			string comment = string.Empty;

			// A missing comment attribute leaves the comment empty.
			XAttribute commentAttribute = element.Attribute(ResourceStrings.GetString(105035));

			if(commentAttribute != null)
			{
				comment = (string)commentAttribute;
			}

			// The name and both angle attributes are required; angles are degree values scaled by
			// one degree, and the leg is GreatCircle only for the exact matching value, otherwise
			// RhumbLine.
			return RouteBuilder.Create(
				element.Attribute(ResourceStrings.GetString(22473)).Value,
				comment,
				(Coordinate3?)null,
				Angle4.Multiply(RouteParsing.ParseDouble(element.Attribute(ResourceStrings.GetString(34722)).Value), Angle4.OneDegree),
				Angle4.Multiply(RouteParsing.ParseDouble(element.Attribute(ResourceStrings.GetString(34729)).Value), Angle4.OneDegree),
				element.Attribute(ResourceStrings.GetString(104878))?.Value == ResourceStrings.GetString(22139) ? RouteLeg2.LegKind.GreatCircle : RouteLeg2.LegKind.RhumbLine,
				(Length2?)null,
				(Length2?)null,
				(Length2?)null
			);
		}
	}
}
