/*
 * Clips a path against an axis-aligned integer rectangle and rebuilds the kept pieces into rings
 * that follow the rectangle's border. The caller gives the first point through a constructor or
 * AddPoint and feeds each later point to TrackPoint. TrackPoint uses Cohen–Sutherland style
 * outcodes to keep inside points plus the points where the path enters and leaves, and each exit
 * closes the current group. Finish then either emits the whole rectangle, when no chain is left to
 * join and both crossing counters are odd, or builds an EdgeSweep. EdgeSweep orders every chain's
 * two endpoints around the border, and EdgeCursor pairs each end with a neighbouring start so
 * WalkBoundary can insert corner points between them, joining chains or closing rings. Border
 * stretches walked this way are also sent to the polyline when it is not empty.
 */
namespace Routing
{
    using System;
    using System.Collections.Generic;

    internal struct PolylineClipper
    {
        /// <summary>
        /// Chains of kept points, with the last list being the one filled. A chain's index in this
        /// list is the chainId that EdgeSweep uses, so Finish clears merged chains instead of
        /// removing them.
        /// </summary>
        private List<List<Vector2>> groups;
        /// <summary>
        /// Finish reads only the parity of this counter and verticalCrossings; the whole rectangle
        /// is emitted when both are odd and no chain is left to join.
        /// </summary>
        private int horizontalCrossings;
        private int verticalCrossings;
        /// <summary>
        /// Clip rectangle; ComputeOutCode and GetPosition treat top as the smaller Y and left as
        /// the smaller X.
        /// </summary>
        private IntRect2 rect;
        /// <summary>
        /// Direction that EdgeSweep hands to ProjectToBoundary when a chain endpoint is not on a
        /// border line.
        /// </summary>
        private ScaledOffset offset;
        /// <summary>
        /// Outcode of lastPoint: 1 above top, 2 below bottom, 4 right of right, 8 left of left, and
        /// 0 inside or on the border.
        /// </summary>
        private int lastCode;
        /// <summary>
        /// Previous path point, kept even when it is outside, so the next segment can be clipped
        /// from it.
        /// </summary>
        private Vector2 lastPoint;
        /// <summary>
        /// Chains to the two-argument constructor, then records start as the first point of the
        /// path.
        /// </summary>
        internal PolylineClipper(IntRect2 rect, ScaledOffset offset, Vector2 start) : this(rect, offset)
        {
            this.AddPoint(start);
        }

        /// <summary>
        /// A struct constructor must assign every field. One empty group is created so that
        /// ListExtensions2.Last(groups) always has a list to append to.
        /// </summary>
        internal PolylineClipper(IntRect2 rect, ScaledOffset offset)
        {
            this.rect = rect;
            this.offset = offset;
            this.horizontalCrossings = 0;
            this.verticalCrossings = 0;
            this.groups = new List<List<Vector2>>();
            this.groups.Add(new List<Vector2>());
            this.lastPoint = default(Vector2);
            this.lastCode = 0;
        }

        /// <summary>
        /// Begins a new piece at point without linking it to the previous point. A point strictly
        /// inside the rectangle is only remembered as lastPoint; it is stored in the group only
        /// when it lies exactly on a border line.
        /// </summary>
        internal void AddPoint(Vector2 point)
        {
            // Opens a fresh group only if the current one has points; the lastCode cleared there
            // is overwritten on the next line.
            this.StartNewGroup();
            this.lastPoint = point;
            this.lastCode = this.ComputeOutCode(this.lastPoint, this.rect);
            if (this.lastCode == 0)
            {
                // Inside by outcode but exactly on a border line, for example (0, 5) for a
                // rectangle whose left is 0.
                if (GetPosition(this.lastPoint, this.rect) !=
                    PointPosition.Inside)
                {
                    ListExtensions2.Last(this.groups).Add(this.lastPoint);
                }
            }
        }

        /// <summary>
        /// Closes the current group so that later points form a separate chain; an empty current
        /// group is reused instead. After a direct call, the next TrackPoint treats lastPoint as
        /// inside, so no entry point is computed for that segment.
        /// </summary>
        internal void StartNewGroup()
        {
            if (ListExtensions2.Last(this.groups).Count > 0)
            {
                this.groups.Add(new List<Vector2>());
            }
            this.lastCode = 0;
        }

        /// <summary>
        /// Clips the segment from lastPoint to point. Example with a rectangle spanning 0..10 on
        /// both axes, lastPoint (5, 5) and point (5, -5): code is 1, so no entry is computed, and
        /// Intersect gives the exit (5, 0), which is appended before a new group begins. A later
        /// point back inside first gets its entry point on the top line.
        /// </summary>
        internal void TrackPoint(Vector2 point)
        {
            int code = this.ComputeOutCode(point, this.rect);
            // A shared bit means both ends lie beyond the same side, so the segment cannot touch
            // the rectangle and nothing is added; lastPoint and lastCode are still updated below.
            if ((code & this.lastCode) == 0)
            {
                if (this.lastCode != 0)
                {
                    // The previous point was outside: clip it toward point to find where the
                    // segment enters.
                    Vector2 entry = this.Intersect(point, this.lastPoint, this.lastCode, this.rect);
                    // When both ends are outside, the clipped point can still lie beyond another
                    // side (the segment passes a corner outside), so it is kept only when it is
                    // itself inside.
                    if ((code == 0) || (this.ComputeOutCode(entry, this.rect) == 0))
                    {
                        List<Vector2> group = ListExtensions2.Last(this.groups);
                        // Skips a point equal to the group's last one, so runs along the border do
                        // not repeat vertices.
                        if (!ListExtensions2.Any(group) || Vector2.IsNotEqual(ListExtensions2.Last(group), entry))
                        {
                            group.Add(entry);
                        }
                    }
                }
                if (code != 0)
                {
                    // Clip point toward lastPoint to find where the segment leaves; the same
                    // inside test as for the entry decides whether it is kept.
                    Vector2 exit = this.Intersect(this.lastPoint, point, code, this.rect);
                    if ((this.lastCode == 0) || (this.ComputeOutCode(exit, this.rect) == 0))
                    {
                        List<Vector2> group2 = ListExtensions2.Last(this.groups);
                        if (!ListExtensions2.Any(group2) || Vector2.IsNotEqual(ListExtensions2.Last(group2), exit))
                        {
                            group2.Add(exit);
                        }
                        // The exit ends this chain, and the next kept point starts a new group.
                        this.StartNewGroup();
                    }
                }
                else
                {
                    // Both ends are inside or on the border: keep point unless it repeats the last
                    // stored one.
                    List<Vector2> group3 = ListExtensions2.Last(this.groups);
                    if (!ListExtensions2.Any(group3) || (Vector2.IsNotEqual(ListExtensions2.Last(group3), point) || (code != 0)))
                    {
                        group3.Add(point);
                    }
                }
            }
            // Runs for every segment, trivially rejected ones included, so the next segment starts
            // from this point.
            this.lastPoint = point;
            this.lastCode = code;
        }

