/*
 * Turns angles given in a Phase2 unit into fixed-point integers. Each value is converted by
 * Angle5.ConvertFromUnit, brought into range, multiplied by Scale and rounded. Every limit,
 * threshold and rounding mode is read from Numbers on each call rather than cached. The alias
 * properties only forward to the seven scaled-value getters, so they always agree with them.
 */
using System;

namespace Routing
{
    internal static class CoordinateConverter
    {
        /// <summary>
        /// These constants are not what the properties return. The getters read their values
        /// through Numbers, so editing a constant here changes no result.
        /// </summary>
        private const int ScaleFactor = 10000000;
        private const int MaxScaledLongitude = 1800000000;
        private const int MaxScaledLatitude = 900000000;
        private const int MaxScaledValue = 2147000000;

        public static int Scale
        {
            get
            {
                return Numbers.ReadInt32(945);
            }
        }

        public static long ScaledCircle
        {
            get
            {
                return Numbers.ReadInt32(949);
            }
        }

        public static long ScaledHalfCircle
        {
            get
            {
                return Numbers.ReadInt32(953);
            }
        }

        public static int ScaledLongitudeLimit
        {
            get
            {
                return Numbers.ReadInt32(957);
            }
        }

        public static int ScaledLatitudeLimit
        {
            get
            {
                return Numbers.ReadInt32(961);
            }
        }

        public static int ScaledValueLimit
        {
            get
            {
                return Numbers.ReadInt32(965);
            }
        }

        public static long ScaledUnsignedLimit
        {
            get
            {
                // Casting to uint before widening keeps the stored 32 bits as an unsigned number,
                // so a stored -1 comes back as 4294967295 rather than -1.
                return (uint)Numbers.ReadInt32(969);
            }
        }

        // The names the callers use for the same scaled values.
        public static int UnitsPerDegree => Scale;
        public static long FullCircle => ScaledCircle;
        public static long HalfCircle => ScaledHalfCircle;
        public static long WrapLimit => ScaledHalfCircle;
        public static long LongitudeWrap => ScaledHalfCircle;
        public static int MaxLongitude => ScaledLongitudeLimit;
        public static int LongitudeLimit => ScaledLongitudeLimit;
        public static int MaxLatitude => ScaledLatitudeLimit;
        public static int QuarterCircle => ScaledLatitudeLimit;
        public static int PoleUnits => ScaledLatitudeLimit;
        public static int MaxCoordinate => ScaledValueLimit;
        public static int LatitudeLimit => ScaledValueLimit;
        public static int MercatorLimit => ScaledValueLimit;

        internal static int ToScaledLongitude(double value, Phase2 unit)
        {
            value = Angle5.ConvertFromUnit(unit, value);
            // The value is adjusted in a single step. A value past either threshold is shifted
            // once by the matching amount, and a value already between them is left as it is.
            value = value < Numbers.ReadDouble(973) ? value + Numbers.ReadDouble(981) :
                value > Numbers.ReadDouble(989) ? value - Numbers.ReadDouble(997) : value;
            // The product is rounded with a MidpointRounding mode read from Numbers and then cast
            // to int, so halves go whichever way that mode says.
            return (int)Math.Round(value * CoordinateConverter.Scale, (MidpointRounding)Numbers.ReadInt32(1005));
        }

        internal static int ToScaledLatitude(double value, Phase2 unit)
        {
            value = Angle5.ConvertFromUnit(unit, value);
            // Unlike longitude, latitude is clamped to two bounds read from Numbers rather than
            // shifted, so an out-of-range input lands on the nearest bound.
            return (int)Math.Round((MathExtensions.Clamp(value, Numbers.ReadDouble(1009), Numbers.ReadDouble(1017)) *
                CoordinateConverter.Scale), (MidpointRounding)Numbers.ReadInt32(1025));
        }

        internal static int ToScaledBearing(double value, Phase2 unit)
        {
            value = Angle5.ConvertFromUnit(unit, value);
            return (int)Math.Round((MathExtensions.Clamp(value, Numbers.ReadDouble(1029), Numbers.ReadDouble(1037)) *
                CoordinateConverter.Scale), (MidpointRounding)Numbers.ReadInt32(1045));
        }
    }
}
