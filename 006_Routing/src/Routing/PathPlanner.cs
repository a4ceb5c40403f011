/*
 * Maps map coordinates to rotated screen pixels around a movable center, and back again. It also
 * clips polylines, rings and curved edges to rectangles derived from the current view. Refresh, or
 * FitTo for a north-up fit, recomputes the paired forward and inverse matrices, visibleArea and
 * the inner and outer SearchBounds from the center, zoom, rotation, base resolution and view size.
 * The navigation methods change that state and then call Refresh, or call Recenter to keep a
 * chosen pixel over the same place. Clipping wraps each projected point in a ScanEvent holding its
 * longitude unwrapped against the center and its outcode. Segment handlers cut paths at the wrap
 * seam and the rectangle edges before converting to screen space.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal partial class PathPlanner
        : IRecordReader<HexCoordinate>, IVoyageLeg, ILegacyReader, IRecordReader<TileIndex2>
    {
        /// <summary>
        /// Passed unchanged to every ComputeScaleFactors call, so it shapes the per-latitude scale
        /// factors used by Refresh and FitTo.
        /// </summary>
        private readonly DisplayMode displayMode;

        /// <summary>
        /// Supplies Project, Forward, Inverse and GetY. Every conversion between map and projected
        /// space in this class goes through it.
        /// </summary>
        private Projection projection;

        /// <summary>
        /// Bounds passed to the constructor with North and South clamped into constant ranges.
        /// Refresh keeps the view center inside it, inset by a margin.
        /// </summary>
        private LatLngRect chartLimits;

        /// <summary>
        /// A projected path vertex prepared for clipping: its point, its longitude unwrapped
        /// against the view center, and its outcode against one SearchBounds. Outcode zero means
        /// the vertex is inside on both axes.
        /// </summary>
        private struct ScanEvent
        {
            /// <summary>
            /// The wrapped point as returned by the projection; clip code reads its Row and
            /// RawLongitude.
            /// </summary>
            private ScaledPoint point;

            /// <summary>
            /// Longitude after UnwrapLongitude, so neighbouring vertices near the seam compare on
            /// one continuous scale. Kept as long because unwrapping adds or removes a full circle.
            /// </summary>
            private long sweepX;

            /// <summary>
            /// Outcode bits from ComputeOutcode. Callers test it for zero (inside) and AND two
            /// events' flags to detect edges lying wholly beyond one side.
            /// </summary>
            private int flags;

            /// <summary>
            /// Builds an event from a projected point: unwraps its raw longitude against the
            /// reference, then classifies the row and the unwrapped value against the bounds.
            /// </summary>
            public ScanEvent(ScaledPoint scaledPoint, int referenceLongitude, ref SearchBounds searchBounds)
            {
                point = scaledPoint;
                sweepX = PathPlanner.UnwrapLongitude(scaledPoint.RawLongitude, referenceLongitude);
                flags = PathPlanner.ComputeOutcode(scaledPoint.Row, sweepX, ref searchBounds);
            }

            /// <summary>
            /// Builds an event from a row and an already unwrapped sweep, as the clip routines do
            /// when they place a point on a rectangle edge. The stored point gets the re-wrapped
            /// longitude; sweepX keeps the unwrapped one.
            /// </summary>
            public ScanEvent(int row, long sweep, int referenceLongitude, ref SearchBounds searchBounds)
            {
                point = new ScaledPoint(row, PathPlanner.WrapLongitude(sweep, referenceLongitude));
                sweepX = sweep;
                flags = PathPlanner.ComputeOutcode(row, sweepX, ref searchBounds);
            }

            /// <summary>
            /// Field-by-field copy. ClipToBounds starts from a copy of the outside event and
            /// replaces it as each axis is clipped.
            /// </summary>
            internal ScanEvent(ScanEvent other)
            {
                point = other.point;
                sweepX = other.sweepX;
                flags = other.flags;
            }

            public ScaledPoint GetPoint()
            {
                return point;
            }

            public long GetSweepX()
            {
                return sweepX;
            }

            public int GetFlags()
            {
                return flags;
            }
        }

        /// <summary>
        /// Orientation vector handed to each RegionClipper. Refresh builds it from the rotation's
        /// cosine and sine; FitTo uses two constants.
        /// </summary>
        private FloatVector axis;

        /// <summary>
        /// Viewport size in pixels. Its setter also moves viewCenter to the middle of the new size.
        /// </summary>
        private IntVector viewSize;

        /// <summary>
        /// One clip rectangle in several coordinate forms: pixel bounds, the geographic rectangle,
        /// the projected row limits and the unwrapped east and west longitudes. It also holds the
        /// center row and sweep that AddRingSegment uses to count crossings.
        /// </summary>
        private struct SearchBounds
        {
            /// <summary>
            /// Pixel rectangle: the padded area intersected with the envelope of the four projected
            /// corners of gridRect. Clippers work against it in screen space.
            /// </summary>
            internal IntBounds bounds;

            /// <summary>
            /// Geographic rectangle produced by UnprojectArea. It is used for source queries,
            /// polygon splitting and the InnerSearchArea and OuterSearchArea properties.
            /// </summary>
            internal readonly LatLngRect gridRect;

            /// <summary>
            /// Projected rectangle of gridRect. ComputeOutcode and the clip routines compare a
            /// point's Row against its StartX and EndX.
            /// </summary>
            internal IntRect limits;

            /// <summary>
            /// Unwrapped longitude of the right edge of gridRect. Sweeps above it set an outcode
            /// bit, and seam clipping snaps to it on the east side.
            /// </summary>
            internal long maxEast;

            /// <summary>
            /// Unwrapped longitude of the left edge, the western counterpart of maxEast.
            /// </summary>
            internal long minEast;

            /// <summary>
            /// Holds the projected Row of the gridRect center. AddRingSegment compares vertex rows
            /// with it to classify where an edge crosses sweepLimit.
            /// </summary>
            internal int pixelWidth;

            /// <summary>
            /// Unwrapped longitude of the gridRect center. An edge whose endpoints fall on
            /// different sides of it changes one of the RegionClipper depth counters.
            /// </summary>
            internal long sweepLimit;

            /// <summary>
            /// The rectangle is taken from the planner's current view, so this must be built only
            /// after the screen transform in the planner has been set up. Refresh and FitTo
            /// build it as their last steps for this reason.
            /// </summary>
            internal SearchBounds(PathPlanner planner, IntBounds area, int padding, int referenceLongitude)
            {
                // The padding is added to four per-side constants before expansion, so the
                // geographic rectangle can extend past the pixel padding used further down.
                gridRect = planner.UnprojectArea(area, new IntBounds(padding + Constants.GetInt(12432), padding + Constants.GetInt(12436), padding + Constants.GetInt(12440), padding + Constants.GetInt(12444)));
                // Both edges are unwrapped against the same reference as every ScanEvent, so sweep
                // comparisons in ComputeOutcode stay consistent across the seam.
                maxEast = PathPlanner.UnwrapLongitude(gridRect.Right, referenceLongitude);
                minEast = PathPlanner.UnwrapLongitude(gridRect.Left, referenceLongitude);
                pixelWidth = planner.projection.Project(gridRect.Center).Row;
                sweepLimit = PathPlanner.UnwrapLongitude(gridRect.Center.RawLongitude, referenceLongitude);
                limits = planner.projection.Project(gridRect);
                // Each corner goes through TryProject only for its screen position. The visibility
                // result is not read, so corners outside the view still count.
                HexCoordinate corner = gridRect.NorthWest;
                planner.TryProject(out FloatPoint first, in corner);
                corner = gridRect.NorthEast;
                planner.TryProject(out FloatPoint second, in corner);
                corner = gridRect.SouthEast;
                planner.TryProject(out FloatPoint third, in corner);
                corner = gridRect.SouthWest;
                planner.TryProject(out FloatPoint fourth, in corner);
                // Ceiling on the minimum and Floor on the maximum keep the integer envelope inside
                // the projected corners. For example, corner x values 10.2, 50.7, 49.1 and 11.0
                // give 11 and 50.
                float[] minXValues = new float[Constants.GetInt(12448)];
                minXValues[Constants.GetInt(12452)] = first.X;
                minXValues[Constants.GetInt(12456)] = second.X;
                minXValues[Constants.GetInt(12460)] = third.X;
                minXValues[Constants.GetInt(12464)] = fourth.X;
                long minX = (long)Math.Ceiling((double)MathExtensions.MinOf(minXValues));
                float[] maxXValues = new float[Constants.GetInt(12468)];
                maxXValues[Constants.GetInt(12472)] = first.X;
                maxXValues[Constants.GetInt(12476)] = second.X;
                maxXValues[Constants.GetInt(12480)] = third.X;
                maxXValues[Constants.GetInt(12484)] = fourth.X;
                long maxX = (long)Math.Floor((double)MathExtensions.MaxOf(maxXValues));
                float[] minYValues = new float[Constants.GetInt(12488)];
                minYValues[Constants.GetInt(12492)] = first.Y;
                minYValues[Constants.GetInt(12496)] = second.Y;
                minYValues[Constants.GetInt(12500)] = third.Y;
                minYValues[Constants.GetInt(12504)] = fourth.Y;
                long minY = (long)Math.Ceiling((double)MathExtensions.MinOf(minYValues));
                float[] maxYValues = new float[Constants.GetInt(12508)];
                maxYValues[Constants.GetInt(12512)] = first.Y;
                maxYValues[Constants.GetInt(12516)] = second.Y;
                maxYValues[Constants.GetInt(12520)] = third.Y;
                maxYValues[Constants.GetInt(12524)] = fourth.Y;
                long maxY = (long)Math.Floor((double)MathExtensions.MaxOf(maxYValues));
                // Each side takes the tighter of the padded area and the corner envelope. For
                // example, area MinX 0 with padding 8 gives -8; against an envelope minimum of 11
                // the result is 11.
                bounds.MinX = (int)Math.Max((long)(area.MinX - padding), minX);
                bounds.MaxX = (int)Math.Min((long)(area.MaxX + padding), maxX);
                bounds.MinY = (int)Math.Max((long)(area.MinY - padding), minY);
                bounds.MaxY = (int)Math.Min((long)(area.MaxY + padding), maxY);
            }
        }

        /// <summary>
        /// Pixel rectangle inside the view. Pixels in it take the other result in the final check
        /// of TryProject and TryUnproject.
        /// </summary>
        private IntBounds excludedArea;

        /// <summary>
        /// Geographic extent of the view: computed by UnprojectArea with constant padding in
        /// Refresh, or copied straight from the argument in FitTo. TryProject and TryUnproject test
        /// coordinates against it.
        /// </summary>
        private LatLngRect visibleArea;

        /// <summary>
        /// The toScreen matrix maps a longitude offset and a scaled Mercator offset from the center
        /// to pixel offsets. The fromScreen fields hold its inverse. Refresh and FitTo always
        /// set both sets together.
        /// </summary>
        private double toScreen11;

        private double toScreen12;

        private double toScreen21;

        private double toScreen22;

        /// <summary>
        /// Pixel padding for innerBounds, set through SearchMargin. The outer bounds use a constant
        /// padding instead.
        /// </summary>
        private int margin;

        /// <summary>
        /// Inverse matrix, read only by FromScreen, which turns pixel offsets from viewCenter into
        /// a raw longitude offset and a scaled Mercator offset.
        /// </summary>
        private double fromScreen11;

        private double fromScreen12;

        private double fromScreen21;

        private double fromScreen22;

        /// <summary>
        /// The view center in raw units. Refresh replaces it with the clamped center, so a value
        /// assigned before Refresh may shift.
        /// </summary>
        private HexCoordinate center;

        /// <summary>
        /// Projected y of the clamped center latitude. ToScreen measures vertical offsets from it
        /// and FromScreen adds offsets back to it.
        /// </summary>
        private double centerMercatorY;

        /// <summary>
        /// View rotation. Refresh and UnprojectArea read it; FitTo resets it to zero.
        /// </summary>
        private Angle2 rotation;

        /// <summary>
        /// Factors from ComputeScaleFactors at the clamped center latitude. Refresh divides the
        /// unit size by them to get pixel sizes; FitTo sets constants.
        /// </summary>
        private double scaleX;

        private double scaleY;

        /// <summary>
        /// Bound to the projection's Project overloads once in the constructor, so the generic clip
        /// cores can project either element type through one delegate.
        /// </summary>
        private Func<HexCoordinate, ScaledPoint> hexToScaled;

        /// <summary>
        /// Ground size per unit before zoom. Refresh, SetCenter and SegmentTolerance multiply it by
        /// zoom; FitTo divides by it to derive zoom.
        /// </summary>
        private Length3 baseResolution;

        /// <summary>
        /// Set from IsNorthUp at the end of Refresh and FitTo.
        /// </summary>
        private bool isAligned;

        private int zoom;

        /// <summary>
        /// Pixel position that the center maps to. Every screen transform adds or subtracts it.
        /// </summary>
        private GridPoint viewCenter;

        /// <summary>
        /// The bounds the ring clipping works against. Both Refresh and FitTo set it to
        /// innerBounds. outerBounds uses a separate padding and is exposed only through OuterSearchArea.
        /// </summary>
        private SearchBounds activeBounds;

        /// <summary>
        /// Bounds with a constant pixel padding. TryClipRouteCore clips against it, and
        /// OuterSearchArea reports its gridRect.
        /// </summary>
        private SearchBounds outerBounds;

        private Func<TileIndex2, ScaledPoint> tileToScaled;

        /// <summary>
        /// Bounds padded by margin. TryClipRecordsCore, AddInterval and Subdivide clip against it
        /// directly rather than through activeBounds.
        /// </summary>
        private SearchBounds innerBounds;

        /// <summary>
        /// Pixel rectangle of the viewport around viewCenter, rebuilt by Refresh and FitTo.
        /// Visibility tests and UnprojectArea use it.
        /// </summary>
        private IntBounds viewBounds;

        internal PathPlanner(Projection sourceProjection, LatLngRect bounds)
        {
            // The projection and its delegates are set first, because the final Refresh reads
            // every field assigned here.
            projection = sourceProjection;
            hexToScaled = new Func<HexCoordinate, ScaledPoint>(projection.Project);
            tileToScaled = new Func<TileIndex2, ScaledPoint>(projection.Project);
            baseResolution = Length3.FromMeters(Constants.GetDouble(10976));
            // Only North and South are clamped, each into its own constant range; West and East
            // are taken as given.
            chartLimits = new LatLngRect(MathExtensions.Clamp(bounds.North, Constants.GetDouble(10984), Constants.GetDouble(10992)), MathExtensions.Clamp(bounds.South, Constants.GetDouble(11000), Constants.GetDouble(11008)), bounds.West, bounds.East, (Phase2)Constants.GetInt(11016));
            displayMode = (DisplayMode)Constants.GetInt(11020);
            zoom = Constants.GetInt(11024);
            center = new HexCoordinate(Constants.GetDouble(11028), Constants.GetDouble(11036), (Phase2)Constants.GetInt(11044));
            centerMercatorY = Constants.GetDouble(11048);
            scaleX = Constants.GetDouble(11056);
            scaleY = Constants.GetDouble(11064);
            viewCenter = new GridPoint(Constants.GetInt(11072), Constants.GetInt(11076));
            viewSize = new IntVector(Constants.GetInt(11080), Constants.GetInt(11084));
            margin = Constants.GetInt(11088);
            excludedArea = new IntBounds(Constants.GetInt(11092), Constants.GetInt(11096), Constants.GetInt(11100), Constants.GetInt(11104));
            rotation = Angle2.FromRadians(Constants.GetDouble(11108));
            // Refresh clamps the initial center to chartLimits and derives the transforms,
            // visibleArea and both SearchBounds from the constants above.
            Refresh();
        }

        /// <summary>
        /// Zooms and centers the view so the whole area fits. The vertical and horizontal extents
        /// are each converted into a required zoom for the current view size and base resolution, and the
        /// larger one wins so that neither direction gets cropped.
        /// </summary>
        public void ZoomToArea(LatLngRect area)
        {
            // The latitude extent is measured in projected units, so the middle taken below is the
            // projected midpoint rather than the midpoint in degrees.
            double latitudeSpan = Math.Abs(projection.Forward(area.North) - projection.Forward(area.South));
            double middleY = (projection.Forward(area.North) + projection.Forward(area.South)) / Constants.GetDouble(9632);
            double centerLatitude = projection.Inverse(middleY);
            double verticalExtent = latitudeSpan * Constants.GetDouble(9640) * Constants.GetDouble(9648);
            IntBounds view = ViewBounds;
            double viewHeight = view.Height;
            Length3 scale = BaseResolution;
            double verticalZoom = verticalExtent / (viewHeight * scale.GetMeters());
            Angle5 longitudeSpan = area.LongitudeSpan;
            double horizontalExtent = longitudeSpan.Value * Constants.GetDouble(9656) * Constants.GetDouble(9664);
            view = ViewBounds;
            double viewWidth = view.Width;
            scale = BaseResolution;
            double horizontalZoom = horizontalExtent / (viewWidth * scale.GetMeters());
            // Truncating to int drops the fraction. For example, ratios 3.7 and 5.2 give a
            // required value of 5.
            int required = (int)Math.Max(verticalZoom, horizontalZoom);
            // FindNearest picks a table level from required using a constant direction. If that
            // level is below a constant multiple of required, a second search starts from it with
            // another direction constant.
            int level = SearchTables.FindNearest(required, (SearchTables.Direction2)Constants.GetInt(9672));
            if (level < Constants.GetDouble(9676) * required)
            {
                level = SearchTables.FindNearest(level, (SearchTables.Direction2)Constants.GetInt(9684));
            }

            // Zoom is set before the center, so SetCenter's reach test uses the new zoom times the
            // base resolution.
            SetZoomLevel(level, GridPoint.Invalid);

            SetCenter(GeoCoordinate.Create2(centerLatitude, area.Center.Longitude, (Phase2)Constants.GetInt(9688)), GridPoint.Invalid);
        }

        public Length3 BaseResolution
        {
            get
            {
                return baseResolution;
            }

            set
            {
                // Changing the resolution changes the scale, so Refresh rebuilds the transforms
                // and the search bounds.
                baseResolution = value;
                Refresh();
            }
        }

        public int SearchMargin
        {
            get
            {
                return margin;
            }

            set
            {
                // Refresh is needed because innerBounds is padded by this margin.
                margin = value;
                Refresh();
            }
        }

        public IntVector ViewSize
        {
            get
            {
                return viewSize;
            }

            set
            {
                viewSize = value;
                // Each axis of the new center is (size plus a constant) divided by a constant, in
                // integer arithmetic, before Refresh rebuilds viewBounds around it.
                viewCenter = new GridPoint((viewSize.X + Constants.GetInt(9692)) / Constants.GetInt(9696), (viewSize.Y + Constants.GetInt(9700)) / Constants.GetInt(9704));
                Refresh();
            }
        }

        /// <summary>
        /// Forward transform for a projected point: a longitude offset unwrapped against the
        /// center, and a Mercator offset scaled by CoordinateConverter.Scale, go through the
        /// toScreen matrix and are shifted by viewCenter.
        /// </summary>
        private void ToScreen(out FloatPoint screenPoint, in ScaledPoint point)
        {
            var copy = point;
            // Unwrapping keeps a point just across the seam near the center instead of a full
            // circle away, so the pixel x stays continuous.
            double dx = UnwrapLongitude(copy.RawLongitude, center.RawLongitude) - center.RawLongitude;
            copy = point;
            double dy = (copy.MercatorY - centerMercatorY) * CoordinateConverter.Scale;
            float x = (float)(toScreen11 * dx + toScreen12 * dy + viewCenter.X);
            float y = (float)(toScreen21 * dx + toScreen22 * dy + viewCenter.Y);
            screenPoint = new FloatPoint(x, y);
        }

        private void ToScreen(out FloatPoint screenPoint, in HexCoordinate coordinate)
        {
            // Same transform as the ScaledPoint overload, but the Mercator y comes from
            // projection.GetY for the coordinate.
            double dx = UnwrapLongitude(coordinate.RawLongitude, center.RawLongitude) - center.RawLongitude;
            double dy = (MercatorY(coordinate) - centerMercatorY) * CoordinateConverter.Scale;
            float x = (float)(toScreen11 * dx + toScreen12 * dy + viewCenter.X);
            float y = (float)(toScreen21 * dx + toScreen22 * dy + viewCenter.Y);
            screenPoint = new FloatPoint(x, y);
        }

        /// <summary>
        /// Uses the event's stored sweep instead of unwrapping again, so the pixel position matches
        /// the longitude used for that event's outcode.
        /// </summary>
        private FloatPoint ToScreen(in ScanEvent sweepEvent)
        {
            var copy = sweepEvent;
            double dx = copy.GetSweepX() - center.RawLongitude;
            copy = sweepEvent;
            ScaledPoint point = copy.GetPoint();
            double dy = (point.MercatorY - centerMercatorY) * CoordinateConverter.Scale;
            return new FloatPoint((float)(toScreen11 * dx + toScreen12 * dy + viewCenter.X), (float)(toScreen21 * dx + toScreen22 * dy + viewCenter.Y));
        }

        /// <summary>
        /// screenPoint is set in every case. The returned result depends on visibleArea, viewBounds
        /// and excludedArea, tested in that order.
        /// </summary>
        public bool TryProject(out FloatPoint screenPoint, in HexCoordinate coordinate)
        {
            ToScreen(out screenPoint, in coordinate);
            if (visibleArea.Contains(coordinate))
            {
                // Pixel coordinates are truncated toward zero before the viewBounds and
                // excludedArea tests.
                var pixel = new GridPoint((int)screenPoint.X, (int)screenPoint.Y);
                if (viewBounds.Contains(pixel))
                {
                    if (!excludedArea.Contains(pixel))
                    {
                        return Constants.GetInt(9708) != 0;
                    }
                }
            }

            return Constants.GetInt(9712) != 0;
        }

        public FloatPoint Project(in HexCoordinate coordinate)
        {
            ToScreen(out FloatPoint screenPoint, in coordinate);
            return screenPoint;
        }

        /// <summary>
        /// FromScreen returns clamped, rounded raw values. Longitude is first folded once into the
        /// half-circle range.
        /// </summary>
        public bool TryUnproject(out HexCoordinate coordinate, in FloatPoint screenPoint)
        {
            FromScreen(out long latitude, out long longitude, screenPoint);
            if (longitude > CoordinateConverter.HalfCircle)
            {
                longitude -= CoordinateConverter.FullCircle;
            }
            else if (longitude < -CoordinateConverter.HalfCircle)
            {
                longitude += CoordinateConverter.FullCircle;
            }

            // If the values are still out of range, latitude is clamped and longitude folded
            // repeatedly. The coordinate is returned with a constant result, skipping the
            // visibility tests.
            if (latitude < -CoordinateConverter.MaxLatitude ||
                latitude > CoordinateConverter.MaxLatitude ||
                longitude < -CoordinateConverter.HalfCircle ||
                longitude > CoordinateConverter.HalfCircle)
            {
                latitude = MathExtensions.Clamp(latitude, -CoordinateConverter.MaxLatitude, (long)CoordinateConverter.MaxLatitude);
                while (longitude > CoordinateConverter.HalfCircle)
                {
                    longitude -= CoordinateConverter.FullCircle;
                }

                while (longitude < -CoordinateConverter.HalfCircle)
                {
                    longitude += CoordinateConverter.FullCircle;
                }

                coordinate = new HexCoordinate((int)latitude, (int)longitude);
                return Constants.GetInt(9716) != 0;
            }

            // Within range, the coordinate goes through the same visibleArea, viewBounds and
            // excludedArea tests as TryProject.
            coordinate = new HexCoordinate((int)latitude, (int)longitude);
            if (visibleArea.Contains(coordinate))
            {
                var pixel = new GridPoint((int)screenPoint.X, (int)screenPoint.Y);
                if (viewBounds.Contains(pixel))
                {
                    return (excludedArea.Contains(pixel) ? 1 : 0) == Constants.GetInt(9720);
                }

                return Constants.GetInt(9724) != 0;
            }

            return Constants.GetInt(9728) != 0;
        }

        /// <summary>
        /// Each interval appends its clipped pieces to the one shared PolylineSet, which starts
        /// from its default value.
        /// </summary>
        public bool TryClipEdges(out PolylineSet lines, IEnumerable<Interval> intervals)
        {
            lines = default(PolylineSet);
            using (var enumerator = intervals.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var interval = enumerator.Current;
                    AddInterval(ref lines, interval);
                }
            }

            // TrimLast runs once after all intervals. The result compares the set's emptiness with
            // a constant.
            lines.TrimLast();
            return (lines.IsEmpty ? 1 : 0) == Constants.GetInt(9732);
        }

        public bool TryClipEdge(out PolylineSet lines, Interval interval)
        {
            lines = default(PolylineSet);
            AddInterval(ref lines, interval);
            lines.TrimLast();
            return (lines.IsEmpty ? 1 : 0) == Constants.GetInt(9736);
        }

        /// <summary>
        /// Intervals that are not IsValid add nothing. Each endpoint keeps its source value with
        /// its projected point, so Subdivide can ask for source midpoints and reproject them.
        /// </summary>
        private void AddInterval(ref PolylineSet lines, Interval interval)
        {
            if (interval.IsValid)
            {
                var start = new ClipResultFromSource(interval.Start, projection.Project(interval.Start), this);
                var end = new ClipResultFromSource(interval.End, projection.Project(interval.End), this);
                // The LineClipper is built on innerBounds, not activeBounds.
                var clipper = new LineClipper(interval, new FloatBounds(innerBounds.bounds));
                var kind = interval.Kind;
                // Interval.Kind picks one of three tolerance and depth pairs for Subdivide: the
                // zero kind, one constant kind, or any other.
                if (kind == 0)
                {
                    Subdivide(ref lines, clipper, start, end, Constants.GetDouble(9744), Constants.GetInt(9752));
                    return;
                }

                if (kind == (ToggleState3)Constants.GetInt(9740))
                {
                    Subdivide(ref lines, clipper, start, end, Constants.GetDouble(9756), Constants.GetInt(9764));
                    return;
                }

                Subdivide(ref lines, clipper, start, end, Constants.GetDouble(9768), Constants.GetInt(9776));
            }
        }

        /// <summary>
        /// Grows linearly with zoom. TryClipPolygon passes it to BuildSegments, so zoomed-out views
        /// get coarser densification.
        /// </summary>
        public Length3 SegmentTolerance
        {
            get
            {
                return Length3.FromMeters(Constants.GetDouble(9780)) * (double)zoom;
            }
        }

        /// <summary>
        /// Split divides the polygon along activeBounds.gridRect into zero, one or two parts. Each
        /// part is densified with SegmentTolerance and clipped as a ring into the same set.
        /// </summary>
        public bool TryClipPolygon(out RingSet2 rings, Polygon2 polygon)
        {
            rings = default(RingSet2);
            // Zero parts returns a constant result at once and leaves rings at its default value.
            switch (polygon.Split(out var first, out var second, activeBounds.gridRect))
            {
                case 0:
                    return Constants.GetInt(9812) != 0;
                case 1:
                    var onlyPart = first.BuildSegments(SegmentTolerance);
                    AddRing(ref rings, onlyPart);
                    break;
                case 2:
                    var firstPart = first.BuildSegments(SegmentTolerance);
                    AddRing(ref rings, firstPart);
                    var secondPart = second.BuildSegments(SegmentTolerance);
                    AddRing(ref rings, secondPart);
                    break;
                // Split is expected to report zero, one or two parts; any other count throws.
                default:
                    throw new ArithmeticException(Messages.Get(108));
            }

            return (rings.IsEmpty ? 1 : 0) == Constants.GetInt(9816);
        }

        /// <summary>
        /// Clips a single closed ring against activeBounds and returns the set, which may be empty.
        /// </summary>
        public RingSet2 ClipRing(List<HexCoordinate> points)
        {
            var rings = default(RingSet2);
            AddRing(ref rings, points);
            return rings;
        }

        /// <summary>
        /// Sets one bit per violated side: row above or below the limits, sweep east of maxEast or
        /// west of minEast. A point east of the rectangle with its row in range gets only the east
        /// bit.
        /// </summary>
        private static int ComputeOutcode(int row, long sweep, ref SearchBounds searchBounds)
        {
            int outcode = Constants.GetInt(9820);
            if (row > searchBounds.limits.EndX)
            {
                outcode |= Constants.GetInt(9824);
            }

            if (row < searchBounds.limits.StartX)
            {
                outcode |= Constants.GetInt(9828);
            }

            if (sweep > searchBounds.maxEast)
            {
                outcode |= Constants.GetInt(9832);
            }

            if (sweep < searchBounds.minEast)
            {
                outcode |= Constants.GetInt(9836);
            }

            return outcode;
        }

        /// <summary>
        /// Clips a closed ring. Each vertex becomes a ScanEvent against activeBounds, each
        /// consecutive pair is one edge, and a final edge joins the last vertex back to the first.
        /// </summary>
        private void AddRing(ref RingSet2 rings, List<HexCoordinate> points)
        {
            // Rings with fewer than a constant number of vertices add nothing.
            if (points.Count < Constants.GetInt(9840))
            {
                return;
            }

            HexCoordinate point = points.First();
            // Unwrapping against the center keeps the whole ring on one continuous longitude scale
            // for the seam tests in AddRingSegment.
            var first = new ScanEvent(projection.Project(point), center.RawLongitude, ref activeBounds);
            var previous = first;
            // The region clipper starts at the first vertex's screen position and uses the axis
            // vector set in Refresh or FitTo.
            var clipper = new RegionClipper(activeBounds.bounds, axis, ToScreen(in first));
            for (int index = Constants.GetInt(9844); index < points.Count; index += Constants.GetInt(9848))
            {
                point = points[index];
                var current = new ScanEvent(projection.Project(point), center.RawLongitude, ref activeBounds);
                AddRingSegment(ref clipper, previous, current, ref activeBounds);
                previous = current;
            }

            // The closing edge back to the first event completes the ring, so the RegionClipper
            // depth counters cover every edge.
            AddRingSegment(ref clipper, previous, first, ref activeBounds);
            // Flush writes the collected groups into rings. An empty PolylineSet is passed as the
            // second argument.
            clipper.Flush(ref rings, default(PolylineSet));
        }

        /// <summary>
        /// Unwraps both longitudes against the same reference and reports a seam crossing when they
        /// differ by more than half a circle.
        /// </summary>
        private static bool CrossesSeam(ScaledPoint first, ScaledPoint second, int referenceLongitude)
        {
            long firstSweep = UnwrapLongitude(first.RawLongitude, referenceLongitude);
            long secondSweep = UnwrapLongitude(second.RawLongitude, referenceLongitude);
            return Math.Abs(firstSweep - secondSweep) > CoordinateConverter.HalfCircle;
        }

        /// <summary>
        /// Recursively refines a curved edge in screen space. Each step reprojects the source
        /// midpoint, measures its deviation from the straight chord, and drops halves that cannot
        /// reach the clip box. Halves are emitted as straight lines once flat enough or once depth
        /// runs out.
        /// </summary>
        private void Subdivide(ref PolylineSet lines, LineClipper clipper, ClipResultFromSource from, ClipResultFromSource to, double tolerance, int depth)
        {
            bool crossesSeam = CrossesSeam(from.Window, to.Window, center.RawLongitude);
            // At or below a constant depth floor the edge is emitted straight, or dropped if it
            // crosses the seam.
            if (depth <= Constants.GetInt(9852))
            {
                if (!crossesSeam)
                {
                    clipper.ClipLine(ref lines, from.Point, to.Point);
                }

                return;
            }

            double x1 = from.Point.X;
            double y1 = from.Point.Y;
            double x2 = to.Point.X;
            double y2 = to.Point.Y;
            double lengthSquared = Math.Pow(x2 - x1, Constants.GetDouble(9856)) + Math.Pow(y2 - y1, Constants.GetDouble(9864));
            // Short screen segments stop early, but only when depth is also below a constant.
            if (lengthSquared < Constants.GetDouble(9872))
            {
                if (depth < Constants.GetInt(9880))
                {
                    if (!crossesSeam)
                    {
                        clipper.ClipLine(ref lines, from.Point, to.Point);
                    }

                    return;
                }
            }

            // The midpoint is taken in source terms by clipper.Range and then projected. Any
            // curvature of the projection shows up as a gap between the middle point and the chord
            // midpoint.
            var midpoint = clipper.Range.MidpointOf(from.Context, to.Context);
            var middle = new ClipResultFromSource(midpoint, projection.Project(midpoint), this);
            // Seam-crossing edges are never emitted directly. At shallow depth, one whose raw
            // longitude gap falls outside a constant window is dropped. Otherwise both halves
            // recurse with reduced depth until the half that crosses is found.
            if (crossesSeam)
            {
                if (depth < Constants.GetInt(9884))
                {
                    uint gap = AbsDifference(from.Window.RawLongitude, to.Window.RawLongitude);
                    if (gap < (uint)Constants.GetInt(9888) || gap > (uint)(Constants.GetInt(9892) * CoordinateConverter.Scale - Constants.GetInt(9896)))
                    {
                        return;
                    }
                }

                Subdivide(ref lines, clipper, from, middle, tolerance, depth - Constants.GetInt(9900));
                Subdivide(ref lines, clipper, middle, to, tolerance, depth - Constants.GetInt(9904));
                return;
            }

            // Chord midpoint in screen space. keepFirst and keepSecond start from constants and
            // may be cleared by the box tests below.
            double chordX = (x1 + x2) / Constants.GetDouble(9908);
            double chordY = (y1 + y2) / Constants.GetDouble(9916);
            double midX = middle.Point.X;
            double midY = middle.Point.Y;
            bool keepFirst = (byte)Constants.GetInt(9924) != 0;
            bool keepSecond = (byte)Constants.GetInt(9928) != 0;
            var box = new FloatBounds(innerBounds.bounds);
            // sides collects SideFlag for each box corner relative to the line through the chord
            // midpoint and the projected midpoint. When it equals one of two constants, the sign
            // of the start point on that line decides which half may be dropped.
            if (midX != chordX || midY != chordY)
            {
                int sides = Constants.GetInt(9932);
                sides |= SideFlag((box.MinY - chordY) * (midX - chordX) - (box.MinX - chordX) * (midY - chordY));
                sides |= SideFlag((box.MinY - chordY) * (midX - chordX) - (box.MaxX - chordX) * (midY - chordY));
                sides |= SideFlag((box.MaxY - chordY) * (midX - chordX) - (box.MinX - chordX) * (midY - chordY));
                sides |= SideFlag((box.MaxY - chordY) * (midX - chordX) - (box.MaxX - chordX) * (midY - chordY));
                if (sides == Constants.GetInt(9936))
                {
                    var side = (y1 - chordY) * (midX - chordX) - (x1 - chordX) * (midY - chordY);
                    if (side < Constants.GetDouble(9944))
                    {
                        keepSecond = (byte)Constants.GetInt(9952) != 0;
                    }
                    else if (side > Constants.GetDouble(9956))
                    {
                        keepFirst = (byte)Constants.GetInt(9964) != 0;
                    }
                }
                else if (sides == Constants.GetInt(9940))
                {
                    var side = (y1 - chordY) * (midX - chordX) - (x1 - chordX) * (midY - chordY);
                    if (side < Constants.GetDouble(9968))
                    {
                        keepFirst = (byte)Constants.GetInt(9976) != 0;
                    }
                    else if (side > Constants.GetDouble(9980))
                    {
                        keepSecond = (byte)Constants.GetInt(9988) != 0;
                    }
                }
            }

            // Deviation is measured from the midpoint offset against the chord direction and
            // divided by lengthSquared. A constant floor on that divisor avoids dividing by zero
            // for degenerate chords.
            double deviation = Math.Pow((midX - chordX) * (y1 - y2) - (midY - chordY) * (x1 - x2), Constants.GetDouble(9992)) / Math.Max(lengthSquared, Constants.GetDouble(10000));
            // Below a depth constant and within tolerance, the box is widened by a padding derived
            // from the deviation. A half whose two ends both lie beyond the same side of the
            // widened box is dropped.
            if (depth < Constants.GetInt(10008) && deviation < tolerance)
            {
                var expanded = new FloatBounds(box);
                float padding = (float)(Math.Sqrt(deviation) * Constants.GetDouble(10012));
                expanded = FloatBounds.Expand(expanded, new FloatBounds(padding, padding, padding, padding));
                if (keepFirst)
                {
                    if ((from.Point.Y < expanded.MinY && middle.Point.Y < expanded.MinY) ||
                        (from.Point.X < expanded.MinX && middle.Point.X < expanded.MinX) ||
                        (from.Point.X > expanded.MaxX && middle.Point.X > expanded.MaxX) ||
                        (from.Point.Y > expanded.MaxY && middle.Point.Y > expanded.MaxY))
                    {
                        keepFirst = (byte)Constants.GetInt(10020) != 0;
                    }
                }

                if (keepSecond)
                {
                    if ((to.Point.Y < expanded.MinY && middle.Point.Y < expanded.MinY) ||
                        (to.Point.X < expanded.MinX && middle.Point.X < expanded.MinX) ||
                        (to.Point.X > expanded.MaxX && middle.Point.X > expanded.MaxX) ||
                        (to.Point.Y > expanded.MaxY && middle.Point.Y > expanded.MaxY))
                    {
                        keepSecond = (byte)Constants.GetInt(10024) != 0;
                    }
                }
            }

            // When the deviation is below a constant and the tolerance lies within a constant
            // band, the kept halves are emitted as straight lines and recursion stops.
            if (deviation < Constants.GetDouble(10028))
            {
                if (tolerance < Constants.GetDouble(10036))
                {
                    if (tolerance >= Constants.GetDouble(10044))
                    {
                        if (!crossesSeam)
                        {
                            if (keepFirst)
                            {
                                clipper.ClipLine(ref lines, from.Point, middle.Point);
                            }

                            if (keepSecond)
                            {
                                clipper.ClipLine(ref lines, middle.Point, to.Point);
                            }
                        }

                        return;
                    }
                }
            }

            // Kept halves recurse with the measured deviation as their new tolerance. When both
            // are kept, the half whose endpoint is nearer the midpoint gets its depth divided by a
            // constant; the other gets depth minus a constant.
            if (keepFirst)
            {
                if (keepSecond)
                {
                    if (Math.Pow(midX - x1, Constants.GetDouble(10052)) + Math.Pow(midY - y1, Constants.GetDouble(10060)) < Math.Pow(midX - x2, Constants.GetDouble(10068)) + Math.Pow(midY - y2, Constants.GetDouble(10076)))
                    {
                        Subdivide(ref lines, clipper, from, middle, deviation, depth / Constants.GetInt(10084));
                        Subdivide(ref lines, clipper, middle, to, deviation, depth - Constants.GetInt(10088));
                    }
                    else
                    {
                        Subdivide(ref lines, clipper, from, middle, deviation, depth - Constants.GetInt(10092));
                        Subdivide(ref lines, clipper, middle, to, deviation, depth / Constants.GetInt(10096));
                    }

                    return;
                }

                Subdivide(ref lines, clipper, from, middle, deviation, depth - Constants.GetInt(10100));
                return;
            }

            if (keepSecond)
            {
                Subdivide(ref lines, clipper, middle, to, deviation, depth - Constants.GetInt(10104));
            }
        }

        /// <summary>
        /// Unsigned distance between two ints, subtracting the smaller from the larger. For
        /// example, -5 and 10 give 15.
        /// </summary>
        private static uint AbsDifference(int first, int second)
        {
            if (first < second)
            {
                return (uint)(second - first);
            }

            return (uint)(first - second);
        }

        /// <summary>
        /// Extends or closes the running point list for one polyline edge. An inside vertex is
        /// appended, a point is added where the edge enters or leaves the bounds, and the run is
        /// flushed as a polyline when the edge exits.
        /// </summary>
        private void ClipPolylineSegment(ref PolylineSet lines, List<ScaledPoint> points, ScanEvent previous, ScanEvent current, ref SearchBounds searchBounds)
        {
            // Seam case: the sweeps differ by more than half a circle. The seam point closes a run
            // leaving an inside vertex, or opens a new run reaching one. An edge with both ends
            // outside adds nothing.
            if (Math.Abs(current.GetSweepX() - previous.GetSweepX()) > CoordinateConverter.HalfCircle)
            {
                if (current.GetFlags() == 0 || previous.GetFlags() == 0)
                {
                    if (previous.GetFlags() == 0)
                    {
                        var exitPoint = ClipAtSeam(previous, current, ref searchBounds);
                        points.Add(exitPoint);
                        FlushPoints(ref lines, points);
                        points.Clear();
                    }

                    if (current.GetFlags() == 0)
                    {
                        var entryPoint = ClipAtSeam(current, previous, ref searchBounds);
                        points.Add(entryPoint);
                        points.Add(current.GetPoint());
                    }
                }
            }
            else if ((current.GetFlags() & previous.GetFlags()) == 0)
            {
                // Reached only when no outcode bit is shared, so the edge may pass through the
                // box. The entry point replaces the outside previous vertex.
                if (previous.GetFlags() != 0)
                {
                    var entryPoint = ClipToBounds(current, previous, previous.GetFlags(), ref searchBounds);
                    // An edge with both ends outside can miss the box. Its clipped point is kept
                    // only when its recomputed outcode is zero.
                    if (current.GetFlags() == 0 || ComputeOutcode(entryPoint.Row, UnwrapLongitude(entryPoint.RawLongitude, center.RawLongitude), ref searchBounds) == 0)
                    {
                        points.Add(entryPoint);
                    }
                }

                if (current.GetFlags() != 0)
                {
                    // Leaving the box: the exit point ends the run, which is flushed and cleared
                    // so the next entry starts a new polyline.
                    var exitPoint = ClipToBounds(previous, current, current.GetFlags(), ref searchBounds);
                    if (previous.GetFlags() == 0 || ComputeOutcode(exitPoint.Row, UnwrapLongitude(exitPoint.RawLongitude, center.RawLongitude), ref searchBounds) == 0)
                    {
                        points.Add(exitPoint);
                    }

                    FlushPoints(ref lines, points);
                    points.Clear();
                }
                else
                {
                    points.Add(current.GetPoint());
                }
            }
        }

        /// <summary>
        /// Turns the buffered points into screen segments between consecutive points. It does not
        /// clear the list; ClipPolylineSegment clears it after flushing.
        /// </summary>
        private void FlushPoints(ref PolylineSet lines, List<ScaledPoint> points)
        {
            // Runs shorter than a constant number of points are skipped.
            if (points.Count < Constants.GetInt(10108))
            {
                return;
            }

            // Capacity is reserved from the point count before the segments are added.
            lines.EnsureCapacity(points.Count);
            ScaledPoint point = points[Constants.GetInt(10112)];
            ToScreen(out FloatPoint previous, in point);
            for (int index = Constants.GetInt(10116); index < points.Count; index += Constants.GetInt(10120))
            {
                point = points[index];
                ToScreen(out FloatPoint current, in point);
                lines.AddSegment(previous, current);
                previous = current;
            }
        }

        /// <summary>
        /// Moves the outside event onto the bounds along the edge. The row limit is handled first,
        /// and the outcode is recomputed; then the east or west limit if still needed. Integer
        /// division truncates each interpolated value.
        /// </summary>
        private ScaledPoint ClipToBounds(ScanEvent inside, ScanEvent outside, int outcode, ref SearchBounds searchBounds)
        {
            // Starts from a copy so the caller's outside event is not changed.
            ScanEvent clipped = new ScanEvent(outside);
            ScaledPoint point;
            // A zero row difference would divide by zero, so that step is skipped and the event
            // keeps its position for the longitude step.
            if ((outcode & Constants.GetInt(10124)) != 0)
            {
                point = clipped.GetPoint();
                int outsideRow = point.Row;
                point = inside.GetPoint();
                long rowDelta = outsideRow - point.Row;
                if (rowDelta != 0)
                {
                    long outsideSweep = clipped.GetSweepX();
                    long insideSweep = inside.GetSweepX();
                    int edgeRow = ((outcode & Constants.GetInt(10128)) != 0) ? searchBounds.limits.EndX : searchBounds.limits.StartX;
                    long startSweep = insideSweep;
                    long sweepDelta = outsideSweep - insideSweep;
                    int targetRow = edgeRow;
                    point = inside.GetPoint();
                    // Example: inside at row 100, sweep 0; outside at row 300, sweep 400; EndX
                    // 200. This gives 0 + 400 * 100 / 200 = 200.
                    long edgeSweep = startSweep + sweepDelta * (targetRow - point.Row) / rowDelta;
                    clipped = new ScanEvent(edgeRow, edgeSweep, center.RawLongitude, ref searchBounds);
                    outcode = clipped.GetFlags();
                }
            }

            // Uses the outcode of the row-clipped event, so an edge already brought within the
            // longitude limits skips this step.
            if ((outcode & Constants.GetInt(10132)) != 0)
            {
                long clippedSweep = clipped.GetSweepX();
                long insideSweep = inside.GetSweepX();
                long sweepDelta = clippedSweep - insideSweep;
                if (sweepDelta != 0)
                {
                    long edgeSweep = ((outcode & Constants.GetInt(10136)) != 0) ? searchBounds.maxEast : searchBounds.minEast;
                    point = inside.GetPoint();
                    long insideRow = point.Row;
                    point = clipped.GetPoint();
                    int clippedRow = point.Row;
                    point = inside.GetPoint();
                    // Example: inside at row 50, sweep 0; clipped at row 150, sweep 400; maxEast
                    // 100. This gives 50 + 100 * 100 / 400 = 75.
                    long edgeRow = insideRow + (clippedRow - point.Row) * (edgeSweep - insideSweep) / sweepDelta;
                    clipped = new ScanEvent((int)edgeRow, edgeSweep, center.RawLongitude, ref searchBounds);
                }
            }

            return clipped.GetPoint();
        }

        /// <summary>
        /// Feeds one ring edge to the RegionClipper in screen space, like ClipPolylineSegment. It
        /// also updates the clipper's depth counters whenever the edge crosses the vertical line at
        /// sweepLimit, so regions with no edges in view can still be classified.
        /// </summary>
        private void AddRingSegment(ref RegionClipper clipper, ScanEvent previous, ScanEvent current, ref SearchBounds searchBounds)
        {
            // Seam edges are cut at the seam point: leaving closes the current group, entering
            // starts a fresh one at the seam point before the current vertex. Depth counting is
            // skipped for these edges.
            if (Math.Abs(current.GetSweepX() - previous.GetSweepX()) > CoordinateConverter.HalfCircle)
            {
                if (current.GetFlags() == 0 || previous.GetFlags() == 0)
                {
                    FloatPoint exitScreen;
                    ScaledPoint seamPoint;
                    if (previous.GetFlags() == 0)
                    {
                        seamPoint = ClipAtSeam(previous, current, ref searchBounds);
                        ToScreen(out exitScreen, in seamPoint);
                        clipper.ClipSegment(exitScreen);
                        clipper.StartNewGroup();
                    }

                    if (current.GetFlags() == 0)
                    {
                        seamPoint = ClipAtSeam(current, previous, ref searchBounds);
                        ToScreen(out FloatPoint entryScreen, in seamPoint);
                        clipper.ProcessPoint(entryScreen);
                        clipper.ClipSegment(entryScreen);
                        seamPoint = current.GetPoint();
                        ToScreen(out FloatPoint currentScreen, in seamPoint);
                        clipper.ClipSegment(currentScreen);
                    }
                }
            }
            else
            {
                // When the outcodes share no bit, an outside previous vertex goes to ProcessPoint
                // as a start point. A current vertex that lies outside ends the group.
                if ((current.GetFlags() & previous.GetFlags()) == 0)
                {
                    if (previous.GetFlags() != 0)
                    {
                        clipper.ProcessPoint(ToScreen(in previous));
                    }

                    if (current.GetFlags() != 0)
                    {
                        clipper.ClipSegment(ToScreen(in current));
                        clipper.StartNewGroup();
                    }
                    else
                    {
                        clipper.ClipSegment(ToScreen(in current));
                    }
                }

                // Relational operators bind tighter than !=, so this tests whether the two sweeps
                // lie on different sides of sweepLimit. It runs even for edges clipped away above.
                if (current.GetSweepX() > searchBounds.sweepLimit != previous.GetSweepX() > searchBounds.sweepLimit)
                {
                    // Above means a Row greater than the center row. If both ends agree, the
                    // crossing side is known; otherwise IsLeftOf decides. The direction of travel
                    // picks increment or decrement.
                    bool currentAbove = current.GetPoint().Row > searchBounds.pixelWidth;
                    bool previousAbove = previous.GetPoint().Row > searchBounds.pixelWidth;
                    if (currentAbove == previousAbove)
                    {
                        if (currentAbove)
                        {
                            if (current.GetSweepX() > searchBounds.sweepLimit)
                            {
                                clipper.IncrementHorizontalDepth();
                            }
                            else
                            {
                                clipper.DecrementHorizontalDepth();
                            }
                        }
                        else
                        {
                            if (current.GetSweepX() < searchBounds.sweepLimit)
                            {
                                clipper.IncrementVerticalDepth();
                            }
                            else
                            {
                                clipper.DecrementVerticalDepth();
                            }
                        }
                    }
                    else
                    {
                        // When only one end is above, IsLeftOf tests the center point against the
                        // edge to decide which counter the crossing belongs to.
                        if (currentAbove || previousAbove)
                        {
                            if (IsLeftOf(previous, current, searchBounds.pixelWidth, searchBounds.sweepLimit))
                            {
                                if (current.GetSweepX() > searchBounds.sweepLimit)
                                {
                                    clipper.IncrementHorizontalDepth();
                                }
                                else
                                {
                                    clipper.DecrementHorizontalDepth();
                                }
                            }
                            else
                            {
                                if (current.GetSweepX() < searchBounds.sweepLimit)
                                {
                                    clipper.IncrementVerticalDepth();
                                }
                                else
                                {
                                    clipper.DecrementVerticalDepth();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same clipping as AddRingSegment without the depth counting. Incomplete sequences from
        /// TryClipRouteCore therefore never change the winding counters.
        /// </summary>
        private void AddOpenSegment(ref RegionClipper clipper, ScanEvent previous, ScanEvent current, ref SearchBounds searchBounds)
        {
            if (Math.Abs(current.GetSweepX() - previous.GetSweepX()) > CoordinateConverter.HalfCircle)
            {
                if (current.GetFlags() == 0 || previous.GetFlags() == 0)
                {
                    FloatPoint exitScreen;
                    ScaledPoint seamPoint;
                    if (previous.GetFlags() == 0)
                    {
                        seamPoint = ClipAtSeam(previous, current, ref searchBounds);
                        ToScreen(out exitScreen, in seamPoint);
                        clipper.ClipSegment(exitScreen);
                        clipper.StartNewGroup();
                    }

                    if (current.GetFlags() == 0)
                    {
                        seamPoint = ClipAtSeam(current, previous, ref searchBounds);
                        ToScreen(out FloatPoint entryScreen, in seamPoint);
                        clipper.ProcessPoint(entryScreen);
                        clipper.ClipSegment(entryScreen);
                        seamPoint = current.GetPoint();
                        ToScreen(out FloatPoint currentScreen, in seamPoint);
                        clipper.ClipSegment(currentScreen);
                    }
                }
            }
            else
            {
                if ((current.GetFlags() & previous.GetFlags()) == 0)
                {
                    if (previous.GetFlags() != 0)
                    {
                        clipper.ProcessPoint(ToScreen(in previous));
                    }

                    if (current.GetFlags() != 0)
                    {
                        clipper.ClipSegment(ToScreen(in current));
                        clipper.StartNewGroup();
                    }
                    else
                    {
                        clipper.ClipSegment(ToScreen(in current));
                    }
                }
            }
        }

        /// <summary>
        /// Sign test of the point (row, sweep) against the directed edge from start to end. The
        /// comparison flips with the sign of sweepDelta, so the answer does not depend on the
        /// edge's horizontal direction.
        /// </summary>
        private static bool IsLeftOf(ScanEvent start, ScanEvent end, int row, long sweep)
        {
            long sweepDelta = end.GetSweepX() - start.GetSweepX();
            // Example: start at row 0, sweep 0; end at row 10, sweep 10; point at row 5, sweep 0.
            // This gives 10 * 0 + (0 - 5) * 10 = -50.
            long cross = (end.GetPoint().Row - start.GetPoint().Row) * (sweep - start.GetSweepX()) + (start.GetPoint().Row - row) * sweepDelta;
            if (sweepDelta <= Constants.GetInt(10140))
            {
                return (cross > Constants.GetInt(10144) ? 1 : 0) == Constants.GetInt(10148);
            }

            return (cross < Constants.GetInt(10152) ? 1 : 0) == Constants.GetInt(10156);
        }

        /// <summary>
        /// Finds where an edge leaving the inside event meets the east or west side at the seam.
        /// The outside sweep is moved a full circle to the inside event's side of the center. The
        /// row is interpolated at maxEast or minEast, then clamped to the row limits.
        /// </summary>
        private ScaledPoint ClipAtSeam(ScanEvent inside, ScanEvent outside, ref SearchBounds searchBounds)
        {
            long sweep = outside.GetSweepX();
            int row = outside.GetPoint().Row;
            long insideSweep = inside.GetSweepX();
            long centerLongitude = center.RawLongitude;
            // Example: center 0, inside sweep -100, outside sweep 200. The outside is moved to 200
            // minus FullCircle, so the edge runs west toward minEast.
            if (insideSweep < centerLongitude)
            {
                if (sweep > centerLongitude)
                {
                    sweep -= CoordinateConverter.FullCircle;
                }
            }
            else
            {
                if (sweep < centerLongitude)
                {
                    sweep += CoordinateConverter.FullCircle;
                }
            }

            // A zero sweep difference leaves the outside row as is, avoiding a division by zero.
            long sweepDelta = sweep - insideSweep;
            if (sweepDelta != 0)
            {
                sweep = insideSweep >= centerLongitude ? searchBounds.maxEast : searchBounds.minEast;
                row = (int)(inside.GetPoint().Row + (long)(row - inside.GetPoint().Row) * (sweep - insideSweep) / sweepDelta);
            }

            // If the interpolated row is outside the limits, the point slides back along the edge
            // to the row limit, with the sweep reinterpolated.
            if (row > searchBounds.limits.EndX)
            {
                int unclippedRow = row;
                long rowDelta = unclippedRow - inside.GetPoint().Row;
                if (rowDelta != 0)
                {
                    row = searchBounds.limits.EndX;
                    long startSweep = insideSweep;
                    long spanSweep = sweep - insideSweep;
                    int targetRow = row;
                    sweep = startSweep + spanSweep * (targetRow - inside.GetPoint().Row) / rowDelta;
                }
            }
            else if (row < searchBounds.limits.StartX)
            {
                int unclippedRow = row;
                long rowDelta = unclippedRow - inside.GetPoint().Row;
                if (rowDelta != 0)
                {
                    row = searchBounds.limits.StartX;
                    long startSweep = insideSweep;
                    long spanSweep = sweep - insideSweep;
                    int targetRow = row;
                    sweep = startSweep + spanSweep * (targetRow - inside.GetPoint().Row) / rowDelta;
                }
            }

            // Rewraps the sweep so the returned point uses a normal raw longitude.
            return new ScaledPoint(row, WrapLongitude(sweep, center.RawLongitude));
        }

        /// <summary>
        /// Maps the sign of a cross product to one of three constant flags, which Subdivide ORs
        /// together over the box corners.
        /// </summary>
        private static int SideFlag(double value)
        {
            if (value < Constants.GetDouble(10160))
            {
                return Constants.GetInt(10168);
            }

            if (value > Constants.GetDouble(10172))
            {
                return Constants.GetInt(10180);
            }

            return Constants.GetInt(10184);
        }

        /// <summary>
        /// Moves a longitude by a full circle plus a constant toward the reference's side when it
        /// lies more than half a circle away. A reference between the two constant thresholds
        /// leaves the value unchanged.
        /// </summary>
        private static long UnwrapLongitude(long longitude, int referenceLongitude)
        {
            if (referenceLongitude > Constants.GetInt(10188))
            {
                if (longitude < (long)referenceLongitude - (long)CoordinateConverter.HalfCircle)
                {
                    return longitude + CoordinateConverter.FullCircle + Constants.GetInt(10192);
                }
            }
            else if (referenceLongitude < Constants.GetInt(10196))
            {
                if (longitude > (long)referenceLongitude + (long)CoordinateConverter.HalfCircle)
                {
                    return longitude - CoordinateConverter.FullCircle - Constants.GetInt(10200);
                }
            }

            return longitude;
        }

        /// <summary>
        /// Reverses UnwrapLongitude. A value beyond half a circle on the side matching the
        /// reference is moved back by a full circle plus a constant, then narrowed to int.
        /// </summary>
        private static int WrapLongitude(long longitude, int referenceLongitude)
        {
            if (referenceLongitude > Constants.GetInt(10204))
            {
                if (longitude > CoordinateConverter.HalfCircle)
                {
                    return (int)(longitude - CoordinateConverter.FullCircle - Constants.GetInt(10208));
                }
            }
            else if (referenceLongitude < Constants.GetInt(10212))
            {
                if (longitude < -CoordinateConverter.HalfCircle)
                {
                    return (int)(longitude + CoordinateConverter.FullCircle + Constants.GetInt(10216));
                }
            }

            return (int)longitude;
        }

        /// <summary>
        /// Thin wrapper over the projection, so Refresh and FitTo share one call shape.
        /// </summary>
        private void ComputeScaleFactors(out double horizontalFactor, out double verticalFactor, DisplayMode mode, Angle5 latitude, Angle5 margin, int level)
        {
            projection.ComputeScaleFactors(out horizontalFactor, out verticalFactor, mode, latitude, margin, level);
        }

        /// <summary>
        /// Clamps a latitude between bounds inset by the margin. The inset is the smaller of a
        /// constant fraction of the bounds' height and the margin, scaled by a constant, with
        /// constant outer caps.
        /// </summary>
        private static Angle5 ClampLatitude(Angle5 latitude, Angle5 margin, LatLngRect bounds)
        {
            double top = (double)bounds.North / (double)CoordinateConverter.Scale;
            double bottom = (double)bounds.South / (double)CoordinateConverter.Scale;
            // Example: height 1.0 in these units with fraction 0.25 and margin 0.1 uses 0.1 before
            // the final constant factor.
            double inset = Math.Min((top - bottom) * Constants.GetDouble(10220), margin.ValueIn((Phase2)Constants.GetInt(10228))) * Constants.GetDouble(10232);
            double upper = Math.Min(top - inset, Constants.GetDouble(10240));
            double lower = Math.Max(bottom + inset, Constants.GetDouble(10248));
            return Angle5.FromRadians(MathExtensions.Clamp(latitude.ValueIn((Phase2)Constants.GetInt(10256)), lower, upper));
        }

        /// <summary>
        /// Applies only to bounds narrower than a full circle; wider bounds return the longitude
        /// unchanged.
        /// </summary>
        private static Angle5 ClampLongitude(Angle5 longitude, Angle5 margin, LatLngRect bounds)
        {
            // Bounds that wrap past the seam (east below west) get a constant added to their width
            // before the inset is derived.
            if (bounds.Width < CoordinateConverter.FullCircle)
            {
                double east = (double)bounds.Right / (double)CoordinateConverter.Scale;
                double west = (double)bounds.Left / (double)CoordinateConverter.Scale;
                double inset = Math.Min((east - west + (east < west ? Constants.GetDouble(10268) : Constants.GetDouble(10260))) * Constants.GetDouble(10276), Math.Min(margin.ValueIn((Phase2)Constants.GetInt(10284)), Constants.GetDouble(10288))) * Constants.GetDouble(10296);
                double upper = east - inset;
                double lower = west + inset;
                double value = longitude.ValueIn((Phase2)Constants.GetInt(10304));
                // A value far from the bounds' center longitude is moved by a constant, so the
                // clamp works on the same side of the seam.
                if (Math.Abs(value - bounds.Center.Longitude) > Constants.GetDouble(10308))
                {
                    if (value > Constants.GetDouble(10316))
                    {
                        value -= Constants.GetDouble(10324);
                    }
                    else
                    {
                        value += Constants.GetDouble(10332);
                    }
                }

                // After clamping, the value is renormalized into a constant range before being
                // turned back into an angle.
                value = MathExtensions.Clamp(value, lower, upper);
                if (value > Constants.GetDouble(10340))
                {
                    value -= Constants.GetDouble(10348);
                }
                else if (value < Constants.GetDouble(10356))
                {
                    value += Constants.GetDouble(10364);
                }

                return Angle5.FromRadians(value);
            }

            return longitude;
        }

        /// <summary>
        /// Mercator y for a raw coordinate, taken from the projection; the ToScreen overload for
        /// HexCoordinate uses it.
        /// </summary>
        private double MercatorY(HexCoordinate coordinate)
        {
            return projection.GetY(coordinate);
        }

        private double MercatorY(TileIndex2 tile)
        {
            return projection.GetY(tile);
        }

        /// <summary>
        /// Projection forward and inverse used by Refresh, FitTo and FromScreen, named here to keep
        /// those methods short.
        /// </summary>
        private double Forward(double latitude)
        {
            return projection.Forward(latitude);
        }

        private double Inverse(double mercatorY)
        {
            return projection.Inverse(mercatorY);
        }

        /// <summary>
        /// Applies the inverse matrix to the pixel offset from viewCenter. Longitude is linear in
        /// the offset; latitude goes through Inverse of the Mercator y.
        /// </summary>
        private void FromScreen(out long latitude, out long longitude, FloatPoint screenPoint)
        {
            double dx = screenPoint.X - viewCenter.X;
            double dy = screenPoint.Y - viewCenter.Y;
            // The fromScreen terms already include CoordinateConverter.Scale, so the result is in
            // raw longitude units.
            double rawLongitude = center.RawLongitude + fromScreen11 * dx + fromScreen12 * dy;
            // The vertical term is divided by CoordinateConverter.Scale, undoing the scaling
            // ToScreen applies to Mercator offsets.
            double mercatorY = centerMercatorY + (fromScreen21 * dx + fromScreen22 * dy) / CoordinateConverter.Scale;
            double rawLatitude = Inverse(mercatorY) * CoordinateConverter.Scale;
            // Both values are clamped to constant ranges before rounding, so the later casts to
            // long stay bounded.
            double clampedLongitude = MathExtensions.Clamp(rawLongitude, Constants.GetDouble(10372), Constants.GetDouble(10380));
            double clampedLatitude = MathExtensions.Clamp(rawLatitude, Constants.GetDouble(10388), Constants.GetDouble(10396));
            long roundedLongitude;
            // Negative values are rounded on their magnitude and negated, so both signs round the
            // same way. With a constant of one half, -2.5 gives -3 and 2.5 gives 3.
            if (clampedLongitude < Constants.GetDouble(10404))
            {
                roundedLongitude = -(long)(-clampedLongitude + Constants.GetDouble(10420));
            }
            else
            {
                roundedLongitude = (long)(clampedLongitude + Constants.GetDouble(10412));
            }

            longitude = roundedLongitude;
            long roundedLatitude;
            if (clampedLatitude < Constants.GetDouble(10428))
            {
                roundedLatitude = -(long)(-clampedLatitude + Constants.GetDouble(10444));
            }
            else
            {
                roundedLatitude = (long)(clampedLatitude + Constants.GetDouble(10436));
            }

            latitude = roundedLatitude;
        }

        public LatLngRect VisibleArea
        {
            get
            {
                return visibleArea;
            }
        }

        /// <summary>
        /// Reads activeBounds, which Refresh and FitTo copy from innerBounds.
        /// </summary>
        public LatLngRect InnerSearchArea
        {
            get
            {
                return activeBounds.gridRect;
            }
        }

        /// <summary>
        /// The wider query rectangle that TryClipRouteCore passes to range queries with the visible
        /// area.
        /// </summary>
        public LatLngRect OuterSearchArea
        {
            get
            {
                return outerBounds.gridRect;
            }
        }

        /// <summary>
        /// Converts a padded pixel area, limited to the padded view, into a geographic rectangle.
        /// The four corners are unprojected, and the rotation picks which corner supplies each
        /// edge.
        /// </summary>
        public LatLngRect UnprojectArea(IntBounds area, IntBounds padding)
        {
            // Area and view are padded alike and intersected, so the rectangle never extends past
            // the padded viewport.
            var expandedArea = IntBounds.Expand(area, padding);
            var expandedView = IntBounds.Expand(viewBounds, padding);
            var region = IntBounds.Intersect(expandedArea, expandedView);
            // Corners are listed in cyclic screen order, so stepping to the next index moves to
            // the adjacent corner.
            var corners = new FloatPoint[Constants.GetInt(10452)];
            corners[Constants.GetInt(10456)] = new FloatPoint((float)region.MinX, (float)region.MinY);
            corners[Constants.GetInt(10460)] = new FloatPoint((float)region.MaxX, (float)region.MinY);
            corners[Constants.GetInt(10464)] = new FloatPoint((float)region.MaxX, (float)region.MaxY);
            corners[Constants.GetInt(10468)] = new FloatPoint((float)region.MinX, (float)region.MaxY);
            var latitudes = new long[Constants.GetInt(10472)];
            var longitudes = new long[Constants.GetInt(10476)];
            // FromScreen clamps and rounds each corner's latitude and longitude.
            for (int index = Constants.GetInt(10480); index < Constants.GetInt(10488); index += Constants.GetInt(10484))
            {
                FromScreen(out latitudes[index], out longitudes[index], corners[index]);
            }

            // The starting corner index comes from the rotation divided by a constant step. One
            // specific result is remapped to another constant.
            int corner = Constants.GetInt(10492) - (int)(rotation.InUnit((Phase2)Constants.GetInt(10496)) / Constants.GetDouble(10500));
            if (corner == Constants.GetInt(10508))
            {
                corner = Constants.GetInt(10512);
            }

            long firstLatitude = latitudes[corner];
            // Each later edge comes from the next corner in order, wrapping back to a constant
            // index after the last.
            corner = corner == Constants.GetInt(10516) ? Constants.GetInt(10524) : corner + Constants.GetInt(10520);
            long maxLongitude = longitudes[corner];
            corner = corner == Constants.GetInt(10528) ? Constants.GetInt(10536) : corner + Constants.GetInt(10532);
            long secondLatitude = latitudes[corner];
            corner = corner == Constants.GetInt(10540) ? Constants.GetInt(10548) : corner + Constants.GetInt(10544);
            long minLongitude = longitudes[corner];
            // Longitudes are held within a constant distance of WrapLimit around the center before
            // being folded into the ±WrapLimit range below.
            long upperLimit = center.RawLongitude + CoordinateConverter.WrapLimit - Constants.GetInt(10552);
            long lowerLimit = center.RawLongitude - CoordinateConverter.WrapLimit + Constants.GetInt(10556);
            if (maxLongitude > upperLimit)
            {
                maxLongitude = upperLimit;
            }

            if (minLongitude < lowerLimit)
            {
                minLongitude = lowerLimit;
            }

            // Latitudes are clamped to ±LatitudeLimit so LatLngRect.Create receives values inside
            // the valid range.
            firstLatitude = MathExtensions.Clamp(firstLatitude, -CoordinateConverter.LatitudeLimit, CoordinateConverter.LatitudeLimit);
            secondLatitude = MathExtensions.Clamp(secondLatitude, -CoordinateConverter.LatitudeLimit, CoordinateConverter.LatitudeLimit);
            // Loops rather than a single step, so even a value several circles out is folded into
            // range.
            while (maxLongitude > CoordinateConverter.WrapLimit)
            {
                maxLongitude -= CoordinateConverter.FullCircle;
            }

            while (maxLongitude < -CoordinateConverter.WrapLimit)
            {
                maxLongitude += CoordinateConverter.FullCircle;
            }

            while (minLongitude > CoordinateConverter.WrapLimit)
            {
                minLongitude -= CoordinateConverter.FullCircle;
            }

            while (minLongitude < -CoordinateConverter.WrapLimit)
            {
                minLongitude += CoordinateConverter.FullCircle;
            }

            // The argument order of Create here is first latitude, second latitude, east
            // longitude, west longitude.
            return LatLngRect.Create((int)firstLatitude, (int)secondLatitude, (int)maxLongitude, (int)minLongitude);
        }

        /// <summary>
        /// Recomputes everything derived from the center, zoom, base resolution, rotation and view size. The
        /// order matters: the center is clamped first, then the transforms are set, then
        /// visibleArea and the SearchBounds are derived from those transforms through UnprojectArea.
        /// </summary>
        private void Refresh()
        {
            // viewBounds is centered on viewCenter using integer division, then extended by the
            // full size so its width always matches viewSize.
            viewBounds.MinX = viewCenter.X - (viewSize.X + Constants.GetInt(10560)) / Constants.GetInt(10564);
            viewBounds.MinY = viewCenter.Y - (viewSize.Y + Constants.GetInt(10568)) / Constants.GetInt(10572);
            viewBounds.MaxX = viewBounds.MinX + viewSize.X;
            viewBounds.MaxY = viewBounds.MinY + viewSize.Y;
            double cosine = rotation.Cosine();
            double sine = rotation.Sine();
            // Half the smaller view dimension, times a constant, sets how far the center must stay
            // from the chart edges.
            double halfSize = Math.Min(viewSize.X, viewSize.Y) * Constants.GetDouble(10576);
            // One unit's ground size at this zoom, converted to a length unit and divided by a
            // constant.
            var scale = baseResolution * (double)zoom;
            double unitsX = scale.GetValueIn((Length3.LengthUnit)Constants.GetInt(10584)) / Constants.GetDouble(10588);
            double unitsY = unitsX;
            double latitude = center.Latitude;
            // First pass at the unclamped latitude with a zero margin, only to estimate the
            // margins needed to clamp the center.
            ComputeScaleFactors(out var factorX, out var factorY, displayMode, Angle5.FromRadians(latitude), Angle5.Zero, zoom);
            double spanX = unitsX / factorX;
            double spanY = unitsY / factorY;
            var latitudeMargin = Angle5.FromRadians(spanX * halfSize);
            var longitudeMargin = Angle5.FromRadians(spanY * halfSize);
            // The margins computed above are applied so the view around the center stays within
            // chartLimits where possible.
            var clampedLatitude = ClampLatitude(Angle5.FromRadians(latitude), latitudeMargin, chartLimits);
            var clampedLongitude = ClampLongitude(Angle5.FromRadians(center.Longitude), longitudeMargin, chartLimits);
            // Second pass at the clamped latitude and margin; these factors are the ones the final
            // transforms use.
            ComputeScaleFactors(out scaleX, out scaleY, displayMode, clampedLatitude, latitudeMargin, zoom);
            // The center is replaced by the clamped position, so callers that just assigned center
            // may see it moved.
            center = new HexCoordinate(clampedLatitude.ValueIn((Phase2)Constants.GetInt(10596)), clampedLongitude.ValueIn((Phase2)Constants.GetInt(10600)), (Phase2)Constants.GetInt(10604));
            centerMercatorY = Forward(clampedLatitude.ValueIn((Phase2)Constants.GetInt(10608)));
            // Built from the same cosine and sine as the matrices, with constant scales, so the
            // RegionClipper's axis follows the rotation.
            axis = new FloatVector((float)cosine * Constants.GetFloat(10612), -(float)sine * Constants.GetFloat(10616));
            double pixelSizeY = unitsY / scaleY;
            double pixelSizeX = unitsX / scaleX;
            // Inverse matrix from the rotation and per-axis pixel sizes, scaled to raw units. It
            // has to be set before visibleArea, because UnprojectArea goes through FromScreen.
            fromScreen11 = pixelSizeY * cosine * CoordinateConverter.Scale;
            fromScreen12 = -pixelSizeY * sine * CoordinateConverter.Scale;
            fromScreen21 = -pixelSizeX * sine * CoordinateConverter.Scale;
            fromScreen22 = -pixelSizeX * cosine * CoordinateConverter.Scale;
            // visibleArea is computed with constant padding from viewBounds.
            visibleArea = UnprojectArea(viewBounds, new IntBounds(Constants.GetInt(10620), Constants.GetInt(10624), Constants.GetInt(10628), Constants.GetInt(10632)));
            // The forward matrix uses reciprocal pixel sizes divided by CoordinateConverter.Scale.
            // With zero rotation, toScreen12 and toScreen21 become zero.
            double inverseX = Constants.GetDouble(10636) / pixelSizeX;
            double inverseY = Constants.GetDouble(10644) / pixelSizeY;
            toScreen11 = cosine * inverseY / CoordinateConverter.Scale;
            toScreen12 = -sine * inverseX / CoordinateConverter.Scale;
            toScreen21 = -sine * inverseY / CoordinateConverter.Scale;
            toScreen22 = -cosine * inverseX / CoordinateConverter.Scale;
            // SearchBounds reads the toScreen fields through TryProject, so it has to be built after
            // they are assigned.
            innerBounds = new SearchBounds(this, viewBounds, margin, center.RawLongitude);
            // Same bounds with a constant padding; range queries and route clipping use this wider
            // rectangle.
            outerBounds = new SearchBounds(this, viewBounds, Constants.GetInt(10672), center.RawLongitude);
            // SearchBounds is a struct, so this is a copy; later assignments to innerBounds do not
            // change activeBounds.
            activeBounds = innerBounds;
            isAligned = IsNorthUp();
        }

        /// <summary>
        /// Fits the view north-up to the area. Unlike Refresh, it sets the transforms directly from
        /// the area's projected height and width per axis, does not clamp the center to
        /// chartLimits, and derives zoom instead of taking it.
        /// </summary>
        public bool FitTo(LatLngRect area)
        {
            // An empty area returns a constant result and leaves all state unchanged.
            if (area.IsEmpty)
            {
                return Constants.GetInt(10676) != 0;
            }

            // The center is placed at the projected vertical midpoint of the area, not the
            // midpoint in degrees.
            double northY = Forward(area.North);
            double southY = Forward(area.South);
            double middleY = (northY + southY) * Constants.GetDouble(10680);
            double middleLatitude = Inverse(middleY);
            HexCoordinate areaCenter = area.Center;
            var newCenter = new HexCoordinate(GeoCoordinate.Create2(middleLatitude, areaCenter.Longitude, (Phase2)Constants.GetInt(10688)));
            center = newCenter;
            centerMercatorY = Forward(center.Latitude);
            // visibleArea becomes exactly the requested area instead of being unprojected from the
            // view.
            visibleArea = area;
            rotation = Angle2.Zero;
            viewBounds.MinX = viewCenter.X - (viewSize.X + Constants.GetInt(10692)) / Constants.GetInt(10696);
            viewBounds.MinY = viewCenter.Y - (viewSize.Y + Constants.GetInt(10700)) / Constants.GetInt(10704);
            viewBounds.MaxX = viewBounds.MinX + viewSize.X;
            viewBounds.MaxY = viewBounds.MinY + viewSize.Y;
            // Pixel scale per axis: projected height over pixel height, and raw longitude width
            // over pixel width. The two can differ, so the map may stretch.
            double verticalScale = (Forward(visibleArea.North) - Forward(visibleArea.South)) / viewSize.Y;
            double horizontalScale = (double)visibleArea.Width / (double)CoordinateConverter.Scale / viewSize.X;
            var height = new Length3(Constants.GetDouble(10708) * verticalScale, (Length3.LengthUnit)Constants.GetInt(10716));
            GeoCoordinate geoCenter = center.ToGeoPoint();
            Angle5 latitudeAngle = geoCenter.Latitude;
            // The factor at the center latitude, computed for a constant level, converts the
            // fitted height into a zoom.
            ComputeScaleFactors(out double factor, out _, displayMode, latitudeAngle, Angle5.Zero, Constants.GetInt(10720));
            // Convert.ToInt32 rounds a double to the nearest integer, with halves going to the
            // even neighbour.
            zoom = Convert.ToInt32(height / baseResolution * factor);
            scaleX = Constants.GetDouble(10724);
            scaleY = Constants.GetDouble(10732);
            axis = new FloatVector(Constants.GetFloat(10740), Constants.GetFloat(10744));
            // With no rotation, the matrices are diagonal apart from the constant off-diagonal
            // terms, each entry being a per-axis scale or its reciprocal.
            fromScreen11 = horizontalScale * CoordinateConverter.Scale;
            fromScreen12 = Constants.GetDouble(10748);
            fromScreen21 = Constants.GetDouble(10756);
            fromScreen22 = -verticalScale * CoordinateConverter.Scale;
            double inverseVertical = Constants.GetDouble(10764) / verticalScale;
            double inverseHorizontal = Constants.GetDouble(10772) / horizontalScale;
            toScreen11 = inverseHorizontal / CoordinateConverter.Scale;
            toScreen12 = Constants.GetDouble(10780);
            toScreen21 = Constants.GetDouble(10788);
            toScreen22 = -inverseVertical / CoordinateConverter.Scale;
            // The search bounds are rebuilt after both matrices are set, because SearchBounds
            // projects corners through TryProject.
            innerBounds = new SearchBounds(this, viewBounds, margin, center.RawLongitude);
            outerBounds = new SearchBounds(this, viewBounds, Constants.GetInt(10796), center.RawLongitude);
            activeBounds = innerBounds;
            isAligned = IsNorthUp();
            return Constants.GetInt(10800) != 0;
        }

        private bool IsNorthUp()
        {
            return Constants.GetInt(10804) != 0;
        }

        public IntBounds ViewBounds
        {
            get
            {
                return viewBounds;
            }
        }

        public int ZoomLevel
        {
            get
            {
                return zoom;
            }
        }

        /// <summary>
        /// Changes the zoom, keeping the map point under anchor fixed when an anchor is given.
        /// </summary>
        public void SetZoomLevel(int level, GridPoint anchor)
        {
            // An unchanged level returns without Refresh.
            if (zoom != level)
            {
                // An anchor with either coordinate equal to a constant is treated as absent: zoom
                // changes around the current center.
                if (anchor.X == Constants.GetInt(10808) || anchor.Y == Constants.GetInt(10812))
                {
                    zoom = level;
                    Refresh();
                    return;
                }

                // The map point under the anchor is captured before the zoom changes, so Recenter
                // can bring it back to the same pixel.
                var anchorPoint = new FloatPoint(anchor);
                TryUnproject(out HexCoordinate anchorCoordinate, in anchorPoint);
                zoom = level;
                Recenter(anchorCoordinate, anchor);
            }
        }

        /// <summary>
        /// Pans by a pixel offset, and only when either component is nonzero. The point under the
        /// shifted view center becomes the new center, and Refresh then clamps it to the chart.
        /// </summary>
        public bool Pan(IntVector offset, bool coarse)
        {
            if (offset.X != 0 || offset.Y != 0)
            {
                // The new center is the map point under viewCenter shifted by the offset.
                var shiftedCenter = new FloatPoint((float)(viewCenter.X + offset.X), (float)(viewCenter.Y + offset.Y));
                // The TryUnproject result is ignored; the coordinate is used even if it falls
                // outside the view.
                TryUnproject(out HexCoordinate newCenter, in shiftedCenter);
                center = newCenter;
                Refresh();
                return Constants.GetInt(10816) != 0;
            }

            return Constants.GetInt(10820) != 0;
        }

        /// <summary>
        /// Moves the center so target lands on the anchor pixel. Refresh comes first, then a
        /// bounded loop of jumps and pans, then a final correction computed from the remaining
        /// ground offset.
        /// </summary>
        private void Recenter(HexCoordinate target, GridPoint anchor)
        {
            Refresh();
            // The first measured distance is compared with a constant times this starting value.
            double previousDistance = Constants.GetDouble(10824);
            // The loop runs a constant number of attempts at most, and stops early on zero offset
            // or a growing distance.
            for (int attempt = Constants.GetInt(10832); attempt < Constants.GetInt(10940); attempt += Constants.GetInt(10936))
            {
                TryProject(out FloatPoint screenPoint, in target);
                var offset = new IntVector(anchor, new GridPoint(screenPoint));
                // The target already sits on the anchor pixel.
                if (offset.X == 0 && offset.Y == 0)
                {
                    break;
                }

                double distance = Math.Pow(offset.X, Constants.GetDouble(10836)) + Math.Pow((double)offset.Y, Constants.GetDouble(10844));
                // Stops when the distance grows past a constant multiple of the previous one, so
                // the search cannot diverge.
                if (distance > Constants.GetDouble(10852) * previousDistance)
                {
                    break;
                }

                previousDistance = distance;
                // Large offsets jump the center straight to the target; smaller ones are closed by
                // panning.
                if (distance > Constants.GetDouble(10860))
                {
                    center = target;
                    Refresh();
                }
                else
                {
                    // The pan step grows with the difference in 1/cos latitude stretch between the
                    // anchor point and the target, where equal pixel moves cover different ground.
                    var anchorPoint = new FloatPoint(anchor);
                    TryUnproject(out HexCoordinate anchorCoordinate, in anchorPoint);
                    double baseline = Constants.GetDouble(10868);
                    // Example: latitudes with cosines 0.5 and 1.0 give stretches of 2 and 1 times
                    // their constants. With equal constants the difference is 1.
                    double anchorStretch = Math.Abs(baseline / Math.Cos(anchorCoordinate.ToGeoPoint().Latitude.Radians));
                    double reference = Constants.GetDouble(10876);
                    double stretchDifference = Math.Abs(anchorStretch - Math.Abs(reference / Math.Cos(target.ToGeoPoint().Latitude.Radians)));
                    int step = Constants.GetInt(10884);
                    if (stretchDifference > Constants.GetDouble(10888))
                    {
                        step = Constants.GetInt(10896);
                    }
                    else if (stretchDifference > Constants.GetDouble(10900))
                    {
                        step = Constants.GetInt(10908);
                    }
                    else if (stretchDifference > Constants.GetDouble(10912))
                    {
                        step = Constants.GetInt(10920);
                    }

                    var rounded = default(IntVector);
                    // Integer division after adding step minus a constant, which truncates toward
                    // zero. For example, offset 10 with step 4 and constant 1 gives 13 / 4 = 3.
                    rounded.X = (offset.X + step - Constants.GetInt(10924)) / step;
                    rounded.Y = (offset.Y + step - Constants.GetInt(10928)) / step;
                    var shift = new IntVector(-rounded.X, -rounded.Y);
                    // A rounded shift of zero would not move the view, so the loop ends.
                    if (shift.Y == 0 && shift.X == 0)
                    {
                        break;
                    }

                    // Pan refreshes with the new center; the next attempt measures the offset
                    // again.
                    Pan(shift, Constants.GetInt(10932) != 0);
                }
            }

            // After the loop, any remaining error between the anchor point and the target is
            // removed directly from the center.
            var finalAnchor = new FloatPoint(anchor);
            TryUnproject(out HexCoordinate current, in finalAnchor);
            long latitudeShift = (long)current.RawLatitude - (long)target.RawLatitude;
            double longitudeShift = (double)current.RawLongitude - (double)target.RawLongitude;
            // The longitude error is scaled by cos of the target latitude to get a ground
            // distance, then divided by cos of the center latitude to express it in center
            // longitude units.
            double groundShift = longitudeShift * Math.Cos(target.ToGeoPoint().Latitude.Radians);
            long centerLongitudeShift = (long)(groundShift / Math.Cos(center.ToGeoPoint().Latitude.Radians));
            long latitude = center.RawLatitude - latitudeShift;
            // Latitude is clamped and longitude folded once into the half-circle range before the
            // final Refresh.
            latitude = MathExtensions.Clamp(latitude, -CoordinateConverter.MaxLatitude, (long)CoordinateConverter.MaxLatitude);
            long longitude = center.RawLongitude - centerLongitudeShift;
            if (longitude > CoordinateConverter.HalfCircle)
            {
                longitude -= CoordinateConverter.FullCircle;
            }
            else if (longitude < -CoordinateConverter.HalfCircle)
            {
                longitude += CoordinateConverter.FullCircle;
            }

            center = new HexCoordinate((int)latitude, (int)longitude);
            // The final Refresh clamps and rebuilds the transforms around the corrected center.
            Refresh();
        }

        /// <summary>
        /// Converts the stored raw center to a geographic point on each read.
        /// </summary>
        public GeoCoordinate Center
        {
            get
            {
                return center.ToGeoPoint();
            }
        }

        /// <summary>
        /// Invalid positions are ignored. The move is applied only when the target is within reach
        /// of the current center or anchor, scaled by zoom and base resolution.
        /// </summary>
        public void SetCenter(GeoCoordinate position, GridPoint anchor)
        {
            if (!position.IsValid)
            {
                return;
            }

            // Reach is measured in ground units scaled by zoom times base resolution, times a
            // constant.
            var target = new HexCoordinate(position);
            var scale = baseResolution * (double)zoom;
            if (anchor.X == Constants.GetInt(10944) || anchor.Y == Constants.GetInt(10948))
            {
                // Without an anchor the target must be within reach of the current center; targets
                // farther away are ignored.
                if (center.IsWithinReach(target, scale * Constants.GetDouble(10952)))
                {
                    center = target;
                    Refresh();
                }
            }
            else
            {
                // With an anchor, reach is measured from the point under the anchor, and Recenter
                // moves the target onto that pixel.
                var anchorPoint = new FloatPoint((float)anchor.X, (float)anchor.Y);
                TryUnproject(out HexCoordinate anchorCoordinate, in anchorPoint);
                if (anchorCoordinate.IsWithinReach(target, scale * Constants.GetDouble(10960)))
                {
                    Recenter(target, anchor);
                }
            }
        }

        public Angle2 Rotation
        {
            get
            {
                return rotation;
            }
        }

        /// <summary>
        /// Rotates the view, keeping the map point under anchor fixed when an anchor is given. An
        /// unchanged angle does nothing.
        /// </summary>
        public void SetRotation(Angle2 angle, GridPoint anchor)
        {
            if (Angle2.NotEqualTo(rotation, angle))
            {
                if (anchor.X == Constants.GetInt(10968) || anchor.Y == Constants.GetInt(10972))
                {
                    rotation = angle;
                    Refresh();
                    return;
                }

                // The anchor's map point is taken before the rotation changes, then Recenter
                // restores it to the same pixel.
                var anchorPoint = new FloatPoint((float)anchor.X, (float)anchor.Y);
                TryUnproject(out HexCoordinate anchorCoordinate, in anchorPoint);
                rotation = angle;
                Recenter(anchorCoordinate, anchor);
            }
        }

        /// <summary>
        /// Clips the polylines that the source holds within the inner bounds. Each element is
        /// projected with toScaled, and every run that stays inside becomes its own polyline.
        /// </summary>
        private bool TryClipRecordsCore<T, TSource>(out PolylineSet lines, TSource source, Func<T, ScaledPoint> toScaled)
            where TSource : IRecordSource<T>
        {
            lines = default(PolylineSet);
            // The source is queried with innerBounds.gridRect; a null enumerator or an empty one
            // gives no lines.
            IEnumerator<T> enumerator = source.Enumerate(innerBounds.gridRect);
            if (enumerator == null || !enumerator.MoveNext())
            {
                return false;
            }

            var points = new List<ScaledPoint>();
            var previous = new ScanEvent(toScaled(enumerator.Current), center.RawLongitude, ref innerBounds);
            // A first point outside the bounds is not buffered; the run begins at the first entry
            // point instead.
            if (previous.GetFlags() == 0)
            {
                points.Add(previous.GetPoint());
            }

            while (enumerator.MoveNext())
            {
                var current = new ScanEvent(toScaled(enumerator.Current), center.RawLongitude, ref innerBounds);
                // Every outcode and clip uses innerBounds, including for points that later lie
                // outside activeBounds.
                ClipPolylineSegment(ref lines, points, previous, current, ref innerBounds);
                previous = current;
            }

            // The last run is flushed after the loop, because ClipPolylineSegment flushes only on
            // exit.
            FlushPoints(ref lines, points);
            lines.TrimLast();
            return !lines.IsEmpty;
        }

        /// <summary>
        /// Clips the areas the query finds into rings against the outer bounds. A complete
        /// sequence is a closed ring and keeps the winding counts; any other is an open outline.
        /// Both get a closing edge back to the first point.
        /// </summary>
        private bool TryClipRouteCore<T, TQuery>(out RingSet2 rings, TQuery query, Func<T, ScaledPoint> toScaled)
            where TQuery : IRangeQuery<T>
        {
            rings = default(RingSet2);
            // The query receives the visible area plus the outer and active rectangles.
            IOrderedSequence<T> sequence = query.Query(VisibleArea, outerBounds.gridRect, activeBounds.gridRect);
            if (sequence == null)
            {
                return false;
            }

            IEnumerator<T> enumerator = sequence.GetEnumerator();
            if (!enumerator.MoveNext())
            {
                return false;
            }

            // Events are built against outerBounds, and the RegionClipper starts at the first
            // vertex's screen position.
            var first = new ScanEvent(toScaled(enumerator.Current), center.RawLongitude, ref outerBounds);
            var clipper = new RegionClipper(outerBounds.bounds, axis, ToScreen(in first));
            var previous = first;
            while (enumerator.MoveNext())
            {
                var current = new ScanEvent(toScaled(enumerator.Current), center.RawLongitude, ref outerBounds);
                // IsComplete is read for every edge, so the same sequence choice covers each edge
                // and the closing one.
                if (sequence.IsComplete)
                {
                    AddRingSegment(ref clipper, previous, current, ref outerBounds);
                }
                else
                {
                    AddOpenSegment(ref clipper, previous, current, ref outerBounds);
                }

                previous = current;
            }

            // The closing edge back to the first vertex is added for both kinds of sequence.
            if (sequence.IsComplete)
            {
                AddRingSegment(ref clipper, previous, first, ref outerBounds);
            }
            else
            {
                AddOpenSegment(ref clipper, previous, first, ref outerBounds);
            }

            clipper.Flush(ref rings, default(PolylineSet));
            return !rings.IsEmpty;
        }

        /// <summary>
        /// Tiles are converted to raw coordinates first, so they follow the same visibility rules
        /// as HexCoordinate.
        /// </summary>
        public bool TryProject(out FloatPoint screenPoint, in TileIndex2 tile)
        {
            TileIndex2 copy = tile;
            HexCoordinate raw = copy.ToRawCoordinate();
            return TryProject(out screenPoint, in raw);
        }

        /// <summary>
        /// The tile is built from the unprojected coordinate whatever the result, as TryUnproject
        /// always sets that coordinate.
        /// </summary>
        public bool TryUnproject(out TileIndex2 tile, in FloatPoint screenPoint)
        {
            bool result = TryUnproject(out HexCoordinate raw, in screenPoint);
            // The raw coordinate is turned into a geographic point before the tile is built.
            tile = new TileIndex2(raw.ToGeoPoint());
            return result;
        }

        public FloatPoint Project(in TileIndex2 tile)
        {
            TileIndex2 copy = tile;
            HexCoordinate raw = copy.ToRawCoordinate();
            return Project(in raw);
        }

        /// <summary>
        /// Each tile becomes a raw coordinate, and the ring is clipped against activeBounds through
        /// ClipRing.
        /// </summary>
        public RingSet2 BuildPathFromEdges(List<TileIndex2> edges)
        {
            return ClipRing(edges.Select(tile => tile.ToRawCoordinate()).ToList());
        }

        /// <summary>
        /// A geographic position is converted to raw units before the visibility checks.
        /// </summary>
        public bool TryProject(out FloatPoint screenPoint, in GeoCoordinate position)
        {
            HexCoordinate coordinate = new HexCoordinate(position);
            return TryProject(out screenPoint, in coordinate);
        }

        /// <summary>
        /// Each explicit implementation passes the delegate for its element type, so one generic
        /// core serves both coordinate kinds.
        /// </summary>
        bool IRecordReader<HexCoordinate>.TryClipRecords(out PolylineSet lines, IRecordSource<HexCoordinate> source)
        {
            return TryClipRecordsCore<HexCoordinate, IRecordSource<HexCoordinate>>(out lines, source, hexToScaled);
        }

        bool IRecordReader<HexCoordinate>.TryClipRoute(out RingSet2 rings, IRangeQuery<HexCoordinate> query)
        {
            return TryClipRouteCore<HexCoordinate, IRangeQuery<HexCoordinate>>(out rings, query, hexToScaled);
        }

        bool IRecordReader<TileIndex2>.TryClipRecords(out PolylineSet lines, IRecordSource<TileIndex2> source)
        {
            return TryClipRecordsCore<TileIndex2, IRecordSource<TileIndex2>>(out lines, source, tileToScaled);
        }

        bool IRecordReader<TileIndex2>.TryClipRoute(out RingSet2 rings, IRangeQuery<TileIndex2> query)
        {
            return TryClipRouteCore<TileIndex2, IRangeQuery<TileIndex2>>(out rings, query, tileToScaled);
        }

        /// <summary>
        /// These interface members forward to the public methods above and add no behaviour.
        /// </summary>
        bool IRecordReader<HexCoordinate>.TryProject(out FloatPoint screenPoint, in HexCoordinate coordinate)
        {
            return TryProject(out screenPoint, in coordinate);
        }

        bool IRecordReader<HexCoordinate>.TryUnproject(out HexCoordinate coordinate, in FloatPoint screenPoint)
        {
            return TryUnproject(out coordinate, in screenPoint);
        }

        FloatPoint IRecordReader<HexCoordinate>.Project(in HexCoordinate coordinate)
        {
            return Project(in coordinate);
        }

        bool IRecordReader<TileIndex2>.TryProject(out FloatPoint screenPoint, in TileIndex2 tile)
        {
            return TryProject(out screenPoint, in tile);
        }

        bool IRecordReader<TileIndex2>.TryUnproject(out TileIndex2 tile, in FloatPoint screenPoint)
        {
            return TryUnproject(out tile, in screenPoint);
        }

        FloatPoint IRecordReader<TileIndex2>.Project(in TileIndex2 tile)
        {
            return Project(in tile);
        }

        /// <summary>
        /// The ILegacyReader members also forward to the same public projection methods.
        /// </summary>
        bool ILegacyReader.TryProject(out FloatPoint screenPoint, in GeoCoordinate position)
        {
            return TryProject(out screenPoint, in position);
        }

        bool ILegacyReader.TryProject(out FloatPoint screenPoint, in HexCoordinate coordinate)
        {
            return TryProject(out screenPoint, in coordinate);
        }

        bool ILegacyReader.TryUnproject(out HexCoordinate coordinate, in FloatPoint screenPoint)
        {
            return TryUnproject(out coordinate, in screenPoint);
        }

        FloatPoint ILegacyReader.Project(in HexCoordinate coordinate)
        {
            return Project(in coordinate);
        }
    }
}
