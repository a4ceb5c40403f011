/*
 * Combines the latitude/longitude grid records of several forecast files into one XML element. The
 * constructor flattens all records and requires them to share the first record's cell steps. It
 * takes the bounding box of their corners, sizes one common grid from it, and collects the
 * distinct, sorted record intervals as time stamps. For each measurement in a fixed table, it
 * finds that measurement's records per time stamp, pastes them into a NaN-filled common grid and
 * writes the cells as pipe-separated scaled integers. Callers read the result through
 * GridDataElement once construction finishes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Routing
{
    class GridExporter
    {
        /// <summary>
        /// Bounding box of all records, NaN until FindBounds runs; GetGridSize and MergeGrids
        /// measure every position from the minimum corner.
        /// </summary>
        private double maxLatitude = Double.NaN;
        private double minLatitude = Double.NaN;
        private double maxLongitude = Double.NaN;
        private double minLongitude = Double.NaN;
        /// <summary>
        /// Cell sizes shared by every record, as checked by CheckUniformSteps; this one pair serves
        /// for both sizing and placement.
        /// </summary>
        private double latitudeStep = Double.NaN;
        private double longitudeStep = Double.NaN;
        private XElement gridDataElement;
        /// <summary>
        /// Common grid dimensions from GetGridSize: columns along longitude, rows along latitude.
        /// MergeGrids and FormatGrid depend on them, so they must be set before any grid data is
        /// built.
        /// </summary>
        private int numColumns;
        private int numRows;
        private DateTime timeReference;
        /// <summary>
        /// Distinct record intervals in ascending order; each becomes one time in the TimeStamps
        /// text and one lookup in CreateGridDataValue.
        /// </summary>
        private TimeSpan[] timeStamps;
        /// <summary>
        /// When set, grids are written padded to width three with one line per row, and each row
        /// gets a comment naming the measurement and offset.
        /// </summary>
        private bool debug;

        public GridExporter(ForecastFile[] forecastFiles, Boolean debugOutput)
        {
            debug = debugOutput;  // debug - write original data

            // First throws on an empty sequence, so at least one record is required across all
            // files.
            VolumeImage[] records = forecastFiles.SelectMany(f => f.Records).ToArray();
            VolumeImage firstRecord = records.First();
            latitudeStep = GetLatitudeStep(firstRecord);
            longitudeStep = GetLongitudeStep(firstRecord);
            CheckUniformSteps(latitudeStep, longitudeStep, records);
            FindBounds(records);
            // Steps and bounds must already be known here, and the size fields must be set before
            // the measurement loop, which reads numColumns and numRows.
            Tuple<int, int> gridSize = GetGridSize();
            numColumns = gridSize.Item1;
            numRows = gridSize.Item2;
            timeReference = firstRecord.ReferenceTime;

            // time stamp bins
            timeStamps = GetTimeStamps(records);

            // output XML

            // value part outputs
            XElement GridData = new XElement("GridData");
            // Each measurement yields one gridDataValue child, in the table order of
            // GetMeasurements.
            foreach (Measurement measurement in GetMeasurements())
            {
                GridData.Add(CreateGridDataValue(forecastFiles, measurement, timeStamps));
            }

            // main body
            GridDataElement = new XElement("GridDataElement",
                new XAttribute("MinLat", minLatitude),
                new XAttribute("MinLon", minLongitude),
                new XAttribute("NumTimeStamps", numRows),
                new XAttribute("NumSpeeds", numColumns),
                new XAttribute("TopRight", latitudeStep),
                new XAttribute("CentreDelta", longitudeStep),
                new XAttribute("LocationReference", "CentreOfTopRightSquare"),
                new XElement("TimeReference", FormatTime(timeReference)),
                new XElement("TimeStamps", GetTimeStampsText()),
                GridData);
        }

        /// <summary>
        /// Assigned once by the constructor; the public setter lets callers replace the element
        /// afterwards.
        /// </summary>
        public XElement GridDataElement { get => gridDataElement; set => gridDataElement = value; }

        private static double GetLatitudeStep(VolumeImage record)
        {
            return record.Shape.LatLonGrid.LatitudeStep.UnitValue;
        }

        private static double GetLongitudeStep(VolumeImage record)
        {
            return record.Shape.LatLonGrid.LongitudeStep.UnitValue;
        }

        /// <summary>
        /// Compares exactly against the first record's steps; a single differing record aborts
        /// construction with InvalidDataException, since one step pair is used for the whole grid.
        /// </summary>
        private static void CheckUniformSteps(double latitudeStep, double longitudeStep, VolumeImage[] records)
        {
            foreach (VolumeImage record in records)
            {
                if (latitudeStep != GetLatitudeStep(record) || longitudeStep != GetLongitudeStep(record))
                {
                    throw new InvalidDataException("Non-unique location reference points");
                }
            }
        }

        /// <summary>
        /// Result is the smallest box enclosing every record's corners: the largest of the maxima
        /// and the smallest of the minima.
        /// </summary>
        private void FindBounds(VolumeImage[] records)
        {
            VolumeImage firstRecord = records.First();

            // These are also initialised with the first record's corner data,
            // but important as this becomes the new data origin

            // top right
            maxLatitude = firstRecord.Shape.LatLonGrid.MaxLatitude.UnitValue;
            maxLongitude = firstRecord.Shape.LatLonGrid.MaxLongitude.UnitValue;

            // bottom left
            minLatitude = firstRecord.Shape.LatLonGrid.MinLatitude.UnitValue;
            minLongitude = firstRecord.Shape.LatLonGrid.MinLongitude.UnitValue;

            foreach (VolumeImage record in records)
            {
                // top right
                maxLatitude = Math.Max(maxLatitude, record.Shape.LatLonGrid.MaxLatitude.UnitValue);
                maxLongitude = Math.Max(maxLongitude, record.Shape.LatLonGrid.MaxLongitude.UnitValue);

                // bottom left
                minLatitude = Math.Min(minLatitude, record.Shape.LatLonGrid.MinLatitude.UnitValue);
                minLongitude = Math.Min(minLongitude, record.Shape.LatLonGrid.MinLongitude.UnitValue);
            }
        }

        private Tuple<int, int> GetGridSize()
        {
            double x1 = maxLatitude - minLatitude;
            double x2 = maxLongitude - minLongitude;
            // Cell count includes both end points. Example: minimum latitude 10, maximum 12 and
            // step 0.5 give 1 + 2 / 0.5 = 5 rows. The quotient is rounded to the nearest whole
            // number of steps, as spans are expected to be whole multiples of the step.
            double x3 = 1 + Math.Round(x1 / latitudeStep);
            // Item1 is the column count from the longitude span and Item2 the row count, matching
            // the [column, row] order of CreateGrid.
            return new Tuple<int, int>((int)(1 + Math.Round(x2 / longitudeStep)), (int)x3);
        }

        /// <summary>
        /// Every cell starts as NaN so cells that no record covers can be told apart from real
        /// zeros; FormatGrid writes the measurement's Index for them.
        /// </summary>
        public static double[,] CreateGrid(int columnCount, int rowCount)
        {
            double[,] grid = new double[columnCount, rowCount];
            for (int x = 0; x < columnCount; x++)
            {
                for (int y = 0; y < rowCount; y++)
                {
                    grid[x, y] = Double.NaN;
                }
            }
            return grid;
        }

        /// <summary>
        /// Intervals are taken from every record of every kind, so a given measurement can lack
        /// data at some of these time stamps.
        /// </summary>
        private static TimeSpan[] GetTimeStamps(VolumeImage[] records)
        {
            // Distinct requires IEquatable<T> to be implemented

            // Offsets are not mergeable - they are relative to the strata start time

            return records.Select(r => r.Interval).OrderBy(t => t).Distinct().ToArray();
        }

        private string GetTimeStampsText()
        {
            // FormatOffset turns each offset into an absolute UTC time, and the times are joined
            // with pipes, with no trailing separator.
            return string.Join("|", timeStamps.Select(FormatOffset));
        }

        /// <summary>
        /// Fixed table of measurements to export. A measurement with no matching records still
        /// yields an element, just with no rows.
        /// </summary>
        private static Measurement[] GetMeasurements()
        {
            return new Measurement[]
            {
                new Measurement(FlagCode.Flag31, -1, 0, 5, 1),
                new Measurement(FlagCode.Flag32, -1, 0, 0.1, 1),
                new Measurement(FlagCode.Flag47, -1, 0, 5, 1),
                new Measurement(FlagCode.Flag48, -1, 0, 0.01, 1),
                new Measurement(FlagCode.Flag2, -10130, 1013, 0.01, 0.01),
                new Measurement(FlagCode.Flag235, -1, 0, 5, 1),
                new Measurement(FlagCode.Flag234, -1, 0, 0.1, 1),
                new Measurement(FlagCode.Flag236, -1, 0, 0.1, 1),
                new Measurement(FlagCode.Flag238, -1, 0, 5, 1),
                new Measurement(FlagCode.Flag237, -1, 0, 0.1, 1),
                new Measurement(FlagCode.Flag239, -1, 0, 0.1, 1),
                new Measurement(FlagCode.Flag229, -1, 0, 0.1, 1)
            };
        }

        private static string FormatTime(DateTime time)
        {
            // ToUniversalTime treats a value of Unspecified kind as local time, so such values are
            // shifted by the local offset.
            var utc = time.ToUniversalTime();
            // T and Z are copied as literal characters, and the fraction has six digits, so the
            // text ends in microseconds followed by Z.
            return utc.ToString("yyyy-MM-ddTHH:mm:ss.ffffffZ", CultureInfo.InvariantCulture);
        }

        private VolumeImage[] FindRecords(ForecastFile[] forecastFiles, FlagCode code, TimeSpan offset)
        {
            // Filters twice: the file's Offset must equal the time stamp exactly, and the record's
            // Code must equal the requested kind.
            return forecastFiles.Where(f => f.Offset == offset).SelectMany(f => f.Records).Where(r => r.Code == code).ToArray();
        }

        // GridDataValue is delimited by pipe
        XElement CreateGridDataValue(ForecastFile[] forecastFiles, Measurement measurement, TimeSpan[] offsets)
        {
            // The minimum attribute repeats measurement.Index, the text FormatGrid writes for
            // empty cells. minimumPhysical and resolution hold Low and High, the offset and
            // divisor used to scale cell values.
            XElement valueElement = new XElement("gridDataValue",
                new XAttribute("dataElementId", measurement.GetSymbol()),
                new XAttribute("gridDataValueId", measurement.GetDescription()),
                new XAttribute("minimum", measurement.Index),
                new XAttribute("minimumPhysical", measurement.Low),
                new XAttribute("resolution", measurement.High));

            // find the straum for this time
            foreach (TimeSpan offset in offsets)
            {
                VolumeImage[] records = FindRecords(forecastFiles, measurement.Kind, offset);
                // A time stamp with no matching records adds no gridRow, so there can be fewer
                // rows than time stamps, and a row's position does not identify its time stamp.
                Boolean hasRecords = records.Any();

                if (hasRecords)
                {
                    double[,] grid = MergeGrids(records);

                    // Option to debug the preprocessed data block
                    if (debug)
                    {
                        valueElement.Add(new XElement("gridRow",
                            new XComment(String.Format("Text grid values for '{0}' - '{1}' prior to processing", measurement.GetDescription(), offset)),
                            FormatGrid(grid, measurement)));
                    }
                    else
                    {
                        valueElement.Add(new XElement("gridRow",
                            FormatGrid(grid, measurement)));
                    }
                }
            }

            return valueElement;
        }

        private double[,] MergeGrids(VolumeImage[] records)
        {
            //..Find the index of the data - Populate by row
            double[,] grid = CreateGrid(numColumns, numRows);

            // Records are written in order, so where two records cover the same cell, the later
            // one wins.
            foreach (VolumeImage record in records)
            {
                ChunkData area = record.Shape.LatLonGrid;
                // start pos of this grid
                double startLatitude = area.MinLatitude.UnitValue;
                double startLongitude = area.MinLongitude.UnitValue;
                // cell size of this grid
                double cellLatitude = area.LatitudeStep.UnitValue;
                double cellLongitude = area.LongitudeStep.UnitValue;

                // get the index of this strata
                double columnOffset = (startLongitude - minLongitude) / (cellLongitude);
                double rowOffset = (startLatitude - minLatitude) / (cellLatitude);

                // get the grid in the sub grid
                double[,] recordGrid = record.ToGrid();

                // put it into grid, translating the index
                for (int r = 0; r < record.Shape.LatLonGrid.LengthY; r++)
                {
                    for (int s = 0; s < record.Shape.LatLonGrid.LengthX; s++)
                    {
                        // Column and row offsets come from rounding the distance to the overall
                        // minimum divided by this record's own cell size. This lines up only
                        // because all records share one cell size and start on whole-cell
                        // multiples from the minimum corner.
                        int column = s + (int)Math.Round(columnOffset);
                        int row = r + (int)Math.Round(rowOffset);

                        // Record grids are indexed [x, y] like the common grid, with x along
                        // longitude.
                        grid[column, row] = recordGrid[s, r];
                    }
                }
            }
            return grid;
        }

        private string FormatGrid(double[,] grid, Measurement measurement)
        {
            StringBuilder text = new StringBuilder();
            String missingText = measurement.Index.ToString();
            if (debug) // add width formatting to all values
            {
                missingText = missingText.PadLeft(3);
                text.AppendLine();
            }

            // Rows run from the minimum latitude upward and columns from the minimum longitude,
            // and every cell is followed by a pipe.
            for (int row = 0; row < numRows; row++)
            {
                for (int i = 0; i < numColumns; i++)
                {
                    double value = grid[i, row];
                    if (Double.IsNaN(value))
                    {
                        text.Append(missingText);
                    }
                    else
                    {
                        // Multiplies the value by Factor, subtracts Low and divides by High,
                        // rounding ties to even. Example: Factor 1, Low 0, High 0.1 and value 2.34
                        // give 23.4, written as 23; value 2.5 with High 1 gives 2.
                        double scaled = Math.Round((measurement.Factor * value - measurement.Low) / measurement.High);
                        if (debug)  // this is debug - value is needed here
                        {
                            text.Append(scaled.ToString(CultureInfo.InvariantCulture).PadLeft(3));
                        }
                        else
                        {
                            text.Append((int)scaled);
                        }
                    }
                    text.Append("|");
                }
                if (debug)
                {
                    text.Append(Environment.NewLine);
                }
            }
            // Trim removes only whitespace, such as the leading and trailing line breaks of debug
            // mode; the pipe after the last cell stays.
            return text.ToString().Trim();
        }

        private string FormatOffset(TimeSpan offset)
        {
            // Every time stamp is expressed against the single reference time taken from the first
            // record.
            return FormatTime(timeReference + offset);
        }
    }
}
