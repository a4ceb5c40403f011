/*
 * Clips a traced path of points against an integer rectangle and turns the clipped pieces into
 * closed rings, optionally recording the boundary segments it walks as polylines. ProcessPoint and
 * ClipSegment take points in order, compute Cohen–Sutherland style outcodes, and append entry,
 * exit and interior points to the last list in m_rings; StartNewGroup opens a new list after the
 * path leaves the bounds. Flush runs afterwards and builds an EdgeBuilder from the first and last
 * point of each long-enough list, ordered around the rectangle's sides. A PairEnumerator then
 * joins matching endpoints by walking the corners between them with WalkBoundary, emitting
 * finished rings into the RingSet2. When no endpoints are left, the depth counters set through the
 * Increment and Decrement methods decide whether the whole rectangle is emitted instead.
 */
using System;
using System.Collections.Generic;

namespace Routing
{
    /// <summary>
    /// Holds its state by value as a struct, but m_rings is a List, so copies of a RegionClipper
    /// share the same ring lists while the counters and last point are copied separately.
    /// </summary>
    internal struct RegionClipper
    {
        /// <summary>
        /// Lists of points gathered between boundary crossings. ProcessPoint and ClipSegment only
        /// append to the last list, and Flush reads the lists by index, so each list's index is the
        /// ContourIndex stored in EdgeBuilder edges.
        /// </summary>
        private List<List<FloatPoint>> m_rings;
        /// <summary>
        /// Changed only by the Increment and Decrement methods. Flush tests one bit of each counter
        /// (the bit comes from Constants) and adds the whole bounds only when both bits are set and
        /// no boundary edges exist.
        /// </summary>
        private int m_horizontalDepth;
        private int m_verticalDepth;
        private IntBounds m_bounds;
        private FloatVector m_direction;
        /// <summary>
        /// Outcode of m_lastPoint from GetOutCode, or the reset value that StartNewGroup assigns.
        /// ClipSegment ANDs it with the new point's code.
        /// </summary>
        private int m_lastCode;
        private FloatPoint m_lastPoint;

        /// <summary>
        /// Also records a starting point, so the first ClipSegment call has a previous point and
        /// outcode to clip against.
        /// </summary>
        internal RegionClipper(IntBounds bounds, FloatVector direction, FloatPoint start) : this(bounds, direction)
        {
            ProcessPoint(start);
        }

        /// <summary>
        /// Starts with one empty list so the first LastItem lookup on m_rings finds a list. The
        /// starting outcode and depth counters come from Constants.
        /// </summary>
        internal RegionClipper(IntBounds bounds, FloatVector direction)
        {
            m_bounds = bounds;
            m_direction = direction;
            m_horizontalDepth = Constants.GetInt(11712);
            m_verticalDepth = Constants.GetInt(11716);
            m_rings = new List<List<FloatPoint>>();
            m_rings.Add(new List<FloatPoint>());
            m_lastPoint = default(FloatPoint);
            m_lastCode = Constants.GetInt(11720);
        }

        /// <summary>
        /// Moves the trace to a new point without drawing a segment. StartNewGroup first closes off
        /// the current list, then the point and its outcode become the previous point for the next
        /// ClipSegment. A point with a zero outcode starts the new list unless GetSide puts it in
        /// the class tested below. A point outside the bounds is only remembered.
        /// </summary>
        internal void ProcessPoint(FloatPoint point)
        {
            StartNewGroup();
            m_lastPoint = point;
            m_lastCode = GetOutCode(m_lastPoint, m_bounds);
            if (m_lastCode == 0)
            {
                if ((int)GetSide(m_lastPoint, m_bounds) != Constants.GetInt(11228))
                {
                    ListExtensions.LastItem(m_rings).Add(m_lastPoint);
                }
            }
        }

        /// <summary>
        /// Ends the current list of points. A new list is appended only when the last one holds
        /// more than a Constants count of points, and the outcode is reset in either case.
        /// </summary>
        internal void StartNewGroup()
        {
            if (ListExtensions.LastItem(m_rings).Count > Constants.GetInt(11232))
            {
                m_rings.Add(new List<FloatPoint>());
            }
            m_lastCode = Constants.GetInt(11236);
        }

        /// <summary>
        /// Clips the segment from m_lastPoint to point and appends what survives to the last list.
        /// If both outcodes share a bit, nothing is added. Otherwise an entry point may be added
        /// when the previous point was outside, followed by either the new point itself (inside) or
        /// an exit point (outside), after which StartNewGroup starts a new list. A point equal to
        /// the list's last point is never appended twice.
        /// </summary>
        internal void ClipSegment(FloatPoint point)
        {
            int code = GetOutCode(point, m_bounds);
            if ((code & m_lastCode) == 0)
            {
                // The previous point was outside, so the segment enters the bounds. ClipToBounds
                // starts from m_lastPoint and moves it along the line toward point.
                if (m_lastCode != 0)
                {
                    var entry = ClipToBounds(point, m_lastPoint, m_lastCode, m_bounds);
                    // When both ends are outside, the line may miss the rectangle, and the clipped
                    // point then still lies outside. It is recorded only if it landed inside or
                    // the new point is inside.
                    if (code == 0 || GetOutCode(entry, m_bounds) == 0)
                    {
                        var ring = ListExtensions.LastItem(m_rings);
                        // Skips an entry point equal to the list's last point, such as one that
                        // coincides with the previous exit.
                        if (!ListExtensions.HasItems(ring) || ListExtensions.LastItem(ring) != entry)
                        {
                            ring.Add(entry);
                        }
                    }
                }
                if (code != 0)
                {
                    // The new point is outside, so the segment is clipped from m_lastPoint toward
                    // it to get the exit point. After the exit is stored, StartNewGroup ends the
                    // list because the trace leaves the bounds here.
                    var exit = ClipToBounds(m_lastPoint, point, code, m_bounds);
                    if (m_lastCode == 0 || GetOutCode(exit, m_bounds) == 0)
                    {
                        var ring = ListExtensions.LastItem(m_rings);
                        if (!ListExtensions.HasItems(ring) || ListExtensions.LastItem(ring) != exit)
                        {
                            ring.Add(exit);
                        }
                        StartNewGroup();
                    }
                }
                else
                {
                    // The new point has a zero outcode, so it continues the current list directly.
                    var ring = ListExtensions.LastItem(m_rings);
                    if (!ListExtensions.HasItems(ring) || ListExtensions.LastItem(ring) != point)
                    {
                        ring.Add(point);
                    }
                }
            }
            // Recorded even when the segment was rejected, so the next segment always clips from
            // the real previous point.
            m_lastPoint = point;
            m_lastCode = code;
        }

