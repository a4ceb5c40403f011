namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Used to represent tide variables such as wind, pressure and temperature.
    /// </summary>
    /// <seealso cref="Routing.IGridDefinition" />
    public class GridSeries : IGridDefinition
    {
        /// <summary>
        /// Used to defined the delegate that represent the
        /// method invoked to get a double that represent the
        /// desired weather/tide element at a given position and time.
        /// </summary>
        public delegate double ValueCallback(double lat, double lon, DateTime time);

        /// <summary>
        /// The smallest difference between 2 double that are considered different.
        /// </summary>
        private const double Tolerance = 0.00000001;

        /// <summary>
        /// The possible value for the grid. Null value.
        /// </summary>
        public const float MissingValue = float.NaN;

        /// <summary>
        /// The possible value for the grid. No Data value.
        /// </summary>
        private const float NoDataValue = -9999f;

        /// <summary>
        /// Contains the lower latitude element.
        /// </summary>
        private double startLatitude;

        /// <summary>
        /// Contains the lower longitude element.
        /// </summary>
        private double startLongitude;

        /// <summary>
        /// Contains the upper latitude element.
        /// </summary>
        private double endLatitude;

        /// <summary>
        /// Contains the upper longitude element.
        /// </summary>
        private double endLongitude;

        /// <summary>
        /// Contains the latitude step.
        /// </summary>
        private double latitudeStep;

        /// <summary>
        /// Contains the longitude step.
        /// </summary>
        private double longitudeStep;

        /// <summary>
        /// Contains the latitude count.
        /// </summary>
        private int latitudeCount;

        /// <summary>
        /// Contains the longitude count.
        /// </summary>
        private int longitudeCount;

        /// <summary>
        /// Contains all the data to accelerate the process.
        /// </summary>
        private GridSeries.GridFrame[] frames = new GridSeries.GridFrame[0];

        /// <summary>
        /// Initializes a new instance of the <see cref="GridSeries"/> class.
        /// </summary>
        public GridSeries()
            : base()
        {
        }

        /// <summary>
        /// The default accessor.
        /// </summary>
        private static readonly IWeatherSource2 defaultAccessor = new ClampedWeatherProvider();

        /// <summary>
        /// Gets the default accessor instance that can be used to retrieve the data.
        /// </summary>
        /// <value>
        /// The default accessor.
        /// </value>
        public static IWeatherSource2 DefaultAccessor
        {
            get
            {
                return GridSeries.defaultAccessor;
            }
        }

        /// <summary>
        /// Gets the list of time for the data.
        /// </summary>
        /// <value>
        /// The list of data.
        /// </value>
        public List<DateTime> Times
        {
            get
            {
                List<DateTime> times = new List<DateTime>();
                if (!this.IsEmpty)
                {
                    times.AddRange(
                        from frame in this.frames
                        select frame.Time);
                }

                return times;
            }
        }

        /// <summary>
        /// Gets the number of values at each grid point.
        /// </summary>
        /// <value>
        /// The number of values at each grid point.
        /// </value>
        public int ValuesPerPoint
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Gets the lower latitude of the data.
        /// </summary>
        /// <value>
        /// The lower latitude.
        /// </value>
        public double StartLatitude
        {
            get
            {
                return this.startLatitude;
            }

            private set
            {
                this.startLatitude = value;
            }
        }

        /// <summary>
        /// Gets the lower longitude of the data.
        /// </summary>
        /// <value>
        /// The lower longitude.
        /// </value>
        public double StartLongitude
        {
            get
            {
                return this.startLongitude;
            }

            private set
            {
                this.startLongitude = value;
            }
        }

        /// <summary>
        /// Gets the upper latitude of the data.
        /// </summary>
        /// <value>
        /// The upper latitude.
        /// </value>
        public double EndLatitude
        {
            get
            {
                return this.endLatitude;
            }

            private set
            {
                this.endLatitude = value;
            }
        }

        /// <summary>
        /// Gets the upper longitude of the data.
        /// </summary>
        /// <value>
        /// The upper longitude.
        /// </value>
        public double EndLongitude
        {
            get
            {
                return this.endLongitude;
            }

            private set
            {
                this.endLongitude = value;
            }
        }

        /// <summary>
        /// Gets the latitude step.
        /// </summary>
        /// <value>
        /// The latitude step.
        /// </value>
        public double LatitudeStep
        {
            get
            {
                return this.latitudeStep;
            }

            private set
            {
                this.latitudeStep = value;
            }
        }

        /// <summary>
        /// Gets the longitude step.
        /// </summary>
        /// <value>
        /// The longitude step.
        /// </value>
        public double LongitudeStep
        {
            get
            {
                return this.longitudeStep;
            }

            private set
            {
                this.longitudeStep = value;
            }
        }

        /// <summary>
        /// Gets the latitude count.
        /// </summary>
        /// <value>
        /// The latitude count.
        /// </value>
        public int LatitudeCount
        {
            get
            {
                return this.latitudeCount;
            }

            private set
            {
                this.latitudeCount = value;
            }
        }

        /// <summary>
        /// Gets the longitude count.
        /// </summary>
        /// <value>
        /// The longitude count.
        /// </value>
        public int LongitudeCount
        {
            get
            {
                return this.longitudeCount;
            }

            private set
            {
                this.longitudeCount = value;
            }
        }

        /// <summary>
        /// Determines whether the specified value is a valid value by testing NaN and minus 9999.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        ///   <c>true</c> if the specified value is valid; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidValue(double value)
        {
            // This matches the no-data marker exactly. double.Epsilon is the smallest positive
            // double, so only a value equal to -9999 is rejected, along with NaN.
            return !double.IsNaN(value) && Math.Abs(value - (double)9999 * -1) > double.Epsilon;
        }

        /// <summary>
        /// Gets the variable block count, one block for each time.
        /// </summary>
        /// <value>
        /// The variable block count.
        /// </value>
        public int TimeCount
        {
            get
            {
                return this.frames.Length;
            }
        }

        /// <summary>
        /// Gets the first valid time.
        /// </summary>
        /// <value>
        /// The first valid time.
        /// </value>
        public DateTime StartTime
        {
            get
            {
                return this.frames[0].Time;
            }
        }

        /// <summary>
        /// Gets the last valid time.
        /// </summary>
        /// <value>
        /// The last valid time.
        /// </value>
        public DateTime EndTime
        {
            get
            {
                return this.frames[this.frames.Length - 1].Time;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the instance contains no data.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance contains no data; otherwise, <c>false</c>.
        /// </value>
        public bool IsEmpty
        {
            get
            {
                return this.frames.Length == 0;
            }
        }

        /// <summary>
        /// Clears the content of the VariableData.
        /// </summary>
        public void Clear()
        {
            this.frames = new GridSeries.GridFrame[0];
        }

        /// <summary>
        /// Adds the value at the given indices to the running sum when it is valid.
        /// </summary>
        /// <param name="indexX">The index X.</param>
        /// <param name="indexY">The index Y.</param>
        /// <param name="blockIndex">Index of the block.</param>
        /// <param name="value">The value to modify.</param>
        /// <param name="count">The count of value to consider.</param>
        private void AccumulateNeighbour(int indexX, int indexY, int blockIndex, ref float value, ref ushort count)
        {
            // Verify the data.
            float t = this.ReadCell(indexX, indexY, blockIndex);
            if (!GridSeries.IsValidValue(t))
            {
                return;
            }

            // Update the count.
            value += t;
            count++;
        }

        /// <summary>
        /// Fills the nodata and null value contained in the grid.
        /// Each point where its value is missing will be replace by the average value
        /// of the 4 closest neighboor.
        /// </summary>
        public void FillGapsAndDiscard()
        {
            IGridDefinition data = this.FillGaps();
        }

        /// <summary>
        /// Fills the nodata and null value contained in the grid.
        /// Each point where its value is missing will be replace by the average value
        /// of the valid ones among its 4 closest neighboor.
        /// </summary>
        /// <returns>This instance with the corrected value.</returns>
        public IGridDefinition FillGaps()
        {
            // Do nothing for an empty data.
            if (this.IsEmpty)
            {
                return this;
            }

            // Set this instance.
            var result = this;

            // Iterates through all the blocks.
            for (int block = 0; block < this.TimeCount; block++)
            {
                // Compute the mask.
                var mask = new bool[this.LatitudeCount, this.LongitudeCount];
                // ReadCell takes (indexX, indexY), so passing (y, x) reads Data[x, y]. This is the
                // same [longitude, latitude] layout that CreateBlock allocates.
                for (int y = 0; y < this.LatitudeCount; y++)
                {
                    for (int x = 0; x < this.LongitudeCount; x++)
                    {
                        // Only cells equal to the no-data marker are flagged for filling. NaN
                        // cells, which are the state of every cell after CreateBlock, are never
                        // filled, because the difference from NaN is NaN and NaN > epsilon is
                        // false, so they count as valid here.
                        mask[y, x] = Math.Abs(this.ReadCell(y, x, block) - NoDataValue) > double.Epsilon;
                    }
                }

                // Align this block.
                for (int y = 0; y < this.LatitudeCount; y++)
                {
                    for (int x = 0; x < this.LongitudeCount; x++)
                    {
                        // Verify if the value is valid.
                        if (mask[y, x])
                        {
                            continue;
                        }

                        // Variables.
                        float value = 0;
                        ushort count = 0;

                        // Compute the new value for this item.
                        if (y - 1 >= 0)
                        {
                            if (mask[y - 1, x])
                            {
                                // The neighbour must pass both the mask and IsValidValue, so NaN
                                // neighbours are skipped even though the mask lets them through.
                                this.AccumulateNeighbour(y - 1, x, block, ref value, ref count);
                            }
                        }

                        if (y + 1 < this.LatitudeCount)
                        {
                            if (mask[y + 1, x])
                            {
                                this.AccumulateNeighbour(y + 1, x, block, ref value, ref count);
                            }
                        }

                        if (x - 1 >= 0)
                        {
                            if (mask[y, x - 1])
                            {
                                this.AccumulateNeighbour(y, x - 1, block, ref value, ref count);
                            }
                        }

                        if (x + 1 < this.LongitudeCount)
                        {
                            if (mask[y, x + 1])
                            {
                                this.AccumulateNeighbour(y, x + 1, block, ref value, ref count);
                            }
                        }

                        // Compute the new mean.
                        if (count > 0)
                        {
                            // When no neighbour is usable, count stays 0 and the cell keeps
                            // the no-data marker.
                            value /= count;
                        }
                        else
                        {
                            value = NoDataValue;
                        }

                        // Update the value to the point.
                        this.WriteCell(y, x, block, value);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Saves the data of one time to a file.
        /// The date and time will be assume to be an UTC time and no
        /// time zone information, therefore, this method should be used
        /// only for debug purpose.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="variableIndex">Index to write.</param>
        public void Export(string fileName, int variableIndex)
        {
            using (var stream = new StreamWriter(fileName))
            {
                this.Export(stream, variableIndex);
            }
        }

        /// <summary>
        /// Converts the radians into a degree.
        /// </summary>
        /// <param name="value">The value in radians.</param>
        /// <returns>The value in degrees.</returns>
        private static double ToDegrees(double value)
        {
            return (value * 180) / System.Math.PI;
        }

        /// <summary>
        /// Saves the data of one time to a stream.
        /// The date and time will be assume to be an UTC time and no
        /// time zone information, therefore, this method should be used
        /// only for debug purpose.
        /// </summary>
        /// <param name="stream">The stream that contains the data.</param>
        /// <param name="variableIndex">Index to write.</param>
        public void Export(TextWriter stream, int variableIndex)
        {
            if (this.IsEmpty)
            {
                return;
            }

            // Header with the longitudes.
            stream.Write(new string(' ', 10));
            for (int i = 0; i < this.LongitudeCount; i++)
            {
                // Coordinates are passed through ToDegrees, so stored positions are taken to be
                // radians.
                stream.Write(ResourceStrings.GetString(426246), ToDegrees(this.StartLongitude + (this.LongitudeStep * i)));
            }

            stream.WriteLine();

            // Read all the data.
            for (int y = this.LatitudeCount - 1; y >= 0; y--)
            {
                // Variables.
                int start = y * this.LongitudeCount;
                int end = start + this.LongitudeCount;
                double latitude = this.StartLatitude + (this.LatitudeStep * y);

                stream.Write(ResourceStrings.GetString(428878), ToDegrees(latitude));

                // Write the data.
                for (int i = start; i < end; i++)
                {
                    // Cell i maps to Data[i % LongitudeCount, i / LongitudeCount]. With
                    // LongitudeCount 4, i = 9 reads Data[1, 2], which is longitude index 1 and
                    // latitude index 2.
                    stream.Write(ResourceStrings.GetString(426246), this.frames[variableIndex].Data[i % this.LongitudeCount, i / this.LongitudeCount]);
                }

                stream.WriteLine();
            }
        }

        /// <summary>
        /// Creates or adjust all the element to the match the given parameters.
        /// </summary>
        /// <param name="minimum">The minimum upper left lat/lon.</param>
        /// <param name="maximum">The maximum lower right lat/lon.</param>
        /// <param name="latitudeStep">The latitude step.</param>
        /// <param name="longitudeStep">The longitude step.</param>
        /// <param name="times">The time to used for all the points.</param>
        public void SetBounds(LORVETRO.NorreDor.Bathymetry.Coordinate minimum, LORVETRO.NorreDor.Bathymetry.Coordinate maximum, double latitudeStep, double longitudeStep, IEnumerable<DateTime> times)
        {
            // Compute the bounding
            this.SetBounds(minimum.Latitude, minimum.Longitude, maximum.Latitude, maximum.Longitude, latitudeStep, longitudeStep, times);
        }

        /// <summary>
        /// Creates or adjust all the element to the match the given parameters.
        /// </summary>
        /// <param name="latitudeMinimum">The latitude minimum.</param>
        /// <param name="longitudeMinimum">The longitude minimum.</param>
        /// <param name="latitudeMaximum">The latitude maximum.</param>
        /// <param name="longitudeMaximum">The longitude maximum.</param>
        /// <param name="latitudeStep">The latitude step.</param>
        /// <param name="longitudeStep">The longitude step.</param>
        /// <param name="times">The time to used for all the points.</param>
        public void SetBounds(double latitudeMinimum, double longitudeMinimum, double latitudeMaximum, double longitudeMaximum, double latitudeStep, double longitudeStep, IEnumerable<DateTime> times)
        {
            // Check the upper left
            if (latitudeMinimum > latitudeMaximum || latitudeStep < 0)
            {
                this.StartLatitude = latitudeMaximum;
                this.EndLatitude = latitudeMinimum;
                this.LatitudeStep = System.Math.Abs(latitudeStep);
            }
            else
            {
                this.StartLatitude = latitudeMinimum;
                this.EndLatitude = latitudeMaximum;
                this.LatitudeStep = latitudeStep;
            }

            // Check the lower right
            if (longitudeMinimum > longitudeMaximum || longitudeStep < 0)
            {
                this.StartLongitude = longitudeMaximum;
                this.EndLongitude = longitudeMinimum;
                this.LongitudeStep = System.Math.Abs(longitudeStep);
            }
            else
            {
                this.StartLongitude = longitudeMinimum;
                this.EndLongitude = longitudeMaximum;
                this.LongitudeStep = longitudeStep;
            }

            // Compute the new counts.
            this.LatitudeCount = (int)System.Math.Round((this.EndLatitude - this.StartLatitude) / this.LatitudeStep) + 1;
            this.LongitudeCount = (int)System.Math.Round((this.EndLongitude - this.StartLongitude) / this.LongitudeStep) + 1;

            // Create the data.
            this.CreateFrames(times);
        }

        /// <summary>
        /// Sets the no data value at the given point and the time.
        /// </summary>
        /// <param name="point">The point. Must be exact on grid.</param>
        /// <param name="time">The time.</param>
        public void SetValue(LORVETRO.NorreDor.Bathymetry.Coordinate point, DateTime time)
        {
            // Update the value.
            this.SetValue(point, time, NoDataValue);
        }

        /// <summary>
        /// Sets the value at the given point and the time.
        /// </summary>
        /// <param name="point">The point. Must be exact on grid.</param>
        /// <param name="time">The time.</param>
        /// <param name="value">The value.</param>
        public void SetValue(LORVETRO.NorreDor.Bathymetry.Coordinate point, DateTime time, float value)
        {
            // Update the value.
            this.SetValue(point.Latitude, point.Longitude, time, value);
        }

        /// <summary>
        /// Sets the value at the given indices.
        /// </summary>
        /// <param name="timeIndex">Index of the time.</param>
        /// <param name="indexX">The index X. Number matching the Longitude value.</param>
        /// <param name="indexY">The index Y. Number matching the latitude value.</param>
        /// <param name="value">The value.</param>
        public void SetCell(int timeIndex, int indexX, int indexY, float value)
        {
            // Update the internal data.
            this.WriteCell(indexX, indexY, timeIndex, value);
        }

        /// <summary>
        /// Sets the no data value at the given indices.
        /// </summary>
        /// <param name="timeIndex">Index of the time.</param>
        /// <param name="indexX">The index X. Number matching the Longitude value.</param>
        /// <param name="indexY">The index Y. Number matching the latitude value.</param>
        public void ClearCell(int timeIndex, int indexX, int indexY)
        {
            // Update the internal block.
            this.WriteCell(indexX, indexY, timeIndex, NoDataValue);
        }

        /// <summary>
        /// Returns the value at the given indices.
        /// </summary>
        /// <param name="timeIndex">Index of the time.</param>
        /// <param name="indexX">The index X. Number matching the Longitude value.</param>
        /// <param name="indexY">The index Y. Number matching the latitude value.</param>
        /// <returns>The stored value; <see cref="Double.NaN"/> when this instance is empty.</returns>
        public double GetCell(int timeIndex, int indexX, int indexY)
        {
            return this.IsEmpty ? float.NaN : this.ReadCell(indexX, indexY, timeIndex);
        }

        /// <summary>
        /// Sets the value at the given point and the time.
        /// </summary>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="time">The time.</param>
        /// <param name="value">The value.</param>
        public void SetValue(double latitude, double longitude, DateTime time, float value)
        {
            // Basic check.
            if (latitude < this.StartLatitude || latitude > this.EndLatitude || longitude < this.StartLongitude || longitude > this.EndLongitude)
            {
                return;
            }

            // Verify date.
            if (time < this.StartTime || time > this.EndTime)
            {
                return;
            }

            // Convert
            var la = (latitude - this.StartLatitude) / this.LatitudeStep;
            var lo = (longitude - this.StartLongitude) / this.LongitudeStep;

            // Compute the time.
            var ti = this.FindFrameIndex(time);

            // Verify if datas are seamless.
            if (System.Math.Abs(System.Math.Round(la) - la) >= GridSeries.Tolerance)
            {
                return;
            }

            if (System.Math.Abs(System.Math.Round(lo) - lo) >= GridSeries.Tolerance)
            {
                return;
            }

            // Update the internal data.
            this.WriteCell((int)System.Math.Round(la), (int)System.Math.Round(lo), ti, value);
        }

        /// <summary>
        /// Computes the time index based on the time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>The index of a time that is the closest to the given time.</returns>
        public int FindFrameIndex(DateTime time)
        {
            // Search for an exact match.
            int i;
            // A linear exact-match scan runs first, and an exact time always returns its own
            // index.
            for (i = 0; i < this.frames.Length; i++)
            {
                if (time == this.frames[i].Time)
                {
                    return i;
                }
            }

            // Search for a not to far match.
            // If the time is too far, will return the first of the last...
            if (time < this.StartTime)
            {
                return 0;
            }

            if (time > this.EndTime)
            {
                return this.frames.Length - 1;
            }

            // Here we have successfully verified that the wanted time is somewhere in the range.
            // We now find the index with the closest match.
            int ti = 0;
            double curr = System.Math.Abs((time - this.frames[0].Time).TotalSeconds);
            for (i = 1; i < this.frames.Length; i++)
            {
                var ncurr = System.Math.Abs((time - this.frames[i].Time).TotalSeconds);
                if (ncurr < curr)
                {
                    ti = i;
                    curr = ncurr;
                }
            }

            return ti;
        }

        /// <summary>
        /// Gets the value at the given point and the time using the default accessor.
        /// </summary>
        /// <param name="point">The location.</param>
        /// <param name="time">The time.</param>
        /// <returns>
        /// The value if valid; otherwise Nan.
        /// </returns>
        public double Sample(LORVETRO.NorreDor.Bathymetry.Coordinate point, DateTime time)
        {
            return this.Sample(point.Latitude, point.Longitude, time);
        }

        /// <summary>
        /// Gets the value at the given latitude, longitude and time using the default accessor.
        /// </summary>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="time">The time.</param>
        /// <returns>
        /// The value if valid; otherwise Nan.
        /// </returns>
        public double Sample(double latitude, double longitude, DateTime time)
        {
            return this.Sample(latitude, longitude, time, GridSeries.DefaultAccessor);
        }

        /// <summary>
        /// Gets the value at the given latitude, longitude and time through the given accessor.
        /// </summary>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="time">The time.</param>
        /// <param name="callback">The accessor to get the value.</param>
        /// <returns>
        /// The value if valid; otherwise Nan.
        /// </returns>
        public double Sample(double latitude, double longitude, DateTime time, IWeatherSource2 callback)
        {
            // Do not accept null value.
            if (this.IsEmpty)
            {
                return double.NaN;
            }

            // Get the value.
            var data = callback.GetWeatherData(this, latitude, longitude, time);
            // A callback result with no first value, or a null first value, produces NaN.
            if (data != null && data.Values.Length != 0 && data.Values[0].HasValue)
            {
                var v = data.Values[0];
                if (v != null)
                {
                    return (double)v;
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Sets the value at the given indices.
        /// </summary>
        /// <param name="indexX">The index X. Number matching the Longitude value.</param>
        /// <param name="indexY">The index Y. Number matching the latitude value.</param>
        /// <param name="timeIndex">Index of the time.</param>
        /// <param name="value">The value.</param>
        private void WriteCell(int indexX, int indexY, int timeIndex, float value)
        {
            // Convert the value.
            this.frames[timeIndex].Data[indexY, indexX] = value;
        }

        /// <summary>
        /// Returns the value at the given indices.
        /// </summary>
        /// <param name="indexX">The index X. Number matching the Longitude value.</param>
        /// <param name="indexY">The index Y. Number matching the latitude value.</param>
        /// <param name="timeIndex">Index of the time.</param>
        /// <returns>The value at the given position.</returns>
        private float ReadCell(int indexX, int indexY, int timeIndex)
        {
            // Convert the value.
            return this.frames[timeIndex].Data[indexY, indexX];
        }

        /// <summary>
        /// Returns the value at the given indices in a bounds verification way.
        /// </summary>
        /// <param name="timeIndex">Index of the time.</param>
        /// <param name="indexX">The index X. Number matching the Longitude value.</param>
        /// <param name="indexY">The index Y. Number matching the latitude value.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if the value at the given position is valid; otherwise, <c>false</c>.</returns>
        public bool TryGetDouble(int timeIndex, int indexX, int indexY, out double value)
        {
            // Verify the indices.
            if (!this.IsEmpty && timeIndex >= 0 && timeIndex < this.TimeCount && indexX >= 0 && indexX < this.LatitudeCount && indexY >= 0 && indexY < this.LongitudeCount)
            {
                // Compute the value.
                var t = this.frames[timeIndex].Data[indexY, indexX];
                // Only the no-data marker is rejected here. A NaN cell returns true with value
                // NaN, unlike IsValidValue.
                if (System.Math.Abs(t - (double)9999 * -1) > double.Epsilon)
                {
                    value = t;
                    return true;
                }
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// Creates the time block.
        /// </summary>
        /// <param name="longitudeCount">The longitude count.</param>
        /// <param name="latitudeCount">The latitude count.</param>
        /// <returns>
        /// A new time block.
        /// </returns>
        private static float[,] CreateBlock(int longitudeCount, int latitudeCount)
        {
            // The block is laid out [longitude, latitude], and every cell starts as NaN, not as
            // the no-data marker.
            float[,] block = new float[longitudeCount, latitudeCount];
            for (int x = 0; x < longitudeCount; x++)
            {
                for (int y = 0; y < latitudeCount; y++)
                {
                    block[x, y] = float.NaN;
                }
            }

            return block;
        }

        /// <summary>
        /// Creates the time block.
        /// </summary>
        /// <param name="time">The time.</param>
        private void CreateFrames(IEnumerable<DateTime> time)
        {
            // Frame order follows the given times, and nothing sorts them. FindFrameIndex clamping
            // and GetIndices assume ascending times.
            this.frames = (
                from t in time
                let pair = this.CreatePair(t)
                select new GridSeries.GridFrame(pair.time, pair.data)).ToArray();
        }

        /// <summary>
        /// Returns the value at the given indices in a bounds verification way.
        /// </summary>
        /// <param name="timeIndex">Index of the time.</param>
        /// <param name="indexX">The index X. Number matching the Longitude value.</param>
        /// <param name="indexY">The index Y. Number matching the latitude value.</param>
        /// <param name="data">The data.</param>
        /// <returns>
        /// <c>true</c> if the value at the given position is valid; otherwise, <c>false</c>.
        /// </returns>
        public bool TryGetRecord(int timeIndex, int indexX, int indexY, out LORVETRO.NorreDor.Data.WeatherDataShort data)
        {
            // Allocate the value.
            data = new LORVETRO.NorreDor.Data.WeatherDataShort(1);

            // Check the value.
            double v;
            if (this.TryGetDouble(timeIndex, indexX, indexY, out v))
            {
                data.Values[0] = v;
                return true;
            }

            data.Values[0] = null;
            return false;
        }

        /// <summary>
        /// Determines if the given instance is null or contains no value.
        /// </summary>
        /// <param name="integrityAssurance">The instance.</param>
        /// <returns>True if empty.</returns>
        public static bool IsNullOrEmpty(IGridDefinition integrityAssurance)
        {
            if (integrityAssurance == null)
            {
                return true;
            }

            return integrityAssurance.IsEmpty;
        }

        /// <summary>
        /// Returns the minimum and maximum value for the given index.
        /// </summary>
        /// <param name="timeIndex">Index of the time.</param>
        /// <param name="minimum">The minimum.</param>
        /// <param name="maximum">The maximum.</param>
        public void GetMinMax(int timeIndex, out double minimum, out double maximum)
        {
            minimum = maximum = 0;

            // Get the array.
            var data = this.frames[timeIndex].Data;
            if (data.Length == 0)
            {
                return;
            }

            // Cells are walked in the same longitude-fastest order as Export.
            int pos = this.LatitudeCount * this.LongitudeCount;
            int i;
            for (i = 0; i < pos; i++)
            {
                // Verify the value.
                var t = data[i % this.LongitudeCount, i / this.LongitudeCount];
                if (GridSeries.IsValidValue(t))
                {
                    maximum = minimum = t;
                    break;
                }
            }

            // The scan resumes at the first valid cell, so that cell is compared with itself,
            // which does nothing. If no cell is valid, i equals pos, the loop is skipped, and both
            // outputs stay 0.
            for (int j = i; j < pos; j++)
            {
                // Verify the value.
                var t = data[j % this.LongitudeCount, j / this.LongitudeCount];
                if (!GridSeries.IsValidValue(t))
                {
                    continue;
                }

                // New maximum.
                if (maximum < t)
                {
                    maximum = t;
                }

                // New minimum.
                if (minimum > t)
                {
                    minimum = t;
                }
            }
        }

        /// <summary>
        /// Gets the index of the lower and upper time index for a given time or datetime.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="lower">The lower index.</param>
        /// <param name="upper">The upper index.</param>
        public void GetIndices(DateTime time, out int lower, out int upper)
        {
            // Prepare the output variable.
            lower = 0;
            upper = 1;

            // Case where this instance contains only one time.
            if (this.StartTime == this.EndTime)
            {
                upper = 0;
                return;
            }

            // Verify date.
            if (time <= this.StartTime)
            {
                return;
            }

            // Iterate through all the blocks.
            for (int z = this.frames.Length - 1, i = 0; i < z; i++)
            {
                // Prepare the variables.
                lower = i;
                upper = i + 1;

                // Validate the current block.
                if (time < this.frames[lower].Time)
                {
                    continue;
                }

                // Validate the next block.
                if (time > this.frames[upper].Time)
                {
                    continue;
                }

                // Exit the loop.
                break;
            }
        }

        /// <summary>
        /// Gets the value at the specific index.
        /// </summary>
        /// <param name="timeIndex">Index of the time.</param>
        /// <returns>The time at the index.</returns>
        public GridSeries.GridFrame GetFrame(int timeIndex)
        {
            if (timeIndex < 0 || timeIndex >= this.TimeCount)
            {
                return null;
            }

            return this.frames[timeIndex];
        }

        /// <summary>
        /// Gets the time at the value index.
        /// </summary>
        /// <param name="timeIndex">Index of the time.</param>
        /// <returns>The time at the index.</returns>
        public DateTime GetTime(int timeIndex)
        {
            // An invalid index gives DateTime.MinValue and not an exception.
            return this.GetFrame(timeIndex) == null
                ? DateTime.MinValue
                : this.GetFrame(timeIndex).Time;
        }

        /// <summary>
        /// Helper to create a block.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>The block.</returns>
        private TimeDataPair<DateTime, float[,]> CreatePair(DateTime time)
        {
            return new TimeDataPair<DateTime, float[,]>(time, GridSeries.CreateBlock(this.LongitudeCount, this.LatitudeCount));
        }

        /// <summary>
        /// Defines a class that can be used to hold one time and witht the associated block
        /// containing the data.
        /// </summary>
        public class GridFrame
        {
            /// <summary>
            /// Contains the block.
            /// </summary>
            private readonly float[,] data;

            /// <summary>
            /// Contains the time
            /// </summary>
            private readonly DateTime time;

            /// <summary>
            /// Initializes a new instance of the <see cref="GridFrame" /> class.
            /// </summary>
            /// <param name="time">The time.</param>
            /// <param name="block">The block.</param>
            public GridFrame(DateTime time, float[,] block)
                : base()
            {
                this.time = time;
                this.data = block;
            }

            /// <summary>
            /// Gets the data at this time.
            /// </summary>
            /// <value>
            /// The data.
            /// </value>
            public float[,] Data
            {
                get
                {
                    return this.data;
                }
            }

            /// <summary>
            /// Gets the time at the provided block.
            /// </summary>
            /// <value>
            /// The time.
            /// </value>
            public DateTime Time
            {
                get
                {
                    return this.time;
                }
            }
        }
    }
}
