using System;
using static System.Math;
using static Routing.MathExtensions2;

namespace Routing {
    internal static class Wgs84Mercator {
        #region WGS84 Parameters

        /// <summary>
        /// Semi-major axis of reference ellipsoid in meters.
        /// </summary>
        public const double SemiMajorAxis = 6378137.0;

        /// <summary>
        /// Semi-minor axis of reference ellipsoid in meters.
        /// </summary>
        public const double SemiMinorAxis = 6356752.3142;


        /// <summary>
        /// Ratio of semi-minor axis to semi-major axis (b/a).
        /// </summary>
        public const double AxisRatio = 0.996647189328169;

        #endregion

        #region GRS80 Parameters

        /// <summary>
        /// Semi-major axis of reference ellipsoid in meters.
        /// </summary>
        public const double EquatorialRadius = 6378137.0;

        /// <summary>
        /// Semi-minor axis of reference ellipsoid in meters.
        /// </summary>
        public const double PolarRadius = 6356752.3142;

        /// <summary>
        /// First eccentricity squared.
        /// </summary>
        public const double FirstEccentricitySquared = 0.006694380004260835;

        public const double EccentricityQuarterComplement = 0.9983242984492565;

        public const double SeriesCoefficientA2 = 0.0025146070658313307;

        public const double SeriesCoefficientA4 = 2.6390466054977716e-06;

        public const double SeriesCoefficientA6 = 3.4180461082234063e-09;

        #endregion

        #region WGS84 Procedures

        /// <summary>
        /// Convert WGS84 Geodetic (latitude - longtitude) to geocentric (spherical) latitude (Celestial latitude).
        /// </summary>
        /// <param name="latitude">WGS84 Latitude in degrees.</param>
        /// <returns>Celestial latitude in degrees.</returns>
        public static double GeodeticToGeocentricLatitude(double latitude)
        {
            // This multiplies by (b/a)², so |result| ≤ |input| away from 0 and ±90. At exactly ±90,
            // Tan is huge but finite, and the result stays close to ±90.
            return ToDegrees(Atan(Tan(ToRadians(latitude)) * AxisRatio * AxisRatio));
        }

        /// <summary>
        /// Convert GRS80 Geodetic (latitude - longtitude) to geocentric (spherical) latitude (Celestial latitude).
        /// </summary>
        /// <param name="latitude">GRS80 Latitude in degrees.</param>
        /// <returns>Celestial latitude in degrees.</returns>
        public static double GeodeticToGeocentricLatitudeApprox(double latitude)
        {
            // The factor is a literal rather than AxisRatio, so the two methods may differ slightly
            // for the same input.
            return ToDegrees(Atan(Tan(ToRadians(latitude)) * 0.9933056199957391));
        }

        /// <summary>
        /// WGS84 Geocentric (Spherical) lattitude to Geodetic latitude.
        /// </summary>
        /// <param name="latitude">WGS84 Geocentric lattitude in degrees.</param>
        /// <returns>Geodetic lattitude in degrees.</returns>
        public static double GeocentricToGeodeticLatitude(double latitude)
        {
            // Dividing by (b/a)² undoes GeodeticToGeocentricLatitude exactly (up to rounding) for
            // |latitude| < 90.
            return ToDegrees(Atan(Tan(ToRadians(latitude)) / (AxisRatio * AxisRatio)));
        }

