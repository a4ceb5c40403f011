// Stand-in for the rhumb-line calculator of the geodesy library wrapper (namespace
// GeolibWrapper): spherical loxodrome distance, bearing (constant along the track) and
// destination point.
using System;

namespace GeolibWrapper
{
    public class RhumbLineCalculator : GeoCalculator
    {
        public override double Distance(LatLon a, LatLon b)
        {
            double dLat = b.Lat - a.Lat;
            double dLon = NormalizeLongitude(b.Lon - a.Lon);
            double q = Stretch(a.Lat, b.Lat);
            return Math.Sqrt(dLat * dLat + q * q * dLon * dLon) * EarthRadius;
        }

        public override void Bearing(ref double initial, ref double final, LatLon a, LatLon b)
        {
            double dLon = NormalizeLongitude(b.Lon - a.Lon);
            initial = NormalizeBearing(Math.Atan2(dLon, MercatorDifference(a.Lat, b.Lat)));
            final = initial;
        }

        public override LatLon Interpolate(LatLon start, double distance, double bearing)
        {
            double delta = distance / EarthRadius;
            double lat = start.Lat + delta * Math.Cos(bearing);
            if (Math.Abs(lat) > Math.PI / 2)
            {
                lat = lat > 0 ? Math.PI - lat : -Math.PI - lat;
            }
            double q = Stretch(start.Lat, lat);
            double lon = start.Lon + delta * Math.Sin(bearing) / q;
            return new LatLon(lat, NormalizeLongitude(lon));
        }

        private static double MercatorDifference(double lat1, double lat2)
        {
            return Math.Log(Math.Tan(Math.PI / 4 + lat2 / 2) / Math.Tan(Math.PI / 4 + lat1 / 2));
        }

        /// <summary>Ratio of latitude change to Mercator latitude change (cos lat on an east-west track).</summary>
        private static double Stretch(double lat1, double lat2)
        {
            double dPsi = MercatorDifference(lat1, lat2);
            return Math.Abs(dPsi) > 1e-12 ? (lat2 - lat1) / dPsi : Math.Cos(lat1);
        }
    }
}
