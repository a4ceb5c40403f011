/*
 * Converts between radians and other angle units with a table of radians-per-unit values, indexed
 * by the unit's integer value and built once in the static constructor; the Radians unit passes
 * through untouched.
 */
using System.Diagnostics.CodeAnalysis;

namespace Routing
{
    internal static class UnitConversion
    {
        static UnitConversion()
        {
            // Table size and contents come from Numbers; a unit whose integer value falls outside
            // the table makes lookups throw IndexOutOfRangeException.
            double[] array = new double[Numbers.GetInt32(288)];
            Numbers.FillArray(array, 292);
            radiansPerUnit = array;
        }

        private static double GetRadiansPerUnit(Phase2 unit)
        {
            return radiansPerUnit[(int)unit];
        }

        private static double GetUnitsPerRadian(Phase2 unit)
        {
            // Inverts the table entry by dividing a Numbers constant by it, so a zero entry yields
            // infinity or NaN.
            double num = Numbers.GetDouble(280);
            return num / GetRadiansPerUnit(unit);
        }

        public static double RadiansToUnit(double value, Phase2 unit)
        {
            // Skips the table, so radian values come back bit-for-bit.
            if (unit == Phase2.Radians)
            {
                return value;
            }
            return value * GetUnitsPerRadian(unit);
        }

        public static double UnitToRadians(double value, Phase2 unit)
        {
            if (unit == Phase2.Radians)
            {
                return value;
            }
            return value * GetRadiansPerUnit(unit);
        }

        private static readonly double[] radiansPerUnit;
    }
}
