/*
 * Holds a position as two integers. The constructor converts each value from the given unit to
 * degrees, clamps it and multiplies it by CoordinateEncoding.Scale, and DegreesX and DegreesY
 * divide by the same scale to read degrees back.
 */
using System.Globalization;

namespace Routing
{
    /// <summary>
    /// A point whose coordinates are stored as scaled integers.
    /// </summary>
    internal struct ScaledPoint2
    {
        private int x;
        private int y;

        public ScaledPoint2(double x, double y, Severity2 unit)
        {
            // Values outside the range are pinned to it, so 300 degrees is stored as 214.74
            // scaled. The int cast then truncates toward zero.
            this.x = (int)(MercatorGeometry.Clamp<double>(Angle4.UnitToDegrees(unit, x), -214.74, 214.74) * CoordinateEncoding.Scale);
            this.y = (int)(MercatorGeometry.Clamp<double>(Angle4.UnitToDegrees(unit, y), -214.74, 214.74) * CoordinateEncoding.Scale);
        }

        public ScaledPoint2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public double DegreesX
        {
            get { return (double)x / (double)CoordinateEncoding.Scale; }
        }

        public double DegreesY
        {
            get { return (double)y / (double)CoordinateEncoding.Scale; }
        }

        public int X
        {
            get { return x; }
        }

        public int Y
        {
            get { return y; }
        }

        public override string ToString()
        {
            // The number format and the text placed between the two values both come from resource
            // strings.
            string format = ResourceStrings.GetString(82112);
            return DegreesX.ToString(format, CultureInfo.InvariantCulture)
                + ResourceStrings.GetString(2283)
                + DegreesY.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
