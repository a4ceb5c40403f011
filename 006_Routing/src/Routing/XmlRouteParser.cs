/*
 * Reads a NAV XML document into route records, one per distinct last_wp value. DocumentToParts
 * checks the root, reads an optional ETA and groups the waypoints built by ParseWaypoint.
 * ParseRecords turns each group into a Route5 and puts the ETA on the first waypoint of the first
 * route.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
	class XmlRouteParser : IDocumentReader
	{
		#region IDocumentReader
		public bool CanRead(string path)
		{
			return PathExtensions.GetLowerExtension(path) == ResourceStrings.GetString(103851);
		}
		#endregion

		#region Parse poseidon nav

		private static Dictionary<string, List<Waypoint4>> 
		  DocumentToParts(XDocument doc, out DateTimeOffset? eta)
		{
			Dictionary<string, List<Waypoint4>> result =
			  new Dictionary<string, List<Waypoint4>>();

			if (doc.Root.Name.LocalName != "nav")
				throw new System.IO.InvalidDataException("File is not a NAV");

			var etaElement = doc.Root.Element("steps")?.Element("eta");
			eta = null;
			if (etaElement != null)
			{
				if (!StringExtensions.IsEmptyText(etaElement.Value))
				{
					DateTimeOffset parsedEta;
					// An ETA that fails to parse is ignored, which leaves eta null.
					if (DateTimeOffset.TryParse(etaElement.Value, out parsedEta))
					{
						eta = parsedEta;
					}
				}   
			}

			foreach (var wpElem in doc.Root.Elements("waypoint"))
			{
				string section;
				Waypoint4 waypoint = ParseWaypoint(wpElem, out section);
				// Id is the waypoint's index within its group, so the third waypoint sharing a
				// last_wp value gets 2. A waypoint with no last_wp element gives a null key, and
				// the dictionary throws on it.
				if (result.ContainsKey(section))
				{
					var wpList = result[section];
					waypoint.Id = wpList.Count;
					wpList.Add(waypoint);
				}
				else
				{
					waypoint.Id = 0;

					result.Add(
						section,
						new List<Waypoint4>() { waypoint });
				}
			}

			return result;
		}

		private static Waypoint4 ParseWaypoint(
		  XElement p,
		  out string section)
		{
			section = p.Element("last_wp")?.Value;
			string name = p.Element("name")?.Value;
			// Lat and lon are read as radians and stored in degrees. A missing element makes the
			// cast throw.
			Angle4 lat = Angle4.Multiply((double)p.Element("lat"), Angle4.OneRadian);
			Angle4 lon = Angle4.Multiply((double)p.Element("lon"), Angle4.OneRadian);
			string gcString = p.Element("leg").Value;

			var result = new Waypoint4()
			{
				Name = name,
				Lat = lat.InDegrees,
				Lon = lon.InDegrees,
				Leg = new Leg3()
				{
					GreatCircle = gcString.Equals("gc", StringComparison.InvariantCultureIgnoreCase)
				}
			};

			var speedElem = p.Element("speed");
			if (speedElem != null)
			{
				// Only a valid, positive speed is set, and it is then marked fixed. Zero or
				// negative values leave the leg unchanged.
				Angle3 speed = Angle3.FromDegrees((double)speedElem);
				if (speed.IsValid)
				{
					if (Angle3.GreaterThan(speed, Angle3.Zero))
					{
						result.Leg.Speed = speed;
						result.Leg.SpeedFixed = true;
					}
				}
			}

			return result;
		}
		#endregion

		#region IDocumentReader
		public List<Route5> ParseRecords(System.IO.Stream stream)
		{
			List<Route5> result = new List<Route5>();

			DateTimeOffset? eta;

			var xdoc = XDocument.Load(stream);

			Dictionary<string, List<Waypoint4>> parts = DocumentToParts(xdoc, out eta);

			foreach(var p in parts)
			{
				result.Add(new Route5() { Name = p.Key, Waypoints = p.Value });
			}

			if (eta.HasValue)
			{
				// If there is an ETA but the document has no waypoints, First throws.
				var part = result.First();
				part.Waypoints.First().Eta = eta.Value.UtcDateTime;
				part.Waypoints.First().EtaFixed = true;
			}

			return result;
		}
		#endregion
	}
}