        /// <summary>
        /// Determine the latitude belonging to a given isometric latitude (WGS84).
        /// </summary>
        /// <param name="isometricLatitude">Isometric latitude in degrees.</param>
        /// <returns>WGS84 Latitude in degrees.</returns>
        public static double InverseIsometricLatitude(double isometricLatitude)
        {
            // The series is odd in latitude, so it runs on the magnitude and the sign is restored
            // at the end; this keeps Log(Tan(...)) on the northern half.
            var neg = isometricLatitude < 0;

            var lat = ToRadians(neg
                                    ? -isometricLatitude
                                    : isometricLatitude);
            // This is the spherical inverse, 2·atan(e^ψ) − π/2, used as the starting latitude in
            // radians. ψ = 0 gives 0, and ψ = 0.8814 gives about π/4.
            var isolati = (Atan(Exp(lat)) - PI / 4) * 2.0; // Initial estimate

            // The tolerance loosens as the estimate nears π/2, where Tan in the forward series
            // grows steeply and tight tolerances may not be reached.
            var absIsolati = Abs(isolati);
            double epsilon;
            if (absIsolati < 0.34906)
                epsilon = 1e-15;
            else if (absIsolati < 1.5533)
                epsilon = 1e-13;
            else if (absIsolati < 1.5706218)
                epsilon = 1e-11;
            else
                epsilon = 1e-9;

            // There are at most 10 passes. If none meets epsilon, the last estimate is returned
            // without any signal.
            for (var i = 0; i < 10; ++i)
            {
                var s1 = Sin(isolati);
                var s2 = FirstEccentricitySquared * s1 * s1;
                // This is the same forward series as GeodeticToIsometricLatitude and must stay in
                // step with it, or the iteration converges to a different latitude.
                var est = Log(Tan(PI / 4 + isolati / 2)) - FirstEccentricitySquared * s1 * (1 + s2 * (1 / 3.0 + s2 / 5.0));
                var diff = lat - est;

                if (Abs(diff) < epsilon)
                    break;

                // The step scales the residual by this cosine term and by
                // Coordinate3.ReferenceScale squared. Changing either changes the step size and
                // convergence, not the fixed point.
                var coslati = Cos(isolati) * (1 - FirstEccentricitySquared * s1 * s1);
                var s = Pow(Coordinate3.ReferenceScale, 2);
                var derivat = coslati / s;
                var rn = diff * derivat;

                // Newton iteration formula
                isolati = isolati + rn;
            }

            // The input was taken in degrees but used as radians, so the result is converted back
            // to degrees.
            return ToDegrees(neg
                                 ? -isolati
                                 : isolati);
        }

        /// <summary>
        /// Determine isometric latitude of a given latitude (WGS84).
        /// </summary>
        /// <param name="latitude">WGS84 Latitude in degrees.</param>
        /// <returns>Isometric latitude in degrees.</returns>
        /// <remarks>
        /// Based on <paramref name="latitude"/> latitude (WGS84), compute isometric latitude.
        /// </remarks>
        public static double GeodeticToIsometricLatitude(double latitude)
        {
            var neg = latitude < 0;
            // The input is treated as degrees and converted to radians. The result below is in
            // radians and is then reported in degrees.
            var lat = ToRadians(neg
                                    ? -latitude
                                    : latitude);
            var sinLat = Sin(lat);

            var tempM = FirstEccentricitySquared * sinLat * sinLat;
            // The Mercator term minus a truncated eccentricity series. At lat 0 this gives 0. At
            // 45° the first term is ln(tan 67.5°) ≈ 0.8814 before the series correction.
            var lisoV02 = Log(Tan(PI / 4 + lat / 2)) - FirstEccentricitySquared * sinLat * (1 + tempM * (1 / 3.0 + tempM / 5));

            return ToDegrees(neg
                                 ? -lisoV02
                                 : lisoV02);
        }

        /// <summary>
        /// Convert GRS80 geodetic coordinates to geocentric coordinates.
        /// </summary>
        /// <param name="latitude">GRS80 Latitude in degrees.</param>
        /// <returns>Geocentric latitude in degrees.</returns>
        public static double ToGeocentricLatitude(double latitude)
        {
            return ToDegrees(Atan(Tan(ToRadians(latitude)) * AxisRatio * AxisRatio));
        }

        /// <summary>
        /// Convert GRS80 geocentric coordinates to geodetic coordinates.
        /// </summary>
        /// <param name="latitude">GRS80 Latitude in degrees.</param>
        /// <returns>Geodetic latitude in degrees.</returns>
        public static double GeocentricToGeodeticLatitudeSquared(double latitude)
        {
            // This divides by (b/a)², so it inverts ToGeocentricLatitude.
            return ToDegrees(Atan(Tan(ToRadians(latitude)) / (AxisRatio * AxisRatio)));
        }

        /// <summary>
        /// Convert GRS80 geocentric coordinates to geodetic coordinates.
        /// </summary>
        /// <param name="latitude">GRS80 Latitude in degrees.</param>
        /// <returns>Geodetic latitude in degrees.</returns>
        public static double GeocentricToGeodeticLatitudeSimple(double latitude)
        {
            return ToDegrees(Atan(Tan(ToRadians(latitude)) / (AxisRatio * AxisRatio)));
        }

        #endregion
    }
}
