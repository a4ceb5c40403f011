/*
 * Reads gridded float values from a binary format (a header followed by a flat array) into a list
 * of tiles and answers point queries against them. Each successful Load appends one tile, and
 * tiles are searched in load order. InterpolateAt takes the first tile whose bounds cover the
 * point, or else the last tile, gathers a 4x4 block of cells and passes it to Interpolator.
 * GetNearestValue reads a single cell from the first tile only. Both queries return NaN for points
 * off the grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using LORVETRO.NorreDor.Bathymetry;
using LORVETRO.NorreDor.Data;

namespace Routing
{
    public class GridStore
    {
        /// <summary>
        /// Data is row-major, one row of LongitudePoints values per latitude index, as the index
        /// formulas below assume.
        /// </summary>
        private struct GridTile
        {
            internal int LatitudePoints { get; set; }
            internal int LongitudePoints { get; set; }
            internal double StartLatitude { get; set; }
            internal double StartLongitude { get; set; }
            internal double EndLatitude { get; set; }
            internal double EndLongitude { get; set; }
            internal double LatitudeStep { get; set; }
            internal double LongitudeStep { get; set; }
            internal float[] Data { get; set; }
        }

        /// <summary>
        /// Defers creating the reader so that it is opened and disposed inside the private Load's
        /// using block.
        /// </summary>
        private delegate BinaryReader ReaderFactory();

        private const float DefaultBathymetry = 10f;

        private readonly List<GridTile> _bathymetryStorage = new List<GridTile>();

        public GridStore()
        {
        }

        public bool Load(string fileName)
        {
            return Load(() => new BinaryReader(File.OpenRead(fileName)));
        }

        /// <summary>
        /// Disposing the BinaryReader when loading ends also closes this stream, so the caller
        /// cannot reuse it.
        /// </summary>
        public bool Load(Stream bathymetryStream)
        {
            return Load(() => new BinaryReader(bathymetryStream));
        }

        private bool Load(ReaderFactory seekHandler)
        {
            // Starts empty so that a null factory or reader reaches the length check and returns
            // false without adding a tile.
            GridTile data = new GridTile()
                {
                    Data = new float[0],
                    LatitudePoints = 0,
                    LongitudePoints = 0,
                };

            using (BinaryReader stream = seekHandler?.Invoke())
            {
                if (stream != null)
                {
                    // The header holds six little-endian doubles in the order read here, then two
                    // Int32 point counts, then the value array.
                    data.StartLatitude = stream.ReadDouble();
                    data.StartLongitude = stream.ReadDouble();

                    data.EndLatitude = stream.ReadDouble();
                    data.EndLongitude = stream.ReadDouble();

                    data.LatitudeStep = stream.ReadDouble();
                    data.LongitudeStep = stream.ReadDouble();

                    data.LatitudePoints = stream.ReadInt32();
                    data.LongitudePoints = stream.ReadInt32();

                    // The product is taken in long so that, for example, 50000 x 50000 = 2.5e9 is
                    // rejected instead of wrapping past int.MaxValue.
                    long count = (long)data.LatitudePoints * data.LongitudePoints;

                    if (data.LatitudePoints < 0 || data.LongitudePoints < 0 || count > int.MaxValue)
                    {
                        throw new InvalidDataException("Invalid bathymetry grid dimensions.");
                    }

                    int length = (int)count;

                    Stream baseStream = stream.BaseStream;

                    if (baseStream.CanSeek)
                    {
                        // Remaining bytes are checked before allocating, so a header declaring
                        // more cells than the stream holds fails early; 100 x 100 cells need 40000
                        // bytes.
                        if (length > (baseStream.Length - baseStream.Position) / sizeof(float))
                        {
                            throw new EndOfStreamException("Bathymetry grid data is shorter than its declared dimensions.");
                        }

                        data.Data = new float[length];

                        for (int i = 0; i < length; i++)
                        {
                            data.Data[i] = stream.ReadSingle();
                        }
                    }
                    else
                    {
                        // The length is unknown here, so values are read one by one, and a short
                        // stream ends with EndOfStreamException from ReadSingle.
                        List<float> values = new List<float>();

                        for (int i = 0; i < length; i++)
                        {
                            values.Add(stream.ReadSingle());
                        }

                        data.Data = values.ToArray();
                    }
                }

                // A zero-sized grid is not stored, and Load reports false.
                if (data.Data.Length > 0)
                {
                    _bathymetryStorage.Add(data);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns NaN when no tile is loaded or when any of the 16 neighbour cells lies outside
        /// the chosen tile; other tiles are not tried in that case.
        /// </summary>
        public float InterpolateAt(Coordinate coordinate)
        {
            coordinate.GetDegrees(out double latitude, out double longitude);

            for (int i = 0; i < _bathymetryStorage.Count; i++)
            {
                GridTile currentBathymetry = _bathymetryStorage[i];

                // A tile qualifies when the point is within one step of its stated bounds. The
                // last tile is taken regardless of bounds, so with any tile loaded the loop
                // returns from inside this block.
                if (((latitude - currentBathymetry.LatitudeStep <= currentBathymetry.StartLatitude) &&
                    (latitude + currentBathymetry.LatitudeStep >= currentBathymetry.EndLatitude) &&
                    (longitude - currentBathymetry.LongitudeStep >= currentBathymetry.StartLongitude) &&
                    (longitude + currentBathymetry.LongitudeStep <= currentBathymetry.EndLongitude)) ||
                    (i >= _bathymetryStorage.Count - 1))
                {
                    // The offsets place the 4x4 block: rows run from latPos down to latPos-3 and
                    // columns from lonPos to lonPos+3. For example, ratios 10.4 and 5.6 round to
                    // 10 and 6, giving rows 12..9 and columns 5..8. Math.Round sends halves to
                    // even.
                    int latPos = (int)Math.Round((latitude - currentBathymetry.StartLatitude) / currentBathymetry.LatitudeStep, 0) + 2;
                    int lonPos = (int)Math.Round((longitude - currentBathymetry.StartLongitude) / currentBathymetry.LongitudeStep, 0) - 1;

                    const int elementsMatrixSize = 16;

                    Collection<WeatherDataShort> weatherData = new Collection<WeatherDataShort>(); //4x4

                    for (int i1 = 0; i1 < elementsMatrixSize; i1++)
                    {
                        int rowNumber = i1 / 4;
                        int elementNumber = i1 % 4;

                        WeatherDataShort wxData = new WeatherDataShort(1)
                        {
                            Latitude = currentBathymetry.StartLatitude + (latPos - rowNumber) * currentBathymetry.LatitudeStep,
                            Longitude = currentBathymetry.StartLongitude + (lonPos + elementNumber) * currentBathymetry.LongitudeStep,
                        };

                        // The column is bounds-checked separately because an out-of-range column
                        // would wrap into a neighbouring row yet still pass the flat-index check.
                        int position = (latPos - rowNumber) * currentBathymetry.LongitudePoints + (lonPos + elementNumber);

                        if (position < currentBathymetry.Data.Length && position >= 0 &&
                            lonPos + elementNumber >= 0 && lonPos + elementNumber < currentBathymetry.LongitudePoints)
                        {
                            float value = currentBathymetry.Data[position];

                            // Positive cells are replaced by DefaultBathymetry before
                            // interpolation; zero and negative values pass through unchanged.
                            wxData.Values[0] = value <= 0 ? value : DefaultBathymetry;

                            weatherData.Add(wxData);
                        }
                        else
                        {
                            return float.NaN;
                        }
                    }

                    Interpolator interpolator = new Interpolator(1, 4, new bool[1]);
                    WeatherDataShort result = interpolator.InterpolateByPositionWithoutRestoring(weatherData, latitude, longitude);
                    double? val = result.Values[0];
                    // A missing interpolated value is reported as 0, not NaN.
                    return !val.HasValue ? 0 : (float)val.Value;
                }
            }

            return float.NaN;
        }

        public float GetNearestValue(Coordinate coordinate)
        {
            coordinate.GetDegrees(out double latitude, out double longitude);

            // Only the first tile is used, so this throws ArgumentOutOfRangeException when nothing
            // is loaded.
            GridTile currentBathymetry = _bathymetryStorage[0];

            // This is the negation of the tile test in InterpolateAt, without its last-tile
            // fallback.
            if ((latitude - currentBathymetry.LatitudeStep > currentBathymetry.StartLatitude) ||
                (latitude + currentBathymetry.LatitudeStep < currentBathymetry.EndLatitude) ||
                (longitude - currentBathymetry.LongitudeStep < currentBathymetry.StartLongitude) ||
                (longitude + currentBathymetry.LongitudeStep > currentBathymetry.EndLongitude))
            {
                return float.NaN;
            }

            int latIndex = (int)Math.Round((latitude - currentBathymetry.StartLatitude) / currentBathymetry.LatitudeStep, 0);
            int lonIndex = (int)Math.Round((longitude - currentBathymetry.StartLongitude) / currentBathymetry.LongitudeStep, 0);

            // Returns the raw cell, without the positive-value substitution that InterpolateAt
            // applies.
            return currentBathymetry.Data[latIndex * currentBathymetry.LongitudePoints + lonIndex];
        }
    }
}
