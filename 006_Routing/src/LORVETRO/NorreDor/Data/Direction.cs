/*
 * Stores a direction as nullable radians and offers a degrees view that converts through
 * PositionCoordinate on each get and set, so radians are the only stored state. A null value means
 * no direction and passes through both conversions. Assign and Clone copy the radian value.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    [Serializable]
    public class Direction
    {
        public Direction()
        {
            Radians = null;
        }

        public Direction(double? direction)
        {
            Radians = direction;
        }
        
        public double? Radians { get; set; }

        public static double? RadiansToDegrees(double? radians)
        {
            return PositionCoordinate.RadiansToDegrees(radians);
        }

        public static double? DegreesToRadians(double? degrees)
        {
            return PositionCoordinate.DegreesToRadians(degrees);
        }

        [XmlIgnore]
        public double? Degrees { get => RadiansToDegrees(Radians); set => Radians = DegreesToRadians(value); }

        public override string ToString()
        {
            // An unset direction gives null, not an empty string.
            if (Degrees == null) return null;
            // The fixed en-US format keeps a period as the decimal mark whatever the current
            // culture is, so 12.34 degrees prints as "12.3".
            CultureInfo enUS = new CultureInfo("en-US", false);
            return Degrees?.ToString("0.0", enUS.NumberFormat);
        }

        public void Assign(Direction direction)
        {
            if (direction == null)
                throw new ArgumentNullException(nameof(direction));
            Radians = direction.Radians;
        }

        public Direction Clone()
        {
            return new Direction(Radians);
        }
    }
}
