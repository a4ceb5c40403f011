/*
 * Builds a report from a collection of evaluation points and writes it through an XmlTextWriter.
 * BuildPlacemarks, run by the two-argument constructor, turns every point into one point placemark
 * and collects all positions into a single line placemark. Each point's description and StatusCode
 * depend on its state. Export writes a document header, then a block of styles from WriteStyles,
 * then every line and every point, and then closes the writer. All the writing methods share the
 * writer: either the two-argument constructor or setting OutputPath creates it, and each writing
 * method returns without output while it is null.
 */
namespace Routing
{
	using LORVETRO.NorreDor.RouteCalculator;
	using System;
	using System.Collections.Generic;
	using System.Xml;

	/// <summary>
	/// Holds the placemarks and the writer between building and export. Complete is empty, so all
	/// output happens in Export.
	/// </summary>
	internal sealed class RouteXmlReport:RouteExporterBase
	{
		/// <summary>
		/// Null after the parameterless constructor until OutputPath is set. Export, WriteStyles,
		/// WriteStyle and WriteStyleMap each check it before writing.
		/// </summary>
		private XmlTextWriter xmlWriter;
		/// <summary>
		/// Filled by BuildPlacemarks with one entry per evaluation point, in input order.
		/// </summary>
		private List<PointPlacemark> points;
		/// <summary>
		/// After BuildPlacemarks this holds a single route line whose vertices follow the input
		/// order.
		/// </summary>
		private List<LineStringPlacemark> lines;

		/// <summary>
		/// Both lists can be replaced from outside. Export writes whatever the lists hold when it
		/// runs.
		/// </summary>
		public List<PointPlacemark> Points
		{
			get
			{
				return this.points;
			}
			set
			{
				this.points = value;
			}
		}

		public List<LineStringPlacemark> Lines
		{
			get
			{
				return this.lines;
			}
			set
			{
				this.lines = value;
			}
		}

		/// <summary>
		/// Setting a path opens a new writer on it at once, before Export runs. No getter is
		/// overridden here, so reads of OutputPath go to the base class.
		/// </summary>
		public override string OutputPath
		{
			set
			{
				base.OutputPath = value;
				this.xmlWriter = new XmlTextWriter(base.OutputPath, null);
			}
		}

		/// <summary>
		/// Builds the placemarks before opening the writer. A null collection therefore throws
		/// ArgumentNullException from BuildPlacemarks before this line opens any writer.
		/// </summary>
		public RouteXmlReport(ICollection<EvaluationPoint> evaluationPoints, string outputPath):base(evaluationPoints, outputPath)
		{
			this.Lines = new List<LineStringPlacemark>();
			this.Points = new List<PointPlacemark>();
			this.BuildPlacemarks(evaluationPoints);
			this.xmlWriter = new XmlTextWriter(base.OutputPath, null);
		}

		/// <summary>
		/// Leaves the writer null and the lists empty, and only sets Format. OutputPath must be
		/// set, and the lists filled through Points and Lines, before Export writes anything.
		/// </summary>
		public RouteXmlReport()
		{
			this.Lines = new List<LineStringPlacemark>();
			this.Points = new List<PointPlacemark>();
			base.Format = ExportFormat.Xml;
		}

		/// <summary>
		/// Does nothing if there is no writer. The call order fixes the layout: header text, then
		/// the outer element with a child holding OutputPath and a second child, then all styles,
		/// every line and every point. Close ends the writer, so a repeated Export needs a new
		/// writer from setting OutputPath.
		/// </summary>
		public override void Export()
		{
			if (this.xmlWriter != null)
			{
				this.xmlWriter.WriteStartDocument();
				// WriteRaw passes its string through unchanged, while WriteString escapes its
				// text. Swapping one for the other changes the output.
				this.xmlWriter.WriteRaw(ResourceStrings.GetString(23571));
				this.xmlWriter.WriteRaw(ResourceStrings.GetString(443880));
				this.xmlWriter.WriteRaw(ResourceStrings.GetString(23571));
				this.xmlWriter.WriteStartElement(ResourceStrings.GetString(443971));
				this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
				this.xmlWriter.WriteStartElement(ResourceStrings.GetString(164));
				this.xmlWriter.WriteString(base.OutputPath);
				this.xmlWriter.WriteEndElement();
				this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
				this.xmlWriter.WriteStartElement(ResourceStrings.GetString(19944));
				this.xmlWriter.WriteString(ResourceStrings.GetString(22139));
				this.xmlWriter.WriteEndElement();
				this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
				this.WriteStyles();
				// Each placemark writes its own elements to the shared writer, nested inside the
				// outer element opened above.
				foreach (LineStringPlacemark line in this.Lines)
				{
					line.WriteKml(this.xmlWriter);
				}
				foreach (PointPlacemark point in this.Points)
				{
					point.WriteKml(this.xmlWriter);
				}
				// Closes the outer element. The raw text written after it lies outside the
				// writer's tracked elements.
				this.xmlWriter.WriteEndElement();
				this.xmlWriter.WriteRaw(ResourceStrings.GetString(23571));
				this.xmlWriter.WriteRaw(ResourceStrings.GetString(443988));
				this.xmlWriter.WriteEndDocument();
				this.xmlWriter.Close();
			}
		}