        /// <summary>
        /// This and the other three Enter/Exit methods only count; Finish reads the parity of each
        /// counter.
        /// </summary>
        internal void EnterHorizontal()
        {
            this.horizontalCrossings++;
        }

        internal void ExitHorizontal()
        {
            this.horizontalCrossings--;
        }

        internal void EnterVertical()
        {
            this.verticalCrossings++;
        }

        internal void ExitVertical()
        {
            this.verticalCrossings--;
        }

        /// <summary>
        /// Turns the collected groups into rings added to rings, and sends each border stretch it
        /// walks to polyline when polyline is not empty. It merges and clears the lists held in
        /// groups as it goes.
        /// </summary>
        internal void Finish(ref RingSet rings, Polyline polyline)
        {
            // Exactly one group means nothing ever closed a group: no exit was recorded, and no
            // later AddPoint or StartNewGroup followed kept points.
            if (this.groups.Count == 1)
            {
                if (this.groups[0].Count == 0)
                {
                    // Nothing was kept. If both counters are odd, the rectangle itself becomes a
                    // ring and its perimeter is walked once for polyline.
                    if ((this.horizontalCrossings & 1) != 0 && (this.verticalCrossings & 1) != 0)
                    {
                        rings.Add(this.rect);
                        if (!polyline.IsEmpty)
                        {
                            Vector2 startPoint = new Vector2((float) this.rect.left, (float) this.rect.top);
                            List<Vector2> points = new List<Vector2>();
                            // Walking from the top-left corner back to itself with inclusive true
                            // goes all the way round: (right, top), (right, bottom), (left,
                            // bottom), then (left, top). Here points is only scratch space.
                            this.WalkBoundary(ref points, ref polyline, startPoint, startPoint, this.rect, true);
                        }
                    }
                }
                else
                {
                    // The single group is emitted as it stands, with no border walk.
                    rings.Add(this.groups[0]);
                }
                return;
            }
            // The first and last groups are joined when the last group is empty, or when the first
            // kept point or the last kept point is strictly inside. The last group's points go in
            // front of the first group's so that the two form one chain, and an empty last group
            // is simply dropped.
            if (!ListExtensions2.Any(ListExtensions2.Last(this.groups))
                || (GetPosition(ListExtensions2.First(ListExtensions2.First(this.groups)), this.rect) == PointPosition.Inside)
                || (GetPosition(ListExtensions2.Last(ListExtensions2.Last(this.groups)), this.rect) == PointPosition.Inside))
            {
                this.groups[0].InsertRange(0, ListExtensions2.Last(this.groups));
                this.groups.RemoveAt(this.groups.Count - 1);
            }
            // Collects each chain's endpoints in border order. ResolveEdgePairs can cancel
            // endpoints, which can leave the sweep empty.
            EdgeSweep sweep = new EdgeSweep(this.rect, this.offset, this.groups);
            if (sweep.IsEmpty)
            {
                // Same whole-rectangle rule as in the single-group case.
                if ((this.horizontalCrossings & 1) != 0 && (this.verticalCrossings & 1) != 0)
                {
                    rings.Add(this.rect);
                    if (!polyline.IsEmpty)
                    {
                        Vector2 corner = new Vector2((float) this.rect.left, (float) this.rect.top);
                        List<Vector2> points = new List<Vector2>();
                        this.WalkBoundary(ref points, ref polyline, corner, corner, this.rect, true);
                    }
                }
                return;
            }
            // Each step pairs an end on the border with the start next to it in border order.
            EdgeSweep.EdgeCursor cursor = new EdgeSweep.EdgeCursor(sweep);
            while (cursor.MoveNext())
            {
                int chain = cursor.CurrentChain;
                int partner = cursor.PartnerChain;
                // The chain ends next to its own start: walk the border from its last point to its
                // first, appending corners, and emit it as a ring. Clearing it, rather than
                // removing it, keeps the indices of other chains valid.
                if (chain == partner)
                {
                    List<Vector2> ring = this.groups[chain];
                    Vector2 endPoint = ListExtensions2.Last(ring);
                    Vector2 startPoint = ring[0];
                    this.WalkBoundary(ref ring, ref polyline, endPoint, startPoint, this.rect, sweep.Reversed);
                    rings.Add(ring);
                    ring.Clear();
                }
                else
                {
                    // Different chains: append to head the corners from its end to tail's start,
                    // then tail's points, so head now ends where tail ended. Tail is cleared
                    // rather than removed to keep chain indices stable.
                    List<Vector2> head = this.groups[chain];
                    List<Vector2> tail = this.groups[partner];
                    Vector2 endPoint = ListExtensions2.Last(head);
                    Vector2 startPoint = tail[0];
                    this.WalkBoundary(ref head, ref polyline, endPoint, startPoint, this.rect, sweep.Reversed);
                    head.InsertRange(head.Count, tail);
                    tail.Clear();
                }
                // With true, the entry marking tail's end is relabelled to head's chain and the
                // used pair is removed, so the cursor can later close or extend head.
                cursor.ResolveChains(true);
            }
        }

