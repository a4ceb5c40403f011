/*
 * Reads an XML weather forecast from a stream or a file and spreads its contents over three
 * targets: gridded parameter values go into series supplied by the route resolver, and tropical
 * lows and critical-area contours go into internal lists that callers read afterwards. Import and
 * ImportFile both pass a lazy reader factory and a ReaderSource to LoadWeatherForecast. That
 * method clears the lists, deserializes the forecast, then imports the grid, the lows and the
 * areas, in that order. Progress goes out through UpdateStatus and errors through UpdateProgress,
 * and either call returns false on failure.
 */
using LORVETRO.NorreDor.Weather.WeatherDMI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Routing
{
    internal class WeatherImporter
    {
        /// <summary>
        /// Turns a raw integer from a data scan into a physical value, using the parameter's offset
        /// and multiplier.
        /// </summary>
        private delegate float ValueScaler(float x);

        /// <summary>
        /// Maps a (latitude, longitude) grid position to the flat index of that value inside one
        /// data scan.
        /// </summary>
        private delegate int IndexMapper(int latIdx, int lonIdx);

        /// <summary>
        /// Lets LoadWeatherForecast create the reader inside its using block, so the reader is
        /// disposed even if deserialization throws.
        /// </summary>
        private delegate TextReader ReaderFactory();

        private const string InitMessage = "Loading Weather...";
        private const string ProcessMessage = "Importing Weather Data...";
        private const string DoneMessage = "Done!";

        /// <summary>
        /// Holds one XmlSerializer for WeatherForecast that every import shares, so the costly
        /// serializer construction is not repeated on each call.
        /// </summary>
        private static class ForecastSerializers
        {
            internal static readonly XmlSerializer Serializer = new XmlSerializer(typeof(WeatherForecast));
        }

        private readonly IRouteResolver _routeResolver;
        /// <summary>
        /// Parameter ids from the last grid that was imported. This array is only replaced when
        /// grid data is present, and ResetLocalLists does not clear it.
        /// </summary>
        private string[] _parameterTypes;
        private readonly List<WeatherAnalysis> _tropicalLows;
        private readonly List<CriticalAreaCoordinates> _contourList;      // List of contour line within a specific area 
        /// <summary>
        /// Tolerance used when comparing a raw scan value with the parameter's undefined-value
        /// marker.
        /// </summary>
        private const float Epsilon = 0.000001F;

        public event EventHandler<ImportErrorEventArgs> UpdateProgress;             // Used to inform GUl about results from the Weather Data import process

        public event EventHandler<ImportProgressEventArgs> UpdateStatus;

        /// <summary>
        /// Use this class for import of weather forecasts. 
        /// HINT: A weather forecast is the combination of one or several forecast parameters  
        /// </summary>
        /// <param name="routeResolver">Provides the grid series that receive the imported forecast parameters</param>
        public WeatherImporter(IRouteResolver routeResolver)
        {
            _routeResolver = routeResolver;
            _tropicalLows = new List<WeatherAnalysis>();
            _contourList = new List<CriticalAreaCoordinates>();
        }


        /// <summary>
        /// Returns 0 until a forecast with grid parameters has been imported.
        /// </summary>
        public int ParameterCount => _parameterTypes?.Length ?? 0;
        /// <summary>
        /// The index must be below ParameterCount. Ids are stored in the same order as the grid's
        /// Parameters array, including those for which the resolver had no series.
        /// </summary>
        public string GetParameterId(int index) => _parameterTypes[index];

        /// <summary>
        /// Returns the TropicalLows list created during deserialization of XML file
        /// </summary>
        public WeatherAnalysis[] GetTropicalLows()
        {
            // Returns a new array, so callers cannot change the internal list. The list itself is
            // refilled by each import.
            return _tropicalLows.ToArray();
        }

        /// <summary>
        ///  Returns the CriticalAreaCoordinates list (contours) created during deserialization of XML file
        /// </summary>       
        public CriticalAreaCoordinates[] GetCriticalAreas()
        {
            return _contourList.ToArray();
        }


        public bool Import(Stream stream)
        {
            // Disposing the StreamReader at the end of the import also closes the caller's stream.
            return LoadWeatherForecast(() => new StreamReader(stream),
               ReaderSource.FromStream());
        }

        public bool ImportFile(string filePath)
        {
            return LoadWeatherForecast(() => new StreamReader(filePath),
               ReaderSource.FromFile(filePath));
        }

        private bool LoadWeatherForecast(ReaderFactory reader,
            ReaderSource successState)
        {
            // Clearing happens before reading, so a failed import leaves no lows or areas from an
            // earlier run.
            ResetLocalLists();

            try
            {
                WeatherForecast weatherForecast;
                using (var r = reader())
                {
                    FireUpdateProgressEvent(RiskLevel.Option1,
                        InitMessage,
                        successState.FileName, 0);

                    // Malformed XML throws here, and the catch below turns that exception into an
                    // error event and a false result.
                    weatherForecast = (WeatherForecast)ForecastSerializers.Serializer.Deserialize(r);

                    FireUpdateProgressEvent(RiskLevel.Option3,
                        InitMessage,
                        ResourceStrings.GetString(450324), 0);
                }
                // A null forecast or one without Content is reported as an error and is not
                // imported. The message is built from resource strings around the source name.
                if (weatherForecast?.Content == null)
                {
                    FireUpdateProgressEvent(ResourceStrings.GetString(450335) + successState.FileName + ResourceStrings.GetString(65037));
                    return false;
                }

                // The grid is imported first, then tropical lows, then critical areas. Lows and
                // areas are skipped when their collections are null.
                ImportAndStoreWeatherData(weatherForecast, successState);
            }
            catch (Exception far)
            {
                // Any exception raised during reading or importing is reported only by its
                // message, through UpdateProgress.
                FireUpdateProgressEvent(far.Message);
                return false;
            }
            return true;
        }

        private void ResetLocalLists()
        {
            _tropicalLows.Clear();
            _contourList.Clear();
        }

        private void ImportAndStoreWeatherData(
            WeatherForecast weatherForecast,
            ReaderSource successState)
        {
            var gridData = weatherForecast.Content.GridData;
            ImportGridData(gridData, successState);
            ImportTropicalLows(weatherForecast.Content.TropicalLows);
            ImportCriticalAreas(weatherForecast.Content.CriticalAreas);
        }

        private void ImportCriticalAreas(IEnumerable<XmlCriticalArea> criticalAreas)
        {
            if (criticalAreas == null)
            {
                return;
            }
            // Converts each XML area into coordinates and drops any area that produces no
            // coordinates at all.
            _contourList.AddRange(
                criticalAreas.Select(a => CriticalAreaCoordinates.FromCriticalArea(a)).Where(a => a.Any<LORVETRO.NorreDor.Bathymetry.Coordinate>()));
        }

        private void ImportTropicalLows(IEnumerable<XmlTropicalLow> tropicalLows)
        {
            if (tropicalLows == null)
            {
                return;
            }
            _tropicalLows.AddRange(
                tropicalLows.Select(a => WeatherAnalysis.FromTropicalLow(a)));
        }

        private static ValueScaler GetScaledValueReader(
            WeatherParameter weatherParameter)
        {
            // Example: with offset 2 and multiplier 0.1, a raw value of 150 becomes 2 + 0.1 × 150
            // = 17.
            return x => weatherParameter.ScalingOffset + weatherParameter.ScalingMultiply * x;
        }

        private static IndexMapper ByLatitude(int numberOfLongitudes)
        {
            // Row-major order, one row per latitude. With 4 longitudes, position (1, 2) maps to 1
            // × 4 + 2 = 6.
            return (latIdx, lonIdx) => (latIdx * numberOfLongitudes) + lonIdx;
        }

        private static IndexMapper ByLongitude(int numberOfLatitudes)
        {
            // Column-major order, one column per longitude. With 3 latitudes, position (1, 2) maps
            // to 1 + 2 × 3 = 7.
            return (latIdx, lonIdx) => latIdx + (lonIdx * numberOfLatitudes);
        }

        private static LORVETRO.NorreDor.Bathymetry.Coordinate CreateCoordinate(double latitude, double longitude)
        {
            var coordinate = new LORVETRO.NorreDor.Bathymetry.Coordinate();
            coordinate.AssignDegrees(latitude, longitude);
            return coordinate;
        }

        private void ImportGridData(GridDescriptor gridData, ReaderSource successState)
        {
            // Nothing is imported, and no progress is sent, unless the grid has parameters and at
            // least one valid time. A null ValidTimeList makes the comparison false.
            if (gridData?.Parameters != null && gridData.ValidTimeList?.Count > 0)
            {
                FireUpdateProgressEvent(RiskLevel.Option1,
                    ProcessMessage,
                    successState.FileName, 0);

                // c1 is the first grid point. c2 is the last point, reached after (count − 1)
                // steps on each axis. For example, latitude 50 with step 0.5 and 5 latitudes gives
                // a last latitude of 52.
                var c1 = CreateCoordinate(gridData.FirstLatitude, gridData.FirstLongitude);
                var c2 = CreateCoordinate(
                    gridData.FirstLatitude + (gridData.LatitudeIncrement * (gridData.NumberOfLatitudes - 1)),
                    gridData.FirstLongitude + (gridData.LongitudeIncrement * (gridData.NumberOfLongitudes - 1)));

                // The increments are converted to radians for SetBounds, while the corner
                // coordinates are built from degrees.
                double latIncrement = LORVETRO.NorreDor.Bathymetry.Coordinate.DegreesToRadians(gridData.LatitudeIncrement);
                double lonIncrement = LORVETRO.NorreDor.Bathymetry.Coordinate.DegreesToRadians(gridData.LongitudeIncrement);

                // When latitude varies fastest in the scan, consecutive values walk down one
                // longitude column, so the column-major mapper is chosen.
                IndexMapper getValue = gridData.ScanOrder == AxisOrder.IncrementLatitudeFirst
                    ? ByLongitude(gridData.NumberOfLatitudes)
                    : ByLatitude(gridData.NumberOfLongitudes);

                _parameterTypes = new string[gridData.Parameters.Length];

                for (int p = 0; p < gridData.Parameters.Length; p++)
                {
                    WeatherParameter dataParameter = gridData.Parameters[p];
                    _parameterTypes[p] = dataParameter.Id;

                    // Percentage of parameters finished before this one. For example, with 4
                    // parameters the events report 0, 25, 50 and 75, and the loop never reports
                    // 100.
                    int progress = p * 100 / gridData.Parameters.Length;

                    FireUpdateProgressEvent(RiskLevel.Option2,
                        ProcessMessage,
                        "Reading " + dataParameter.Id + ResourceStrings.GetString(65037), progress);

                    GridSeries forecastParameterDataGrid =
                        _routeResolver.GetSeries(dataParameter.Id);

                    // If the resolver has no series for this id, the parameter's data is skipped,
                    // but its id has already been recorded above.
                    if (forecastParameterDataGrid != null)
                    {
                        // The series receives the grid geometry and valid times before any cell is
                        // written.
                        forecastParameterDataGrid.SetBounds(
                            c1, c2,
                            latIncrement,
                            lonIncrement,
                            gridData.ValidTimeList);

                        if (dataParameter.DataScans != null)
                        {
                            ValueScaler scaleValue = GetScaledValueReader(dataParameter);
                            // The scan index d is passed as the first cell coordinate, next to the
                            // latitude and longitude indexes.
                            for (int d = 0; d < dataParameter.DataScans.Length; d++)
                            {
                                var valueScan = dataParameter.DataScans[d];
                                for (int lat = 0; lat < gridData.NumberOfLatitudes; lat++)
                                {
                                    for (int lon = 0; lon < gridData.NumberOfLongitudes; lon++)
                                    {
                                        int idx = getValue(lat, lon);
                                        int data = valueScan[idx];

                                        // Values matching the undefined marker clear the cell
                                        // instead of storing a scaled number.
                                        if (Math.Abs(data - dataParameter.UndefinedValueMarking) < Epsilon)
                                        {
                                            forecastParameterDataGrid.ClearCell(d, lat, lon);
                                        }
                                        else
                                        {
                                            forecastParameterDataGrid.SetCell(d, lat, lon, scaleValue(data));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The final status uses Option3 with progress 0, the same pattern used after
                // deserialization finishes.
                FireUpdateProgressEvent(RiskLevel.Option3,
                    ProcessMessage,
                    ResourceStrings.GetString(450324), 0);
            }
        }

        private void FireUpdateProgressEvent(string message)
        {
            // Unlike the status overload, exceptions thrown by handlers here are not caught.
            UpdateProgress?.Invoke(this, new ImportErrorEventArgs(message));
        }

        private void FireUpdateProgressEvent(
            RiskLevel status,
            string caption,
            string message,
            int progress)
        {
            // Exceptions from status handlers are swallowed, so a failing listener cannot abort
            // the import.
            try
            {
                UpdateStatus?.Invoke(this, new ImportProgressEventArgs(
                         status,
                         caption,
                         message,
                         progress));
            }
            catch { }
        }

        /// <summary>
        /// Records whether data came from a file or a stream, to name the source in progress and
        /// error messages.
        /// </summary>
        private class ReaderSource
        {
            private string _fileName;
            private ReaderSourceKind _source;

            /// <summary>
            /// The private constructor forces callers to use FromFile or FromStream, which always
            /// set the kind.
            /// </summary>
            private ReaderSource()
            {
            }

            public static ReaderSource FromFile(string fileName)
            {
                var readerSource = new ReaderSource { Source = ReaderSourceKind.File };
                readerSource.FileName = fileName;
                return readerSource;
            }

            public static ReaderSource FromStream()
            {
                return new ReaderSource { Source = ReaderSourceKind.Stream };
            }

            private ReaderSourceKind Source
            {
                get { return _source; }
                set { _source = value; }
            }

            public string FileName
            {
                get
                {
                    if (Source != ReaderSourceKind.File)
                    {
                        // Stream sources have no file name, so a fixed resource string is shown in
                        // its place.
                        return ResourceStrings.GetString(470534);
                    }
                    return _fileName;
                }
                private set { _fileName = value; }
            }

            private enum ReaderSourceKind
            {
                File = 0,
                Stream = 1,
            }
        }
    }

    internal class ImportErrorEventArgs : EventArgs
    {
        private readonly string _message;

        public ImportErrorEventArgs(string message)
        {
            // A null message is stored as an empty string, so handlers never see null.
            _message = message ?? string.Empty;
        }

        public string Message => _message;
    }

    internal class ImportProgressEventArgs : EventArgs
    {
        private readonly RiskLevel _status;
        private readonly string _caption;
        private readonly string _message;
        private readonly int _progress;

        public ImportProgressEventArgs(RiskLevel status, string caption,
            string message, int percent)
        {
            _status = status;
            // Caption and message are normalized to empty strings, and the percentage is stored
            // unchecked.
            _caption = caption ?? string.Empty;
            _message = message ?? string.Empty;
            _progress = percent;
        }

        public RiskLevel Status => _status;

        public string Caption => _caption;

        public string Message => _message;

        public int Progress => _progress;
    }
}
