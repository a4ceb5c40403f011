/*
 * Enumerates candidate intersection pairs between two region lists, taking one segment from each
 * list per pair. Each region's segment runs from its Start to the next region's Start, and the
 * last region's segment runs to the list's end coordinate. The constructor picks a strategy from
 * the product of the list sizes and prepares what that strategy needs: nothing for Direct,
 * bounding-box spans for Blocked, or a TileIndex over one list's edges for the two sweep
 * strategies. NextPair then returns one IntersectionPair per call, built from the cursor fields by
 * CreatePair, and returns null once no pairs remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal class IntersectionEnumerator
    {
        /// <summary>
        /// Set in the constructor, where Blocked can still be replaced by Direct; NextPair branches
        /// on it for every call.
        /// </summary>
        private readonly Strategy strategy;

        /// <summary>
        /// End coordinate of the first list, used as the end of its last region's segment;
        /// secondEnd does the same for the second list.
        /// </summary>
        private readonly Coordinate3 firstEnd;

        private readonly Coordinate3 secondEnd;

        /// <summary>
        /// Cursor positions into the region lists. A value of -1 means NextPair has not started
        /// yet. The Direct and Blocked branches test for it, and the sweep branches pre-increment
        /// it to 0.
        /// </summary>
        private int firstIndex;

        private int secondIndex;

        /// <summary>
        /// Positions in firstSpans and secondSpans, used only by the Blocked strategy.
        /// </summary>
        private int firstSpan;

        private int secondSpan;

        /// <summary>
        /// Spatial index over the edges of one list, built only for the sweep strategies.
        /// </summary>
        private TileIndex<BoundedEdge> edgeIndex;

        /// <summary>
        /// Edges still to be paired with the current swept region. It is null before the first
        /// query, and NextPair consumes it from the front.
        /// </summary>
        private List<BoundedEdge> candidates;

        private readonly List<GeoRegion> firstRegions;

        private readonly List<GeoRegion> secondRegions;

        private readonly List<RectSpan> firstSpans;

        private readonly List<RectSpan> secondSpans;

        /// <summary>
        /// Edges of the indexed list in region order, so an edge's position in this list is its
        /// region index.
        /// </summary>
        private List<BoundedEdge> edges;

        internal IntersectionEnumerator(List<GeoRegion> firstRegions, Coordinate3 firstEnd, List<GeoRegion> secondRegions, Coordinate3 secondEnd)
        {
            this.firstRegions = firstRegions;
            this.firstEnd = firstEnd;
            this.secondRegions = secondRegions;
            this.secondEnd = secondEnd;
            firstIndex = -1;
            firstSpan = -1;
            secondIndex = -1;
            secondSpan = -1;
            candidates = null;
            strategy = ChooseStrategy(this.firstRegions, this.secondRegions);
            switch (strategy)
            {
                case Strategy.Blocked:
                    BuildSpans(ref firstSpans, this.firstRegions, this.firstEnd);
                    BuildSpans(ref secondSpans, this.secondRegions, this.secondEnd);
                    // Blocked falls back to Direct when either list yields fewer than two spans;
                    // the cursors are already at -1, as Direct expects.
                    if (firstSpans.Count < 2 || secondSpans.Count < 2)
                    {
                        strategy = Strategy.Direct;
                    }
                    break;
                case Strategy.SweepLeft:
                    {
                        // BuildEdgeIndex fills edges and creates an empty edgeIndex sized to their
                        // combined bounds, so it must run before these inserts. Here the second
                        // list is indexed and the first list is swept in NextPair.
                        BuildEdgeIndex(this.secondRegions, this.secondEnd);
                        foreach (BoundedEdge edge in edges)
                        {
                            edgeIndex.Insert(edge);
                        }
                        break;
                    }
                case Strategy.SweepRight:
                    {
                        BuildEdgeIndex(this.firstRegions, this.firstEnd);
                        foreach (BoundedEdge edge in edges)
                        {
                            edgeIndex.Insert(edge);
                        }
                        break;
                    }
                default:
                    // Reached only if strategy holds a value outside the enum.
                    throw new InvalidOperationException(ResourceStrings.GetString(81024));
                case Strategy.Direct:
                    break;
            }
        }

        /// <summary>
        /// Each call resumes from the cursor fields left by the previous call, so one instance must
        /// be called in sequence until it returns null.
        /// </summary>
        internal IntersectionPair NextPair()
        {
            switch (strategy)
            {
                case Strategy.Direct:
                    {
                        // Walks the full cross product with the second index running fastest and
                        // wrapping to 0 as the first index advances. With 2 and 3 regions this
                        // yields (0,0), (0,1), (0,2), (1,0), (1,1), (1,2).
                        if (firstIndex == -1)
                        {
                            firstIndex = 0;
                            secondIndex = 0;
                            return CreatePair();
                        }
                        secondIndex++;
                        if (secondIndex < secondRegions.Count)
                        {
                            return CreatePair();
                        }
                        firstIndex++;
                        if (firstIndex < firstRegions.Count)
                        {
                            secondIndex = 0;
                            return CreatePair();
                        }
                        return null;
                    }
                case Strategy.Blocked:
                    {
                        if (firstIndex == -1)
                        {
                            firstIndex = 0;
                            secondIndex = 0;
                            firstSpan = 0;
                            secondSpan = 0;
                            return CreatePair();
                        }
                        // Within the current span pair, the second index runs over the second
                        // span's Begin-to-End range. It then restarts at Begin each time the first
                        // index steps forward through the first span.
                        secondIndex++;
                        if (secondIndex < secondSpans[secondSpan].End)
                        {
                            return CreatePair();
                        }
                        firstIndex++;
                        if (firstIndex < firstSpans[firstSpan].End)
                        {
                            secondIndex = secondSpans[secondSpan].Begin;
                            return CreatePair();
                        }
                        // Advances to the next span pair, with the second span moving fastest.
                        // Setting secondSpan to -1 lets the pre-increment land on 0 for the next
                        // first span. Span pairs whose rectangles do not intersect are skipped, so
                        // none of their region pairs are produced here.
                        while (true)
                        {
                            if (++secondSpan >= secondSpans.Count)
                            {
                                if (++firstSpan >= firstSpans.Count)
                                {
                                    return null;
                                }
                                secondSpan = -1;
                                continue;
                            }
                            if (firstSpans[firstSpan].Rect.Intersects(secondSpans[secondSpan].Rect))
                            {
                                firstIndex = firstSpans[firstSpan].Begin;
                                secondIndex = secondSpans[secondSpan].Begin;
                                return CreatePair();
                            }
                        }
                    }
                case Strategy.SweepLeft:
                    {
                        // Hands out the remaining candidates of the current first region before
                        // moving on. IndexOf compares with BoundedEdge equality and returns the
                        // first matching position, which becomes the second region index.
                        if (candidates != null && candidates.Any())
                        {
                            secondIndex = edges.IndexOf(candidates.First());
                            candidates.RemoveAt(0);
                            return CreatePair();
                        }
                        // Steps to the next first region and queries the index with the bounds of
                        // that region's segment. Regions whose query finds no edge are skipped.
                        while (true)
                        {
                            if (++firstIndex >= firstRegions.Count)
                            {
                                return null;
                            }
                            Coordinate3 nextStart = ((firstIndex == firstRegions.Count - 1) ? firstEnd : firstRegions[firstIndex + 1].Start);
                            candidates = edgeIndex.Query(firstRegions[firstIndex].BuildPath(nextStart)).ToList();
                            if (candidates.Any())
                            {
                                break;
                            }
                        }
                        secondIndex = edges.IndexOf(candidates.First());
                        candidates.RemoveAt(0);
                        return CreatePair();
                    }
                case Strategy.SweepRight:
                    {
                        // Mirrors SweepLeft with the roles swapped: the first list is indexed and
                        // the second list is swept, so each candidate supplies the first index.
                        if (candidates != null && candidates.Any())
                        {
                            firstIndex = edges.IndexOf(candidates.First());
                            candidates.RemoveAt(0);
                            return CreatePair();
                        }
                        while (true)
                        {
                            if (++secondIndex >= secondRegions.Count)
                            {
                                return null;
                            }
                            Coordinate3 nextStart = ((secondIndex == secondRegions.Count - 1) ? secondEnd : secondRegions[secondIndex + 1].Start);
                            candidates = edgeIndex.Query(secondRegions[secondIndex].BuildPath(nextStart)).ToList();
                            if (candidates.Any())
                            {
                                break;
                            }
                        }
                        firstIndex = edges.IndexOf(candidates.First());
                        candidates.RemoveAt(0);
                        return CreatePair();
                    }
                default:
                    throw new InvalidOperationException(ResourceStrings.GetString(81024));
            }
        }

        private IntersectionPair CreatePair()
        {
            // The last region has no successor, so its segment ends at the route's end coordinate.
            // For example, with 5 regions, index 4 takes the route's end as its end coordinate.
            return new IntersectionPair(firstIndex, firstRegions[firstIndex], (firstIndex == firstRegions.Count - 1) ? firstEnd : firstRegions[firstIndex + 1].Start, secondIndex, secondRegions[secondIndex], (secondIndex == secondRegions.Count - 1) ? secondEnd : secondRegions[secondIndex + 1].Start);
        }

        /// <summary>
        /// The product is computed in double so large lists cannot overflow int. For example, 4 by
        /// 4 regions gives 16 and stays Direct, and 5 by 4 gives 20 and uses Blocked. 400 by 300
        /// gives 120000, so SweepLeft is chosen because the first list is at least as long, leaving
        /// the shorter second list to be indexed.
        /// </summary>
        private Strategy ChooseStrategy(List<GeoRegion> first, List<GeoRegion> second)
        {
            double pairCount = (double)first.Count * (double)second.Count;
            if (pairCount <= 16.0)
            {
                return Strategy.Direct;
            }
            if (pairCount <= 100000.0)
            {
                return Strategy.Blocked;
            }
            if (first.Count >= second.Count)
            {
                return Strategy.SweepLeft;
            }
            return Strategy.SweepRight;
        }

        /// <summary>
        /// Groups consecutive regions into spans of about the square root of the count. Each span
        /// records its index range and the union of its segments' bounds. For 10 regions, spanSize
        /// is 3 + 1 = 4, which gives spans 0–4, 4–8 and 8–10.
        /// </summary>
        private void BuildSpans(ref List<RectSpan> spans, List<GeoRegion> regions, Coordinate3 end)
        {
            int count = regions.Count;
            int spanSize = (int)Math.Sqrt(count) + 1;
            spans = new List<RectSpan>();
            // Starting the counter at int.MaxValue forces a new span to open at i equal to 0.
            // After that, a span closes once it holds spanSize regions.
            int spanFill = int.MaxValue;
            RectSpan span = new RectSpan(0);
            for (int i = 0; i < count; i++)
            {
                if (spanFill >= spanSize)
                {
                    if (i != 0)
                    {
                        spans.Add(span);
                    }
                    span = new RectSpan(i);
                    spanFill = 0;
                }
                GeoBox rect = span.Rect;
                GeoRegion region = regions[i];
                span.Rect = rect.Union(region.BuildPath((i == count - 1) ? end : regions[i + 1].Start));
                span.End = i + 1;
                spanFill++;
            }
            // The loop adds a span only when the next one opens, so the last span is added here.
            // With no regions, this adds the single span made before the loop.
            spans.Add(span);
        }

        /// <summary>
        /// Creates one BoundedEdge per region in list order and accumulates their bounds to size
        /// the TileIndex. The edges are inserted by the constructor, not here.
        /// </summary>
        private void BuildEdgeIndex(List<GeoRegion> regions, Coordinate3 end)
        {
            int count = regions.Count;
            edges = new List<BoundedEdge>();
            GeoBox rect = default(GeoBox);
            for (int i = 0; i < count; i++)
            {
                List<BoundedEdge> list = edges;
                GeoRegion region = regions[i];
                Coordinate3 right = ((i != count - 1) ? regions[i + 1].Start : end);
                list.Add(new BoundedEdge(region, right));
                rect = rect.Union(edges.Last().Bounds);
            }
            edgeIndex = new TileIndex<BoundedEdge>(rect);
        }

        /// <summary>
        /// Result of one NextPair call: a region from each list, together with the coordinate where
        /// that region's segment ends.
        /// </summary>
        internal class IntersectionPair
        {
            private int firstIndex;

            private GeoRegion firstRegion;

            private Coordinate3 firstEnd;

            private int secondIndex;

            private GeoRegion secondRegion;

            private Coordinate3 secondEnd;

            public IntersectionPair(int firstIndex, GeoRegion firstRegion, Coordinate3 firstEnd, int secondIndex, GeoRegion secondRegion, Coordinate3 secondEnd)
            {
                this.firstIndex = firstIndex;
                this.firstRegion = firstRegion;
                this.firstEnd = firstEnd;
                this.secondIndex = secondIndex;
                this.secondRegion = secondRegion;
                this.secondEnd = secondEnd;
            }

            public GeoRegion FirstRegion
            {
                get
                {
                    return firstRegion;
                }
            }

            public Coordinate3 FirstEnd
            {
                get
                {
                    return firstEnd;
                }
            }

            public GeoRegion SecondRegion
            {
                get
                {
                    return secondRegion;
                }
            }

            public Coordinate3 SecondEnd
            {
                get
                {
                    return secondEnd;
                }
            }
        }

        /// <summary>
        /// A contiguous run of regions, with Begin inclusive and End exclusive, plus the bounding
        /// box of their segments. BuildSpans extends End and Rect as it adds regions.
        /// </summary>
        private struct RectSpan
        {
            private GeoBox rect;

            private int begin;

            private int end;

            public RectSpan(int begin)
            {
                this = default(IntersectionEnumerator.RectSpan);
                Begin = begin;
                End = End;
            }

            public GeoBox Rect
            {
                get
                {
                    return rect;
                }
                set
                {
                    rect = value;
                }
            }

            public int Begin
            {
                get
                {
                    return begin;
                }
                set
                {
                    begin = value;
                }
            }

            public int End
            {
                get
                {
                    return end;
                }
                set
                {
                    end = value;
                }
            }
        }

        /// <summary>
        /// Holds one region's segment, with its bounds computed once in the constructor. These are
        /// the items inserted into and returned by the TileIndex.
        /// </summary>
        private struct BoundedEdge : IPageSource, IEquatable<BoundedEdge>
        {
            private readonly GeoRegion region;

            private Coordinate3 end;

            private readonly GeoBox bounds;

            public BoundedEdge(GeoRegion region, Coordinate3 end)
            {
                this.region = region;
                this.end = end;
                bounds = region.BuildPath(end);
            }

            public GeoBox Bounds
            {
                get
                {
                    return bounds;
                }
            }

            /// <summary>
            /// Two edges are equal when their regions and end coordinates match with zero
            /// tolerance. List.IndexOf in NextPair relies on this to map a queried edge back to its
            /// region index.
            /// </summary>
            public bool Equals(BoundedEdge other)
            {
                if (region.DiffersFrom(other.region, Length2.Zero))
                {
                    return false;
                }
                if (end.IsFartherThan(other.end, Length2.Zero))
                {
                    return false;
                }
                return true;
            }
        }

        private enum Strategy
        {
            Direct = 0,
            Blocked = 1,
            SweepLeft = 2,
            SweepRight = 3
        }
    }
}