        /// <summary>
        /// Appends to points the corners met when walking the border from from to to: left line
        /// toward the top, top line toward the right, right line toward the bottom, bottom line
        /// toward the left. If polyline is not empty, each stretch is also added as a segment, the
        /// last one ending at to. With inclusive true, from and to at the same spot on one edge
        /// mean a full loop; with false, they mean no corners.
        /// </summary>
        private void WalkBoundary(ref List<Vector2> points, ref Polyline polyline, Vector2 from, Vector2 to, IntRect2 bounds, bool inclusive)
        {
            PointPosition current = GetPosition(from, bounds);
            PointPosition target = GetPosition(to, bounds);
            // If either end is strictly inside, meaning on no border line, nothing is walked and
            // no segments are added.
            if ((current == PointPosition.Inside) || (target == PointPosition.Inside))
            {
                return;
            }
            Vector2 item = from;
            // On one edge, to can be reached directly only if it lies ahead of from in walking
            // order; otherwise the next corner is added and the walk continues round. Example on
            // the top line (Left) with left 0 and right 10: from.X 8 with to.X 2 adds (right,
            // top), while from.X 2 with to.X 8 adds nothing.
            if (current == target)
            {
                switch (current)
                {
                    case PointPosition.Top:
                        if (inclusive ? (from.Y <= to.Y) : (from.Y < to.Y))
                        {
                            points.Add(new Vector2((float) bounds.left, (float) bounds.top));
                            if (!polyline.IsEmpty)
                            {
                                Vector2 corner = ListExtensions2.Last(points);
                                polyline.AddSegment(item, corner);
                                item = corner;
                            }
                            current = PointPosition.Left;
                        }
                        break;

                    case PointPosition.Left:
                        if (inclusive ? (from.X >= to.X) : (from.X > to.X))
                        {
                            points.Add(new Vector2((float) bounds.right, (float) bounds.top));
                            if (!polyline.IsEmpty)
                            {
                                Vector2 corner = ListExtensions2.Last(points);
                                polyline.AddSegment(item, corner);
                                item = corner;
                            }
                            current = PointPosition.Right;
                        }
                        break;

                    case PointPosition.Right:
                        if (inclusive ? (from.Y >= to.Y) : (from.Y > to.Y))
                        {
                            points.Add(new Vector2((float) bounds.right, (float) bounds.bottom));
                            if (!polyline.IsEmpty)
                            {
                                Vector2 corner = ListExtensions2.Last(points);
                                polyline.AddSegment(item, corner);
                                item = corner;
                            }
                            current = PointPosition.Bottom;
                        }
                        break;

                    case PointPosition.Bottom:
                        if (inclusive ? (from.X <= to.X) : (from.X < to.X))
                        {
                            points.Add(new Vector2((float) bounds.left, (float) bounds.bottom));
                            if (!polyline.IsEmpty)
                            {
                                Vector2 corner = ListExtensions2.Last(points);
                                polyline.AddSegment(item, corner);
                                item = corner;
                            }
                            current = PointPosition.Top;
                        }
                        break;

                    default:
                        throw new ArithmeticException(ResourceStrings.GetString(81951));
                }
            }
            // Each step adds the corner at the end of the current edge and moves to the next edge
            // until the edge of to is reached. One call adds at most four corners in total.
            while (current != target)
            {
                switch (current)
                {
                    case PointPosition.Top:
                        points.Add(new Vector2((float) bounds.left, (float) bounds.top));
                        current = PointPosition.Left;
                        break;

                    case PointPosition.Left:
                        points.Add(new Vector2((float) bounds.right, (float) bounds.top));
                        current = PointPosition.Right;
                        break;

                    case PointPosition.Right:
                        points.Add(new Vector2((float) bounds.right, (float) bounds.bottom));
                        current = PointPosition.Bottom;
                        break;

                    case PointPosition.Bottom:
                        points.Add(new Vector2((float) bounds.left, (float) bounds.bottom));
                        current = PointPosition.Top;
                        break;

                    default:
                        throw new ArithmeticException(ResourceStrings.GetString(81951));
                }
                if (!polyline.IsEmpty)
                {
                    Vector2 corner = ListExtensions2.Last(points);
                    polyline.AddSegment(item, corner);
                    item = corner;
                }
            }
            // Final stretch, from the last corner or from from itself, to to.
            if (!polyline.IsEmpty)
            {
                polyline.AddSegment(item, to);
            }
        }

