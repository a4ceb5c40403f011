/*
 * Wraps a geodesy calculator library to give distances, bearings and intermediate points along
 * great-circle and rhumb-line tracks, plus distances measured relative to a track and a
 * wind-vector conversion. Each track method converts both Bathymetry coordinates to LatLon,
 * creates a fresh calculator of the matching kind and reads its results. Point methods return a
 * CoordinateExt whose heading is the bearing from the new point on to the destination.
 * CrossTrackDistance and AlongTrackDistance build on the great-circle distance and bearing
 * methods. ResolveWindVector uses NormalizeBearingDelta to express the wind direction relative to
 * a reference course.
 */
using System;
using Bathymetry = LORVETRO.NorreDor.Bathymetry;
using Weather = LORVETRO.NorreDor.Weather;

namespace Routing {
    internal static class GeoMath {
        #region Great Circle
        /// <summary>The conversion constant, 1 deg = 0.017453292519943295 rad.</summary>
        public const double DegToRad = Math.PI / 180.0;

        /// <summary>Earth's nominal spherical radius, 6 000 000 m (6Mm).</summary>
        public const double EarthRadius = 6e6;

        /// <summary>Returns the coordinate of a position on the great circle track between two points.</summary>
        public static Bathymetry.CoordinateExt GreatCirclePoint(Bathymetry.Coordinate c0, Bathymetry.Coordinate c1, double fraction) {
            var gc0 = new GeolibWrapper.LatLon(c0.Latitude, c0.Longitude);
            var gc1 = new GeolibWrapper.LatLon(c1.Latitude, c1.Longitude);
            GeolibWrapper.GeoCalculator calculator = new GeolibWrapper.GreatCirleCalculator();
            // The point is placed by distance: fraction times the full leg length, walked from c0
            // along the initial bearing. Example: fraction 0.5 on a 100 km leg walks 50 km.
            var distance = fraction * calculator.Distance(gc0, gc1);
            var bearing01 = 0.0;
            var bearingT = 0.0;
            // Bearing fills its first ref argument with the initial bearing and its second with
            // the final one. Only the initial bearing is used, and bearingT is reused below as a
            // discard.
            calculator.Bearing(ref bearing01, ref bearingT, gc0, gc1);
            var position = calculator.Interpolate(gc0, distance, bearing01);
            var finalHeading = 0.0;
            // The heading is recomputed from the interpolated point towards c1, so it is the
            // course still to steer there, not the bearing the leg started on.
            calculator.Bearing(ref finalHeading, ref bearingT, position, gc1);
            return new Bathymetry.CoordinateExt(position.Lat, position.Lon, finalHeading);
        }

        public static Bathymetry.CoordinateExt GreatCirclePointFromHeading(Bathymetry.CoordinateExt c0, Bathymetry.Coordinate c1, double fraction) {
            var gc0 = new GeolibWrapper.LatLon(c0.Latitude, c0.Longitude);
            var gc1 = new GeolibWrapper.LatLon(c1.Latitude, c1.Longitude);
            GeolibWrapper.GeoCalculator calculator = new GeolibWrapper.GreatCirleCalculator();
            var distance = fraction * calculator.Distance(gc0, gc1);
            // Unlike GreatCirclePoint, the walk follows c0's stored heading instead of the bearing
            // to c1. The point stays on the c0 to c1 track only when that heading matches it, and
            // the walked distance is still the fraction of the direct c0 to c1 distance.
            var position = calculator.Interpolate(gc0, distance, c0.Heading);
            var bearingT = 0.0;
            var finalHeading = 0.0;
            calculator.Bearing(ref finalHeading, ref bearingT, position, gc1);
            return new Bathymetry.CoordinateExt(position.Lat, position.Lon, finalHeading);
        }

        /// <summary>Returns the distance between two points, along a great circle (Meters).</summary>
        public static double GreatCircleDistance(Bathymetry.Coordinate c0, Bathymetry.Coordinate c1) {
            var gc0 = new GeolibWrapper.LatLon(c0.Latitude, c0.Longitude);
            var gc1 = new GeolibWrapper.LatLon(c1.Latitude, c1.Longitude);
            GeolibWrapper.GeoCalculator gre = new GeolibWrapper.GreatCirleCalculator();
            return gre.Distance(gc0, gc1);
        }

        /// <summary>Returns the initial heading between two points on a great circle (Deg).</summary>
        public static double GreatCircleInitialBearing(Bathymetry.Coordinate c0, Bathymetry.Coordinate c1) {
            var gc0 = new GeolibWrapper.LatLon(c0.Latitude, c0.Longitude);
            var gc1 = new GeolibWrapper.LatLon(c1.Latitude, c1.Longitude);
            GeolibWrapper.GeoCalculator gre = new GeolibWrapper.GreatCirleCalculator();
            var result = 0.0;
            var finalBearing = 0.0;
            gre.Bearing(ref result, ref finalBearing, gc0, gc1);
            return result;
        }