        /// <summary>
        /// The four depth methods only move the counters. Flush is the only reader.
        /// </summary>
        internal void IncrementHorizontalDepth()
        {
            m_horizontalDepth += Constants.GetInt(11240);
        }

        internal void DecrementHorizontalDepth()
        {
            m_horizontalDepth -= Constants.GetInt(11244);
        }

        internal void IncrementVerticalDepth()
        {
            m_verticalDepth += Constants.GetInt(11248);
        }

        internal void DecrementVerticalDepth()
        {
            m_verticalDepth -= Constants.GetInt(11252);
        }

        /// <summary>
        /// Turns the collected lists into rings. Lists whose ends lie on the boundary are joined by
        /// walking the rectangle's corners between their endpoints, in the order produced by
        /// EdgeBuilder and PairEnumerator. A list that closes on itself is added to rings and
        /// cleared, while a list joined to another absorbs the other's points. When lines is
        /// enabled, WalkBoundary also records every boundary stretch it walks.
        /// </summary>
        internal void Flush(ref RingSet2 rings, PolylineSet lines)
        {
            // Short path for one particular list count read from Constants. Either the indexed
            // list is added as a ring or, when that list is empty, the full rectangle may be
            // added.
            if (m_rings.Count == Constants.GetInt(11256))
            {
                if (m_rings[Constants.GetInt(11260)].Count == 0)
                {
                    // Both counters must have the tested bit set. If either bit is clear, nothing
                    // is added.
                    if ((m_horizontalDepth & Constants.GetInt(11264)) != 0 && (m_verticalDepth & Constants.GetInt(11268)) != 0)
                    {
                        rings.AddRing(m_bounds);
                        if (!lines.IsDisabled)
                        {
                            var corner = new FloatPoint(m_bounds.MinX, m_bounds.MinY);
                            var path = new List<FloatPoint>();
                            // Walks from the (MinX, MinY) corner back to the same corner so the
                            // outline segments land in lines. path only collects the corner points
                            // and is discarded afterwards.
                            WalkBoundary(ref path, ref lines, corner, corner, m_bounds, Constants.GetInt(11272) != 0);
                            return;
                        }
                    }
                }
                else
                {
                    rings.AddRing(m_rings[Constants.GetInt(11276)]);
                }
                return;
            }

            // Moves the last list's points into the first list at the Constants index and removes
            // the last list. This happens when the last list is empty, or when the first list's
            // first point or the last list's last point falls in the side class tested here. It
            // runs before EdgeBuilder, so the merged list contributes a single pair of endpoints.
            if (!ListExtensions.HasItems(ListExtensions.LastItem(m_rings))
                || (int)GetSide(ListExtensions.FirstItem(ListExtensions.FirstItem(m_rings)), m_bounds) == Constants.GetInt(11280)
                || (int)GetSide(ListExtensions.LastItem(ListExtensions.LastItem(m_rings)), m_bounds) == Constants.GetInt(11284))
            {
                m_rings[Constants.GetInt(11288)].InsertRange(Constants.GetInt(11292), ListExtensions.LastItem(m_rings));
                m_rings.RemoveAt(m_rings.Count - Constants.GetInt(11296));
            }

            // EdgeBuilder records each list's first and last point snapped onto the boundary and
            // ordered around it, then reorders or removes endpoints that coincide.
            var builder = new EdgeBuilder(m_bounds, m_direction, m_rings);
            if (builder.IsEmpty)
            {
                if ((m_horizontalDepth & Constants.GetInt(11300)) != 0 && (m_verticalDepth & Constants.GetInt(11304)) != 0)
                {
                    rings.AddRing(m_bounds);
                    if (!lines.IsDisabled)
                    {
                        var corner = new FloatPoint(m_bounds.MinX, m_bounds.MinY);
                        var path = new List<FloatPoint>();
                        WalkBoundary(ref path, ref lines, corner, corner, m_bounds, Constants.GetInt(11308) != 0);
                    }
                }
                return;
            }

            // Flush treats the current edge as the end of its list and the partner edge as the
            // start of the partner's list.
            var pairs = new EdgeBuilder.PairEnumerator(builder);
            while (pairs.Advance())
            {
                int contour = pairs.CurrentContour;
                int partner = pairs.PartnerContour;
                // Both ends belong to one list. Walking from its last point to its first closes
                // it, using the winding that ResolveTouchingEdges left in builder.Clockwise. The
                // ring is then added and the list cleared.
                if (contour == partner)
                {
                    var ring = m_rings[contour];
                    var last = ListExtensions.LastItem(ring);
                    var first = ring[Constants.GetInt(11312)];
                    WalkBoundary(ref ring, ref lines, last, first, m_bounds, builder.Clockwise);
                    rings.AddRing(ring);
                    ring.Clear();
                }
                else
                {
                    // Two different lists: the walk bridges the gap from this list's last point to
                    // the partner's first point. The partner's points are then appended and the
                    // partner is emptied, so this list runs through both.
                    var ring = m_rings[contour];
                    var next = m_rings[partner];
                    var last = ListExtensions.LastItem(ring);
                    var first = next[Constants.GetInt(11316)];
                    WalkBoundary(ref ring, ref lines, last, first, m_bounds, builder.Clockwise);
                    ring.AddRange(next);
                    next.Clear();
                }
                // Removes the matched pair from the edge list. For two lists, Consume also
                // relabels a leftover endpoint so later pairs refer to the merged list.
                pairs.Consume(Constants.GetInt(11320) != 0);
            }
        }

