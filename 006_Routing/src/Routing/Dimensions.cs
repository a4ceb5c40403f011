/*
 * Holds six measured quantities of an item and provides a positivity check and an
 * invariant-culture text form, both using messages looked up from resource strings by numeric id.
 */
using System.Globalization;

namespace Routing
{
    internal struct Dimensions
    {
        public double Length;
        public double Width;
        public double Height;
        public double Depth;
        public double Mass;
        public double Duration;

        /// <summary>
        /// Checks the fields in declaration order and returns the message for the first one that is
        /// zero or negative; an empty string means all six passed, so callers test for emptiness
        /// rather than null.
        /// </summary>
        internal string Validate()
        {
            if (Length <= 0.0)
            {
                return ResourceStrings.GetString(71696);
            }

            if (Width <= 0.0)
            {
                return ResourceStrings.GetString(71773);
            }

            if (Height <= 0.0)
            {
                return ResourceStrings.GetString(71846);
            }

            if (Depth <= 0.0)
            {
                return ResourceStrings.GetString(71929);
            }

            if (Mass <= 0.0)
            {
                return ResourceStrings.GetString(72002);
            }

            return Duration <= 0.0
                ? ResourceStrings.GetString(72089)
                : string.Empty;
        }

        /// <summary>
        /// Fills a resource format string with the six values in field order.
        /// </summary>
        public override string ToString() =>
            string.Format(ResourceStrings.GetString(72172)
                , this.Length.ToString(CultureInfo.InvariantCulture)
                , this.Width.ToString(CultureInfo.InvariantCulture)
                , this.Height.ToString(CultureInfo.InvariantCulture)
                , this.Depth
                , this.Mass.ToString(CultureInfo.InvariantCulture)
                , this.Duration.ToString(CultureInfo.InvariantCulture));
    }
}