        /// <summary>Returns the initial and final heading between two points on a great circle (Deg).</summary>
        public static double[] GreatCircleBearings(Bathymetry.Coordinate c0, Bathymetry.Coordinate c1) {
            var result = new double[2];
            var gc0 = new GeolibWrapper.LatLon(c0.Latitude, c0.Longitude);
            var gc1 = new GeolibWrapper.LatLon(c1.Latitude, c1.Longitude);
            GeolibWrapper.GeoCalculator gre = new GeolibWrapper.GreatCirleCalculator();
            gre.Bearing(ref result[0], ref result[1], gc0, gc1);
            return result;
        }
        #endregion Great Circle

        #region Rhumb Line
        /// <summary>Returns the coordinate of a position on the rhumb line track between two points.</summary>
        public static Bathymetry.CoordinateExt RhumbPoint(Bathymetry.Coordinate c0, Bathymetry.Coordinate c1, double fraction) {
            var gc0 = new GeolibWrapper.LatLon(c0.Latitude, c0.Longitude);
            var gc1 = new GeolibWrapper.LatLon(c1.Latitude, c1.Longitude);
            // Same steps as GreatCirclePoint, but with a rhumb-line calculator, so the walk keeps
            // a constant bearing.
            GeolibWrapper.GeoCalculator calculator = new GeolibWrapper.RhumbLineCalculator();
            var distance = fraction * calculator.Distance(gc0, gc1);
            var bearing01 = 0.0;
            var bearingT = 0.0;
            calculator.Bearing(ref bearing01, ref bearingT, gc0, gc1);
            var position = calculator.Interpolate(gc0, distance, bearing01);
            var finalHeading = 0.0;
            calculator.Bearing(ref finalHeading, ref bearingT, position, gc1);
            return new Bathymetry.CoordinateExt(position.Lat, position.Lon, finalHeading);
        }

        public static Bathymetry.CoordinateExt RhumbPointFromHeading(Bathymetry.CoordinateExt c0, Bathymetry.Coordinate c1, double fraction) {
            var gc0 = new GeolibWrapper.LatLon(c0.Latitude, c0.Longitude);
            var gc1 = new GeolibWrapper.LatLon(c1.Latitude, c1.Longitude);
            GeolibWrapper.GeoCalculator calculator = new GeolibWrapper.RhumbLineCalculator();
            var distance = fraction * calculator.Distance(gc0, gc1);
            // Walks along c0's own heading, as in GreatCirclePointFromHeading, but on a rhumb
            // line.
            var position = calculator.Interpolate(gc0, distance, c0.Heading);
            var bearingT = 0.0;
            var finalHeading = 0.0;
            calculator.Bearing(ref finalHeading, ref bearingT, position, gc1);
            return new Bathymetry.CoordinateExt(position.Lat, position.Lon, finalHeading);
        }

        /// <summary>Returns the distance between two points on a rhumb line.</summary>
        public static double RhumbDistance(Bathymetry.Coordinate c0, Bathymetry.Coordinate c1) {
            var gc0 = new GeolibWrapper.LatLon(c0.Latitude, c0.Longitude);
            var gc1 = new GeolibWrapper.LatLon(c1.Latitude, c1.Longitude);
            GeolibWrapper.GeoCalculator gre = new GeolibWrapper.RhumbLineCalculator();
            return gre.Distance(gc0, gc1);
        }

        /// <summary>Returns the initial heading between two points on a rhumb line (Deg).</summary>
        public static double RhumbInitialBearing(Bathymetry.Coordinate c0, Bathymetry.Coordinate c1) {
            var gc0 = new GeolibWrapper.LatLon(c0.Latitude, c0.Longitude);
            var gc1 = new GeolibWrapper.LatLon(c1.Latitude, c1.Longitude);
            GeolibWrapper.GeoCalculator gre = new GeolibWrapper.RhumbLineCalculator();
            var result = 0.0;
            var finalBearing = 0.0;
            gre.Bearing(ref result, ref finalBearing, gc0, gc1);
            return result;
        }

        /// <summary>Returns the initial and final heading between two points on a rhumb line (Deg).</summary>
        public static double[] RhumbBearings(Bathymetry.Coordinate c0, Bathymetry.Coordinate c1) {
            var result = new double[2];
            var gc0 = new GeolibWrapper.LatLon(c0.Latitude, c0.Longitude);
            var gc1 = new GeolibWrapper.LatLon(c1.Latitude, c1.Longitude);
            GeolibWrapper.GeoCalculator gre = new GeolibWrapper.RhumbLineCalculator();
            gre.Bearing(ref result[0], ref result[1], gc0, gc1);
            return result;
        }
        #endregion Rhumb Line