        /// <summary>
        /// Appends to ring the rectangle corners met when travelling along the boundary from 'from'
        /// to 'to'. When lines is enabled, it also adds each travelled segment, chaining from
        /// 'from' through every corner to 'to'. Each side has a fixed corner and a successor side
        /// read from Constants: Left adds (MinX,MinY), Right (MaxX,MinY), Top (MaxX,MaxY) and
        /// Bottom (MinX,MaxY).
        /// </summary>
        private void WalkBoundary(ref List<FloatPoint> ring, ref PolylineSet lines, FloatPoint from, FloatPoint to, IntBounds bounds, bool clockwise)
        {
            var side = GetSide(from, bounds);
            var endSide = GetSide(to, bounds);
            // Nothing is added or recorded when either endpoint is in the class tested here.
            if ((int)side == Constants.GetInt(11324) || (int)endSide == Constants.GetInt(11328))
            {
                return;
            }

            var current = from;
            // When both ends share a side, the walk either goes straight to 'to' or travels round
            // the rectangle. A coordinate test, whose direction depends on clockwise, decides. A
            // positive result adds that side's corner and moves to the next side, so the loop
            // below continues round.
            if (side == endSide)
            {
                switch (side)
                {
                    case Side.Left:
                        // Example on Left with clockwise false: from.Y 8 and to.Y 3 fail from.Y <
                        // to.Y, so no corner is added. Side still equals endSide, the loop below
                        // is skipped, and only the segment from 'from' to 'to' is recorded.
                        if (clockwise ? (!(from.Y <= to.Y) ? 1 : 0) == Constants.GetInt(11332) : from.Y < to.Y)
                        {
                            ring.Add(new FloatPoint(bounds.MinX, bounds.MinY));
                            if (!lines.IsDisabled)
                            {
                                var corner = ListExtensions.LastItem(ring);
                                lines.AddSegment(current, corner);
                                current = corner;
                            }
                            side = (Side)Constants.GetInt(11336);
                        }
                        break;
                    case Side.Right:
                        if (clockwise ? (!(from.X >= to.X) ? 1 : 0) == Constants.GetInt(11340) : from.X > to.X)
                        {
                            ring.Add(new FloatPoint(bounds.MaxX, bounds.MinY));
                            if (!lines.IsDisabled)
                            {
                                var corner = ListExtensions.LastItem(ring);
                                lines.AddSegment(current, corner);
                                current = corner;
                            }
                            side = (Side)Constants.GetInt(11344);
                        }
                        break;
                    case Side.Top:
                        if (clockwise ? (!(from.Y >= to.Y) ? 1 : 0) == Constants.GetInt(11348) : from.Y > to.Y)
                        {
                            ring.Add(new FloatPoint(bounds.MaxX, bounds.MaxY));
                            if (!lines.IsDisabled)
                            {
                                var corner = ListExtensions.LastItem(ring);
                                lines.AddSegment(current, corner);
                                current = corner;
                            }
                            side = (Side)Constants.GetInt(11352);
                        }
                        break;
                    case Side.Bottom:
                        if (clockwise ? (!(from.X <= to.X) ? 1 : 0) == Constants.GetInt(11356) : from.X < to.X)
                        {
                            ring.Add(new FloatPoint(bounds.MinX, bounds.MaxY));
                            if (!lines.IsDisabled)
                            {
                                var corner = ListExtensions.LastItem(ring);
                                lines.AddSegment(current, corner);
                                current = corner;
                            }
                            side = (Side)Constants.GetInt(11360);
                        }
                        break;
                    default:
                        throw new ArithmeticException(Messages.GetString(1886));
                }
            }

            // Adds one corner per side change until endSide is reached. The successor sides come
            // from Constants, so the loop ends only when they lead to endSide.
            while (side != endSide)
            {
                switch (side)
                {
                    case Side.Left:
                        ring.Add(new FloatPoint(bounds.MinX, bounds.MinY));
                        side = (Side)Constants.GetInt(11364);
                        break;
                    case Side.Right:
                        ring.Add(new FloatPoint(bounds.MaxX, bounds.MinY));
                        side = (Side)Constants.GetInt(11368);
                        break;
                    case Side.Top:
                        ring.Add(new FloatPoint(bounds.MaxX, bounds.MaxY));
                        side = (Side)Constants.GetInt(11372);
                        break;
                    case Side.Bottom:
                        ring.Add(new FloatPoint(bounds.MinX, bounds.MaxY));
                        side = (Side)Constants.GetInt(11376);
                        break;
                    default:
                        throw new ArithmeticException(Messages.GetString(1886));
                }
                // current tracks the last point written to lines, so the segments join end to end.
                if (!lines.IsDisabled)
                {
                    var corner = ListExtensions.LastItem(ring);
                    lines.AddSegment(current, corner);
                    current = corner;
                }
            }

            // Closes the chain with the final stretch from the last corner, or from 'from', to the
            // target point.
            if (!lines.IsDisabled)
            {
                lines.AddSegment(current, to);
            }
        }

        /// <summary>
        /// Moves 'to' along the line through 'from' onto the edges named by the bits of code: first
        /// a horizontal line (MinY or MaxY), then a vertical one (MinX or MaxX), interpolating in
        /// double. A difference equal to the Constants guard value skips that step. Example: from
        /// (2,2), to (6,-2) and y = MinY = 0 give dy = -4 and x = 2 + 4 * (0 - 2) / -4 = 4, so the
        /// result is (4,0).
        /// </summary>
        private FloatPoint ClipToBounds(FloatPoint from, FloatPoint to, int code, IntBounds bounds)
        {
            var result = to;
            if ((code & Constants.GetInt(11380)) != 0)
            {
                double dy = result.Y - from.Y;
                if (dy != Constants.GetDouble(11384))
                {
                    double y = (code & Constants.GetInt(11392)) != 0 ? bounds.MinY : bounds.MaxY;
                    double x = from.X + (result.X - from.X) * (y - from.Y) / dy;
                    result = new FloatPoint((float)x, (float)y);
                    // After the Y step the point may already lie within the X range. When the bit
                    // tested here is set, the code is recomputed from the new point, so the X step
                    // runs only if it is still flagged.
                    if ((code & Constants.GetInt(11396)) != 0)
                    {
                        code = GetOutCode(result, bounds);
                    }
                }
            }
            // The X step starts from the Y-clipped result, so a crossing near a corner is
            // corrected on both axes.
            if ((code & Constants.GetInt(11400)) != 0)
            {
                double dx = result.X - from.X;
                if (dx != Constants.GetDouble(11404))
                {
                    double x = (code & Constants.GetInt(11412)) != 0 ? bounds.MaxX : bounds.MinX;
                    double y = from.Y + (result.Y - from.Y) * (x - from.X) / dx;
                    result = new FloatPoint((float)x, (float)y);
                }
            }
            return result;
        }