		public override void Complete()
		{
		}

		/// <summary>
		/// Replaces both lists, so any placemarks added earlier are dropped.
		/// </summary>
		private void BuildPlacemarks(IEnumerable<EvaluationPoint> evaluationPoints)
		{
			if (evaluationPoints == null)
			{
				throw new ArgumentNullException(ResourceStrings.GetString(444003));
			}
			this.Points = new List<PointPlacemark>();
			this.Lines = new List<LineStringPlacemark>();
			// Gathers one vertex per evaluation point for the single route line built after the
			// loop.
			List<Coordinate4> list = new List<Coordinate4>();
			foreach (EvaluationPoint evaluationPoint in evaluationPoints)
			{
				EvaluationPoint evaluationPoint2 = evaluationPoint;
				// Divides the stored speed by 0.5144 before formatting: an AverageSpeed of 5.144
				// becomes 10, and 0 stays 0.
				double averageSpeed = evaluationPoint2.AverageSpeed / 0.5144;
				PackageState type = evaluationPoint2.Type;
				// The state picks the description layout and the StatusCode. Downloading and
				// Removed points are split again by PropulsionState. Every branch adds exactly one
				// point, so Points ends with as many entries as the input has.
				switch (type)
				{
				// Only this branch puts the point's Name first. It also formats Time with its
				// default ToString rather than the format string the other branches share.
				case PackageState.Installing:
				{
					string[] parts = new string[6];
					parts[0] = evaluationPoint2.Name;
					parts[1] = ResourceStrings.GetString(21617);
					parts[2] = evaluationPoint2.Time.ToString();
					parts[3] = ResourceStrings.GetString(444026);
					parts[4] = averageSpeed.ToString(ResourceStrings.GetString(49277));
					parts[5] = ResourceStrings.GetString(444033);
					string description = string.Concat(parts);
					this.AddPoint(new PointPlacemark(new Coordinate4(evaluationPoint2.Position.Longitude, evaluationPoint2.Position.Latitude), description, ResourceStrings.GetString(104789), StatusCode.Status1, 1f));
					break;
				}
				// Downloaded and Failed points share one description layout and
				// StatusCode.Status2.
				case PackageState.Downloaded:
				case PackageState.Failed:
				{
					string description = evaluationPoint2.Time.ToString(ResourceStrings.GetString(38883)) + ResourceStrings.GetString(5823) + averageSpeed.ToString(ResourceStrings.GetString(49277)) + ResourceStrings.GetString(444033);
					this.AddPoint(new PointPlacemark(new Coordinate4(evaluationPoint2.Position.Longitude, evaluationPoint2.Position.Latitude), description, ResourceStrings.GetString(159854), StatusCode.Status2, 1f));
					break;
				}
				// Option1 and any unlisted PropulsionState both get StatusCode.Status6 and the
				// same third argument, but different description text. Option2 gets Status4 and
				// its own argument.
				case PackageState.Downloading:
					switch (evaluationPoint2.PropulsionState)
					{
					case SeaSeverity.Option1:
					{
						string description = evaluationPoint2.Time.ToString(ResourceStrings.GetString(38883)) + ResourceStrings.GetString(5823) + averageSpeed.ToString(ResourceStrings.GetString(49277)) + ResourceStrings.GetString(444033);
						this.AddPoint(new PointPlacemark(new Coordinate4(evaluationPoint2.Position.Longitude, evaluationPoint2.Position.Latitude), description, ResourceStrings.GetString(444040), StatusCode.Status6, 1f));
						break;
					}
					case SeaSeverity.Option2:
					{
						string description = evaluationPoint2.Time.ToString(ResourceStrings.GetString(38883)) + ResourceStrings.GetString(444073) + averageSpeed.ToString(ResourceStrings.GetString(49277)) + ResourceStrings.GetString(444080);
						this.AddPoint(new PointPlacemark(new Coordinate4(evaluationPoint2.Position.Longitude, evaluationPoint2.Position.Latitude), description, ResourceStrings.GetString(444089), StatusCode.Status4, 1f));
						break;
					}
					default:
					{
						string description = evaluationPoint2.Time.ToString(ResourceStrings.GetString(38883)) + ResourceStrings.GetString(444148) + averageSpeed.ToString(ResourceStrings.GetString(49277)) + ResourceStrings.GetString(444155);
						this.AddPoint(new PointPlacemark(new Coordinate4(evaluationPoint2.Position.Longitude, evaluationPoint2.Position.Latitude), description, ResourceStrings.GetString(444040), StatusCode.Status6, 1f));
						break;
					}
					}
					break;
				// Every Removed branch uses StatusCode.Status4. Only Option1 adds
				// PropulsionPlantID to the description.
				case PackageState.Removed:
					switch (evaluationPoint2.PropulsionState)
					{
					case SeaSeverity.Option1:
					{
						string[] parts = new string[6];
						parts[0] = evaluationPoint2.Time.ToString(ResourceStrings.GetString(38883));
						parts[1] = ResourceStrings.GetString(444164);
						parts[2] = evaluationPoint2.PropulsionPlantID.ToString();
						parts[3] = ResourceStrings.GetString(5823);
						parts[4] = averageSpeed.ToString(ResourceStrings.GetString(49277));
						parts[5] = ResourceStrings.GetString(444033);
						string description = string.Concat(parts);
						this.AddPoint(new PointPlacemark(new Coordinate4(evaluationPoint2.Position.Longitude, evaluationPoint2.Position.Latitude), description, ResourceStrings.GetString(444231), StatusCode.Status4, 1f));
						break;
					}
					case SeaSeverity.Option2:
					{
						string description = evaluationPoint2.Time.ToString(ResourceStrings.GetString(38883)) + ResourceStrings.GetString(444258) + averageSpeed.ToString(ResourceStrings.GetString(49277)) + ResourceStrings.GetString(444080);
						this.AddPoint(new PointPlacemark(new Coordinate4(evaluationPoint2.Position.Longitude, evaluationPoint2.Position.Latitude), description, ResourceStrings.GetString(444317), StatusCode.Status4, 1f));
						break;
					}
					case SeaSeverity.Option3:
					{
						string description = evaluationPoint2.Time.ToString(ResourceStrings.GetString(38883)) + ResourceStrings.GetString(444360) + averageSpeed.ToString(ResourceStrings.GetString(49277)) + ResourceStrings.GetString(444033);
						this.AddPoint(new PointPlacemark(new Coordinate4(evaluationPoint2.Position.Longitude, evaluationPoint2.Position.Latitude), description, ResourceStrings.GetString(444403), StatusCode.Status4, 1f));
						break;
					}
					default:
					{
						string description = evaluationPoint2.Time.ToString(ResourceStrings.GetString(38883)) + ResourceStrings.GetString(444432) + averageSpeed.ToString(ResourceStrings.GetString(49277)) + ResourceStrings.GetString(444155);
						this.AddPoint(new PointPlacemark(new Coordinate4(evaluationPoint2.Position.Longitude, evaluationPoint2.Position.Latitude), description, ResourceStrings.GetString(444491), StatusCode.Status4, 1f));
						break;
					}
					}
					break;
				// Installed points get StatusCode.Status3 with the same description layout as
				// Downloaded.
				case PackageState.Installed:
				{
					string description = evaluationPoint2.Time.ToString(ResourceStrings.GetString(38883)) + ResourceStrings.GetString(5823) + averageSpeed.ToString(ResourceStrings.GetString(49277)) + ResourceStrings.GetString(444033);
					this.AddPoint(new PointPlacemark(new Coordinate4(evaluationPoint2.Position.Longitude, evaluationPoint2.Position.Latitude), description, ResourceStrings.GetString(444540), StatusCode.Status3, 1f));
					break;
				}
				// Any state not listed above lands here and gets StatusCode.Status7.
				default:
				{
					string description = evaluationPoint2.Time.ToString(ResourceStrings.GetString(38883)) + ResourceStrings.GetString(5823) + averageSpeed.ToString(ResourceStrings.GetString(49277)) + ResourceStrings.GetString(444033);
					this.AddPoint(new PointPlacemark(new Coordinate4(evaluationPoint2.Position.Longitude, evaluationPoint2.Position.Latitude), description, ResourceStrings.GetString(412337), StatusCode.Status7, 1f));
					break;
				}
				}
				// Added after the switch, so every point contributes a vertex to the route
				// whichever branch it took, in input order.
				list.Add(new Coordinate4(evaluationPoint2.Position.Longitude, evaluationPoint2.Position.Latitude));
			}
			// One line is added even for an empty input, in which case its coordinate list is
			// empty.
			LineStringPlacemark route = new LineStringPlacemark(list, ResourceStrings.GetString(444563), ResourceStrings.GetString(444606), StatusCode.Status7, 2);
			this.AddLine(route);
		}