        /// <summary>
        /// Moves to along the segment toward from until it reaches the border, where code is the
        /// outcode of to. The top or bottom bit is handled first, and a result still beyond left or
        /// right is clipped again against that side. Example: from (5, 5), to (5, -5), code 1, top
        /// 0 gives crossX = 5 + 0 * (0 - 5) / -10 = 5, so the result is (5, 0).
        /// </summary>
        private Vector2 Intersect(Vector2 from, Vector2 to, int code, IntRect2 bounds)
        {
            Vector2 item = to;
            if ((code & 3) != 0)
            {
                double deltaY = item.Y - from.Y;
                // A horizontal segment cannot reach the top or bottom line, so this step is
                // skipped.
                if (deltaY != 0.0)
                {
                    double edgeY = ((code & 1) != 0) ? bounds.top : bounds.bottom;
                    double crossX = from.X + (((item.X - from.X) * (edgeY - from.Y)) / deltaY);
                    item = new Vector2((float) crossX, (float) edgeY);
                    // Recomputing the outcode shows whether the point on the top or bottom line
                    // still lies beyond a side; if it does not, the side step below is skipped.
                    if ((code & 12) != 0)
                    {
                        code = this.ComputeOutCode(item, bounds);
                    }
                }
            }
            if ((code & 12) != 0)
            {
                double deltaX = item.X - from.X;
                if (deltaX != 0.0)
                {
                    // Same interpolation as above, this time against the vertical border line.
                    double edgeX = ((code & 4) != 0) ? bounds.right : bounds.left;
                    double crossY = from.Y + (((item.Y - from.Y) * (edgeX - from.X)) / deltaX);
                    item = new Vector2((float) edgeX, (float) crossY);
                }
            }
            return item;
        }

        /// <summary>
        /// Cohen–Sutherland outcode. Points on the border get 0, and combined bits mark the corner
        /// regions; for example 1 | 8 = 9 means above and to the left.
        /// </summary>
        private int ComputeOutCode(Vector2 point, IntRect2 bounds)
        {
            int code = 0;
            if (point.Y < bounds.top)
            {
                code |= 1;
            }
            if (point.Y > bounds.bottom)
            {
                code |= 2;
            }
            if (point.X > bounds.right)
            {
                code |= 4;
            }
            if (point.X < bounds.left)
            {
                code |= 8;
            }
            return code;
        }

        /// <summary>
        /// Classifies a point by the border line it lies on, using exact float comparison. The top
        /// line gives Left, except its right end, which gives Right. The left line gives Top, the
        /// bottom line Bottom and the right line Right. Each corner therefore belongs to the edge
        /// that starts there in WalkBoundary's order, and anything else is Inside, even a point
        /// outside the rectangle.
        /// </summary>
        private static PointPosition GetPosition(Vector2 point, IntRect2 bounds)
        {
            if (point.Y == bounds.top)
            {
                if (point.X == bounds.right)
                {
                    return PointPosition.Right;
                }
                return PointPosition.Left;
            }
            if (point.X == bounds.left)
            {
                return PointPosition.Top;
            }
            if (point.Y == bounds.bottom)
            {
                return PointPosition.Bottom;
            }
            if (point.X == bounds.right)
            {
                return PointPosition.Right;
            }
            return PointPosition.Inside;
        }

        /// <summary>
        /// Slides point along the line through it in the given direction until it meets the nearest
        /// border line. An axis-aligned direction snaps to the nearer of the two lines it can
        /// reach, with ties going to bottom or right.
        /// </summary>
        private static Vector2 ProjectToBoundary(Vector2 point, IntRect2 bounds, ScaledOffset direction)
        {
            float dirX = direction.X;
            float dirY = direction.Y;
            if (dirX == 0f)
            {
                float toTop = bounds.top - point.Y;
                float toBottom = bounds.bottom - point.Y;
                if (Math.Abs(toTop) < Math.Abs(toBottom))
                {
                    return new Vector2(point.X, (float) bounds.top);
                }
                return new Vector2(point.X, (float) bounds.bottom);
            }
            if (dirY == 0f)
            {
                float toLeft = bounds.left - point.X;
                float toRight = bounds.right - point.X;
                if (Math.Abs(toLeft) < Math.Abs(toRight))
                {
                    return new Vector2((float) bounds.left, point.Y);
                }
                return new Vector2((float) bounds.right, point.Y);
            }
            // Each value is the line parameter to that border line multiplied by dirX * dirY, so
            // all four share one scale and their absolute values can be compared without dividing.
            // Example: point (2, 3), rectangle 0..10, direction (1, 1) gives -2, 8, -3 and 7; the
            // smallest absolute value, 2, is at left, so the result is (0, 3 + -2 / 1) = (0, 1).
            float leftDistance = (bounds.left - point.X) * dirY;
            float rightDistance = (bounds.right - point.X) * dirY;
            float topDistance = (bounds.top - point.Y) * dirX;
            float bottomDistance = (bounds.bottom - point.Y) * dirX;
            float nearest = MathExtensions2.Minimum(new float[] { Math.Abs(leftDistance), Math.Abs(rightDistance), Math.Abs(topDistance), Math.Abs(bottomDistance) });
            // Ties are settled in the order left, right, top, bottom.
            if (nearest == Math.Abs(leftDistance))
            {
                return new Vector2((float) bounds.left, point.Y + (leftDistance / dirX));
            }
            if (nearest == Math.Abs(rightDistance))
            {
                return new Vector2((float) bounds.right, point.Y + (rightDistance / dirX));
            }
            if (nearest == Math.Abs(topDistance))
            {
                return new Vector2(point.X + (topDistance / dirY), (float) bounds.top);
            }
            if (nearest == Math.Abs(bottomDistance))
            {
                return new Vector2(point.X + (bottomDistance / dirY), (float) bounds.bottom);
            }
            return point;
        }

