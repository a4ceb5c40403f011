using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// The lines of the corridor outline around one leg: RouteBuilder3.BuildRoute builds the
    /// corridor of the given width, and each side of its ring becomes a line, the last one closing
    /// the ring.
    /// </summary>
    internal class GridLineBuilder
    {
        public GridLineBuilder(GeoPoint start, GeoPoint end, Length2 width)
        {
            var corridor = RouteBuilder3.BuildRoute(new GreatCircleArc(start.ToCoordinate3(), end.ToCoordinate3()), width, Phase3.Complete);
            var corners = corridor.Vertices.Select(vertex => new GeoPoint(vertex)).ToList();
            Lines = RouteBuilder3.Pairwise(corners).ToList();
            if (corners.Count > 2)
            {
                Lines.Add(Tuple.Create(corners.Last(), corners.First()));
            }
        }

        public List<Tuple<GeoPoint, GeoPoint>> Lines { get; }
    }
}
