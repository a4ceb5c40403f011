using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Routing
{
	class FeedReader : IDocumentReader
	{
		public bool Exists(string a)
		{
			return PathExtensions.GetLowerExtension(a) == ResourceStrings.GetString(103938);
		}

		public List<Route5> ParseRecords(Stream a)
		{
			List<RouteSchedule> b = ReadDocument(a);

			return b.Select(c => RouteMapper.MapRoute(c)).ToList();
		}

		internal List<RouteSchedule> ReadDocument(Stream a)
		{
			Route4 b = new Route4(ReadWayPoints(a));

			return new List<RouteSchedule>
			{
				new RouteSchedule(b, null)
			};
		}

		private IEnumerable<WayPoint2> ReadWayPoints(Stream a)
		{
			XmlReaderSettings d = new XmlReaderSettings();
			// DTDs are skipped rather than rejected, so a file with a doctype still loads.
			d.DtdProcessing = DtdProcessing.Ignore;

			using(XmlReader b = XmlReader.Create(a, d))
			{
				b.MoveToContent();

				// The root element name is checked before any waypoint is read, so a wrong
				// document fails at once.
				if(b.Name != ResourceStrings.GetString(110471))
				{
					throw new InvalidDataException(ResourceStrings.GetString(465833));
				}

				do
				{
					// XNode.ReadFrom consumes the whole element and leaves the reader on the next
					// node, so the inner loop handles sibling waypoints back to back; calling
					// Read() here as well would skip one.
					while(b.NodeType == XmlNodeType.Element && b.Name == ResourceStrings.GetString(105540))
					{
						yield return ReadWayPoint(b);
					}
				}
				while(b.Read());
			}
		}

		private WayPoint2 ReadWayPoint(XmlReader a)
		{
			XElement b = (XElement)XNode.ReadFrom(a);

			string c = string.Empty;

			// A missing comment attribute becomes an empty string; name, latitude and longitude
			// attributes are required.
			XAttribute d = b.Attribute(ResourceStrings.GetString(105035));

			if(d != null)
			{
				c = (string)d;
			}

			return RouteBuilder.Create(
				b.Attribute(ResourceStrings.GetString(22473)).Value,
				c,
				(Coordinate3?)null,
				Angle4.Multiply(RouteParsing.ParseDouble(b.Attribute(ResourceStrings.GetString(34722)).Value), Angle4.OneDegree),
				Angle4.Multiply(RouteParsing.ParseDouble(b.Attribute(ResourceStrings.GetString(34729)).Value), Angle4.OneDegree),
				b.Attribute(ResourceStrings.GetString(104878))?.Value == ResourceStrings.GetString(22139) ? RouteLeg2.LegKind.GreatCircle : RouteLeg2.LegKind.RhumbLine,
				(Length2?)null,
				(Length2?)null,
				(Length2?)null
			);
		}
	}
}