        /// <summary>
        /// Walks the cyclic endpoint list backward, comparing each live entry with the previous
        /// live one. When an end and a start sit at exactly the same border point,
        /// TryGetOrientation decides their order and reversed is set whenever it reports not
        /// clockwise. Pairs it cannot decide are marked deleted, except when the chains share only
        /// that point.
        /// </summary>
        private static void ResolveEdgePairs(ref List<EdgeSweep.SweepEdge> edges, ref bool reversed, List<List<Vector2>> chains)
        {
            bool removed = false;
            for (int index = edges.Count - 1; index >= 0; index--)
            {
                if (!edges[index].deleted)
                {
                    int previous = PreviousLiveIndex(edges, index);
                    // If the current entry is a start, the previous one is the candidate end;
                    // otherwise the current entry is the end and the previous one is the candidate
                    // start.
                    EdgeSweep.SweepEdge endEdge = edges[edges[index].isStart ? previous : index];
                    EdgeSweep.SweepEdge startEdge = edges[edges[index].isStart ? index : previous];
                    // AddEndpoint puts ends before starts at equal points, so a coincident pair
                    // appears here as end then start.
                    if ((Vector2.IsEqual(endEdge.point, startEdge.point) && !endEdge.isStart) && startEdge.isStart)
                    {
                        if (endEdge.chainId == startEdge.chainId)
                        {
                            bool clockwise;
                            if (TryGetOrientation(out clockwise, endEdge, startEdge, chains))
                            {
                                if (!clockwise)
                                {
                                    reversed = true;
                                }
                                // startEdge.isStart is true at this point, so the two entries swap
                                // exactly when clockwise is false.
                                if (clockwise != startEdge.isStart)
                                {
                                    EdgeSweep.SweepEdge swap = edges[index];
                                    edges[index] = edges[previous];
                                    edges[previous] = swap;
                                }
                            }
                            else
                            {
                                // The chain retraces itself from both ends up to its middle, so
                                // both of its endpoints are flagged; later visits skip them
                                // through PreviousLiveIndex.
                                edges[index] = MarkDeleted(edges[index]);
                                edges[previous] = MarkDeleted(edges[previous]);
                            }
                        }
                        else if (Vector2.IsEqual(ListExtensions2.First(chains[endEdge.chainId]), ListExtensions2.Last(chains[startEdge.chainId])))
                        {
                            bool clockwise2;
                            if (TryGetOrientation(out clockwise2, endEdge, startEdge, chains))
                            {
                                if (!clockwise2)
                                {
                                    reversed = true;
                                }
                                if (clockwise2 != startEdge.isStart)
                                {
                                    EdgeSweep.SweepEdge swap2 = edges[index];
                                    edges[index] = edges[previous];
                                    edges[previous] = swap2;
                                }
                            }
                            else
                            {
                                // The two chains overlap all the way, so the endpoints of both
                                // chains (these two plus their partners found by FindMatchingEdge)
                                // are flagged and removed after the loop.
                                int match = FindMatchingEdge(edges, index);
                                int match2 = FindMatchingEdge(edges, previous);
                                edges[index] = MarkDeleted(edges[index]);
                                edges[previous] = MarkDeleted(edges[previous]);
                                edges[match] = MarkDeleted(edges[match]);
                                edges[match2] = MarkDeleted(edges[match2]);
                                removed = true;
                            }
                        }
                        else
                        {
                            // Chains that share only this border point: their order is settled the
                            // same way, and nothing is flagged when it cannot be decided.
                            bool clockwise3;
                            if (TryGetOrientation(out clockwise3, endEdge, startEdge, chains))
                            {
                                if (!clockwise3)
                                {
                                    reversed = true;
                                }
                                if (clockwise3 != startEdge.isStart)
                                {
                                    EdgeSweep.SweepEdge swap3 = edges[index];
                                    edges[index] = edges[previous];
                                    edges[previous] = swap3;
                                }
                            }
                        }
                    }
                }
            }
            // Only the overlapping-chains case sets removed; entries flagged in the same-chain
            // case stay in the list with their flag set.
            if (removed)
            {
                edges.RemoveAll(item => item.IsDeleted);
            }
        }

        /// <summary>
        /// Decides which way the end chain and the start chain turn away from their shared point.
        /// It walks the end chain backward from its second-to-last point and the start chain
        /// forward from its second point, passing points where both coincide or where one lies on
        /// the other's collinear segment, until the two diverge. It returns false when they never
        /// diverge within the bounds, and each chain needs at least two points.
        /// </summary>
        private static bool TryGetOrientation(out bool clockwise, EdgeSweep.SweepEdge endEdge, EdgeSweep.SweepEdge startEdge, List<List<Vector2>> chains)
        {
            clockwise = true;
            List<Vector2> first = chains[endEdge.chainId];
            List<Vector2> second = chains[startEdge.chainId];
            int firstCount = first.Count;
            int secondCount = second.Count;
            bool sameChain = endEdge.chainId == startEdge.chainId;
            // On a single chain the walks stop at its middle so they do not pass each other. With
            // 6 points, first goes back from index 4 to 3, and second goes forward from 1 to 3.
            int lowerBound = sameChain ? (firstCount / 2) : 0;
            int upperBound = sameChain ? ((firstCount / 2) + 1) : secondCount;
            Vector2 current = second[0];
            Vector2 previous = current;
            int firstIndex = (firstCount - 1) - 1;
            int secondIndex = 1;
            Vector2 firstPoint = first[firstIndex];
            Vector2 secondPoint = second[secondIndex];
            int turn;
            while (true)
            {
                // Still overlapping: step both walks while current and previous track the start
                // chain's last shared points. When one walk is used up, only the other moves.
                if (Vector2.IsEqual(firstPoint, secondPoint))
                {
                    if (--firstIndex >= lowerBound)
                    {
                        firstPoint = first[firstIndex];
                        if (++secondIndex >= upperBound)
                        {
                            continue;
                        }
                        previous = current;
                        current = secondPoint;
                        secondPoint = second[secondIndex];
                        continue;
                    }
                    if (++secondIndex < upperBound)
                    {
                        secondPoint = second[secondIndex];
                        continue;
                    }
                    return false;
                }
                // turn is the sign of (current - firstPoint) × (secondPoint - firstPoint).
                turn = CrossSign(current, secondPoint, firstPoint);
                if (turn == 0)
                {
                    // Collinear, with firstPoint between current and secondPoint: the end chain
                    // still runs along the start chain's segment, so only the end chain steps.
                    if (IsBetween(current, secondPoint, firstPoint))
                    {
                        if (--firstIndex >= lowerBound)
                        {
                            firstPoint = first[firstIndex];
                            continue;
                        }
                        return false;
                    }
                }
                // Stop on a real turn. If the points are collinear with secondPoint between
                // current and firstPoint, the start chain is still on the end chain's line, so
                // only the start chain steps.
                if ((turn != 0) || !IsBetween(current, firstPoint, secondPoint))
                {
                    break;
                }
                if (++secondIndex >= upperBound)
                {
                    return false;
                }
                secondPoint = second[secondIndex];
            }
            // If the chains split right at the shared border point, the turn sign decides.
            // Otherwise they split at a later shared vertex, and the sides of both next points
            // relative to previous→current are combined, with both required or either enough
            // depending on which side secondPoint lies.
            if (Vector2.IsEqual(previous, current))
            {
                clockwise = turn > 0;
            }
            else if (CrossSign(previous, current, secondPoint) > 0)
            {
                clockwise = (turn > 0) && (CrossSign(previous, current, firstPoint) > 0);
            }
            else
            {
                clockwise = (turn > 0) || (CrossSign(previous, current, firstPoint) > 0);
            }
            return true;
        }