        #region Geometrics
        /// <summary>Returns the great circle cross track distance of a point from the track between two coordinates.</summary>
        public static double CrossTrackDistance(Bathymetry.Coordinate c011, Bathymetry.Coordinate c0, Bathymetry.Coordinate c1) {
            var ad = GreatCircleDistance(c0, c011);
            var bearingA = GreatCircleInitialBearing(c0, c011);
            var bearingB = GreatCircleInitialBearing(c0, c1);
            // Spherical cross-track relation: the angular distance from c0 to the point (distance
            // divided by EarthRadius) and the difference between the bearing to the point and the
            // track bearing give an angular offset. EarthRadius scales that offset back to a
            // distance. The sign follows the sign of the bearing difference.
            return Math.Asin(Math.Sin(ad / EarthRadius) * Math.Sin(bearingA - bearingB)) * EarthRadius;
        }

        /// <summary>Returns the along track distance from the start of a great circle leg to the point nearest the given coordinate.</summary>
        public static double AlongTrackDistance(Bathymetry.Coordinate c011, Bathymetry.Coordinate c0, Bathymetry.Coordinate c1) {
            var ad = GreatCircleDistance(c0, c011);
            var arnr = CrossTrackDistance(c011, c0, c1);
            // Treats c0, the point and the point's foot on the track as a right spherical
            // triangle: cos(along) = cos(c0-to-point) / cos(cross-track), with both distances
            // turned into angles by EarthRadius. Math.Acos returns 0 to pi, so the result is never
            // negative, even for a point behind c0.
            return Math.Acos(Math.Cos(ad / EarthRadius) / Math.Cos(arnr / EarthRadius)) * EarthRadius;
        }
        #endregion Geometrics

        #region Misc
        public static double NormalizeBearingDelta(double inCourse, double inBearing) {
            // The result is inBearing minus inCourse, with 360 added once if that is negative.
            // Example: course 350 and bearing 10 give -340, then 20. Because only one 360 is
            // added, the result lands in [0, 360) only when both inputs are already in that range.
            var courseRel = inBearing - inCourse;
            if (courseRel < 0) {
                courseRel = courseRel + 360.0;
            }
            return courseRel;
        }

        /// <summary>
        /// vix is added to the along-course wind component, and viy is the reference course for the
        /// wind direction. Mean and gust speeds are each split into components along (X) and across
        /// (Y) that course, then recombined with Pythagoras. Example: vix 5, viy 0, wind direction
        /// 90 and mean speed 10 give relDir 90, X 5, Y 10 and a mean speed of about 11.18.
        /// </summary>
        public static Weather.WindData ResolveWindVector(double vix, double viy, Weather.WindData awData) {
            double relDir = NormalizeBearingDelta(viy, awData.Direction);
            Weather.WindData relWind = new Weather.WindData();
            var sint = Math.Sin(relDir * DegToRad);
            var cost = Math.Cos(relDir * DegToRad);
            var vRelY = awData.MeanSpeed * sint;
            var vGustY = awData.GustSpeed * sint;
            var vRelX = vix + awData.MeanSpeed * cost;
            var vGustX = vix + awData.GustSpeed * cost;
            relWind.MeanSpeed = Math.Sqrt(Math.Pow(vRelY, 2) + Math.Pow(vRelX, 2));
            relWind.GustSpeed = Math.Sqrt(Math.Pow(vGustY, 2) + Math.Pow(vGustX, 2));

            // The branches reproduce a two-argument arctangent in degrees, giving a direction in
            // (-180, 180]. Continuing the example, atan(10/5) gives about 63.43. Only the mean
            // components set the direction; the gust components affect GustSpeed alone.
            if (vRelY > 0) {
                if (vRelX > 0)
                    relWind.Direction = Math.Atan(vRelY / vRelX) / DegToRad;
                else if (vRelX < 0)
                    relWind.Direction = 180.0 + Math.Atan(vRelY / vRelX) / DegToRad;
                else
                    relWind.Direction = 90.0;
            }
            else if (vRelY < 0) {
                if (vRelX > 0)
                    relWind.Direction = Math.Atan(vRelY / vRelX) / DegToRad;
                else if (vRelX < 0)
                    relWind.Direction = Math.Atan(vRelY / vRelX) / DegToRad - 180.0;
                else
                    relWind.Direction = -90.0;
            }
            else {
                // A vector lying on the X axis gets exactly 0 or 180. With no resulting mean
                // vector at all, relDir is kept instead.
                if (vRelX > 0)
                    relWind.Direction = 0.0;
                else if (vRelX < 0)
                    relWind.Direction = 180.0;
                else
                    relWind.Direction = relDir;
            }
            return relWind;
        }
        #endregion Misc
    }
}