		/// <summary>
		/// Appends with no check for null or duplicates.
		/// </summary>
		private void AddPoint(PointPlacemark point)
		{
			this.Points.Add(point);
		}

		private void AddLine(LineStringPlacemark line)
		{
			this.Lines.Add(line);
		}

		/// <summary>
		/// Writes two styles and one style map for each StatusCode from Status0 to Status7, in that
		/// order: 24 calls in all. Every pair of WriteStyle calls passes the same two icon
		/// arguments and differs only by id and status.
		/// </summary>
		private void WriteStyles()
		{
			if (this.xmlWriter == null)
			{
				return;
			}
			this.WriteStyle(ResourceStrings.GetString(444627), ResourceStrings.GetString(444678), StatusCode.Status0);
			this.WriteStyle(ResourceStrings.GetString(444805), ResourceStrings.GetString(444876), StatusCode.Status0);
			this.WriteStyleMap(ResourceStrings.GetString(445024), ResourceStrings.GetString(445077), ResourceStrings.GetString(445130));
			this.WriteStyle(ResourceStrings.GetString(445203), ResourceStrings.GetString(444678), StatusCode.Status1);
			this.WriteStyle(ResourceStrings.GetString(445250), ResourceStrings.GetString(444876), StatusCode.Status1);
			this.WriteStyleMap(ResourceStrings.GetString(445317), ResourceStrings.GetString(445366), ResourceStrings.GetString(445415));
			this.WriteStyle(ResourceStrings.GetString(445484), ResourceStrings.GetString(444678), StatusCode.Status2);
			this.WriteStyle(ResourceStrings.GetString(445535), ResourceStrings.GetString(444876), StatusCode.Status2);
			this.WriteStyleMap(ResourceStrings.GetString(445606), ResourceStrings.GetString(445659), ResourceStrings.GetString(445712));
			this.WriteStyle(ResourceStrings.GetString(445785), ResourceStrings.GetString(444678), StatusCode.Status3);
			this.WriteStyle(ResourceStrings.GetString(445834), ResourceStrings.GetString(444876), StatusCode.Status3);
			this.WriteStyleMap(ResourceStrings.GetString(445903), ResourceStrings.GetString(445954), ResourceStrings.GetString(446005));
			this.WriteStyle(ResourceStrings.GetString(446076), ResourceStrings.GetString(444678), StatusCode.Status4);
			this.WriteStyle(ResourceStrings.GetString(446129), ResourceStrings.GetString(444876), StatusCode.Status4);
			this.WriteStyleMap(ResourceStrings.GetString(446202), ResourceStrings.GetString(446257), ResourceStrings.GetString(446312));
			this.WriteStyle(ResourceStrings.GetString(446387), ResourceStrings.GetString(444678), StatusCode.Status5);
			this.WriteStyle(ResourceStrings.GetString(446440), ResourceStrings.GetString(444876), StatusCode.Status5);
			this.WriteStyleMap(ResourceStrings.GetString(446513), ResourceStrings.GetString(446568), ResourceStrings.GetString(446623));
			this.WriteStyle(ResourceStrings.GetString(446698), ResourceStrings.GetString(444678), StatusCode.Status6);
			this.WriteStyle(ResourceStrings.GetString(446753), ResourceStrings.GetString(444876), StatusCode.Status6);
			this.WriteStyleMap(ResourceStrings.GetString(446828), ResourceStrings.GetString(446885), ResourceStrings.GetString(446942));
			this.WriteStyle(ResourceStrings.GetString(447019), ResourceStrings.GetString(444678), StatusCode.Status7);
			this.WriteStyle(ResourceStrings.GetString(447068), ResourceStrings.GetString(444876), StatusCode.Status7);
			this.WriteStyleMap(ResourceStrings.GetString(447137), ResourceStrings.GetString(447188), ResourceStrings.GetString(447239));
		}

