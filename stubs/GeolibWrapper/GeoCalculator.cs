// Stand-in for the track calculator base of the geodesy library wrapper (namespace GeolibWrapper),
// which can't be had here. Works on a sphere: positions and bearings in radians, distances in
// metres. GreatCirleCalculator and RhumbLineCalculator give the two kinds of track.
using System;

namespace GeolibWrapper
{
    public abstract class GeoCalculator
    {
        /// <summary>Mean earth radius in metres.</summary>
        public const double EarthRadius = 6371000.0;

        /// <summary>Distance along the track from a to b, in metres.</summary>
        public abstract double Distance(LatLon a, LatLon b);

        /// <summary>Sets the bearing of the track when leaving a and when arriving at b.</summary>
        public abstract void Bearing(ref double initial, ref double final, LatLon a, LatLon b);

        /// <summary>The position reached from start after distance metres on the given bearing.</summary>
        public abstract LatLon Interpolate(LatLon start, double distance, double bearing);

        /// <summary>
        /// Splits the track from a to b into the given number of equal parts and returns the
        /// parts + 1 points (both ends included) with the track bearing at each.
        /// </summary>
        public GeoPair[] SplitEx(LatLon a, LatLon b, int parts)
        {
            parts = Math.Max(parts, 1);
            double distance = Distance(a, b);
            double initial = 0, final = 0;
            Bearing(ref initial, ref final, a, b);
            var result = new GeoPair[parts + 1];
            result[0] = new GeoPair(new LatLon(a.Lat, a.Lon), initial);
            for (int i = 1; i < parts; i++)
            {
                LatLon point = Interpolate(a, distance * i / parts, initial);
                double here = 0, end = 0;
                Bearing(ref here, ref end, point, b);
                result[i] = new GeoPair(point, here);
            }
            result[parts] = new GeoPair(new LatLon(b.Lat, b.Lon), final);
            return result;
        }

        protected static double NormalizeBearing(double bearing)
        {
            double result = bearing % (2 * Math.PI);
            return result < 0 ? result + 2 * Math.PI : result;
        }

        protected static double NormalizeLongitude(double lon)
        {
            return Math.IEEERemainder(lon, 2 * Math.PI);
        }
    }
}
