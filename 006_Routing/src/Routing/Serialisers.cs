/*
 * Five ILogWriter implementations each turn a Route5 into a file at the given path, in one of five
 * formats: two XML layouts, a plain-text report and two fixed-layout binary formats. Each Write
 * walks settings.Waypoints in list order and reads position, name, ETA and the leg's great-circle
 * flag, with some formats also using cross-track limits or speed. The classes share no state, and
 * a single Write call does all of the work. An existing file at the path is replaced, because each
 * class saves with XDocument.Save, XElement.Save, File.WriteAllText or a FileStream opened with
 * FileMode.Create.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Routing
{
	/// <summary>
	/// Builds a namespaced XML route whose routename is the file name without its extension, with
	/// one Waypoint element per route waypoint.
	/// </summary>
	internal class GpxRouteExporter : ILogWriter
	{
		public void Write(Route5 settings, string filename)
		{
			var document = new XDocument();
			var namespaceResult = XNamespace.Get("http://www.maxsea.com/schema/rsg8-route");
			var result = new XElement(namespaceResult + "RSG8Route",
				new XAttribute("routename", Path.GetFileNameWithoutExtension(filename)),
				new XAttribute("routeversion", 1));
			var waypointsElement = new XElement(namespaceResult + "Waypoints");
			foreach (var w in settings.Waypoints)
			{
				var waypointElement = new XElement(namespaceResult + "Waypoint");
				var positionElement = new XElement(namespaceResult + "Position");
				positionElement.Add(new XAttribute("lat", w.Lat));
				positionElement.Add(new XAttribute("lon", w.Lon));
				waypointElement.Add(positionElement);
				var nameElement = new XElement(namespaceResult + "Name")
				{
					Value = GetLegType(w)
				};
				waypointElement.Add(nameElement);
				// The cross-track value is written only when the port and starboard planned limits
				// are equal. With port 0.2 nm and starboard 0.2 nm it writes "0.2", while with 0.2
				// and 0.3, or with no leg, it writes "0".
				var xtd = 0.0;
				if (w.Leg != null &&
					Length2.IsEqual(w.Leg.PlannedPortCrossTrack, w.Leg.PlannedStbdCrossTrack))
				{
					xtd = w.Leg.PlannedPortCrossTrack.NauticalMiles;
				}
				var pointElement = new XElement(namespaceResult + "Points");
				var legElement = new XElement(namespaceResult + "LegXTD")
				{
					Value = xtd.ToString(CultureInfo.InvariantCulture)
				};
				pointElement.Add(legElement);
				waypointElement.Add(pointElement);
				waypointsElement.Add(waypointElement);
			}
			{
				// The extensions element is added to the root before the waypoint list, so it
				// comes first in the saved document.
				var extensionsElement = new XElement(namespaceResult + "RSG8RouteExtensions",
					GetApplication(namespaceResult), GetWriteTime(namespaceResult));
				result.Add(extensionsElement);
			}
			result.Add(waypointsElement);
			document.Add(result);
			document.Save(filename);
		}

		/// <summary>
		/// A waypoint with no Leg falls through to ConstantBearing.
		/// </summary>
		private string GetLegType(Waypoint4 w)
		{
			if (w.Leg != null)
			{
				if (w.Leg.GreatCircle)
					return "GreatCircle";
			}
			return "ConstantBearing";
		}

		private XElement GetWriteTime(XNamespace namespaceResult)
		{
			var t = DateTime.UtcNow;
			// The quoted colons stay literal whatever the culture's time separator is, and the "Z"
			// suffix marks the value as UtcNow.
			var time = t.ToString("yyyy-MM-ddTHH':'mm':'ss",
					 CultureInfo.CurrentCulture) + "Z";
			return new XElement(namespaceResult + "RSG8RouteWriteTime", time);
		}

		private XElement GetApplication(XNamespace namespaceResult)
		{
			var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

			var company = GetAttribute<AssemblyCompanyAttribute>(a => a.Company);
			var product = GetAttribute<AssemblyProductAttribute>(a => a.Product);

			var application = company + " " + product + " " + version;
			return new XElement(namespaceResult + "RSG8RouteWriteApp", application);
		}

		private string GetAttribute<TAttribute>(Func<TAttribute, string> del) where TAttribute : Attribute
		{
			// Distinct stops the same assembly from being checked twice when the executing and
			// calling assemblies are one. The first assembly that carries the attribute wins, and
			// the method returns null if neither carries it.
			var assemblies = new[]
			{
				Assembly.GetExecutingAssembly(),
				Assembly.GetCallingAssembly()
			}.Distinct();
			string result = null;
			foreach (var assembly in assemblies)
			{
				var attribute = assembly.GetCustomAttribute<TAttribute>();

				if (attribute != null)
				{
					result = del(attribute);
					break;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Assembles a localised text report line by line in a StringBuilder and then writes it out in
	/// one call.
	/// </summary>
	internal class TextReportExporter2 : ILogWriter
	{
		public void Write(Route5 settings, string filename)
		{
			var sb = new StringBuilder();
			sb.AppendLine(ResourceStrings.GetString(108449));
			sb.AppendLine("");
			sb.AppendLine(ResourceStrings.GetString(108530));
			sb.AppendLine("");
			var routeName = string.IsNullOrEmpty(settings.Name) ? ResourceStrings.GetString(108549) : settings.Name;
			sb.AppendLine(ResourceStrings.GetString(108578) + routeName);
			sb.AppendLine("");
			sb.AppendLine(ResourceStrings.GetString(108605));
			sb.AppendLine("");
			// The null-conditional chain gives null when the route has no waypoints or the first
			// ETA is null, and the resource fallback is used instead.
			var departure = settings.Waypoints.FirstOrDefault()?.Eta?.ToString(ResourceStrings.GetString(108648), CultureInfo.InvariantCulture)
				?? ResourceStrings.GetString(108683);
			sb.AppendLine(ResourceStrings.GetString(108690) + departure);
			sb.AppendLine("");
			sb.AppendLine(ResourceStrings.GetString(108723));
			sb.AppendLine(ResourceStrings.GetString(108877));
			sb.AppendLine("");
			sb.AppendLine(ResourceStrings.GetString(108986));
			sb.AppendLine(ResourceStrings.GetString(109178));
			sb.AppendLine(ResourceStrings.GetString(109277));
			sb.AppendLine(ResourceStrings.GetString(109388));
			sb.AppendLine("");
			foreach (var w in settings.Waypoints)
			{
				var lat = DegreesToStringNS(w.Lat, new Tuple<String, String>("S", "N"));
				var lon = DegreesToStringNS(w.Lon, new Tuple<String, String>("W", "E"));
				var date = w.Eta?.ToString(ResourceStrings.GetString(69955), CultureInfo.InvariantCulture) ?? " ";
				var time = w.Eta?.ToString(ResourceStrings.GetString(33665), CultureInfo.InvariantCulture) ?? " ";
				sb.AppendLine(ResourceStrings.GetString(109624) + lat + ResourceStrings.GetString(2283) + lon
					+ ResourceStrings.GetString(109661) + date + ResourceStrings.GetString(2283) + time);
				// The leg line is skipped for the waypoint that is the same object as the list's
				// last element.
				if (!ReferenceEquals(w, settings.Waypoints.Last()))
				{
					var legType = w.Leg?.GreatCircle == true ? ResourceStrings.GetString(109705) : ResourceStrings.GetString(109694);
					// With no Leg the expression is null and the fallback resource string is
					// printed instead of a speed.
					var speed = w.Leg?.Speed.ValueIn(Angle3.AngleUnit.Minutes).ToString(ResourceStrings.GetString(49277), CultureInfo.InvariantCulture)
						?? ResourceStrings.GetString(73036);
					sb.AppendLine(ResourceStrings.GetString(109730) + legType + ResourceStrings.GetString(109763) + speed);
				}
				sb.AppendLine("");
			}
			File.WriteAllText(filename, sb.ToString(), Encoding.Default);
		}

		/// <summary>
		/// The integer cast truncates toward zero, so the sign stays on both parts. For -33.5 this
		/// gives degrees -33, minutes (-33.5 + 33) * 60 = -30 and hemisphere "S". The final Replace
		/// then removes a resource-defined substring from the formatted text.
		/// </summary>
		private string DegreesToStringNS(double value, Tuple<String, String> hemispheres)
		{
			var degrees = (int)value;
			var minutes = (value - degrees) * 60.0;
			var hemisphere = value < 0.0 ? hemispheres.Item1 : hemispheres.Item2;
			return string.Format(ResourceStrings.GetString(109784), degrees,
					minutes.ToString(ResourceStrings.GetString(109805), CultureInfo.InvariantCulture), hemisphere)
				.Replace(ResourceStrings.GetString(3107), "");
		}
	}

	/// <summary>
	/// Writes an XML mission that is named after the first waypoint's ETA time of day, with one
	/// item per waypoint holding its time offset from that ETA.
	/// </summary>
	internal class XmlTrackExporter : ILogWriter
	{
		public void Write(Route5 settings, string filename)
		{
			// First() throws InvalidOperationException on an empty waypoint list before the ETA
			// check is reached.
			var eta = settings.Waypoints.First().Eta;
			if (eta == null)
				throw new FormatException("ETA data must be present for export.");
			// The same namespace is declared as the xsi prefix and qualifies
			// noNamespaceSchemaLocation, so it serialises as xsi:noNamespaceSchemaLocation.
			var ns = (XNamespace)"http://mission.example/";
			var result = new XElement("Mission_file",
				new XAttribute(XNamespace.Xmlns + "xsi", ns),
				new XAttribute("ApplicationVersion", "1.0.0.0"),
				new XAttribute(ns + "noNamespaceSchemaLocation", "MissionFormat.xsd"),
				new XElement("Description", "Mission for cruise 1262-N"),
				new XElement("Mission",
				new XElement(ResourceStrings.GetString(104761),
				new XAttribute("Locked", "false"),
				new XElement("Name", TimeAsText(eta.Value)),
				new XElement("Active", "true"),
				new XElement("Description", ""),
				new XElement("Group", ""),
				new XElement("PrimaryLayer", "Teon"),
				new XElement("Missions", WriteMissions(settings))
				)));
			result.Save(filename);
		}

		private XElement WriteMissions(Route5 settings)
		{
			var eta = settings.Waypoints.First().Eta.Value;
			var result = new XElement("MissionSet");
			for (int i = 0; i < settings.Waypoints.Count; i++)
			{
				var w = settings.Waypoints[i];
				// The offset is rounded to whole seconds. For a first ETA of 10:00:00 and this one
				// at 10:15:30.6, 930.6 s becomes 931. Math.Round rounds halves to even, so 930.5
				// becomes 930.
				var diffTime = (w.Eta.Value - eta);
				var diffSeconds = (int)Math.Round(diffTime.TotalSeconds);
				// The waypoint's Name is stored in the Locked attribute, and During and After both
				// receive the same offset.
				var mission = new XElement("MissionSetItem",
				new XAttribute("Locked", w.Name),
			    new XElement("Latitude", LatAsText(w)),
			    new XElement("Longitude", LonAsText(w)),
				new XElement("During", diffSeconds),
			    new XElement("After", diffSeconds),
				new XElement("UserFlag", GetLegType(w)));
				result.Add(mission);
			}
			return result;
		}

		private string GetLegType(Waypoint4 w)
		{
			if (w.Leg != null)
			{
				if (w.Leg.GreatCircle) return "Course and distance";
			}
			return "Turn point";
		}

		private string LatAsText(Waypoint4 w)
		{
			return w.Lat.ToString(ResourceStrings.GetString(108444), CultureInfo.InvariantCulture);
		}
		private string LonAsText(Waypoint4 w)
		{
			return w.Lon.ToString(ResourceStrings.GetString(108444), CultureInfo.InvariantCulture);
		}
		private string TimeAsText(DateTime s)
		{
			return s.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Writes a header, then one 304-byte record per waypoint (4+4+4+124+8+8+152), then 32 zero
	/// bytes at trailerOffset.
	/// </summary>
	internal class BinaryRouteExporter : ILogWriter
	{
		public void Write(Route5 settings, string filename)
		{
			using (var writer = new BinaryWriter(new FileStream(filename, FileMode.Create)))
			{
				var header = Encoding.ASCII.GetBytes(ResourceStrings.GetString(104929));
				// The trailer never starts before 155864. For 10 waypoints, 244 + 3040 + 3104 =
				// 6388, so 155864 is used; from 502 waypoints on, the formula wins (155956).
				var trailerOffset = Math.Max(244 + settings.Waypoints.Count * 304 + 3104, 155864);
				writer.Write(header);
				writer.Write(trailerOffset);
				// Subtracting the Kind-less epoch from UtcNow gives UTC seconds since 1970,
				// truncated to int.
				var sinceEpoch = DateTime.UtcNow - new DateTime(1970, 1, 1);
				var seconds = (int)sinceEpoch.TotalSeconds;
				writer.Write(seconds);
				writer.Write(settings.Waypoints.Count);
				writer.Write(settings.Waypoints.Count);
				writer.Write(new byte[24]);
				writer.Write(new byte[64]);
				writer.Write(new byte[32]);
				writer.Write(new byte[32]);
				writer.Write(new byte[32]);
				writer.Write(new byte[20]);
				var index = 0;
				foreach (var w in settings.Waypoints)
				{
					writer.Write(index);
					writer.Write(0);
					writer.Write(0);
					writer.Write(new byte[124]);
					writer.Write(w.Lat);
					writer.Write(w.Lon);
					var details = new byte[152];
					// Byte 56 of the detail block is 1 only for a leg that is not great-circle,
					// and 0 for great-circle legs or when there is no leg.
					details[56] = (byte)(w.Leg != null && !w.Leg.GreatCircle ? 1 : 0);
					writer.Write(details);
					index++;
				}
				// Seeking past the written data and then writing extends the file to trailerOffset
				// + 32 bytes.
				writer.Seek(trailerOffset, SeekOrigin.Begin);
				writer.Write(0L);
				writer.Write(0L);
				writer.Write(0L);
				writer.Write(0L);
			}
		}
	}

	/// <summary>
	/// Writes a 128-byte header (4+4+8+64+48) and one 208-byte record per waypoint.
	/// </summary>
	internal class CompactBinaryExporter : ILogWriter
	{
		public void Write(Route5 settings, string filename)
		{
			using (var writer = new BinaryWriter(new FileStream(filename, FileMode.Create)))
			{
				// This count equals the total file length. For 3 waypoints it is 128 + 624 = 752.
				writer.Write(128 + settings.Waypoints.Count * 208);
				writer.Write(settings.Waypoints.Count);
				// The skipped bytes are never written, but later writes extend the file past them,
				// so the length still matches the size written first.
				writer.Seek(8, SeekOrigin.Current);
				var routeName = new byte[64];
				// The name is cut at 64 characters, then shortened until the encoded characters fit
				// the buffer. A null Name is written as an empty name.
				var name = settings.Name ?? "";
				// Example: a 64-character name containing one "é" encodes to 65 bytes, so the loop
				// stops at 63 characters, which take 64 bytes. Unused buffer bytes stay zero.
				var nameLength = Math.Min(64, name.Length);
				while (Encoding.UTF8.GetByteCount(name.ToCharArray(), 0, nameLength) > 64)
					nameLength--;
				Encoding.UTF8.GetBytes(name, 0, nameLength, routeName, 0);
				writer.Write(routeName);
				writer.Seek(48, SeekOrigin.Current);
				var index = 0;
				foreach (var w in settings.Waypoints)
				{
					writer.Write(index);
					writer.Write(0);
					var waypointName = new byte[32];
					// The same cut applies to waypoint names, with a 32-byte buffer.
					var waypointNameLength = Math.Min(32, w.Name.Length);
					while (Encoding.UTF8.GetByteCount(w.Name.ToCharArray(), 0, waypointNameLength) > 32)
						waypointNameLength--;
					Encoding.UTF8.GetBytes(w.Name, 0, waypointNameLength, waypointName, 0);
					writer.Write(waypointName);
					writer.Write(w.Lat);
					writer.Write(w.Lon);
					writer.Write(index);
					writer.Write(new byte[20]);
					writer.Write(2576980378u);
					writer.Write(1069128089);
					writer.Write(new byte[8]);
					writer.Write(new byte[16]);
					var legData = new byte[16];
					if (w.Leg != null)
					{
						// Byte 0 uses the same convention as the other binary format: 1 for a leg
						// that is not great-circle, and 0 for a great-circle leg or no leg.
						legData[0] = (byte)(w.Leg.GreatCircle ? 0 : 1);
					}
					writer.Write(legData);
					writer.Write(new byte[32]);
					writer.Write(new byte[32]);
					writer.Write(new byte[16]);
					index++;
				}
			}
		}
	}
}
