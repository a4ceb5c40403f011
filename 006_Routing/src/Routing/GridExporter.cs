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
        private double maxLatitude = Double.NaN;
        private double minLatitude = Double.NaN;
        private double maxLongitude = Double.NaN;
        private double minLongitude = Double.NaN;
        private double latitudeStep = Double.NaN;
        private double longitudeStep = Double.NaN;
        private XElement gridDataElement;
        private int numColumns;
        private int numRows;
        private DateTime timeReference;
        private TimeSpan[] timeStamps;
        private bool debug;

        public GridExporter(ForecastFile[] a, Boolean b)
        {
            debug = b;  // debug - write original data

            // All records from every file are pooled here. First() throws on an empty set, so at
            // least one record is required.
            VolumeImage[] c = a.SelectMany(f => f.Records).ToArray();
            VolumeImage d = c.First();
            latitudeStep = GetLatitudeStep(d);
            longitudeStep = GetLongitudeStep(d);
            // Exact double comparison is used, so every record must report the same latitude and
            // longitude cell size as the first one. Otherwise the whole export is rejected.
            CheckUniformSteps(latitudeStep, longitudeStep, c);
            FindBounds(c);
            Tuple<int, int> e = GetGridSize();
            numColumns = e.Item1;
            numRows = e.Item2;
            timeReference = d.ReferenceTime;

            // time stamp bins
            timeStamps = GetTimeStamps(c);

            // output XML

            // value part outputs
            XElement GridData = new XElement("GridData");
            foreach (Measurement g in GetMeasurements())
            {
                GridData.Add(CreateGridDataValue(a, g, timeStamps));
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

        public XElement GridDataElement { get => gridDataElement; set => gridDataElement = value; }

        private static double GetLatitudeStep(VolumeImage a)
        {
            return a.Shape.LatLonGrid.LatitudeStep.UnitValue;
        }

        private static double GetLongitudeStep(VolumeImage a)
        {
            return a.Shape.LatLonGrid.LongitudeStep.UnitValue;
        }

        private static void CheckUniformSteps(double a, double b, VolumeImage[] c)
        {
            foreach (VolumeImage e in c)
            {
                if (a != GetLatitudeStep(e) || b != GetLongitudeStep(e))
                {
                    throw new InvalidDataException("Non-unique location reference points");
                }
            }
        }

        /// <summary>
        /// Finds the union of all record areas, and its minimum corner becomes the origin for grid
        /// indexing in MergeGrids. Seeding from the first record keeps NaN out of the
        /// Math.Max/Math.Min chain.
        /// </summary>
        private void FindBounds(VolumeImage[] a)
        {
            VolumeImage b = a.First();

            // These are also initialised with the first record's corner data,
            // but important as this becomes the new data origin

            // top right
            maxLatitude = b.Shape.LatLonGrid.MaxLatitude.UnitValue;
            maxLongitude = b.Shape.LatLonGrid.MaxLongitude.UnitValue;

            // bottom left
            minLatitude = b.Shape.LatLonGrid.MinLatitude.UnitValue;
            minLongitude = b.Shape.LatLonGrid.MinLongitude.UnitValue;

            foreach (VolumeImage d in a)
            {
                // top right
                maxLatitude = Math.Max(maxLatitude, d.Shape.LatLonGrid.MaxLatitude.UnitValue);
                maxLongitude = Math.Max(maxLongitude, d.Shape.LatLonGrid.MaxLongitude.UnitValue);

                // bottom left
                minLatitude = Math.Min(minLatitude, d.Shape.LatLonGrid.MinLatitude.UnitValue);
                minLongitude = Math.Min(minLongitude, d.Shape.LatLonGrid.MinLongitude.UnitValue);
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
            // Item1 is the column count along longitude and Item2 the row count along latitude.
            // The constructor and CreateGrid rely on this order.
            return new Tuple<int, int>((int)(1 + Math.Round(x2 / longitudeStep)), (int)x3);
        }

        public static double[,] CreateGrid(int a, int b)
        {
            double[,] c = new double[a, b];
            for (int x = 0; x < a; x++)
            {
                for (int y = 0; y < b; y++)
                {
                    // NaN marks cells no record covers. FormatGrid writes the measurement's Index
                    // for these cells instead of a scaled value.
                    c[x, y] = Double.NaN;
                }
            }
            return c;
        }

        private static TimeSpan[] GetTimeStamps(VolumeImage[] a)
        {
            // Distinct requires IEquatable<T> to be implemented

            // Offsets are not mergeable - they are relative to the strata start time

            return a.Select(r => r.Interval).OrderBy(t => t).Distinct().ToArray();
        }

        private string GetTimeStampsText()
        {
            return string.Join("|", timeStamps.Select(FormatOffset));
        }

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

        private static string FormatTime(DateTime a)
        {
            // ToUniversalTime treats an Unspecified kind as local time, so the literal Z is only
            // correct for the result after conversion.
            var zzzz = a.ToUniversalTime();
            return zzzz.ToString("yyyy-MM-ddTHH:mm:ss.ffffffZ", CultureInfo.InvariantCulture);
        }

        private VolumeImage[] FindRecords(ForecastFile[] a, FlagCode b, TimeSpan c)
        {
            // Records are matched by both the file offset and the measurement code. An offset with
            // no matching record produces no gridRow, so the number of rows can be lower than the
            // number of time stamps.
            return a.Where(f => f.Offset == c).SelectMany(f => f.Records).Where(r => r.Code == b).ToArray();
        }

        // GridDataValue is delimited by pipe
        XElement CreateGridDataValue(ForecastFile[] a, Measurement b, TimeSpan[] c)
        {
            XElement d = new XElement("gridDataValue",
                new XAttribute("dataElementId", b.GetSymbol()),
                new XAttribute("gridDataValueId", b.GetDescription()),
                new XAttribute("minimum", b.Index),
                new XAttribute("minimumPhysical", b.Low),
                new XAttribute("resolution", b.High));

            // find the straum for this time
            foreach (TimeSpan e in c)
            {
                VolumeImage[] f = FindRecords(a, b.Kind, e);
                Boolean g = f.Any();

                // Time steps with no data are skipped entirely rather than written as an
                // all-missing block.
                if (g)
                {
                    double[,] h = MergeGrids(f);

                    // Option to debug the preprocessed data block
                    if (debug)
                    {
                        d.Add(new XElement("gridRow",
                            new XComment(String.Format("Text grid values for '{0}' - '{1}' prior to processing", b.GetDescription(), e)),
                            FormatGrid(h, b)));
                    }
                    else
                    {
                        d.Add(new XElement("gridRow",
                            FormatGrid(h, b)));
                    }
                }
            }

            return d;
        }

        private double[,] MergeGrids(VolumeImage[] a)
        {
            //..Find the index of the data - Populate by row
            double[,] b = CreateGrid(numColumns, numRows);

            foreach (VolumeImage e in a)
            {
                ChunkData i = e.Shape.LatLonGrid;
                MilliSpan j = i.MinLatitude;
                // start pos of this grid
                double y = j.UnitValue;
                j = i.MinLongitude;
                double at = j.UnitValue;
                // cell size of this grid
                CompactMilliSpan l = i.LatitudeStep;
                double m = l.UnitValue;
                l = i.LongitudeStep;
                double n = l.UnitValue;

                // get the index of this strata
                double o = (at - minLongitude) / (n);
                double p = (y - minLatitude) / (m);

                // get the grid in the sub grid
                double[,] q = e.ToGrid();

                // put it into b, translating the index
                for (int r = 0; r < e.Shape.LatLonGrid.LengthY; r++)
                {
                    for (int s = 0; s < e.Shape.LatLonGrid.LengthX; s++)
                    {
                        // Column and row offsets come from rounding the distance to the overall
                        // minimum divided by this record's own cell size. This lines up only
                        // because all records share one cell size and start on whole-cell
                        // multiples from the minimum corner.
                        int t = s + (int)Math.Round(o);
                        int u = r + (int)Math.Round(p);

                        // The merged grid and the record grid are both indexed [column, row], i.e.
                        // [longitude, latitude]. Where records overlap, the one later in the array
                        // overwrites earlier values.
                        b[t, u] = q[s, r];
                    }
                }
            }
            return b;
        }

        private string FormatGrid(double[,] a, Measurement b)
        {
            StringBuilder c = new StringBuilder();
            String d = b.Index.ToString();
            // In debug mode every cell is padded to width 3, and each row ends on its own line to
            // keep the layout readable. Otherwise the output is one continuous pipe-separated
            // string.
            if (debug) // add width formatting to all values
            {
                d = d.PadLeft(3);
                c.AppendLine();
            }

            for (int e = 0; e < numRows; e++)
            {
                for (int i = 0; i < numColumns; i++)
                {
                    double j = a[i, e];
                    if (Double.IsNaN(j))
                    {
                        c.Append(d);
                    }
                    else
                    {
                        // Scaled value is round((Factor * raw - Low) / High); Math.Round uses
                        // banker's rounding, so an exact .5 goes to the even integer. Example with
                        // Low 0 and High 0.1: a raw value of 2.34 with Factor 1 gives 23.4, which
                        // rounds to 23.
                        double l = Math.Round((b.Factor * j - b.Low) / b.High);
                        if (debug)  // this is debug - value is needed here
                        {
                            c.Append(l.ToString(CultureInfo.InvariantCulture).PadLeft(3));
                        }
                        else
                        {
                            // The (int) cast is safe here because the value was already rounded.
                            c.Append((int)l);
                        }
                    }
                    c.Append("|");
                }
                if (debug)
                {
                    c.Append(Environment.NewLine);
                }
            }
            // Trim drops the leading and trailing newlines from debug mode. Every cell, including
            // the last one, keeps its trailing pipe.
            return c.ToString().Trim();
        }

        private string FormatOffset(TimeSpan a)
        {
            return FormatTime(timeReference + a);
        }
    }
}
