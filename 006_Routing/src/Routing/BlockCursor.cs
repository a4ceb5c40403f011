/*
 * Enumerates candidate pairs of legs drawn from two chains of curves. Each leg runs from a curve
 * to the start of the next curve or, for the last one, to the chain's stored end. The constructor
 * picks a strategy from the product of the two chain lengths and prepares its state: block spans
 * with bounding rectangles, or a spatial cache of placements for one chain. Each Next call resumes
 * from the saved indexes, block positions and pending hits, and returns a Segment from
 * CreateSegment, or null when the strategy has nothing left. The Rows, Columns and Cells phases
 * all read what the constructor built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing {
    class BlockCursor {
        /// <summary>
        /// Strategy tag. Finished pairs plain indexes, Rows walks pairs of index blocks, and
        /// Columns and Cells query a spatial cache built over one chain.
        /// </summary>
        enum Phase { Finished, Rows, Columns, Cells }
        readonly Phase phase;
        readonly GeoCoordinate firstEnd;
        readonly GeoCoordinate secondEnd;
        int firstIndex;
        int secondIndex;
        int firstBlock;
        int secondBlock;
        /// <summary>
        /// Spatial lookup over the placements of one chain. BuildIndex creates it, the constructor
        /// fills it, and the Columns and Cells phases query it with a leg's rectangle.
        /// </summary>
        ItemCache<Placement> cache;
        /// <summary>
        /// Placements returned by the last cache query that have not yet become segments. It is
        /// null until the first query, and each Next call removes its head.
        /// </summary>
        System.Collections.Generic.List<Placement> hits;
        readonly System.Collections.Generic.List<SmoothCurve> firstCurves;
        readonly System.Collections.Generic.List<SmoothCurve> secondCurves;
        readonly System.Collections.Generic.List<Span2> firstBlocks;
        readonly System.Collections.Generic.List<Span2> secondBlocks;
        /// <summary>
        /// Legs of the indexed chain in chain order, so a placement's list position is its curve
        /// index; IndexOf maps a cache hit back to that index.
        /// </summary>
        System.Collections.Generic.List<Placement> placements;

        internal BlockCursor(
          System.Collections.Generic.List<SmoothCurve> firstCurves,
          GeoCoordinate firstEnd,
          System.Collections.Generic.List<SmoothCurve> secondCurves,
          GeoCoordinate secondEnd) {
            this.firstCurves = firstCurves;
            this.firstEnd = firstEnd;
            this.secondCurves = secondCurves;
            this.secondEnd = secondEnd;
            // Starting positions for the walk; every phase in Next resets or advances these before
            // its first CreateSegment call.
            firstIndex = Constants.GetInt(7374);
            firstBlock = Constants.GetInt(7378);
            secondIndex = Constants.GetInt(7382);
            secondBlock = Constants.GetInt(7386);
            hits = null;
            phase = ChoosePhase(
              this.firstCurves, this.secondCurves);
            switch (phase) {
            case Phase.Rows:
                BuildBlocks(ref firstBlocks, this.firstCurves, this.firstEnd);
                BuildBlocks(ref secondBlocks, this.secondCurves, this.secondEnd);
                // If either chain yields fewer blocks than the configured minimum, the cursor
                // switches to the Finished phase, which pairs indexes with no rectangle test.
                if (firstBlocks.Count < Constants.GetInt(7390) || secondBlocks.Count < Constants.GetInt(7394)) phase = Phase.Finished;
                break;
            case Phase.Columns:
                // Columns indexes the second chain and scans the first. BuildIndex must run before
                // the loop, because it creates both the cache and the placements list that the
                // loop reads.
                BuildIndex(this.secondCurves, this.secondEnd);
                foreach (var placement in placements) cache.Add(placement);
                break;
            case Phase.Cells:
                // Cells mirrors Columns: the first chain is indexed and the second is scanned.
                BuildIndex(this.firstCurves, this.firstEnd);
                foreach (var placement in placements) cache.Add(placement);
                break;
            case Phase.Finished:
                break;
            default:
                throw new InvalidOperationException(Messages.Get(1263));
            }
        }

        /// <summary>
        /// Returns the next pair of legs for the chosen phase, resuming from the indexes, blocks
        /// and hits left by the previous call, or null when the phase is exhausted.
        /// </summary>
        internal Segment Next() {
            switch (phase) {
            case Phase.Finished:
                // When firstIndex matches this configured value, both indexes are set to their
                // start values and a pair is returned without stepping.
                if (firstIndex == Constants.GetInt(7174)) {
                    firstIndex = Constants.GetInt(7178);
                    secondIndex = Constants.GetInt(7182);
                    return CreateSegment();
                }
                // Inner step over the second chain. Once it runs off the end, firstIndex advances
                // and secondIndex restarts, so pairs come out grouped by the first index.
                secondIndex += Constants.GetInt(7186);
                if (secondIndex < secondCurves.Count) return CreateSegment();
                firstIndex += Constants.GetInt(7190);
                if (firstIndex < firstCurves.Count) {
                    secondIndex = Constants.GetInt(7194);
                    return CreateSegment();
                }
                return null;
            case Phase.Rows:
                if (firstIndex == Constants.GetInt(7198)) {
                    firstIndex = Constants.GetInt(7202);
                    secondIndex = Constants.GetInt(7206);
                    firstBlock = Constants.GetInt(7210);
                    secondBlock = Constants.GetInt(7214);
                    return CreateSegment();
                }
                // Inside a block pair the walk uses the same nesting as the Finished phase,
                // bounded by each block's Begin and End instead of the whole lists.
                secondIndex += Constants.GetInt(7218);
                if (secondIndex < secondBlocks[secondBlock].End) return CreateSegment();
                firstIndex += Constants.GetInt(7222);
                if (firstIndex < firstBlocks[firstBlock].End) {
                    secondIndex = secondBlocks[secondBlock].Begin;
                    return CreateSegment();
                }
                // Moves on to the next block pair whose rectangles intersect, skipping disjoint
                // pairs without emitting anything. When the second blocks run out, the next first
                // block starts a fresh scan of the second blocks. The loop ends once the first
                // blocks are exhausted.
                while (true) {
                    secondBlock += Constants.GetInt(7226);
                    if (secondBlock < secondBlocks.Count) {
                        var firstRect = firstBlocks[firstBlock].Rect;
                        var secondRect = secondBlocks[secondBlock].Rect;
                        if (firstRect.Intersects2(in secondRect)) {
                            firstIndex = firstBlocks[firstBlock].Begin;
                            secondIndex = secondBlocks[secondBlock].Begin;
                            return CreateSegment();
                        }
                        continue;
                    }
                    firstBlock += Constants.GetInt(7230);
                    if (firstBlock >= firstBlocks.Count) break;
                    secondBlock = Constants.GetInt(7234);
                }
                return null;
            case Phase.Columns:
                // Pending hits from the last query are drained one per call before the scan moves
                // to the next leg of the first chain.
                if (hits != null && hits.Any()) {
                    secondIndex = placements.IndexOf(hits.First());
                    hits.RemoveAt(Constants.GetInt(7238));
                    return CreateSegment();
                }
                // The loop header steps past the leg whose hits were just drained. Legs whose
                // rectangle matches nothing are skipped within the same call.
                for (firstIndex += Constants.GetInt(7254); firstIndex < firstCurves.Count; firstIndex += Constants.GetInt(7254)) {
                    var end = firstIndex != firstCurves.Count - Constants.GetInt(7242) ? firstCurves[firstIndex + Constants.GetInt(7246)].Start : firstEnd;
                    var rect = firstCurves[firstIndex].SampleTo(end);
                    // ToList materialises the query so the hits can be consumed across later
                    // calls.
                    hits = cache.Fetch(ref rect).ToList();
                    if (hits.Any()) {
                        secondIndex = placements.IndexOf(hits.First());
                        hits.RemoveAt(Constants.GetInt(7250));
                        return CreateSegment();
                    }
                }
                return null;
            case Phase.Cells:
                // Cells mirrors Columns with the roles swapped. Hits come from the index over the
                // first chain, so IndexOf yields firstIndex while secondIndex drives the scan.
                if (hits != null && hits.Any()) {
                    firstIndex = placements.IndexOf(hits.First());
                    hits.RemoveAt(Constants.GetInt(7258));
                    return CreateSegment();
                }
                for (secondIndex += Constants.GetInt(7274); secondIndex < secondCurves.Count; secondIndex += Constants.GetInt(7274)) {
                    var end = secondIndex != secondCurves.Count - Constants.GetInt(7262) ? secondCurves[secondIndex + Constants.GetInt(7266)].Start : secondEnd;
                    var rect = secondCurves[secondIndex].SampleTo(end);
                    hits = cache.Fetch(ref rect).ToList();
                    if (hits.Any()) {
                        firstIndex = placements.IndexOf(hits.First());
                        hits.RemoveAt(Constants.GetInt(7270));
                        return CreateSegment();
                    }
                }
                return null;
            default:
                throw new InvalidOperationException(Messages.Get(1263));
            }
        }

        /// <summary>
        /// Reads both curve lists at the current indexes, so those indexes must be in range when it
        /// is called.
        /// </summary>
        private Segment CreateSegment() {
            // A leg ends at the next leg's start. The last leg ends at the stored chain end.
            var firstNext = firstIndex + Constants.GetInt(7278);
            var secondNext = secondIndex + Constants.GetInt(7282);
            return new Segment(firstIndex, firstCurves[firstIndex], firstNext < firstCurves.Count ? firstCurves[firstNext].Start : firstEnd, secondIndex, secondCurves[secondIndex], secondNext < secondCurves.Count ? secondCurves[secondNext].Start : secondEnd);
        }

        /// <summary>
        /// Picks the strategy from the number of candidate pairs. The counts are multiplied as
        /// doubles so large chains cannot overflow int: 50,000 × 60,000 gives 3e9, beyond int's
        /// range. Products up to the first configured threshold use the direct walk, and those up
        /// to the second use blocks. Above that, the shorter chain is scanned against an index of
        /// the longer. For example, 300 against 5,000 curves picks Columns; equal counts pick
        /// Cells.
        /// </summary>
        private Phase ChoosePhase(System.Collections.Generic.List<SmoothCurve> first, System.Collections.Generic.List<SmoothCurve> second) {
            var product = (double)first.Count * (double)second.Count;
            if (product <= Constants.GetDouble(7286)) return Phase.Finished;
            if (product <= Constants.GetDouble(7298)) return Phase.Rows;
            if (first.Count < second.Count) return Phase.Columns;
            return Phase.Cells;
        }

        /// <summary>
        /// One leg of the indexed chain, stored as a cache item. Its bounding rectangle is sampled
        /// once in the constructor and reused on every BoundingBox read.
        /// </summary>
        struct Placement : System.IEquatable<Placement>, IGeoBounded {
            readonly SmoothCurve curve;
            GeoCoordinate end;
            readonly LatLngRect bounds;

            public Placement(SmoothCurve curve, GeoCoordinate end) {
                this.curve = curve;
                this.end = end;
                bounds = curve.SampleTo(end);
            }

            public LatLngRect BoundingBox {
                get {
                    return bounds;
                }
            }

            /// <summary>
            /// Two placements count as equal only if the curves match and the end points are
            /// within distance. This equality decides what IndexOf returns in Next.
            /// </summary>
            public bool Equals(Placement other) {
                if ((curve.IsSameAs(other.curve, Length3.NaN))
                    && !end.IsWithinDistance(other.end, Length3.NaN))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Result of one Next call, holding each leg as a curve plus its end point.
        /// </summary>
        internal class Segment {
            int firstIndex;
            SmoothCurve firstCurve;
            GeoCoordinate firstEnd;
            int secondIndex;
            SmoothCurve secondCurve;
            GeoCoordinate secondEnd;

            public Segment(int firstIndex, SmoothCurve firstCurve, GeoCoordinate firstEnd, int secondIndex, SmoothCurve secondCurve, GeoCoordinate secondEnd) {
                this.firstIndex = firstIndex;
                this.firstCurve = firstCurve;
                this.firstEnd = firstEnd;
                this.secondIndex = secondIndex;
                this.secondCurve = secondCurve;
                this.secondEnd = secondEnd;
            }
            public SmoothCurve FirstCurve {
                get {
                    return firstCurve;
                }
            }

            public GeoCoordinate FirstEnd {
                get {
                    return firstEnd;
                }
            }

            public SmoothCurve SecondCurve {
                get {
                    return secondCurve;
                }
            }

            public GeoCoordinate SecondEnd {
                get {
                    return secondEnd;
                }
            }

        }

        /// <summary>
        /// Splits a chain into consecutive runs of roughly the square root of its length, each with
        /// the union rectangle of its legs. For 10 curves, Math.Sqrt gives 3.16, which is truncated
        /// to 3 before the configured addition. Begin and End mark each run's index range, and Next
        /// treats End as an exclusive bound.
        /// </summary>
        void BuildBlocks(ref System.Collections.Generic.List<Span2> blocks, System.Collections.Generic.List<SmoothCurve> curves, GeoCoordinate end) {
            var count = curves.Count;
            var blockSize = (int)Math.Sqrt(count) + Constants.GetInt(7318);
            blocks = new System.Collections.Generic.List<Span2>();
            var filled = Constants.GetInt(7322);
            var block = new Span2(Constants.GetInt(7326));
            for (var index = Constants.GetInt(7330); index < count; index += Constants.GetInt(7354)) {
                if (filled >= blockSize) {
                    // At index 0 nothing has been added to the starting block yet, so it is not
                    // stored.
                    if (index != 0) blocks.Add(block);
                    block = new Span2(index);
                    filled = Constants.GetInt(7334);
                }
                var rect = curves[index].SampleTo(index == count - Constants.GetInt(7338) ? end : curves[index + Constants.GetInt(7342)].Start);
                block.Rect = block.Rect.Union(ref rect);
                block.End = index + Constants.GetInt(7346);
                filled += Constants.GetInt(7350);
            }
            // Stores the last run, which may be shorter than blockSize. With an empty chain, this
            // is the only block and it keeps the default rectangle and End.
            blocks.Add(block);
        }

        /// <summary>
        /// Creates one placement per leg and sizes the cache to the union of all their rectangles,
        /// so the cache exists only after the loop. The constructor adds the placements afterwards.
        /// </summary>
        void BuildIndex(System.Collections.Generic.List<SmoothCurve> curves, GeoCoordinate end) {
            var count = curves.Count;
            placements = new System.Collections.Generic.List<Placement>();
            LatLngRect bounds = default(LatLngRect);
            for (var index = 0; index < count; ++index) {
                placements.Add(new Placement(curves[index], index == count - 1 ? end : curves[index + 1].Start));
                var box = placements.Last().BoundingBox;
                bounds = bounds.Union(ref box);
            }
            cache = new ItemCache<Placement>(bounds);
        }

        /// <summary>
        /// A run of chain indexes together with the union rectangle of its legs, built by
        /// BuildBlocks.
        /// </summary>
        struct Span2 {
            LatLngRect rect;
            int begin;
            int end;

            public Span2(int begin) {
                // Clearing the whole struct first gives Rect and End their defaults, so the first
                // Union in BuildBlocks grows from the default rectangle.
                this = default(Span2);
                this.Begin = begin;
            }

            public LatLngRect Rect {
                [Tag]
                get {
                    return rect;
                }

                set {
                    rect = value;
                }
            }

            public int Begin {
                [Tag]
                get {
                    return begin;
                }

                set {
                    begin = value;
                }
            }

            public int End {
                [Tag]
                get {
                    return end;
                }

                set {
                    end = value;
                }
            }

        }
    }
}
