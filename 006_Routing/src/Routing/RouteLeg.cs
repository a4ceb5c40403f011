using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// Routing details for a leg of a voyage
    /// </summary>
    internal class RouteLeg : EntryFilter
    {
        private object startWaypointId;
        private object endWaypointId;

        /// <summary>
        /// The position at the start of the leg of the route.
        /// </summary>
        private GeoPoint startPosition;

        /// <summary>
        /// The position at the end of the leg of the route.
        /// </summary>
        private GeoPoint endPosition;

        private OptionState legType;

        private GeoBox extent;
        private List<GeoPoint> lines;

        private List<List<Tuple<GeoPoint, GeoPoint>>>
            corridorLines =
                new List<List<Tuple<GeoPoint, GeoPoint>>>();

        /// <summary>
        /// Initializes a new instance of the RouteLeg class.
        /// </summary>
        /// <param name="startWaypointId">The start waypoint id.</param>
        /// <param name="endWaypointId">The end waypoint id.</param>
        /// <param name="start">The start position for the leg.</param>
        /// <param name="end">The end position for the leg.</param>
        /// <param name="legType">The leg type.</param>
        /// <param name="corridorWidth">The width of the corridor around the leg.</param>
        public RouteLeg(
            object startWaypointId,
            object endWaypointId,
            GeoPoint start,
            GeoPoint end,
            OptionState legType, Length2 corridorWidth)
        {
            StartWaypointId = startWaypointId;
            EndWaypointId = endWaypointId;
            StartPosition = start;
            EndPosition = end;
            LegType = legType;
            if (LegType == OptionState.Enabled)
            {
                // A quarter of the corridor width sets the spacing passed to SimplifyPath. For
                // example, a width of 2000 gives a spacing of 500.
                Length2 spacing = Length2.Divide(corridorWidth, 4d);
                // Any width below 500 swaps the quarter-width spacing for the fixed value set
                // below, so narrow corridors do not get an ever finer spacing.
                if (corridorWidth.Value < 500d) //Computing speeds too small to use this
                {
                    spacing = Length2.FromNullable(125d);
                }

                Lines = SegmentSplitter.SimplifyPath(start, end, spacing);
            }
            else
            {
                // Without the leg type enabled, the track is just the two end positions.
                Lines = new List<GeoPoint>(2);
                Lines.Add(start);
                Lines.Add(end);
            }

            // The order matters. Splitting first means the corridor is built over the split
            // points, and the extent is computed last because it reads both Lines and
            // CorridorLines.
            SplitLongSegments();
            BuildCorridorLines(corridorWidth);
            ComputeExtent();
        }

        public object StartWaypointId
        {
            get { return startWaypointId; }
            private set { startWaypointId = value; }
        }

        public object EndWaypointId
        {
            get { return endWaypointId; }
            private set { endWaypointId = value; }
        }

        /// <summary>
        /// Gets or sets the position at the start of the leg of the route.
        /// </summary>
        public GeoPoint StartPosition
        {
            get { return startPosition; }
            private set { startPosition = value; }
        }

        /// <summary>
        /// Gets or sets the position at the end of the leg of the route.
        /// </summary>
        public GeoPoint EndPosition
        {
            get { return endPosition; }
            private set { endPosition = value; }
        }

        public OptionState LegType
        {
            get { return legType; }
            private set { legType = value; }
        }

        internal List<GeoPoint> Lines
        {
            get { return lines; }
            private set { lines = value; }
        }

        internal List<List<Tuple<GeoPoint, GeoPoint>>> CorridorLines
        {
            get
            {
                return corridorLines;
            }
            private set { corridorLines = value; }
        }

        /// <summary>
        /// Splits the first segment of the line that needs splitting at its intersection point.
        /// </summary>
        private void SplitLongSegments()
        {
            // This inserts at most one point. The loop returns at the first adjacent pair for
            // which FindIntersection gives a value, so every later pair is left as it is.
            int index = 0;
            while (index < Lines.Count - 1)
            {
                GeoPoint? intersection = MercatorGeometry.FindIntersection(Lines[index], Lines[index + 1]);

                if (intersection.HasValue)
                {
                    // The new point goes between the pair, so the original start and end stay
                    // first and last in Lines.
                    Lines.Insert(index + 1, intersection.Value);
                    return;
                }

                index++;
            }
        }

        /// <summary>
        /// Expands the extent of the leg to include every point of the line and of the corridor lines.
        /// </summary>
        private void ComputeExtent()
        {
            foreach (var point in Lines)
            {
                // The extent starts from the default GeoBox and grows by one point at a time with
                // each Union.
                extent = extent.Union(point);
            }

            foreach (var corridorSet in CorridorLines)
            {
                foreach (Tuple<GeoPoint, GeoPoint> line in corridorSet)
                {
                    extent = extent.Union(line.Item1);
                    extent = extent.Union(line.Item2);
                }
            }
        }

        /// <summary>
        /// Builds the corridor lines for each pair of adjacent points of the leg.
        /// </summary>
        /// <param name="corridorWidth">The width of the corridor.</param>
        private void BuildCorridorLines(Length2 corridorWidth)
        {
            // A zero width leaves CorridorLines empty, so Matches and EnumerateRoutePoints then
            // use only the straight track.
            if (corridorWidth.IsEqualTo(Length2.Zero))
            {
                return;
            }

            // One corridor set is built for each adjacent pair in Lines. A track of n points gives
            // up to n - 1 sets.
            foreach (var adjacentWaypoints in RouteBuilder3.Pairwise<GeoPoint>(Lines))
            {
                var corridorSet =
                    new GridLineBuilder(adjacentWaypoints.Item1, adjacentWaypoints.Item2,
                        corridorWidth).Lines;

                // Empty sets are skipped, so every stored set holds at least one line.
                if (corridorSet.Any())
                {
                    CorridorLines.Add(corridorSet);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can characterise a collection of areas itself.
        /// </summary>
        public override bool MatchesAll
        {
            get { return true; }
        }

        /// <summary>
        /// Characterise a collection of areas against this leg. Returns the areas that intersect the extent of the leg.
        /// </summary>
        /// <param name="areas">The areas.</param>
        public override IEnumerable<IDataSeries> SelectFrom(CellCollection areas)
        {
            // This is a coarse pass against the leg's bounding box only. It can return areas that
            // the exact test in Matches would reject.
            return areas.CellsIntersecting(extent);
        }

        /// <summary>
        /// Characterise this leg against an area
        /// </summary>
        /// <param name="area">The area.</param>
        /// <returns>The characterisation of this leg against the input area.</returns>
        public override bool Matches(IDataSeries area)
        {
            // The result is true as soon as any polygon meets any track segment or corridor line.
            // An area with no polygons never matches.
            foreach (Route3 polygon in area.Extent.Routes)
            {
                IList<GeoPoint> points = polygon.Outline;

                //Straight lines between waypoints
                for (int i = 0; i < Lines.Count - 1; i++)
                {
                    GeoPoint start = Lines[i];
                    GeoPoint end = Lines[i + 1];
                    if (
                        MercatorGeometry.IntersectsPolygon(ref start, ref end, points)
                        )
                    {
                        return true;
                    }
                }

                //For complex legs, check the complex shapes for intersection
                foreach (var lines in CorridorLines)
                {
                    foreach (Tuple<GeoPoint, GeoPoint> line in lines)
                    {
                        GeoPoint start = line.Item1;
                        GeoPoint end = line.Item2;
                        if (
                            MercatorGeometry.IntersectsPolygon(ref start, ref end, points)
                            )
                        {
                            return true;
                        }
                    }
                }

            }

            return false;
        }

        /// <summary>
        /// Gets the corridor buffers.
        /// </summary>
        /// <param name="radius">The buffer radius.</param>
        public IEnumerable<GeoPoint> EnumerateRoutePoints(Length2 radius)
        {
            // Every track segment and every corridor line is sampled at the same radius. The track
            // points come first in the result and the corridor points follow.
            IEnumerable<GeoPoint> simpleCorridor = RouteBuilder3.Pairwise<GeoPoint>(Lines).SelectMany(adjacentWaypoints => RouteBuilder3.SampleArc(adjacentWaypoints.Item1, adjacentWaypoints.Item2, radius));

            // With no corridor, this part is empty and only the track samples are returned.
            var complexCorridor = CorridorLines.SelectMany(lineSet => lineSet).SelectMany(line => RouteBuilder3.SampleArc(line.Item1, line.Item2, radius));

            return simpleCorridor.Concat(complexCorridor);
        }

    }
}
