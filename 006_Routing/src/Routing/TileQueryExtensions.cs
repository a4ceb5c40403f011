/*
 * Wraps the source's Try projection and clipping calls as extension methods that return only the
 * out value. Each success flag is discarded, so on failure the caller gets whatever the source
 * left in the out parameter.
 */
using System.Net.Http;
using System.Windows;

namespace Routing {
    internal static class TileQueryExtensions {
        public static Vector2 QueryEnvelope(this Coordinate3 coordinate, IWeatherSource source) {
            Vector2 station;
            source.TryProject(out station, coordinate);
            return station;
        }

        public static Polyline
        QueryTileBounds(this SphericalEdge edge, IWeatherSource source) {
            Polyline polyline;
            source.TryClipEdge(out polyline, edge);
            return polyline;
        }

        public static RingSet QueryGeometry(this SphericalPolygon polygon, IWeatherSource source) {
            RingSet rings;
            source.TryClipPolygon(out rings, polygon);
            return rings;
        }
    }
}
