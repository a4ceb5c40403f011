/*
 * Turns route segments into groups of stop coordinates: each segment's source point goes through
 * RouteExtensions.ChunkSegments, and every chunk becomes a list of GeoPoint4.
 */
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
  internal static class LocationGrouper
  {
    public static IReadOnlyList<IReadOnlyList<GeoPoint4>> GroupStopPoints(
      this IEnumerable<RouteSegment3> segments)
    {
      // ToList at both levels fixes the result once, so callers get stable lists.
      return RouteExtensions.ChunkSegments(segments.Select(segment => segment.Source))
        .Select(chunk => chunk.Select(point => new GeoPoint4(point.LatitudeDegrees, point.LongitudeDegrees)).ToList())
        .ToList();
    }
  }
}
