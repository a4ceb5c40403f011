using System;
using System.Collections.Generic;

namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    /// Weather data interpolator.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Interpolator
    {
        /// <summary>
        /// Flags telling which values are vector values.
        /// </summary>
        private readonly bool[] areVectorValues;

        /// <summary>
        /// Initialize interpolator.
        /// </summary>
        /// <param name="valuesInPoint">Number of values in one weather data point.</param>
        /// <param name="pointsByAxis">Number of points in one dimension of the source weather grid.</param>
        /// <param name="areVectorValues">Vector values must be interpolated in
        /// a different way, than scalar values.</param>
        public Interpolator(int valuesInPoint, int pointsByAxis, bool[] areVectorValues)
        {
            ValuesInPoint = valuesInPoint;
            this.areVectorValues = areVectorValues;
            PointsByAxis = pointsByAxis;
        }

        /// <summary>
        /// Interpolate weather value for date in two in-time closest grid points.
        ///
        /// If a value is missing in one of the grid points, the interpolated value
        /// is left empty.
        /// </summary>
        /// <param name="startPoint">Grid point before needed date-time.</param>
        /// <param name="endPoint">Grid pont after needed date-time.</param>
        /// <param name="date">Date-time to interpolate values for.</param>
        /// <returns>Wheather points with interpolated values.</returns>
        public WeatherDataShort InterpolateByDate(WeatherDataShort startPoint, WeatherDataShort endPoint, DateTime date)
        {
            if (startPoint == null)
            {
                throw new ArgumentNullException(nameof(startPoint));
            }

            if (endPoint == null)
            {
                throw new ArgumentNullException(nameof(endPoint));
            }

            // Fraction of the way from start to end, in milliseconds. With start 00:00, end 06:00
            // and date 01:30, part is 0.25. Dates before start or after end give part below 0 or
            // above 1, so the value is extrapolated, not clamped. When both points share one date
            // the end value is taken as is.
            var part = endPoint.Date != startPoint.Date ?
                date.Subtract(startPoint.Date).TotalMilliseconds / endPoint.Date.Subtract(startPoint.Date).TotalMilliseconds :
                1.0;

            // Position comes from the start point only; the end point is assumed to lie on the
            // same grid node.
            var result = new WeatherDataShort(ValuesInPoint) { Latitude = startPoint.Latitude, Longitude = startPoint.Longitude, Date = date };

            for (var i = 0; i < ValuesInPoint; i++)
            {
                // Linear blend per value; vector values (angles in radians) take the shorter way
                // round the circle, so a direction going from 350 to 10 passes through 0.
                if (areVectorValues[i] && startPoint.Values[i].HasValue && endPoint.Values[i].HasValue)
                {
                    var angle = (startPoint.Values[i].Value + Math.IEEERemainder(endPoint.Values[i].Value - startPoint.Values[i].Value, 2 * Math.PI) * part) % (2 * Math.PI);
                    result.Values[i] = angle < 0 ? angle + 2 * Math.PI : angle;
                    continue;
                }

                result.Values[i] = startPoint.Values[i].HasValue && endPoint.Values[i].HasValue ?
                    startPoint.Values[i] + (endPoint.Values[i] - startPoint.Values[i]) * part :
                    null;
            }

            return result;
        }

        /// <summary>
        /// Interpolate data to a position, using the four closest to the position control
        /// points.
        /// </summary>
        /// <param name="weatherPoints">The four closest to the position control points.
        /// First is a point with biggest longitude and smallest latitude. The fourth point
        /// has both smallest longitude and latitude.</param>
        /// <param name="lat">Ship latitude.</param>
        /// <param name="lon">Ship longitude.</param>
        /// <returns>Weather data in the position.</returns>
        public WeatherDataShort InterpolateByPositionWithoutRestoring(
            IList<WeatherDataShort> weatherPoints, double lat, double lon)
        {
            // Takes the four central nodes of a PointsByAxis by PointsByAxis grid, and writes
            // tangents into those point objects in the caller's list as a side effect.
            var controlPoints = CalculateTangents(weatherPoints);

            // u runs 0 to 1 from node 0 to node 1 along longitude, w from node 0 to node 2 along
            // latitude. Equal longitudes or latitudes give a division by zero, which yields
            // infinity or NaN rather than an exception.
            double u = (lon - controlPoints[0].Longitude.Value) / (controlPoints[1].Longitude.Value -
                                                                   controlPoints[0].Longitude.Value);
            double w = (lat - controlPoints[0].Latitude.Value) / (controlPoints[2].Latitude.Value -
                                                                  controlPoints[0].Latitude.Value);

            var hermiteU = CalculateHermiteCoefficients(u);
            var hermiteW = CalculateHermiteCoefficients(w);
            var parametricSpheres = new double[ValuesInPoint][];
            var lonSplines = new double[ValuesInPoint];
            var latSplines = new double[ValuesInPoint];
            var bilinearMixing = new double[ValuesInPoint];
            var parametricSplines = new double[ValuesInPoint];
            var result = new WeatherDataShort(ValuesInPoint) { Latitude = lat, Longitude = lon };

            for (var i = 0; i < ValuesInPoint; i++)
            {
                // Any missing corner value leaves the result empty for that index, so restoring
                // points first is needed to get full output.
                if (controlPoints[0].Values[i] != null && controlPoints[1].Values[i] != null &&
                    controlPoints[2].Values[i] != null && controlPoints[3].Values[i] != null)
                {
                    // Four Hermite curves: the first two run along longitude on the two latitude
                    // rows, the last two run along latitude on the two longitude columns.
                    parametricSpheres[i] = new[]
                    {
                        hermiteU[0] * controlPoints[0].Values[i].Value + hermiteU[1] * controlPoints[1].Values[i].Value +
                        hermiteU[2] * controlPoints[0].LongitudeTangents[i] + hermiteU[3] * controlPoints[1].LongitudeTangents[i],
                        hermiteU[0] * controlPoints[2].Values[i].Value + hermiteU[1] * controlPoints[3].Values[i].Value +
                        hermiteU[2] * controlPoints[2].LongitudeTangents[i] + hermiteU[3] * controlPoints[3].LongitudeTangents[i],
                        hermiteW[0] * controlPoints[0].Values[i].Value + hermiteW[1] * controlPoints[2].Values[i].Value +
                        hermiteW[2] * controlPoints[0].LatitudeTangents[i] + hermiteW[3] * controlPoints[2].LatitudeTangents[i],
                        hermiteW[0] * controlPoints[1].Values[i].Value + hermiteW[1] * controlPoints[3].Values[i].Value +
                        hermiteW[2] * controlPoints[1].LatitudeTangents[i] + hermiteW[3] * controlPoints[3].LatitudeTangents[i]
                    };
                    parametricSplines[i] = (1 - u) * parametricSpheres[i][2] + u * parametricSpheres[i][3];
                    latSplines[i] = (1 - w) * parametricSpheres[i][0] + w * parametricSpheres[i][1];
                    bilinearMixing[i] = (1 - w) * ((1 - u) * controlPoints[0].Values[i].Value + u * controlPoints[1].Values[i].Value) + w * ((1 - u) * controlPoints[2].Values[i].Value + u * controlPoints[3].Values[i].Value);
                    // Boolean sum of a Coons patch: the two ruled surfaces added, minus the
                    // bilinear surface through the corners so that the corners are not counted
                    // twice. At u = w = 0 this gives exactly the value of node 0.
                    lonSplines[i] = latSplines[i] + parametricSplines[i] - bilinearMixing[i];
                    result.Values[i] = lonSplines[i];
                }
                else
                {
                    result.Values[i] = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Interpolate data to a position, using the four closest to the position control
        /// points.
        /// </summary>
        /// <param name="weatherPoints">35 control points.</param>
        /// <param name="lat">Ship latitude.</param>
        /// <param name="lon">Ship longitude.</param>
        /// <returns>Weather data in the position.</returns>
        public WeatherDataShort InterpolateByPosition(IList<WeatherDataShort> weatherPoints, double lat, double lon)
        {
            // Every grid point is restored, not only the four used, because tangents in
            // CalculateTangent read the neighbours of the central nodes as well. Restoring works
            // on clones, so the caller's points keep their gaps.
            var controlPoints = new List<WeatherDataShort>();

            // weatherPoints must hold at least PointsByAxis squared points in row order; for a
            // grid of 5 that is 25.
            for(var i = 0; i < PointsByAxis * PointsByAxis; i++)
            {
                controlPoints.Add(RestorePoint(weatherPoints, i));
            }

            return InterpolateByPositionWithoutRestoring(controlPoints, lat, lon);
        }

        /// <summary>
        /// Hermite coefficients calculation.
        /// Used in Beziers patch.
        /// </summary>
        /// <param name="u">X coordinate.</param>
        /// <returns>Coefficients.</returns>
        private static double[] CalculateHermiteCoefficients(double u)
        {
            // Cubic Hermite basis h00, h01, h10, h11: weights for start value, end value, start
            // tangent and end tangent. At u = 0 they are 1, 0, 0, 0 and at u = 1 they are 0, 1, 0,
            // 0.
            return new[]
            {
                2 * u * u * u - 3 * u * u + 1,
                -2 * u * u * u + 3 * u * u,
                u * u * u - 2 * u * u + u,
                u * u * u - u * u
            };
        }

        /// <summary>
        /// Calculate tangents in points.
        /// </summary>
        /// <param name="points">35 control points.</param>
        /// <returns>Points with set tangents.</returns>
        private List<WeatherDataShort> CalculateTangents(IList<WeatherDataShort> points)
        {
            // Indices of the four nodes around the grid centre. For PointsByAxis 5 they are 9, 10,
            // 14 and 15. This needs an odd PointsByAxis of at least 3 so that each node has all
            // four neighbours.
            return new List<WeatherDataShort>
            {
                CalculateTangent(points, ((PointsByAxis - 1) * PointsByAxis / 2) - 1),
                CalculateTangent(points, ((PointsByAxis - 1) * PointsByAxis / 2)),
                CalculateTangent(points, ((PointsByAxis + 1) * PointsByAxis / 2) - 1),
                CalculateTangent(points, ((PointsByAxis + 1) * PointsByAxis / 2))
            };
        }

        /// <summary>
        /// Calculate tangent, using one neighbor point.
        /// </summary>
        /// <param name="v0">Value at begin.</param>
        /// <param name="v1">Value at end.</param>
        /// <returns>Tangent in the points.</returns>
        private static double CalcTangents(double? v0, double? v1)
        {
            // A missing end gives a flat tangent of 0, so the curve becomes horizontal there
            // instead of failing.
            return v0.HasValue && v1.HasValue ? v1.Value - v0.Value : 0;
        }
        /// <summary>
        /// Calculate tangent using 3 closest points.
        /// </summary>
        /// <param name="v0">Value at begin.</param>
        /// <param name="v1">Value in current point.</param>
        /// <param name="v2">Value at end.</param>
        /// <returns>Tangent in the point.</returns>
        private static double CalcTangents(double? v0, double? v1, double? v2)
        {
            // Falls back to a one-sided difference when a neighbour is missing. For example, with
            // values 2, 4 and 8 the central tangent is (8 - 2) / 2 = 3; without the first value it
            // is 8 - 4 = 4.
            if (!v0.HasValue)
            {
                return CalcTangents(v1, v2);
            }

            return !v2.HasValue ? CalcTangents(v0, v1) : (v2.Value - v0.Value) / 2;
        }

        /// <summary>
        /// Calculate latitude and longitude tangents in a grid point.
        /// </summary>
        /// <param name="points">All points on a grid.</param>
        /// <param name="index">Index of the point.</param>
        /// <returns>The point with set tangents.</returns>
        private WeatherDataShort CalculateTangent(IList<WeatherDataShort> points, int index)
        {
            for (var i = 0; i < ValuesInPoint; i++)
            {
                // Latitude neighbours are one row away (plus or minus PointsByAxis), longitude
                // neighbours are one column away (plus or minus 1).
                points[index].LatitudeTangents[i] = CalcTangents(
                    points[index - PointsByAxis].Values[i],
                    points[index].Values[i],
                    points[index + PointsByAxis].Values[i]);
                points[index].LongitudeTangents[i] = CalcTangents(
                    points[index - 1].Values[i],
                    points[index].Values[i],
                    points[index + 1].Values[i]);
            }

            return points[index];
        }

        /// <summary>
        /// Restore point by it's neighbors.
        /// Average is used for scalars, mean direction is used for vectors.
        /// http://en.wikipedia.org/wiki/Mean_of_circular_quantities
        /// </summary>
        /// <param name="points">Points list.</param>
        /// <param name="index">Index of the point.</param>
        /// <returns>Restored point.</returns>
        private WeatherDataShort RestorePoint(IList<WeatherDataShort> points, int index)
        {
            // Only the direct up, down, left and right neighbours are used, two to four points
            // depending on the position on the edge.
            var neighbors = GetNearPoints(points, index);
            var counts = new int[ValuesInPoint];
            var sumsCos = new double[ValuesInPoint];
            var sumsSin = new double[ValuesInPoint];

            for (var j = 0; j < ValuesInPoint; j++)
            {
                // Arrays are already zeroed by new; the resets keep the intent explicit.
                counts[j] = 0;
                sumsCos[j] = 0;

                if (areVectorValues[j])
                {
                    sumsSin[j] = 0;
                }
            }

            // Learning neighbors.
            foreach (var point in neighbors)
            {
                for (var j = 0; j < ValuesInPoint; j++)
                {
                    if (!point.Values[j].HasValue)
                    {
                        continue;
                    }

                    counts[j]++;

                    if (!areVectorValues[j])
                    {
                        // For scalar values sumsCos holds a plain sum, reused as a buffer so no
                        // second array is needed.
                        sumsCos[j] += point.Values[j].Value;
                    }
                    else
                    {
                        // Vector values are angles in radians. They are averaged on the unit
                        // circle, so 350 and 10 degrees give 0 rather than 180.
                        sumsCos[j] += Math.Cos(point.Values[j].Value);
                        sumsSin[j] += Math.Sin(point.Values[j].Value);
                    }
                }
            }

            // Calculate averages.
            var restoredPoint = points[index].Clone();

            for (var j = 0; j < ValuesInPoint; j++)
            {
                if (!areVectorValues[j])
                {
                    // When no neighbour has a value the average becomes 0, and that 0 is written
                    // into a missing point.
                    sumsCos[j] /= counts[j] == 0 ? 1 : counts[j];
                }
                else if (Math.Abs(sumsCos[j]) > double.Epsilon)
                {
                    // Atan2 returns an angle in (-pi, pi]; the loop shifts it into [0, 2pi).
                    sumsCos[j] = Math.Atan2(sumsSin[j], sumsCos[j]);

#pragma warning disable S2583 // Conditionally executed code should be reachable
                    while (sumsCos[j] < 0)
                    {
                        sumsCos[j] += 2 * Math.PI;
                    }
#pragma warning restore S2583 // Conditionally executed code should be reachable
                }
                else
                {
                    // When the cosine sum is near 0 the mean lies on the vertical axis: pi/2 for a
                    // non-negative sine sum, 3pi/2 otherwise. With no neighbours at all this gives
                    // pi/2.
                    sumsCos[j] = Math.PI / 2 * (sumsSin[j] >= 0 ? 1 : 3);
                }

                // Only missing values are filled; values that are already present stay unchanged.
                if (!restoredPoint.Values[j].HasValue)
                {
                    restoredPoint.Values[j] = sumsCos[j];
                }
            }

            return restoredPoint;
        }

        /// <summary>
        /// Get nearest points on a grid.
        /// </summary>
        /// <param name="points">All points on a grid.</param>
        /// <param name="index">Index of central point.</param>
        /// <returns>Near points.</returns>
        private IEnumerable<WeatherDataShort> GetNearPoints(IList<WeatherDataShort> points, int index)
        {
            // Grid in row order: the index minus PointsByAxis is the row above, the index modulo
            // PointsByAxis is the column. Checks keep edge points from wrapping onto the other
            // side.
            if (index >= this.PointsByAxis)
            {
                yield return points[index - this.PointsByAxis];
            }

            if (index < this.PointsByAxis * (this.PointsByAxis - 1))
            {
                yield return points[index + this.PointsByAxis];
            }

            if (index % this.PointsByAxis != 0)
            {
                yield return points[index - 1];
            }

            if (index % this.PointsByAxis != this.PointsByAxis - 1)
            {
                yield return points[index + 1];
            }
        }

        /// <summary>
        /// Number of values in one weather data point.
        /// </summary>
        public int ValuesInPoint { get; set; }

        /// <summary>
        /// Number of points by axis in initial weather file grid.
        /// </summary>
        public int PointsByAxis { get; set; }
    }
}
