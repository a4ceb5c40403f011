/*
 * Builds a CSV route table with the Telerik spreadsheet model. It writes three label rows, then
 * one row per waypoint with name, position, leg type, course to the next waypoint, leg length and
 * running total in nautical miles. Write fills cells directly by row and column, using CreateEdge
 * for the edge between consecutive waypoints and FormatDegreesMinutes for positions, then exports
 * the workbook through CsvFormatProvider. The first waypoint is written before the loop because it
 * has no incoming edge, and the loop handles each later waypoint.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Globalization;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.TextBased.Csv;
using System.IO;

namespace Routing
{
	internal class SpreadsheetExporter : ILogWriter
	{
		public SpreadsheetExporter()
		{
		}

		public void Write(Route5 route, string fileName)
		{
			// Sets the calling thread's culture from a resource-defined name before any cell is
			// filled, so culture-dependent formatting during cell setting and CSV export follows
			// it. The change remains on the thread after Write returns.
			Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(ResourceStrings.GetString(113956));
			Workbook workbook = new Workbook();
			Worksheet worksheet = workbook.Worksheets.Add();
			// Rows 1 to 3 hold fixed labels. Data rows start at row 4 and use column 1 for the
			// name, 2 and 3 for position, 9 for leg type, 10 for course, 11 for leg length and 12
			// for the running total.
			worksheet.Cells[1, 1].SetValue(ResourceStrings.GetString(113967));
			worksheet.Cells[1, 2].SetValue(Path.GetFileNameWithoutExtension(fileName));
			worksheet.Cells[2, 1].SetValue(ResourceStrings.GetString(113990));
			worksheet.Cells[2, 2].SetValue(ResourceStrings.GetString(114009));
			worksheet.Cells[2, 4].SetValue(ResourceStrings.GetString(106994));
			worksheet.Cells[2, 5].SetValue(ResourceStrings.GetString(114026));
			worksheet.Cells[2, 6].SetValue(ResourceStrings.GetString(114037));
			worksheet.Cells[2, 7].SetValue(ResourceStrings.GetString(114044));
			worksheet.Cells[2, 8].SetValue(ResourceStrings.GetString(114051));
			worksheet.Cells[2, 9].SetValue(ResourceStrings.GetString(114058));
			worksheet.Cells[2, 10].SetValue(ResourceStrings.GetString(114069));
			worksheet.Cells[2, 11].SetValue(ResourceStrings.GetString(114076));
			worksheet.Cells[2, 13].SetValue(ResourceStrings.GetString(105711));
			worksheet.Cells[3, 1].SetValue(ResourceStrings.GetString(114099));
			worksheet.Cells[3, 2].SetValue(ResourceStrings.GetString(114104));
			worksheet.Cells[3, 3].SetValue(ResourceStrings.GetString(114111));
			worksheet.Cells[3, 11].SetValue(ResourceStrings.GetString(114118));
			worksheet.Cells[3, 12].SetValue(ResourceStrings.GetString(114131));
			int row = 4;
			// Indexing [0] and [1] needs at least two waypoints, and the first must have a Leg
			// because its GreatCircle flag is read directly.
			Waypoint4 first = route.Waypoints[0];
			Waypoint4 second = route.Waypoints[1];
			SphericalEdge firstEdge = CreateEdge(first, second);
			worksheet.Cells[row, 1].SetValue(first.Name);
			worksheet.Cells[row, 2].SetValue(FormatDegreesMinutes(first.Lat, true));
			worksheet.Cells[row, 3].SetValue(FormatDegreesMinutes(first.Lon, false));
			// On the first row, column 10 holds the course from the first waypoint to the second,
			// and the running total in column 12 starts at 0.
			CellSelection typeCell = worksheet.Cells[row, 9];
			string typeText;
			if (!first.Leg.GreatCircle)
			{
				typeText = (ResourceStrings.GetString(112176));
			}
			else
			{
				typeText = (ResourceStrings.GetString(74469));
			}
			typeCell.SetValue(typeText);
			CellSelection courseCell = worksheet.Cells[row, 10];
			Angle course = firstEdge.Course;
			courseCell.SetValue(course.Degrees);
			worksheet.Cells[row, 12].SetValue(0);
			row++;
			Length2 totalDistance = Length2.Zero;
			int count;
			int index;
			Waypoint4 previous;
			Waypoint4 current;
			Waypoint4 next;
			Leg3 leg;
			SphericalEdge edge;
			SphericalEdge nextEdge;
			Length2 edgeLength;
			// Each pass writes waypoint index with the edge arriving from index-1 (length and
			// total) and, except for the last waypoint, the edge leaving toward index+1 (type and
			// course). Example with A, B and C: row 5 is B, with type and course for B→C, length
			// A→B and total A→B. Row 6 is C, with no type or course, length B→C and total A→B plus
			// B→C.
			for (count = route.Waypoints.Count, index = 1; index < count; index++)
			{
				previous = route.Waypoints[index - 1];
				current = route.Waypoints[index];
				// next is null only for the last waypoint, which leaves that row's type and course
				// cells empty.
				next = (index >= (count - 1) ? null : route.Waypoints[index + 1]);
				leg = current.Leg;
				// CreateEdge reads previous.Leg, so every waypoint except the last must have a
				// Leg.
				edge = CreateEdge(previous, current);
				worksheet.Cells[row, 1].SetValue(current.Name);
				worksheet.Cells[row, 2].SetValue(FormatDegreesMinutes(current.Lat, true));
				worksheet.Cells[row, 3].SetValue(FormatDegreesMinutes(current.Lon, false));
				if (((leg != null) & (next != null)))
				{
					worksheet.Cells[row, 9].SetValue(leg.GreatCircle ? ResourceStrings.GetString(74469) : (ResourceStrings.GetString(112176)));
					nextEdge = CreateEdge(current, next);
					CellSelection nextCourseCell = worksheet.Cells[row, 10];
					course = nextEdge.Course;
					nextCourseCell.SetValue(course.Degrees);
				}
				// The running total adds each incoming edge length, and both it and the leg length
				// are shown in nautical miles.
				totalDistance = Length2.Add(totalDistance, edge.GetLength());
				CellSelection lengthCell = worksheet.Cells[row, 11];
				edgeLength = edge.GetLength();
				lengthCell.SetValue(edgeLength.ValueIn(Length2.LengthUnit.NauticalMiles));
				worksheet.Cells[row, 12].SetValue(totalDistance.ValueIn(Length2.LengthUnit.NauticalMiles));
				row++;
			}
			CsvFormatProvider csvProvider = new CsvFormatProvider();
			csvProvider.Settings.Encoding = Encoding.Default;
			// FileMode.Create overwrites an existing file, and the using block closes the stream
			// after export.
			using (FileStream stream = new FileStream(fileName, FileMode.Create))
			{
				csvProvider.Export(workbook, stream);
			}
		}

		/// <summary>
		/// Builds the edge from one waypoint to the next, choosing the edge type from the starting
		/// waypoint's GreatCircle flag. Both ends are converted with Coordinate3.FromAngles using
		/// Severity2.None.
		/// </summary>
		private SphericalEdge CreateEdge(Waypoint4 from, Waypoint4 to)
		{
			if (from.Leg.GreatCircle)
			{
				return (new GeodesicLine(Coordinate3.FromAngles(from.Lat, from.Lon, Severity2.None), Coordinate3.FromAngles(to.Lat, to.Lon, Severity2.None)));
			}
			return (new GreatCircleArc(Coordinate3.FromAngles(from.Lat, from.Lon, Severity2.None), Coordinate3.FromAngles(to.Lat, to.Lon, Severity2.None)));
		}

		/// <summary>
		/// Splits decimal degrees into whole degrees, truncated toward zero, and decimal minutes,
		/// then formats them with a suffix chosen by sign and by isLatitude. Example: -12.5 gives
		/// degrees -12 and minutes -30, both negated to 12 and 30 with the negative-side suffix,
		/// while 12.5 gives 12 and 30 with the positive-side one. Zero takes the positive branch.
		/// </summary>
		internal static string FormatDegreesMinutes(double value, bool isLatitude)
		{
			int degrees = (int)value;
			double minutes = (value - degrees) * 60.0;
			if (!(value >= 0.0))
			{
				degrees = -degrees;
				minutes = -minutes;
				return (string.Format(ResourceStrings.GetString(114142), degrees, minutes.ToString(ResourceStrings.GetString(114165), CultureInfo.InvariantCulture), isLatitude ? ResourceStrings.GetString(2789) : (ResourceStrings.GetString(109621))));
			}
			return (string.Format(ResourceStrings.GetString(114142), degrees, minutes.ToString(ResourceStrings.GetString(114165), CultureInfo.InvariantCulture), isLatitude ? ResourceStrings.GetString(109618) : (ResourceStrings.GetString(2797))));
		}
	}
}
