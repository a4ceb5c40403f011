/*
 * Converts angles to fixed-point integers at ten million units per degree and exposes the matching
 * limits. Each encoder first turns its input into degrees with Angle4.UnitToDegrees, then brings
 * it into range, longitude by one 360-degree wrap and latitude or raw values by clamping, and
 * rounds with Convert.ToInt32. Many properties return the same three limits under different names.
 */
namespace Routing
{
    using System;

    internal static class CoordinateEncoding
    {
        /// <summary>
        /// One degree is 10,000,000 units, so one unit is 1e-7 degree; each limit below is its
        /// degree value times this.
        /// </summary>
        private const int UnitsPerDegreeValue = 10000000;
        private const int MaxLongitudeUnitsValue = 1800000000;
        private const int MaxLatitudeUnitsValue = 900000000;
        /// <summary>
        /// 214.7 degrees in units, which stays under int.MaxValue of 2,147,483,647.
        /// </summary>
        private const int MaxRawUnitsValue = 2147000000;

        public static int UnitsPerDegree
        {
            get { return UnitsPerDegreeValue; }
        }

        /// <summary>
        /// Long-typed copies of the limits, matching the type of FullCircleUnits.
        /// </summary>
        public static long MaxLongitudeUnitsLong
        {
            get { return MaxLongitudeUnitsValue; }
        }

        public static long MaxLatitudeUnitsLong
        {
            get { return MaxLatitudeUnitsValue; }
        }

        public static int MaxLongitudeUnits
        {
            get { return MaxLongitudeUnitsValue; }
        }

        public static int MaxLatitudeUnits
        {
            get { return MaxLatitudeUnitsValue; }
        }

        public static int MaxRawUnits
        {
            get { return MaxRawUnitsValue; }
        }

        /// <summary>
        /// 360 degrees is 3,600,000,000 units, above int.MaxValue, so this limit exists only as a
        /// long.
        /// </summary>
        public static long FullCircleUnits
        {
            get { return 3600000000L; }
        }

        // The same limits under the names their callers use: MaxLatitude, LatitudeLimit and
        // PoleValue are 90 degrees; MaxLongitude, HalfCircle, HalfTurn, LongitudeLimit,
        // MapWidthHalf and AntimeridianThreshold are 180 degrees; FullCircle, FullTurn,
        // FullLongitudeRange and MapWidth are 360 degrees; Factor and Scale are one degree.
        public static int MaxLatitude => MaxLatitudeUnitsValue;
        public static int LatitudeLimit => MaxLatitudeUnitsValue;
        public static int PoleValue => MaxLatitudeUnitsValue;
        public static int MaxLongitude => MaxLongitudeUnitsValue;
        public static int HalfCircle => MaxLongitudeUnitsValue;
        public static int HalfTurn => MaxLongitudeUnitsValue;
        public static int LongitudeLimit => MaxLongitudeUnitsValue;
        public static int MapWidthHalf => MaxLongitudeUnitsValue;
        public static int AntimeridianThreshold => MaxLongitudeUnitsValue;
        public static long HalfLongitudeRange => MaxLongitudeUnitsLong;
        public static long FullCircle => FullCircleUnits;
        public static long FullTurn => FullCircleUnits;
        public static long FullLongitudeRange => FullCircleUnits;
        public static long MapWidth => FullCircleUnits;
        public static int Factor => UnitsPerDegreeValue;
        public static int Scale => UnitsPerDegreeValue;

        // Margin added on each side of a weather download tile (TileGrid2) so that neighbouring
        // tiles overlap. No file gives its size; one degree is used.
        public static int BorderSize => UnitsPerDegreeValue;

        /// <summary>
        /// Wraps with a single 360-degree shift, so only inputs from -540 to 540 degrees come out
        /// within ±180; for example 190 becomes -170 and encodes to -1,700,000,000. Exactly ±180 is
        /// kept. Convert.ToInt32 rounds to nearest with ties to even and throws OverflowException
        /// when the shifted value passes about ±214.7 degrees.
        /// </summary>
        internal static int EncodeLongitude(double angle, Severity2 unit)
        {
            angle = Angle4.UnitToDegrees(unit, angle);
            if (angle < -180.0)
            {
                angle += 360.0;
            }
            else if (angle > 180.0)
            {
                angle -= 360.0;
            }
            return Convert.ToInt32(angle * UnitsPerDegree);
        }

        /// <summary>
        /// Out-of-range latitudes are clamped, not wrapped: 95 degrees encodes to 900,000,000, the
        /// pole limit.
        /// </summary>
        internal static int EncodeLatitude(double angle, Severity2 unit)
        {
            angle = Angle4.UnitToDegrees(unit, angle);
            return Convert.ToInt32(MercatorGeometry.Clamp<double>(angle, -90.0, 90.0) * UnitsPerDegree);
        }

        /// <summary>
        /// The ±214.7-degree clamp keeps the product within int range; 300 degrees encodes to
        /// 2,147,000,000, equal to MaxRawUnits.
        /// </summary>
        internal static int EncodeRawDegrees(double angle, Severity2 unit)
        {
            angle = Angle4.UnitToDegrees(unit, angle);
            return Convert.ToInt32(MercatorGeometry.Clamp<double>(angle, -214.7, 214.7) * UnitsPerDegree);
        }
    }
}