		/// <summary>
		/// Writes one style map whose opening and closing are raw text around id. Between them are
		/// two child elements, each with its own key element: the first carries normalStyle and the
		/// second highlightStyle.
		/// </summary>
		private void WriteStyleMap(string id, string normalStyle, string highlightStyle)
		{
			if (this.xmlWriter == null)
			{
				return;
			}
			// This raw opening is not on the writer's element stack. The start and end element
			// calls that follow must therefore balance among themselves before the raw closing
			// text.
			this.xmlWriter.WriteRaw(ResourceStrings.GetString(447310) + id + ResourceStrings.GetString(447339));
			this.xmlWriter.WriteRaw(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteStartElement(ResourceStrings.GetString(447344));
			this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteStartElement(ResourceStrings.GetString(447353));
			this.xmlWriter.WriteString(ResourceStrings.GetString(447360));
			this.xmlWriter.WriteEndElement();
			this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteStartElement(ResourceStrings.GetString(447373));
			this.xmlWriter.WriteString(normalStyle);
			this.xmlWriter.WriteEndElement();
			this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteEndElement();
			this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteStartElement(ResourceStrings.GetString(447344));
			this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteStartElement(ResourceStrings.GetString(447353));
			this.xmlWriter.WriteString(ResourceStrings.GetString(447390));
			this.xmlWriter.WriteEndElement();
			this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteStartElement(ResourceStrings.GetString(447373));
			this.xmlWriter.WriteString(highlightStyle);
			this.xmlWriter.WriteEndElement();
			this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteEndElement();
			this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteRaw(ResourceStrings.GetString(447409));
		}

		/// <summary>
		/// Writes one style wrapped in raw text with id. Inside it come an element holding a raw
		/// value chosen by status, an element with fixed raw content, and an element nesting
		/// iconUrl.
		/// </summary>
		private void WriteStyle(string id, string iconUrl, StatusCode status)
		{
			if (this.xmlWriter == null)
			{
				return;
			}
			this.xmlWriter.WriteRaw(ResourceStrings.GetString(447432) + id + ResourceStrings.GetString(447339));
			this.xmlWriter.WriteRaw(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteStartElement(ResourceStrings.GetString(447455));
			this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteStartElement(ResourceStrings.GetString(447474));
			// Any status outside Status0 to Status7 gets the same value as Status0.
			switch (status)
			{
			case StatusCode.Status0:
				this.xmlWriter.WriteRaw(ResourceStrings.GetString(447485));
				break;
			case StatusCode.Status1:
				this.xmlWriter.WriteRaw(ResourceStrings.GetString(447502));
				break;
			case StatusCode.Status2:
				this.xmlWriter.WriteRaw(ResourceStrings.GetString(447519));
				break;
			case StatusCode.Status3:
				this.xmlWriter.WriteRaw(ResourceStrings.GetString(447536));
				break;
			case StatusCode.Status4:
				this.xmlWriter.WriteRaw(ResourceStrings.GetString(447553));
				break;
			case StatusCode.Status5:
				this.xmlWriter.WriteRaw(ResourceStrings.GetString(447570));
				break;
			case StatusCode.Status6:
				this.xmlWriter.WriteRaw(ResourceStrings.GetString(447587));
				break;
			case StatusCode.Status7:
				this.xmlWriter.WriteRaw(ResourceStrings.GetString(447604));
				break;
			default:
				this.xmlWriter.WriteRaw(ResourceStrings.GetString(447485));
				break;
			}
			this.xmlWriter.WriteEndElement();
			this.xmlWriter.WriteRaw(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteStartElement(ResourceStrings.GetString(447621));
			// Export writes this same string with WriteString, but here it goes out through
			// WriteRaw, so it is not escaped.
			this.xmlWriter.WriteRaw(ResourceStrings.GetString(22139));
			this.xmlWriter.WriteEndElement();
			this.xmlWriter.WriteRaw(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteStartElement(ResourceStrings.GetString(447632));
			this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteStartElement(ResourceStrings.GetString(447641));
			this.xmlWriter.WriteString(iconUrl);
			this.xmlWriter.WriteEndElement();
			this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteEndElement();
			this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
			this.xmlWriter.WriteEndElement();
			this.xmlWriter.WriteString(ResourceStrings.GetString(23571));
			// By this point every element opened with WriteStartElement in this method has been
			// closed. Only the raw closing text remains.
			this.xmlWriter.WriteRaw(ResourceStrings.GetString(447650));
		}
	}
}
