/*
 * Builds a route from vertices added one at a time and turns it into spherical edges that can be
 * clipped into evenly spaced points. The first vertex becomes the start point. Later vertices are
 * grouped into rings of consecutive equal OptionState. Edges link each vertex to the one before,
 * with the ring's kind choosing between a great circle arc and a geodesic line. The edge list is
 * cached until the next AddVertex. ClipVertices halves each edge until pieces fit the window,
 * after first cutting edges that span 180 degrees or more of longitude.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Routing
{
    internal class GeometryClipper
    {
        /// <summary>
        /// Cached result of GetRingGeometry. Null marks it as stale, so Edges rebuilds it on the
        /// next read.
        /// </summary>
        List<SphericalEdge> edges;
        /// <summary>
        /// Stays invalid until the first AddVertex, and GetRingGeometry yields nothing while it is
        /// invalid.
        /// </summary>
        Coordinate3 start = Coordinate3.Invalid();
        List<Ring> rings = new List<Ring>();

        public GeometryClipper()
        {
        }

        public IEnumerable<SphericalEdge> Edges
        {
            get
            {
                List<SphericalEdge> result = edges;
                if (result == null)
                {
                    // Stores a materialized list so later reads do not run the lazy enumerator
                    // again.
                    result = edges = GetRingGeometry().ToList();
                }
                return result;
            }
        }

        public Coordinate3 StartPoint
        {
            get
            {
                return start;
            }
        }

        public Coordinate3 EndPoint
        {
            get
            {
                int ringCount = rings.Count;
                // No ring means zero or one vertex was added, so the end is the start, which is
                // still invalid if nothing was added.
                if (ringCount == 0)
                {
                    return start;
                }
                IList<GeoPoint> vertices = rings[ringCount - 1].Vertices;
                int vertexCount = vertices.Count;
                if (vertexCount == 0)
                {
                    return start;
                }
                return vertices[vertexCount - 1].ToCoordinate3();
            }
        }

        public Length2 Length
        {
            get
            {
                // Adds up each edge's length in meters, then scales the meter unit by that total.
                return Length2.Multiply(Length2.Meter, Edges.Sum(edge => edge.GetLength().Meters));
            }
        }

        private IEnumerable<SphericalEdge> Split(SphericalEdge edge)
        {
            // Meridian at longitude 180 running between latitudes 89.9 and -89.9.
            GreatCircleArc antimeridian = new GreatCircleArc(
                Coordinate3.FromAngles(89.9, 180.0, Severity2.None),
                Coordinate3.FromAngles(-89.9, 180.0, Severity2.None));
            List<Coordinate3> intersections = edge.IntersectionsWith(antimeridian).ToList();
            // One crossing gives two edges that meet at the crossing point; no crossing passes the
            // edge through unchanged.
            if (intersections.Count == 1)
            {
                yield return edge.ConnectTo(edge.Start, intersections[0]);
                yield return edge.ConnectTo(intersections[0], edge.End);
            }
            else if (intersections.Count == 0)
            {
                yield return edge;
            }
        }

        private IEnumerable<GeoPoint> ClipGeometryVertices(SphericalEdge edge, Length2 window)
        {
            // For example, longitudes 170 and -170 give a span of 340, which is treated as
            // crossing the antimeridian.
            Angle4 longitudeSpan = Angle4.Subtract(edge.Start.Longitude, edge.End.Longitude).Abs();
            if (longitudeSpan.Degrees >= 180.0)
            {
                foreach (SphericalEdge part in Split(edge))
                {
                    foreach (GeoPoint point in ClipGeometryVertices(part, window))
                        yield return point;
                }
                yield break;
            }
            // An edge of 250 m with a 100 m window has ratio 2.5, so it is halved to 125 m pieces
            // and then to 62.5 m pieces, emitting four start points.
            if (Length2.Divide(edge.GetLength(), window) <= 1.0)
            {
                yield return new GeoPoint(edge.Start);
                yield break;
            }
            SphericalEdge firstHalf = edge.FirstHalf();
            SphericalEdge secondHalf = edge.SecondHalf();
            foreach (GeoPoint point in ClipGeometryVertices(firstHalf, window))
                yield return point;
            foreach (GeoPoint point in ClipGeometryVertices(secondHalf, window))
                yield return point;
        }

        public IEnumerable<GeoPoint> ClipVertices(Length2 window)
        {
            SphericalEdge last = null;
            foreach (SphericalEdge edge in Edges)
            {
                last = edge;
                foreach (GeoPoint point in ClipGeometryVertices(edge, window))
                    yield return point;
            }
            // Adds the route's end point once, because each edge contributes only its start
            // points. With fewer than two points there is no edge and so no end point.
            if (last != null)
                yield return new GeoPoint(last.End);
        }

        private IEnumerable<SphericalEdge> GetRingGeometry()
        {
            if (!start.IsValid)
            {
                yield break;
            }
            // The first edge runs from the start point. Later edges continue from the previous
            // vertex, even across ring boundaries, so a ring only sets the edge type.
            Coordinate3 previous = start;
            foreach (Ring ring in rings)
            {
                foreach (GeoPoint vertex in ring.Vertices)
                {
                    Coordinate3 from = previous;
                    previous = vertex.ToCoordinate3();
                    yield return CreateEdge(ring.Kind, from, previous);
                }
            }
        }

        private SphericalEdge CreateEdge(OptionState kind, Coordinate3 from, Coordinate3 to)
        {
            // The default kind gives a great circle arc, Enabled gives a geodesic line, and any
            // other value throws.
            if (kind == default(OptionState))
            {
                return new GreatCircleArc(from, to);
            }
            if (kind == OptionState.Enabled)
            {
                return new GeodesicLine(from, to);
            }
            throw new InvalidEnumArgumentException(ResourceStrings.GetString(81015));
        }

        public void AddVertex<TProvider>(OptionState kind, TProvider source) where TProvider : IResultProvider
        {
            this.AddVertex(kind, new GeoPoint(source.ToCoordinate3()));
        }

        public void AddVertex(OptionState kind, GeoPoint point)
        {
            // Clears the cache before any change so Edges cannot return stale edges.
            edges = null;
            if (!start.IsValid)
            {
                start = point.ToCoordinate3();
                return;
            }
            int ringCount = rings.Count;
            // Calls with kinds X, Y, Y, X give a start point, then a Y ring of two points, then an
            // X ring of one point. The first call's kind is ignored.
            if (ringCount == 0 || rings[ringCount - 1].Kind != kind)
            {
                rings.Add(new Ring(kind, point));
                return;
            }
            rings[ringCount - 1].Append(point);
        }

        /// <summary>
        /// Indexing rings returns a copy of this struct, but the copy shares the same Vertices
        /// list, so Append still adds to the stored ring.
        /// </summary>
        private struct Ring
        {
            public OptionState Kind;
            public IList<GeoPoint> Vertices;

            public Ring(OptionState kind, GeoPoint point)
            {
                Kind = kind;
                Vertices = new List<GeoPoint>() { point };
            }

            public void Append(GeoPoint point)
            {
                Vertices.Add(point);
            }
        }
    }
}
