/*
 * Writes route geometry out as KML placemarks and as comma-separated text. LineStringPlacemark and
 * PointPlacemark hold coordinates whose latitude and longitude are scaled from radians to degrees
 * when WriteKml streams a Placemark element into an XmlWriter that the caller supplies and owns,
 * together with any enclosing document. RouteExporterBase carries the route points, output path
 * and format that exporters share. TextRouteExporter gathers rows in an in-memory string, which
 * Export later writes to a file after a fixed header line.
 */
using LORVETRO.NorreDor.RouteCalculator;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Routing
{
	/// <summary>
	/// Holds an ordered list of points drawn as one path. The list passed to a constructor is
	/// stored as given, so later changes to it, or AddCoordinate calls, show up in the next
	/// WriteKml.
	/// </summary>
	internal class LineStringPlacemark
	{
		/// <summary>
		/// Left at the default StatusCode value unless the five-argument constructor sets it;
		/// WriteKml turns it into a digit from 0 to 7.
		/// </summary>
		private readonly StatusCode _pathStyle;
		/// <summary>
		/// The initializer runs before every constructor body, so only the five-argument
		/// constructor replaces the width of 2.
		/// </summary>
		private readonly int _width = 2;

	    public LineStringPlacemark()
	    {
	        Description = string.Empty;
	        Name = string.Empty;
	        AltitudeMode = Flag.Primary;
	        Coordinates = new List<Coordinate4>();
	    }

	    /// <summary>
	    /// A null list is stored as is, and AddCoordinate and WriteKml then throw
	    /// NullReferenceException.
	    /// </summary>
	    public LineStringPlacemark(List<Coordinate4> points)
	    {
	        Description = string.Empty;
	        Name = string.Empty;
	        AltitudeMode = Flag.Primary;
	        Coordinates = points;
	    }

	    public LineStringPlacemark(List<Coordinate4> points, string name)
	    {
	        Description = string.Empty;
	        AltitudeMode = Flag.Primary;
	        Coordinates = points;
	        Name = name;
	    }

	    public LineStringPlacemark(List<Coordinate4> points, string name, string description)
	    {
	        AltitudeMode = Flag.Primary;
	        Coordinates = points;
	        Name = name;
	        Description = description;
	    }

	    public LineStringPlacemark(List<Coordinate4> points, string name, string description, StatusCode pathStyle, int pathWidth)
	    {
	        AltitudeMode = Flag.Primary;
	        Coordinates = points;
	        Name = name;
	        Description = description;
	        _pathStyle = pathStyle;
	        _width = pathWidth;
	    }

		public List<Coordinate4> Coordinates { get; set; }

		public Flag AltitudeMode { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

	    /// <summary>
	    /// Appends to the same list instance held in Coordinates, which may be the caller's own
	    /// list.
	    /// </summary>
	    public void AddCoordinate(Coordinate4 p)
		{
			Coordinates.Add(p);
		}

		public override string ToString()
		{
			return string.Empty;
		}

		/// <summary>
		/// Emits one Placemark: an optional name and description, then a LineString whose inner
		/// element carries the tessellate digit and the width, then a second resource-named element
		/// wrapping the coordinates, one lon,lat,alt line per point. A null writer makes it return
		/// without writing anything; the caller must already have an open document to nest into.
		/// </summary>
		public void WriteKml(XmlWriter xnWriter)
		{
            if (xnWriter == null)
            {
                return;
            }

            // Line-break text is written after start and end tags so the output spreads over
            // several lines.
            xnWriter.WriteStartElement("Placemark");
            xnWriter.WriteString("\r\n");

            // A null or empty name or description is left out entirely rather than written as an
            // empty element.
            if (!string.IsNullOrEmpty(Name))
			{
				xnWriter.WriteStartElement("name");
				xnWriter.WriteString(Name);
				xnWriter.WriteEndElement();
				xnWriter.WriteString("\r\n");
			}
			if (!string.IsNullOrEmpty(Description))
			{
				xnWriter.WriteStartElement("description");
				xnWriter.WriteString(Description);
				xnWriter.WriteEndElement();
				xnWriter.WriteString("\r\n");
			}

			xnWriter.WriteStartElement("LineString");
			xnWriter.WriteString("\r\n");
			// The element name is looked up at run time rather than written literally.
			xnWriter.WriteStartElement(ResourceStrings.GetString(447699));
			xnWriter.WriteString("\r\n");
			xnWriter.WriteStartElement("tessellate");

			// Each of Status0 to Status7 maps to its own digit, and any other value, including one
			// cast from an out-of-range integer, falls back to 0. WriteRaw puts the digit in
			// unescaped, which a single digit does not need anyway.
			switch (_pathStyle)
			{
				case StatusCode.Status0:
					xnWriter.WriteRaw("0");
					break;

				case StatusCode.Status1:
					xnWriter.WriteRaw("1");
					break;

				case StatusCode.Status2:
					xnWriter.WriteRaw("2");
					break;
				case StatusCode.Status3:
					xnWriter.WriteRaw("3");
					break;

				case StatusCode.Status4:
					xnWriter.WriteRaw("4");
					break;
				case StatusCode.Status5:
					xnWriter.WriteRaw("5");
					break;

				case StatusCode.Status6:
					xnWriter.WriteRaw("6");
					break;
				case StatusCode.Status7:
					xnWriter.WriteRaw("7");
					break;

				default:
					xnWriter.WriteRaw("0");
					break;
			}

			xnWriter.WriteEndElement();
			xnWriter.WriteString("\r\n");

			xnWriter.WriteStartElement("width");
			// Invariant culture keeps the number free of culture-specific digits or separators.
			xnWriter.WriteString(_width.ToString(CultureInfo.InvariantCulture));
			xnWriter.WriteEndElement();
			xnWriter.WriteString("\r\n");
			// Closes the element opened with resource 447699, and the next end tag closes
			// LineString, so the coordinates below sit outside LineString.
			xnWriter.WriteEndElement();
			xnWriter.WriteString("\r\n");
			xnWriter.WriteEndElement();
			xnWriter.WriteString("\r\n");

			xnWriter.WriteStartElement(ResourceStrings.GetString(447729));
			xnWriter.WriteString("\r\n");
			xnWriter.WriteStartElement("coordinates");
			xnWriter.WriteString("\r\n");
			// Each point yields one line; an empty list yields an empty coordinates element.
			foreach (var p in Coordinates)
			{
				// The factor is 180/π, so radians become degrees: 0.5 becomes about 28.6479.
				var latInDegrees = 57.29577951308232 * p.Latitude;
				var lonInDegrees = 57.29577951308232 * p.Longitude;

				// Fields are ordered longitude, latitude, altitude and separated by commas, and
				// MakeXMLString swaps any comma inside a number for a dot so that a decimal comma
				// cannot split a field.
				xnWriter.WriteString(MakeXMLString(lonInDegrees.ToString(CultureInfo.InvariantCulture)) + "," +
					MakeXMLString(latInDegrees.ToString(CultureInfo.InvariantCulture)) + "," +
					MakeXMLString(p.Altitude.ToString()) + "\r\n");

				// A further line break follows each point, so the points are separated by blank
				// lines.
				xnWriter.WriteString("\r\n");
			}

			xnWriter.WriteEndElement();
			xnWriter.WriteString("\r\n");
			
			xnWriter.WriteEndElement();
			xnWriter.WriteString("\r\n");
            
            xnWriter.WriteEndElement();
            xnWriter.WriteString("\r\n");
        }

		/// <summary>
		/// Returns null or empty input unchanged; otherwise every comma becomes a dot, so "12,5"
		/// becomes "12.5".
		/// </summary>
		private static string MakeXMLString(string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				if (value.Contains(","))
				{
					value = value.Replace(",", ".");
				}
			}

			return value;
		}
	}

    /// <summary>
    /// Holds one marked location with a colour choice and a size; constructors without those
    /// arguments use Status0 and 1.0.
    /// </summary>
    internal class PointPlacemark
	{
        public PointPlacemark()
        {
            MarkerSize = 1.0f;
            MarkerColor = StatusCode.Status0;
            Description = string.Empty;
            Name = string.Empty;
            AltitudeMode = Flag.Primary;
        }

        public PointPlacemark(Coordinate4 position)
        {
            MarkerSize = 1.0f;
            MarkerColor = StatusCode.Status0;
            Description = string.Empty;
            Name = string.Empty;
            AltitudeMode = Flag.Primary;
            Coordinate = position;
        }

        public PointPlacemark(Coordinate4 position, string name)
        {
            MarkerSize = 1.0f;
            MarkerColor = StatusCode.Status0;
            Description = string.Empty;
            AltitudeMode = Flag.Primary;
            Coordinate = position;
            Name = name;
        }

        public PointPlacemark(Coordinate4 position, string name, string description)
        {
            MarkerSize = 1.0f;
            MarkerColor = StatusCode.Status0;
            AltitudeMode = Flag.Primary;
            Coordinate = position;
            Name = name;
            Description = description;
        }

        public PointPlacemark(Coordinate4 position, string name, string description, StatusCode markerColor, float markerSize)
        {
            AltitudeMode = Flag.Primary;
            Coordinate = position;
            Name = name;
            Description = description;
            MarkerColor = markerColor;
            MarkerSize = markerSize;
        }

	    public Coordinate4 Coordinate { get; set; }

        public Flag AltitudeMode { get; set; }

	    public string Name { get; set; }

        public string Description { get; set; }

        public StatusCode MarkerColor { get; set; }

        public float MarkerSize { get; set; }

        /// <summary>
        /// Emits one Placemark holding an optional name, a styleUrl chosen from MarkerColor and a
        /// Point with one coordinate line. The styleUrl values are fragment references, so the
        /// surrounding document must define styles with those ids for the colours to take effect.
        /// </summary>
        public void WriteKml(XmlWriter xnWriter)
        {
            if (xnWriter == null)
            {
                return;
            }

            xnWriter.WriteStartElement("Placemark");
            xnWriter.WriteString("\r\n");

            if (!string.IsNullOrEmpty(Name))
            {
                xnWriter.WriteStartElement("name");
                xnWriter.WriteString(Name);
                xnWriter.WriteEndElement();
                xnWriter.WriteString("\r\n");
            }

            xnWriter.WriteStartElement("styleUrl");
			// Status0 to Status7 pick one of eight style ids; any other value falls back to the
			// same red id as Status0.
			switch (MarkerColor)
			{
				case StatusCode.Status0:
					xnWriter.WriteString("#markerRed");
					break;

				case StatusCode.Status1:
					xnWriter.WriteString("#markerGreen");
					break;

				case StatusCode.Status2:
					xnWriter.WriteString("#markerBlue");
					break;

				case StatusCode.Status3:
					xnWriter.WriteString("#markerCyan");
					break;

				case StatusCode.Status4:
					xnWriter.WriteString("#markerYellow");
					break;

				case StatusCode.Status5:
					xnWriter.WriteString("#markerWhite");
					break;

				case StatusCode.Status6:
					xnWriter.WriteString("#markerPurple");
					break;
				case StatusCode.Status7:
					xnWriter.WriteString("#markerBlack");
					break;

				default:
					xnWriter.WriteString("#markerRed");
					break;
			}
			xnWriter.WriteEndElement();
            xnWriter.WriteString("\r\n");

            xnWriter.WriteStartElement("Point");
            xnWriter.WriteString("\r\n");
            xnWriter.WriteStartElement("coordinates");
            
			// Same radians-to-degrees factor as in LineStringPlacemark, applied to the single
			// stored coordinate.
			var latInDegrees = 57.29577951308232 * Coordinate.Latitude;
			var lonInDegrees = 57.29577951308232 * Coordinate.Longitude;

			// Longitude precedes latitude in the coordinate triple; the altitude goes through
			// ToString() with the current culture, and any comma in it is turned into a dot.
			xnWriter.WriteString(MakeXMLString(lonInDegrees.ToString(CultureInfo.InvariantCulture)) + "," +
				MakeXMLString(latInDegrees.ToString(CultureInfo.InvariantCulture)) + "," +
				MakeXMLString(Coordinate.Altitude.ToString()) + "\r\n");

			// Closes coordinates, then Point, then Placemark.
			xnWriter.WriteEndElement();
            xnWriter.WriteString("\r\n");
            xnWriter.WriteEndElement();
            xnWriter.WriteString("\r\n");

            xnWriter.WriteEndElement();
            xnWriter.WriteString("\r\n");
        }

		/// <summary>
		/// Same comma-to-dot substitution as in LineStringPlacemark, kept as a private copy in each
		/// class.
		/// </summary>
		private static string MakeXMLString(string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				if (value.Contains(","))
				{
					value = value.Replace(",", ".");
				}
			}

			return value;
		}
	}

	/// <summary>
	/// Shared state for route exporters: the points, the output path and the format. Export and
	/// Complete do nothing here and are meant for subclasses to override.
	/// </summary>
	internal abstract class RouteExporterBase
	{
		private string _outputFileName;

		/// <summary>
		/// These are the defaults every overload starts from through the constructor chain: output
		/// to test.txt, a relative path resolved against the working directory, in CSV format.
		/// </summary>
		protected RouteExporterBase()
		{
			_outputFileName = "test.txt";
			Format = ExportFormat.Csv;
		}

		/// <summary>
		/// Each longer overload calls the next shorter one first, so the defaults are set before
		/// the given values overwrite them.
		/// </summary>
		protected RouteExporterBase(ICollection<EvaluationPoint> routePoints)
			: this()
		{
			RoutePoints = routePoints;
		}

		protected RouteExporterBase(ICollection<EvaluationPoint> routePoints, string fileName)
			: this(routePoints)
		{
			_outputFileName = fileName;
		}

		protected RouteExporterBase(ICollection<EvaluationPoint> routePoints, string fileName, ExportFormat format)
			: this(routePoints, fileName)
		{
			Format = format;
		}

		public ICollection<EvaluationPoint> RoutePoints { get; set; }

		/// <summary>
		/// Virtual so subclasses can change how the path is resolved; the base only stores the
		/// value.
		/// </summary>
		public virtual string OutputPath
		{
			get
			{
				return _outputFileName;
			}
			set
			{
				_outputFileName = value;
			}
		}

		public ExportFormat Format { get; set; }

		public virtual void Export()
		{
		}

		public virtual void Complete()
		{
		}
	}

	/// <summary>
	/// Writes route data as comma-separated text: rows gather in OutputString, and Export writes
	/// them to OutputPath after a header.
	/// </summary>
	internal class TextRouteExporter : RouteExporterBase
	{
		private string _outputString;

		public TextRouteExporter(ICollection<EvaluationPoint> routePoints, string fileName)
			: base(routePoints, fileName)
		{
			// Runs once during construction, using the points the base constructor has just
			// stored.
			UpdatePointData(RoutePoints);
		}

		public string OutputString
		{
			get
			{
				return _outputString;
			}

			private set
			{
				_outputString = value;
			}
		}

		/// <summary>
		/// Opens the file with append set to false, so any existing file at OutputPath is
		/// overwritten. The header always comes first, followed by whatever rows OutputString holds
		/// at that moment; disposing the writer flushes it.
		/// </summary>
		public override void Export()
		{
			using (var fileWriter = new StreamWriter(OutputPath, false))
			{
				fileWriter.WriteLine("Date,Latidue,Longitude,Bearing,Heading,SOG,STW,RPM,Power,PE,FE,Fuel");

				fileWriter.Write(_outputString);
			}
		}

		private void UpdatePointData(ICollection<EvaluationPoint> points)
		{
		}

		/// <summary>
		/// Appends one row: the entry, a three-letter type label, then the time and the six
		/// numbers, ending in CRLF.
		/// </summary>
		private void AppendNewFixRecord(string entry,
			PackageState entryFixType,
			DateTime time,
			double latitude,
			double longitude,
			double bearing,
			double heading,
			double sog,
			double stw)
		{
			string typeAsText;
			// Installing maps to WPT, Downloaded to POS and Downloading to ARR; every other state
			// is written as Unknown.
			switch (entryFixType)
			{
				case PackageState.Installing:
					typeAsText = "WPT";
					break;
				case PackageState.Downloaded:
					typeAsText = "POS";
					break;
				case PackageState.Downloading:
					typeAsText = "ARR";
					break;
				default:
					typeAsText = "Unknown";
					break;
			}

			// Values are formatted with the current culture and are not escaped. A null
			// OutputString counts as empty in concatenation, so the first call simply starts the
			// text.
			OutputString = OutputString +
				entry + "," +
				typeAsText + "," +
				time.ToString() + "," +
				latitude.ToString() + "," +
				longitude.ToString() + "," +
				bearing.ToString() + "," +
				heading.ToString() + "," +
				sog.ToString() + "," +
				stw.ToString() + "\r\n";
		}
	}
}