        /// <summary>
        /// Steps backward cyclically from index to the nearest entry not flagged deleted, and
        /// returns index itself when every other entry is flagged. Example: with 4 entries, index 0
        /// and entry 3 flagged, it tries 3 and then returns 2.
        /// </summary>
        private static int PreviousLiveIndex(List<EdgeSweep.SweepEdge> list, int index)
        {
            int result = index;
            for (int i = 0; i < list.Count; i++)
            {
                if (--result < 0)
                {
                    result += list.Count;
                }
                if (!list[result].deleted)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the position of the first entry of the same chain with the opposite isStart,
        /// which is the chain's other endpoint, or -1 when there is none.
        /// </summary>
        private static int FindMatchingEdge(List<EdgeSweep.SweepEdge> edges, int index)
        {
            int chainId = edges[index].chainId;
            bool wantStart = !edges[index].isStart;
            int position = 0;
            foreach (EdgeSweep.SweepEdge edge in edges)
            {
                if ((edge.chainId == chainId) && (edge.isStart == wantStart))
                {
                    return position;
                }
                position++;
            }
            return -1;
        }

        /// <summary>
        /// Sign of the cross product (a - origin) × (b - origin), computed in double. Example: a
        /// (1, 0), b (0, 1) and origin (0, 0) give 1·1 - 0·0 = 1, so the result is 1.
        /// </summary>
        private static int CrossSign(Vector2 a, Vector2 b, Vector2 origin)
        {
            double ax = (double) a.X - (double) origin.X;
            double ay = a.Y - origin.Y;
            double bx = (double) b.X - (double) origin.X;
            double by = b.Y - origin.Y;
            double cross = (ax * by) - (bx * ay);
            if (cross > 0.0)
            {
                return 1;
            }
            if (cross < 0.0)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Whether c lies between a and b, tested on X when a and b share a Y and on Y otherwise.
        /// Only one axis is checked, so callers use it on points already found to be collinear.
        /// </summary>
        private static bool IsBetween(Vector2 a, Vector2 b, Vector2 c)
        {
            if (a.Y == b.Y)
            {
                return (((a.X <= c.X) && (c.X <= b.X)) || ((a.X >= c.X) && (c.X >= b.X)));
            }
            return (((a.Y <= c.Y) && (c.Y <= b.Y)) || ((a.Y >= c.Y) && (c.Y >= b.Y)));
        }

        /// <summary>
        /// SweepEdge is a struct, so the flag is set on a copy and the caller must store the result
        /// back into the list.
        /// </summary>
        private static EdgeSweep.SweepEdge MarkDeleted(EdgeSweep.SweepEdge edge)
        {
            edge.deleted = true;
            return edge;
        }
        /// <summary>
        /// Builds the cyclic list of all chain endpoints in border walking order and settles
        /// coincident pairs; EdgeCursor then consumes that list.
        /// </summary>
        private struct EdgeSweep
        {
            private ScaledOffset offset;
            private bool reversed;
            /// <summary>
            /// One list per PointPosition, each kept sorted in WalkBoundary's direction along its
            /// edge.
            /// </summary>
            private List<PolylineClipper.EdgeSweep.SweepEdge> leftEdges;
            private List<PolylineClipper.EdgeSweep.SweepEdge> rightEdges;
            private List<PolylineClipper.EdgeSweep.SweepEdge> bottomEdges;
            private List<PolylineClipper.EdgeSweep.SweepEdge> topEdges;
            private IntRect2 rect;
            /// <summary>
            /// The four lists joined, starting at the top-left corner and treated as cyclic.
            /// </summary>
            private List<PolylineClipper.EdgeSweep.SweepEdge> edges;
            public EdgeSweep(IntRect2 rect, ScaledOffset offset, List<List<Vector2>> chains)
            {
                this.leftEdges = new List<PolylineClipper.EdgeSweep.SweepEdge>();
                this.rightEdges = new List<PolylineClipper.EdgeSweep.SweepEdge>();
                this.bottomEdges = new List<PolylineClipper.EdgeSweep.SweepEdge>();
                this.topEdges = new List<PolylineClipper.EdgeSweep.SweepEdge>();
                this.edges = new List<PolylineClipper.EdgeSweep.SweepEdge>();
                this.rect = rect;
                this.offset = offset;
                this.reversed = false;
                int chainId = 0;
                foreach (List<Vector2> chain in chains)
                {
                    // Chains with fewer than two points get no endpoints but still use up a
                    // chainId, so ids match indices in chains.
                    if (chain.Count >= 2)
                    {
                        this.AddEndpoint(chainId, ListExtensions2.First(chain), true);
                        this.AddEndpoint(chainId, ListExtensions2.Last(chain), false);
                    }
                    chainId++;
                }
                // Top line (Left) first, then the right line, the bottom line and the left line
                // (Top), which matches WalkBoundary's corner order.
                this.edges.InsertRange(this.edges.Count, this.leftEdges);
                this.edges.InsertRange(this.edges.Count, this.rightEdges);
                this.edges.InsertRange(this.edges.Count, this.bottomEdges);
                this.edges.InsertRange(this.edges.Count, this.topEdges);
                PolylineClipper.ResolveEdgePairs(ref this.edges, ref this.reversed, chains);
            }

            public bool IsEmpty
            {
                get { return !ListExtensions2.Any(this.edges); }
            }

            /// <summary>
            /// Adds one endpoint to the list for its edge. An endpoint not on a border line is
            /// first moved onto one by ProjectToBoundary along offset.
            /// </summary>
            private void AddEndpoint(int chainId, Vector2 point, bool isStart)
            {
                EdgePredicate predicate = new PolylineClipper.EdgeSweep.EdgePredicate {
                    isEntry = isStart,
                    edge = default(EdgeSweep.SweepEdge)
                };
                predicate.edge.point = point;
                predicate.edge.chainId = chainId;
                predicate.edge.isStart = predicate.isEntry;
                predicate.edge.deleted = false;
                PointPosition position = PolylineClipper.GetPosition(predicate.edge.point, this.rect);
                if (position == PointPosition.Inside)
                {
                    predicate.edge.point = PolylineClipper.ProjectToBoundary(predicate.edge.point, this.rect, this.offset);
                    position = PolylineClipper.GetPosition(predicate.edge.point, this.rect);
                }
                // The point is inserted before the first entry it does not follow. Starts use a
                // strict test and ends a non-strict one, so at an equal position an end goes
                // before the existing entries and a start goes after them, giving the
                // end-then-start order that ResolveEdgePairs looks for.
                switch (position)
                {
                    case PointPosition.Left:
                    {
                        // Top line: ascending X.
                        int index = ListExtensions2.FindIndex(this.leftEdges, new Func<PolylineClipper.EdgeSweep.SweepEdge, bool>(predicate.TestTopEdge));
                        if (index == -1)
                        {
                            this.leftEdges.Add(predicate.edge);
                        }
                        else
                        {
                            this.leftEdges.Insert(index, predicate.edge);
                        }
                        return;
                    }
                    case PointPosition.Right:
                    {
                        // Right line: ascending Y.
                        int index = ListExtensions2.FindIndex(this.rightEdges, new Func<PolylineClipper.EdgeSweep.SweepEdge, bool>(predicate.TestBottomEdge));
                        if (index == -1)
                        {
                            this.rightEdges.Add(predicate.edge);
                        }
                        else
                        {
                            this.rightEdges.Insert(index, predicate.edge);
                        }
                        return;
                    }
                    case PointPosition.Bottom:
                    {
                        // Bottom line: descending X.
                        int index = ListExtensions2.FindIndex(this.bottomEdges, new Func<PolylineClipper.EdgeSweep.SweepEdge, bool>(predicate.TestRightEdge));
                        if (index == -1)
                        {
                            this.bottomEdges.Add(predicate.edge);
                        }
                        else
                        {
                            this.bottomEdges.Insert(index, predicate.edge);
                        }
                        return;
                    }
                    case PointPosition.Top:
                    {
                        // Left line: descending Y.
                        int index = ListExtensions2.FindIndex(this.topEdges, new Func<PolylineClipper.EdgeSweep.SweepEdge, bool>(predicate.TestLeftEdge));
                        if (index == -1)
                        {
                            this.topEdges.Add(predicate.edge);
                        }
                        else
                        {
                            this.topEdges.Insert(index, predicate.edge);
                        }
                        return;
                    }
                    default:
                        throw new ArithmeticException(ResourceStrings.GetString(81951));
                }
            }

            /// <summary>
            /// Tests whether point comes before other on X: below it when ascending, above it
            /// otherwise, with strict excluding equal values.
            /// </summary>
            private static bool CompareX(bool ascending, bool strict, Vector2 point, PolylineClipper.EdgeSweep.SweepEdge other)
            {
                if (ascending)
                {
                    if (strict)
                    {
                        return (point.X < other.point.X);
                    }
                    return (point.X <= other.point.X);
                }
                if (strict)
                {
                    return (point.X > other.point.X);
                }
                return (point.X >= other.point.X);
            }

            /// <summary>
            /// Same test as CompareX, applied to Y.
            /// </summary>
            private static bool CompareY(bool ascending, bool strict, Vector2 point, PolylineClipper.EdgeSweep.SweepEdge other)
            {
                if (ascending)
                {
                    if (strict)
                    {
                        return (point.Y < other.point.Y);
                    }
                    return (point.Y <= other.point.Y);
                }
                if (strict)
                {
                    return (point.Y > other.point.Y);
                }
                return (point.Y >= other.point.Y);
            }

            /// <summary>
            /// Set by ResolveEdgePairs; Finish passes it to WalkBoundary as the inclusive flag.
            /// </summary>
            public bool Reversed
            {
                get { return this.reversed; }
            }
            /// <summary>
            /// One chain endpoint on the border. deleted flags entries that ResolveEdgePairs
            /// discarded, and IsDeleted exposes the flag for RemoveAll.
            /// </summary>
            internal struct SweepEdge
            {
                public Vector2 point;
                public int chainId;
                public bool isStart;
                public bool deleted;
                public bool IsDeleted
                {
                    get { return this.deleted; }
                }
            }

            /// <summary>
            /// Scans the endpoint list cyclically for an end whose neighbour is a start, and
            /// removes each pair once it is used, so the list shrinks as Finish works. It holds the
            /// same List object as the EdgeSweep it was built from.
            /// </summary>
            internal struct EdgeCursor
            {
                private int passCount;
                private int index;
                private int partnerIndex;
                private List<PolylineClipper.EdgeSweep.SweepEdge> edges;
                private int lastCount;
                internal EdgeCursor(PolylineClipper.EdgeSweep sweep)
                {
                    this.passCount = 0;
                    this.index = -1;
                    this.partnerIndex = -1;
                    this.edges = sweep.edges;
                    this.lastCount = this.edges.Count;
                }

                /// <summary>
                /// Finds the next end whose following entry, or else whose preceding entry, is a
                /// start, wrapping from the last entry to the first. When index runs off the end,
                /// the scan restarts. A pass ending with the same count as the one before adds to
                /// passCount, which is never reset, and the third such pass returns false, as does
                /// an empty list.
                /// </summary>
                internal bool MoveNext()
                {
                    int count = this.edges.Count;
                    while (true)
                    {
                        this.index++;
                        if (this.index >= count)
                        {
                            if (count == 0)
                            {
                                return false;
                            }
                            if (this.lastCount == count)
                            {
                                if (this.passCount > 1)
                                {
                                    return false;
                                }
                                this.passCount++;
                            }
                            this.lastCount = count;
                            this.index = -1;
                            this.partnerIndex = -1;
                            continue;
                        }
                        EdgeSweep.SweepEdge edge = this.edges[this.index];
                        if (!edge.isStart)
                        {
                            // Cyclic neighbour: the entry after the last one is entry 0.
                            this.partnerIndex = (this.index == (count - 1)) ? 0 : (this.index + 1);
                            if (this.edges[this.partnerIndex].isStart)
                            {
                                return true;
                            }
                            if (this.passCount >= 0)
                            {
                                this.partnerIndex = (this.index == 0) ? (count - 1) : (this.index - 1);
                                EdgeSweep.SweepEdge partner = this.edges[this.partnerIndex];
                                if (partner.isStart)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                public int CurrentChain
                {
                    get { return this.edges[this.index].chainId; }
                }

                public int PartnerChain
                {
                    get { return this.edges[this.partnerIndex].chainId; }
                }

                /// <summary>
                /// When the pair joins two chains, the tail's end entry is relabelled to the head
                /// chain (relinkEnd true), or the head's start entry to the tail chain (false), so
                /// the merged chain keeps one start and one end. The pair itself is then removed.
                /// </summary>
                internal void ResolveChains(bool relinkEnd)
                {
                    PolylineClipper.EdgeSweep.SweepEdge partner = this.edges[this.partnerIndex];
                    if (partner.chainId != this.edges[this.index].chainId)
                    {
                        int startIndex = -1;
                        int endIndex = -1;
                        for (int i = 0; i < this.edges.Count; i++)
                        {
                            EdgeSweep.SweepEdge edge = this.edges[i];
                            if (edge.isStart)
                            {
                                if (edge.chainId == this.edges[this.index].chainId)
                                {
                                    startIndex = i;
                                    if (endIndex != -1)
                                    {
                                        break;
                                    }
                                }
                            }
                            else if (edge.chainId == this.edges[this.partnerIndex].chainId)
                            {
                                endIndex = i;
                                if (startIndex != -1)
                                {
                                    break;
                                }
                            }
                        }
                        if (relinkEnd)
                        {
                            if ((endIndex >= 0) && (endIndex < this.edges.Count))
                            {
                                EdgeSweep.SweepEdge endEdge = this.edges[endIndex];
                                endEdge.chainId = this.edges[this.index].chainId;
                                this.edges[endIndex] = endEdge;
                            }
                        }
                        else if ((startIndex >= 0) && (startIndex < this.edges.Count))
                        {
                            EdgeSweep.SweepEdge startEdge = this.edges[startIndex];
                            startEdge.chainId = this.edges[this.partnerIndex].chainId;
                            this.edges[startIndex] = startEdge;
                        }
                    }
                    // Removing the higher index first keeps the lower index valid; indices 2 and
                    // 5, for example, remove 5 and then 2.
                    int lower = Math.Min(this.index, this.partnerIndex);
                    int upper = Math.Max(this.index, this.partnerIndex);
                    this.edges.RemoveAt(upper);
                    this.edges.RemoveAt(lower);
                }
            }

            /// <summary>
            /// Carries the new endpoint, and whether it is a start, into the FindIndex callbacks
            /// that AddEndpoint uses.
            /// </summary>
            private sealed class EdgePredicate
            {
                public bool isEntry;
                public EdgeSweep.SweepEdge edge;

                internal bool TestTopEdge(EdgeSweep.SweepEdge other) => 
                    PolylineClipper.EdgeSweep.CompareX(true, this.isEntry, this.edge.point, other);

                internal bool TestBottomEdge(EdgeSweep.SweepEdge other) => 
                    PolylineClipper.EdgeSweep.CompareY(true, this.isEntry, this.edge.point, other);

                internal bool TestRightEdge(EdgeSweep.SweepEdge other) => 
                    PolylineClipper.EdgeSweep.CompareX(false, this.isEntry, this.edge.point, other);

                internal bool TestLeftEdge(EdgeSweep.SweepEdge other) => 
                    PolylineClipper.EdgeSweep.CompareY(false, this.isEntry, this.edge.point, other);
            }
        }

        /// <summary>
        /// Border line a point lies on, as GetPosition assigns it, or Inside for none. WalkBoundary
        /// steps through Top, Left, Right, Bottom in that cyclic order.
        /// </summary>
        private enum PointPosition
        {
            Top = 0,
            Left = 1,
            Right = 2,
            Bottom = 3,
            Inside = 4
        }
    }
}
