/*
 * Extension methods that turn a geographic position, an edge interval or a polygon into a leg's
 * projected or clipped form by passing them to the leg's Try methods; the first two reach those
 * methods by casting the leg to ILegacyReader.
 */
namespace Routing {
    internal static class GeometryExtensions {
        public static FloatPoint Project( this GeoCoordinate position, IVoyageLeg leg) {
            FloatPoint result;
            bool found = ((ILegacyReader)leg).TryProject( out result, ref position);
            return result;
        }

        public static PolylineSet ClipEdge( this Interval interval, IVoyageLeg leg) {
            PolylineSet result;
            bool found = ((ILegacyReader)leg).TryClipEdge(out result, interval);
            return result;
        }

        public static RingSet2 ClipPolygon(this Polygon2 polygon, IVoyageLeg leg) {
            RingSet2 result;
            bool found = leg.TryClipPolygon(out result, polygon);
            return result;
        }
    }
}