        /// <summary>
        /// ORs a Constants flag into the code for each failed test: Y below MinY, Y above MaxY, X
        /// above MaxX and X below MinX. The tests are strict, so a point lying exactly on an edge
        /// sets no flag for that edge.
        /// </summary>
        private int GetOutCode(FloatPoint point, IntBounds bounds)
        {
            int code = Constants.GetInt(11416);
            if (point.Y < bounds.MinY)
            {
                code |= Constants.GetInt(11420);
            }
            if (point.Y > bounds.MaxY)
            {
                code |= Constants.GetInt(11424);
            }
            if (point.X > bounds.MaxX)
            {
                code |= Constants.GetInt(11428);
            }
            if (point.X < bounds.MinX)
            {
                code |= Constants.GetInt(11432);
            }
            return code;
        }

        /// <summary>
        /// Classifies a point by exact equality with the bounds, in a fixed order. The MinY row is
        /// checked first, with the (MaxX, MinY) corner given its own value. Then come the MinX
        /// column, the MaxY row and the MaxX column, with a fallback value for anything else.
        /// Because of this order, (MinX, MinY) is classed with the MinY row and (MinX, MaxY) with
        /// the MinX column.
        /// </summary>
        private static Side GetSide(FloatPoint point, IntBounds bounds)
        {
            if (point.Y == bounds.MinY)
            {
                if (point.X == bounds.MaxX)
                {
                    return (Side)Constants.GetInt(11436);
                }
                return (Side)Constants.GetInt(11440);
            }
            if (point.X == bounds.MinX)
            {
                return (Side)Constants.GetInt(11444);
            }
            if (point.Y == bounds.MaxY)
            {
                return (Side)Constants.GetInt(11448);
            }
            if (point.X == bounds.MaxX)
            {
                return (Side)Constants.GetInt(11452);
            }
            return (Side)Constants.GetInt(11456);
        }

        /// <summary>
        /// Projects a point that lies on no edge onto the rectangle along direction. If one
        /// direction component equals the Constants guard value, the point moves across the other
        /// axis to the nearer of the two edges, with ties going to MaxY or MaxX. Otherwise each
        /// edge's gap is multiplied by the other component and the smallest absolute value wins.
        /// Ties go to MinX, MaxX, MinY and MaxY in that order, and the other coordinate is shifted
        /// by gap times slope.
        /// </summary>
        private static FloatPoint SnapToBounds(FloatPoint point, IntBounds bounds, FloatVector direction)
        {
            float dx = direction.X;
            float dy = direction.Y;
            if (dx == Constants.GetFloat(11460))
            {
                float toMinY = bounds.MinY - point.Y;
                float toMaxY = bounds.MaxY - point.Y;
                if (Math.Abs(toMinY) < Math.Abs(toMaxY))
                {
                    return new FloatPoint(point.X, bounds.MinY);
                }
                return new FloatPoint(point.X, bounds.MaxY);
            }
            if (dy == Constants.GetFloat(11464))
            {
                float toMinX = bounds.MinX - point.X;
                float toMaxX = bounds.MaxX - point.X;
                if (Math.Abs(toMinX) < Math.Abs(toMaxX))
                {
                    return new FloatPoint(bounds.MinX, point.Y);
                }
                return new FloatPoint(bounds.MaxX, point.Y);
            }

            // Example when this branch is reached with bounds 0..10, point (2,3) and direction
            // (1,1): the four values are -2, 8, -3 and 7, giving absolutes 2, 8, 3 and 7. MinX
            // wins, and the result is (0, 3 + (-2)/1) = (0,1).
            float minXDistance = (bounds.MinX - point.X) * dy;
            float maxXDistance = (bounds.MaxX - point.X) * dy;
            float minYDistance = (bounds.MinY - point.Y) * dx;
            float maxYDistance = (bounds.MaxY - point.Y) * dx;
            var distances = new float[Constants.GetInt(11468)];
            distances[Constants.GetInt(11472)] = Math.Abs(minXDistance);
            distances[Constants.GetInt(11476)] = Math.Abs(maxXDistance);
            distances[Constants.GetInt(11480)] = Math.Abs(minYDistance);
            distances[Constants.GetInt(11484)] = Math.Abs(maxYDistance);
            float nearest = MathExtensions.MinOf(distances);
            if (nearest == Math.Abs(minXDistance))
            {
                return new FloatPoint(bounds.MinX, point.Y + minXDistance / dx);
            }
            if (nearest == Math.Abs(maxXDistance))
            {
                return new FloatPoint(bounds.MaxX, point.Y + maxXDistance / dx);
            }
            if (nearest == Math.Abs(minYDistance))
            {
                return new FloatPoint(point.X + minYDistance / dy, bounds.MinY);
            }
            if (nearest == Math.Abs(maxYDistance))
            {
                return new FloatPoint(point.X + maxYDistance / dy, bounds.MaxY);
            }
            return point;
        }

