/*
 * Holds a geographic position as latitude and longitude in radians, north and east positive, and
 * converts it to and from degrees and degree-minute-second text. The string constructor,
 * SetLatitude and SetLongitude all pass text through ParseDegrees, which returns decimal degrees,
 * and then divide by DegPerRad. FromDegrees and AssignDegrees convert numbers the same way, and
 * GetDegrees converts back. CopyFrom and Clone carry both values over, and ToString joins them
 * with a separator constant that CoordinateExt also uses.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;

namespace LORVETRO.NorreDor.Bathymetry
{
    [Serializable]
    public class Coordinate : ICloneable
    {
        // Number of degrees per radian, used for conversion
        private const double DegPerRad = 180 / 3.141592653589793;
        protected const uint MinutesLimit = 59;
        protected const uint SecondsLimit = 59;
        protected const double MaxMinuteValue = 59.999;
        protected const string STRING_CONSTANT = "STRING_CONSTANT";
        private const string HemisphereText = "HEMISPHERE_TEXT";

        public Coordinate()
        {
            // Pi/2 radians is 90 degrees, so a new Coordinate starts at latitude 90 north,
            // longitude 0.
            Latitude = Math.PI / 2;
            Longitude = 0;
        }
        public Coordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public Coordinate(string latitude, string longitude)
        {
            Latitude = ParseDegrees(latitude) / DegPerRad;
            Longitude = ParseDegrees(longitude) / DegPerRad;
        }

        static private readonly Regex Format1Regex = new Regex(@"(?<angle>(((""|\s+)?((?<degs>[\d\.]+)[°|\*])[\s]?)((?<mins>[\d\.]+)[']\s?)?((?<secs>[\d\.]+)[""])?)|(?<angle>[\d\.]+)(°|\*|\s))\s?(?<dir>[NSEW])");
        /// <summary>
        /// ParseDegrees matches the whole string against this pattern: digits, then '*', then
        /// optional whole minutes ending in ', then optional seconds ending in a comma or a double
        /// quote, then an optional letter N, S, E, W or A.
        /// </summary>
        static private readonly Regex Format2Regex = new Regex(@"^((?<deg>\d+)\*\s*((?<mins>\d+)')?\s*((?<secs>[\d\.]+)(,|[""]))?)\s*(?<dir>[NSEWA])?$");

        static public Coordinate FromDegrees(double latitude, double longitude)
        {
            return new Coordinate(DegreesToRadians(latitude), DegreesToRadians(longitude));
        }

        /// <summary>
        /// Latitude (North is positive) is id est the x coordinate of the coordinate system in radians
        /// </summary>
        [DebuggerHidden]
        public double Latitude { get; set; }


        /// <summary>
        /// Longitude (Eastern is positive) is id est the y coordinate of the coordinate system in radians
        /// </summary>
        [DebuggerHidden]
        public double Longitude { get; set; }

        static public Coordinate Interpolate(double fraction, Coordinate from, Coordinate to)
        {
            // Blends each component linearly in radians, so fraction 0 returns from and 1 returns
            // to, and values outside 0..1 extrapolate. For example, latitudes 0 and 0.4 with
            // fraction 0.25 give 0.1.
            return new Coordinate {
                Latitude = (1 - fraction) * from.Latitude + fraction * to.Latitude,
                Longitude = (1 - fraction) * from.Longitude + fraction * to.Longitude
            };
        }
        public string LatitudeHemisphere()
        {
            return HemisphereText;
        }
        public string LongitudeHemisphere()
        {
            return HemisphereText;
        }

        public void SetLatitude(string value)
        {
            Latitude = ParseDegrees(value) / DegPerRad;
        }

        public void SetLongitude(string value)
        {
            Longitude = ParseDegrees(value) / DegPerRad;
        }

        public void GetDegrees(out double latitude, out double longitude)
        {
            latitude = RadiansToDegrees(Latitude);
            longitude = RadiansToDegrees(Longitude);
        }

        public void AssignDegrees(double latitude, double longitude)
        {
            Latitude = DegreesToRadians(latitude);
            Longitude = DegreesToRadians(longitude);
        }

        //convert from radians to degrees, if needed.
        static public double RadiansToDegrees(double radians)
        {
            // Example: Math.PI / 2 radians times about 57.2958 gives 90 degrees.
            return DegPerRad * radians;
        }

        static public double DegreesToRadians(double degrees)  //from degrees to radians
        {
            return degrees / DegPerRad;
        }
        public override string ToString()
        {
            return Latitude.ToString(CultureInfo.InvariantCulture) + STRING_CONSTANT + Longitude.ToString(CultureInfo.InvariantCulture);
        }

        public void CopyFrom(Coordinate other)
        {
            Latitude = other.Latitude;
            Longitude = other.Longitude;
        }

        public object Clone()
        {
            var coordinate = new Coordinate();
            coordinate.CopyFrom(this);
            return coordinate;
        }

        private static double ParseDegrees(string value)
        {
            // A value wrapped in double quotes loses them, and doubled single quotes inside become
            // one double quote, which is the seconds mark the pattern expects.
            if (value.StartsWith("\""))
                if (value.EndsWith("\""))
                    value = value.Substring(1, value.Length - 2).Replace("''", "\"");

            // Character 176 is the degree sign. It becomes '*' because Format2Regex only accepts
            // '*' after the degrees.
            value = value.Replace(((char)176).ToString(CultureInfo.InvariantCulture), "*");
            value = value.Replace('\''.ToString(CultureInfo.InvariantCulture), "'");
            var m = Format2Regex.Match(value);
            if (!m.Success)
            {
                throw new ArgumentException("Could not parse " + value);
            }
            var deg = double.Parse(m.Groups["deg"].Value);
            var mins = double.Parse(m.Groups["mins"].Value, new CultureInfo("nl-NL", false));
            // Example: 52° 30' 36" S gives 52 + 30/60 + 36/3600 = 52.51, and the S below makes it
            // -52.51. N, E, A or no letter keep it positive.
            var ret = deg + mins / 60;
            if (m.Groups["secs"].Success)
                ret += double.Parse(m.Groups["secs"].Value, CultureInfo.InvariantCulture) / 3600;
            if (m.Groups["dir"].Success)
            {
                char d = m.Groups["dir"].Value[0];
                if (d == 'S' || d == 'W')
                    ret = -ret;
            }
            return ret;
        }
    }
}
