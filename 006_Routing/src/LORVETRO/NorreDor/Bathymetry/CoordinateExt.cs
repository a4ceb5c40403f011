using System;
using System.Diagnostics;
using System.Globalization;

namespace LORVETRO.NorreDor.Bathymetry
{
    /// <summary>
    /// Class representing an extended Geographic coordinate system, where the coordinates are GCS-compatible: x: Latitude, y: Longitude.
    /// The Heading property indicates the facing of the object, the coordinate relates to.
    /// </summary>
    [Serializable]
    public class CoordinateExt : Coordinate, ICloneable
    {
        public CoordinateExt()
        { }

        public CoordinateExt(double latitude, double longitude) : base(latitude, longitude)
        {
            Heading = 0;
        }

        /// <summary>
        /// Heading is stored as given, with no range check or unit conversion.
        /// </summary>
        public CoordinateExt(double latitude, double longitude, double heading) : base(latitude, longitude)
        {
            Heading = heading;
        }

        [DebuggerHidden]
        public double Heading { get; set; }

        public override string ToString()
        {
            return Latitude.ToString(CultureInfo.InvariantCulture) + STRING_CONSTANT + Longitude.ToString(CultureInfo.InvariantCulture) + STRING_CONSTANT + Heading.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An overload, not an override: a CoordinateExt seen through a Coordinate reference copies
        /// through the base version and leaves Heading unchanged.
        /// </summary>
        public void CopyFrom(CoordinateExt other)
        {
            Latitude = other.Latitude;
            Longitude = other.Longitude;
            Heading = other.Heading;
        }

        /// <summary>
        /// Hides Coordinate.Clone; calls through Coordinate or ICloneable reach the base method and
        /// return a plain Coordinate with no Heading.
        /// </summary>
        public new object Clone()
        {
            var coordinate = new CoordinateExt();
            coordinate.CopyFrom(this);
            return coordinate;
        }
    }
}