        /// <summary>
        /// Settles edges that meet at the same boundary point. It visits edges from the end toward
        /// the front, skipping removed ones, and pairs each with the previous active edge, wrapping
        /// round. When the pair coincides, TryCompareContours decides which contour runs outward.
        /// On success the two entries may be swapped and clockwise changed. On failure the edges
        /// are marked removed.
        /// </summary>
        private static void ResolveTouchingEdges(ref List<EdgeBuilder.Edge> edges, ref bool clockwise, List<List<FloatPoint>> contours)
        {
            bool hasRemoved = Constants.GetInt(11488) != 0;
            for (int index = edges.Count - Constants.GetInt(11492); index >= Constants.GetInt(11516); index -= Constants.GetInt(11512))
            {
                if (edges[index].Removed)
                {
                    continue;
                }

                int previous = PreviousActiveIndex(edges, index);
                // If the index edge is Reversed, it becomes 'second' and its predecessor 'first';
                // otherwise the roles are reversed. The test below needs first non-Reversed and
                // second Reversed.
                var first = edges[edges[index].Reversed ? previous : index];
                var second = edges[edges[index].Reversed ? index : previous];
                if (first.Point == second.Point && !first.Reversed && second.Reversed)
                {
                    // Three cases follow: both ends of one list; the first point of one list equal
                    // to the last point of the other; and any other pair of lists. They differ
                    // only in what happens when the comparison fails.
                    if (first.ContourIndex == second.ContourIndex)
                    {
                        bool outward;
                        // On success, outward says which way the contours leave the shared point.
                        // A false value sets clockwise to the Constants value.
                        if (TryCompareContours(out outward, first, second, contours))
                        {
                            if (!outward)
                            {
                                clockwise = Constants.GetInt(11496) != 0;
                            }
                            // A swap reorders the two entries in the list, which changes which
                            // edges PairEnumerator later finds next to each other.
                            if (outward != second.Reversed)
                            {
                                var temp = edges[index];
                                edges[index] = edges[previous];
                                edges[previous] = temp;
                            }
                        }
                        else
                        {
                            // Edge is a struct, so MarkRemoved returns a changed copy that must be
                            // stored back into the list.
                            edges[index] = MarkRemoved(edges[index]);
                            edges[previous] = MarkRemoved(edges[previous]);
                        }
                    }
                    else if (ListExtensions.FirstItem(contours[first.ContourIndex]) == ListExtensions.LastItem(contours[second.ContourIndex]))
                    {
                        bool outward;
                        if (TryCompareContours(out outward, first, second, contours))
                        {
                            if (!outward)
                            {
                                clockwise = Constants.GetInt(11500) != 0;
                            }
                            if (outward != second.Reversed)
                            {
                                var temp = edges[index];
                                edges[index] = edges[previous];
                                edges[previous] = temp;
                            }
                        }
                        else
                        {
                            // For two lists that already join at this point, all four endpoint
                            // edges of both lists are marked. hasRemoved then triggers the purge
                            // after the loop.
                            int partner = FindPartnerIndex(edges, index);
                            int previousPartner = FindPartnerIndex(edges, previous);
                            edges[index] = MarkRemoved(edges[index]);
                            edges[previous] = MarkRemoved(edges[previous]);
                            edges[partner] = MarkRemoved(edges[partner]);
                            edges[previousPartner] = MarkRemoved(edges[previousPartner]);
                            hasRemoved = Constants.GetInt(11504) != 0;
                        }
                    }
                    else
                    {
                        bool outward;
                        if (TryCompareContours(out outward, first, second, contours))
                        {
                            if (!outward)
                            {
                                clockwise = Constants.GetInt(11508) != 0;
                            }
                            if (outward != second.Reversed)
                            {
                                var temp = edges[index];
                                edges[index] = edges[previous];
                                edges[previous] = temp;
                            }
                        }
                    }
                }
            }

            // Deletion waits until after the loop, so the indexes used during the scan stay valid.
            if (hasRemoved)
            {
                edges.RemoveAll(e => e.IsRemoved);
            }
        }

        /// <summary>
        /// Decides which way two contours leave a shared boundary point. It walks the first contour
        /// backward from near its end and the second forward from its start, skipping points they
        /// share and collinear points inside the current span. At the first real divergence, it
        /// sets result from Orientation turns around pivot, and previousPivot when the pivot has
        /// moved. If a walk runs out of points first, it returns early with result still at its
        /// initial value.
        /// </summary>
        private static bool TryCompareContours(out bool result, EdgeBuilder.Edge first, EdgeBuilder.Edge second, List<List<FloatPoint>> contours)
        {
            result = Constants.GetInt(11520) != 0;
            var firstContour = contours[first.ContourIndex];
            var secondContour = contours[second.ContourIndex];
            int firstCount = firstContour.Count;
            int secondCount = secondContour.Count;
            // For one contour both walks read the same list, so both bounds come from its count.
            // For two contours, the backward walk stops at a Constants lower bound and the forward
            // walk at the second contour's count.
            bool sameContour = first.ContourIndex == second.ContourIndex;
            int lowerBound = sameContour ? firstCount / Constants.GetInt(11528) : Constants.GetInt(11524);
            int upperBound = sameContour ? firstCount / Constants.GetInt(11532) + Constants.GetInt(11536) : secondCount;
            var pivot = secondContour[Constants.GetInt(11540)];
            var previousPivot = pivot;
            // The backward walk starts a Constants offset before the end of the first contour.
            // pivot and previousPivot start at a point of the second contour.
            int firstIndex = firstCount - Constants.GetInt(11544) - Constants.GetInt(11548);
            int secondIndex = Constants.GetInt(11552);
            var firstPoint = firstContour[firstIndex];
            var secondPoint = secondContour[secondIndex];
            int turn;
            while (true)
            {
                // On a shared point both walks step, and pivot advances with the forward walk.
                // Once the backward walk is exhausted, only the forward walk moves.
                if (firstPoint == secondPoint)
                {
                    if ((firstIndex -= Constants.GetInt(11556)) >= lowerBound)
                    {
                        firstPoint = firstContour[firstIndex];
                        if ((secondIndex += Constants.GetInt(11560)) >= upperBound)
                        {
                            continue;
                        }
                        previousPivot = pivot;
                        pivot = secondPoint;
                        secondPoint = secondContour[secondIndex];
                        continue;
                    }
                    if ((secondIndex += Constants.GetInt(11564)) < upperBound)
                    {
                        secondPoint = secondContour[secondIndex];
                        continue;
                    }
                    return Constants.GetInt(11568) != 0;
                }

                // turn gives the side of firstPoint relative to the line from pivot to
                // secondPoint. A collinear firstPoint that IsBetween accepts is skipped on the
                // backward walk.
                turn = Orientation(pivot, secondPoint, firstPoint);
                if (turn == 0 && IsBetween(pivot, secondPoint, firstPoint))
                {
                    if ((firstIndex -= Constants.GetInt(11572)) >= lowerBound)
                    {
                        firstPoint = firstContour[firstIndex];
                        continue;
                    }
                    return Constants.GetInt(11576) != 0;
                }
                // A collinear secondPoint inside the span from pivot to firstPoint is skipped on
                // the forward walk. Anything else counts as a divergence and leaves the loop.
                if (turn != 0 || !IsBetween(pivot, firstPoint, secondPoint))
                {
                    break;
                }
                if ((secondIndex += Constants.GetInt(11580)) >= upperBound)
                {
                    return Constants.GetInt(11584) != 0;
                }
                secondPoint = secondContour[secondIndex];
            }

            // With no earlier pivot, the turn alone decides. Otherwise the turn of previousPivot,
            // pivot and secondPoint chooses between two rules that also use the turn of
            // firstPoint.
            if (previousPivot == pivot)
            {
                result = turn > Constants.GetInt(11588);
            }
            else if (Orientation(previousPivot, pivot, secondPoint) > Constants.GetInt(11592))
            {
                result = (turn <= Constants.GetInt(11596) ? Constants.GetInt(11604) : (Orientation(previousPivot, pivot, firstPoint) > Constants.GetInt(11600) ? 1 : 0)) != 0;
            }
            else
            {
                result = (turn > Constants.GetInt(11608) ? Constants.GetInt(11616) : (Orientation(previousPivot, pivot, firstPoint) > Constants.GetInt(11612) ? 1 : 0)) != 0;
            }
            return Constants.GetInt(11620) != 0;
        }

