// Stand-in for the great-circle calculator of the geodesy library wrapper (namespace
// GeolibWrapper): spherical great-circle distance, bearings and destination point.
using System;

namespace GeolibWrapper
{
    public class GreatCirleCalculator : GeoCalculator
    {
        public override double Distance(LatLon a, LatLon b)
        {
            double dLat = b.Lat - a.Lat;
            double dLon = b.Lon - a.Lon;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                Math.Cos(a.Lat) * Math.Cos(b.Lat) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1.0, Math.Sqrt(h)));
        }

        public override void Bearing(ref double initial, ref double final, LatLon a, LatLon b)
        {
            initial = InitialBearing(a, b);
            final = NormalizeBearing(InitialBearing(b, a) + Math.PI);
        }

        public override LatLon Interpolate(LatLon start, double distance, double bearing)
        {
            double delta = distance / EarthRadius;
            double lat = Math.Asin(Math.Sin(start.Lat) * Math.Cos(delta) +
                Math.Cos(start.Lat) * Math.Sin(delta) * Math.Cos(bearing));
            double lon = start.Lon + Math.Atan2(Math.Sin(bearing) * Math.Sin(delta) * Math.Cos(start.Lat),
                Math.Cos(delta) - Math.Sin(start.Lat) * Math.Sin(lat));
            return new LatLon(lat, NormalizeLongitude(lon));
        }

        private static double InitialBearing(LatLon a, LatLon b)
        {
            double dLon = b.Lon - a.Lon;
            double y = Math.Sin(dLon) * Math.Cos(b.Lat);
            double x = Math.Cos(a.Lat) * Math.Sin(b.Lat) - Math.Sin(a.Lat) * Math.Cos(b.Lat) * Math.Cos(dLon);
            return NormalizeBearing(Math.Atan2(y, x));
        }
    }
}