        /// <summary>
        /// Returns the nearest earlier index whose edge is not removed, adding Count to wrap past
        /// the start. The loop stops once its counter reaches Count, returning the last index
        /// visited. With a step of one, index 0 in a list of four wraps to 3.
        /// </summary>
        private static int PreviousActiveIndex(List<EdgeBuilder.Edge> edges, int index)
        {
            int result = index;
            for (int step = Constants.GetInt(11624); step < edges.Count; step += Constants.GetInt(11636))
            {
                result -= Constants.GetInt(11628);
                if (result < Constants.GetInt(11632))
                {
                    result += edges.Count;
                }
                if (!edges[result].Removed)
                {
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Linear search for the first edge in list order with the same ContourIndex and the
        /// Reversed value derived from this edge's flag. Returns the Constants sentinel when
        /// nothing matches.
        /// </summary>
        private static int FindPartnerIndex(List<EdgeBuilder.Edge> edges, int index)
        {
            int contour = edges[index].ContourIndex;
            bool reversed = (edges[index].Reversed ? 1 : 0) == Constants.GetInt(11640);
            int position = Constants.GetInt(11644);
            foreach (var edge in edges)
            {
                if (edge.ContourIndex == contour && edge.Reversed == reversed)
                {
                    return position;
                }
                position += Constants.GetInt(11648);
            }
            return Constants.GetInt(11652);
        }

        /// <summary>
        /// Cross product of (a - c) and (b - c), compared with two Constants thresholds to give one
        /// of three Constants results. Example: a (1,0), b (0,1), c (0,0) give 1*1 - 0*0 = 1.
        /// </summary>
        private static int Orientation(FloatPoint a, FloatPoint b, FloatPoint c)
        {
            double ax = (double)a.X - c.X;
            double ay = a.Y - c.Y;
            double bx = (double)b.X - c.X;
            double by = b.Y - c.Y;
            double cross = ax * by - bx * ay;
            if (cross > Constants.GetDouble(11656))
            {
                return Constants.GetInt(11664);
            }
            if (cross < Constants.GetDouble(11668))
            {
                return Constants.GetInt(11676);
            }
            return Constants.GetInt(11680);
        }

        /// <summary>
        /// Range test along one axis. If a and b share a Y, c.X is compared with a.X and b.X;
        /// otherwise c.Y is compared with a.Y and b.Y. The first branch of each covers c lying
        /// between a and b in ascending order, and the others cover the descending order.
        /// </summary>
        private static bool IsBetween(FloatPoint a, FloatPoint b, FloatPoint c)
        {
            if (a.Y == b.Y)
            {
                if (a.X <= c.X && c.X <= b.X)
                {
                    return Constants.GetInt(11692) != 0;
                }
                if (a.X >= c.X)
                {
                    return (!(c.X >= b.X) ? 1 : 0) == Constants.GetInt(11684);
                }
                return Constants.GetInt(11688) != 0;
            }
            if (a.Y <= c.Y && c.Y <= b.Y)
            {
                return Constants.GetInt(11704) != 0;
            }
            if (a.Y >= c.Y)
            {
                return (!(c.Y >= b.Y) ? 1 : 0) == Constants.GetInt(11696);
            }
            return Constants.GetInt(11700) != 0;
        }

        /// <summary>
        /// Edge is a value type, so this sets Removed on the copy passed in and returns that copy.
        /// Callers store it back into the list.
        /// </summary>
        private static EdgeBuilder.Edge MarkRemoved(EdgeBuilder.Edge edge)
        {
            edge.Removed = Constants.GetInt(11708) != 0;
            return edge;
        }

        /// <summary>
        /// Collects the endpoints of the lists as Edge records and keeps four side lists in sorted
        /// order. Any endpoint not on an edge is first snapped onto the boundary along m_direction.
        /// The side lists are concatenated into m_edges in the order Right, Top, Bottom, Left, and
        /// ResolveTouchingEdges then settles coinciding endpoints and the winding flag.
        /// </summary>
        private struct EdgeBuilder
        {
            private FloatVector m_direction;
            private bool m_clockwise;
            private List<Edge> m_rightEdges;
            private List<Edge> m_topEdges;
            private List<Edge> m_bottomEdges;
            private List<Edge> m_leftEdges;
            private IntBounds m_bounds;
            private List<Edge> m_edges;

            public EdgeBuilder(IntBounds bounds, FloatVector direction, List<List<FloatPoint>> contours)
            {
                m_rightEdges = new List<Edge>();
                m_topEdges = new List<Edge>();
                m_bottomEdges = new List<Edge>();
                m_leftEdges = new List<Edge>();
                m_edges = new List<Edge>();
                m_bounds = bounds;
                m_direction = direction;
                m_clockwise = Constants.GetInt(12684) != 0;

                // contourIndex advances for every list, including skipped short ones, so it always
                // equals the list's position in contours.
                int contourIndex = Constants.GetInt(12688);
                foreach (var contour in contours)
                {
                    // Lists below the Constants minimum size contribute no edges, so Flush's
                    // pairing loop never reaches them.
                    if (contour.Count >= Constants.GetInt(12692))
                    {
                        AddEdge(contourIndex, ListExtensions.FirstItem(contour), Constants.GetInt(12696) != 0);
                        AddEdge(contourIndex, ListExtensions.LastItem(contour), Constants.GetInt(12700) != 0);
                    }
                    contourIndex += Constants.GetInt(12704);
                }

                m_edges.AddRange(m_rightEdges);
                m_edges.AddRange(m_topEdges);
                m_edges.AddRange(m_bottomEdges);
                m_edges.AddRange(m_leftEdges);
                // The edge list and the winding flag are passed by ref, so removals, swaps and a
                // changed winding land in this builder.
                RegionClipper.ResolveTouchingEdges(ref m_edges, ref m_clockwise, contours);
            }

            /// <summary>
            /// Compares HasItems on m_edges with a Constants value. Flush uses the result to choose
            /// the fill-or-nothing path.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return (ListExtensions.HasItems(m_edges) ? 1 : 0) == Constants.GetInt(12640);
                }
            }

            public bool Clockwise
            {
                get
                {
                    return m_clockwise;
                }
            }

            /// <summary>
            /// Creates the Edge for one endpoint and classifies it with GetSide. If the point falls
            /// in the class tested here, it is snapped with SnapToBounds and classified again. The
            /// edge is inserted before the first existing edge that the comparison accepts, or
            /// appended when IndexWhere returns the sentinel, keeping each side list ordered along
            /// its edge.
            /// </summary>
            private void AddEdge(int contourIndex, FloatPoint point, bool forward)
            {
                var edge = new Edge();
                edge.Point = point;
                edge.ContourIndex = contourIndex;
                edge.Reversed = forward;
                edge.Removed = Constants.GetInt(12644) != 0;

                var side = RegionClipper.GetSide(edge.Point, m_bounds);
                if ((int)side == Constants.GetInt(12648))
                {
                    edge.Point = RegionClipper.SnapToBounds(edge.Point, m_bounds, m_direction);
                    side = RegionClipper.GetSide(edge.Point, m_bounds);
                }

                switch (side)
                {
                    case Side.Right:
                        {
                            // Each side uses its own ascending flag from Constants. Right and
                            // Bottom compare X, while Top and Left compare Y.
                            int position = ListExtensions.IndexWhere(m_rightEdges, e => CompareX(Constants.GetInt(12876) != 0, forward, edge.Point, e));
                            if (position == Constants.GetInt(12652))
                            {
                                m_rightEdges.Add(edge);
                                return;
                            }
                            m_rightEdges.Insert(position, edge);
                            return;
                        }
                    case Side.Top:
                        {
                            int position = ListExtensions.IndexWhere(m_topEdges, e => CompareY(Constants.GetInt(12880) != 0, forward, edge.Point, e));
                            if (position == Constants.GetInt(12656))
                            {
                                m_topEdges.Add(edge);
                                return;
                            }
                            m_topEdges.Insert(position, edge);
                            return;
                        }
                    case Side.Bottom:
                        {
                            int position = ListExtensions.IndexWhere(m_bottomEdges, e => CompareX(Constants.GetInt(12884) != 0, forward, edge.Point, e));
                            if (position == Constants.GetInt(12660))
                            {
                                m_bottomEdges.Add(edge);
                                return;
                            }
                            m_bottomEdges.Insert(position, edge);
                            return;
                        }
                    case Side.Left:
                        {
                            int position = ListExtensions.IndexWhere(m_leftEdges, e => CompareY(Constants.GetInt(12888) != 0, forward, edge.Point, e));
                            if (position == Constants.GetInt(12664))
                            {
                                m_leftEdges.Add(edge);
                                return;
                            }
                            m_leftEdges.Insert(position, edge);
                            return;
                        }
                    // Any other side value throws, including a point that SnapToBounds returned
                    // unchanged.
                    default:
                        throw new ArithmeticException(Messages.GetString(1886));
                }
            }

            /// <summary>
            /// Insertion test along X. With forward set the comparison is strict, so a point equal
            /// to an existing one is not placed before it. Without forward, a negated non-strict
            /// test compared with a Constants value is used, so equal coordinates can order
            /// differently for the two kinds of endpoint.
            /// </summary>
            private static bool CompareX(bool ascending, bool forward, FloatPoint point, Edge edge)
            {
                if (ascending)
                {
                    if (forward)
                    {
                        return point.X < edge.Point.X;
                    }
                    return (!(point.X <= edge.Point.X) ? 1 : 0) == Constants.GetInt(12668);
                }
                if (forward)
                {
                    return point.X > edge.Point.X;
                }
                return (!(point.X >= edge.Point.X) ? 1 : 0) == Constants.GetInt(12672);
            }

            /// <summary>
            /// Same rule as CompareX, applied to Y.
            /// </summary>
            private static bool CompareY(bool ascending, bool forward, FloatPoint point, Edge edge)
            {
                if (ascending)
                {
                    if (forward)
                    {
                        return point.Y < edge.Point.Y;
                    }
                    return (!(point.Y <= edge.Point.Y) ? 1 : 0) == Constants.GetInt(12676);
                }
                if (forward)
                {
                    return point.Y > edge.Point.Y;
                }
                return (!(point.Y >= edge.Point.Y) ? 1 : 0) == Constants.GetInt(12680);
            }

            /// <summary>
            /// One list endpoint on the boundary. It is a struct held in a List&lt;Edge&gt;, so
            /// changing a field needs the copy-modify-store pattern used by MarkRemoved and
            /// Consume.
            /// </summary>
            internal struct Edge
            {
                public FloatPoint Point;
                /// <summary>
                /// Index of the owning list in the contours passed to EdgeBuilder. Consume rewrites
                /// it when two lists merge.
                /// </summary>
                public int ContourIndex;
                /// <summary>
                /// Set from AddEdge's forward argument. PairEnumerator pairs a non-Reversed edge
                /// with a neighbouring Reversed one.
                /// </summary>
                public bool Reversed;
                public bool Removed;

                public bool IsRemoved
                {
                    get
                    {
                        return Removed;
                    }
                }
            }

            /// <summary>
            /// Walks m_edges, the same List object the builder holds, looking for a non-Reversed
            /// edge whose following neighbour is Reversed, or from a later pass its preceding one,
            /// wrapping at both ends. Consume deletes each matched pair, so the list shrinks while
            /// Flush works. The enumerator sweeps repeatedly, raising m_pass after a sweep in which
            /// the count did not change, and stops once m_pass passes its limit.
            /// </summary>
            internal struct PairEnumerator
            {
                private int m_pass;
                private int m_index;
                private int m_pairIndex;
                private List<Edge> m_edges;
                /// <summary>
                /// Edge count at the start of the current sweep. An unchanged count after a full
                /// sweep means no pair was consumed.
                /// </summary>
                private int m_lastCount;

                /// <summary>
                /// Advance increments before reading, so the first edge examined is the one after
                /// the Constants starting index.
                /// </summary>
                internal PairEnumerator(EdgeBuilder builder)
                {
                    m_pass = Constants.GetInt(12864);
                    m_index = Constants.GetInt(12868);
                    m_pairIndex = Constants.GetInt(12872);
                    m_edges = builder.m_edges;
                    m_lastCount = m_edges.Count;
                }

                internal bool Advance()
                {
                    int count = m_edges.Count;
                    while (true)
                    {
                        // Stepping past the end starts a new sweep. An empty list ends
                        // enumeration, and an unchanged count raises m_pass or ends enumeration
                        // once m_pass exceeds its limit. The index and pair index are then reset.
                        m_index += Constants.GetInt(12772);
                        if (m_index >= count)
                        {
                            if (count == 0)
                            {
                                return Constants.GetInt(12776) != 0;
                            }
                            if (m_lastCount == count)
                            {
                                if (m_pass > Constants.GetInt(12780))
                                {
                                    return Constants.GetInt(12784) != 0;
                                }
                                m_pass += Constants.GetInt(12788);
                            }
                            m_lastCount = count;
                            m_index = Constants.GetInt(12792);
                            m_pairIndex = Constants.GetInt(12796);
                        }
                        else if (!m_edges[m_index].Reversed)
                        {
                            // The following neighbour, wrapping from the last edge to the
                            // Constants index.
                            m_pairIndex = m_index == count - Constants.GetInt(12800) ? Constants.GetInt(12808) : m_index + Constants.GetInt(12804);
                            if (m_edges[m_pairIndex].Reversed)
                            {
                                return Constants.GetInt(12812) != 0;
                            }
                            // From the threshold pass on, the preceding neighbour is also tried,
                            // wrapping from index 0 to the end. A match leaves the loop through
                            // break and returns through the final statement.
                            if (m_pass >= Constants.GetInt(12816))
                            {
                                m_pairIndex = m_index == 0 ? count - Constants.GetInt(12824) : m_index - Constants.GetInt(12820);
                                if (m_edges[m_pairIndex].Reversed)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    return Constants.GetInt(12828) != 0;
                }

                public int CurrentContour
                {
                    get
                    {
                        return m_edges[m_index].ContourIndex;
                    }
                }

                public int PartnerContour
                {
                    get
                    {
                        return m_edges[m_pairIndex].ContourIndex;
                    }
                }

                /// <summary>
                /// Removes the current pair. When the pair spans two lists, it first finds the
                /// Reversed edge of the current list and the non-Reversed edge of the partner list.
                /// Depending on keepCurrent, one of them is relabelled with the other list's index,
                /// so the leftover edges name a single list.
                /// </summary>
                internal void Consume(bool keepCurrent)
                {
                    int partnerContour = m_edges[m_pairIndex].ContourIndex;
                    if (partnerContour != m_edges[m_index].ContourIndex)
                    {
                        int currentMatch = Constants.GetInt(12832);
                        int partnerMatch = Constants.GetInt(12836);
                        // The scan stops as soon as both matches have been found.
                        for (int position = Constants.GetInt(12840); position < m_edges.Count; position += Constants.GetInt(12852))
                        {
                            if (m_edges[position].Reversed)
                            {
                                if (m_edges[position].ContourIndex != m_edges[m_index].ContourIndex)
                                {
                                    continue;
                                }
                                currentMatch = position;
                                if (partnerMatch == Constants.GetInt(12844))
                                {
                                    continue;
                                }
                                break;
                            }
                            if (m_edges[position].ContourIndex == m_edges[m_pairIndex].ContourIndex)
                            {
                                partnerMatch = position;
                                if (currentMatch != Constants.GetInt(12848))
                                {
                                    break;
                                }
                            }
                        }

                        if (keepCurrent)
                        {
                            if (partnerMatch >= Constants.GetInt(12856) && partnerMatch < m_edges.Count)
                            {
                                var edge = m_edges[partnerMatch];
                                edge.ContourIndex = m_edges[m_index].ContourIndex;
                                m_edges[partnerMatch] = edge;
                            }
                        }
                        else if (currentMatch >= Constants.GetInt(12860) && currentMatch < m_edges.Count)
                        {
                            var edge = m_edges[currentMatch];
                            edge.ContourIndex = m_edges[m_pairIndex].ContourIndex;
                            m_edges[currentMatch] = edge;
                        }
                    }

                    // Removing the higher index first keeps the lower index pointing at the
                    // intended edge.
                    int low = Math.Min(m_index, m_pairIndex);
                    int high = Math.Max(m_index, m_pairIndex);
                    m_edges.RemoveAt(high);
                    m_edges.RemoveAt(low);
                }
            }
        }

        /// <summary>
        /// The numeric values matter: GetSide, WalkBoundary and AddEdge build Side values by
        /// casting Constants integers, and several checks compare (int)Side with Constants values.
        /// </summary>
        private enum Side
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3,
            Inside = 4,
        }
    }
}
