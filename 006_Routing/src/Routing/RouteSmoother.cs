/*
 * Converts between geographic positions and screen pixels for a viewport that can be scaled,
 * rotated and re-centred, and clips lines, great-circle edges and polygons to what the viewport
 * shows. View changes (ZoomToArea, FitTo, SetScale, SetCenter, SetHeading, Pan) update the centre,
 * scale or heading and then rebuild cached state: forward coefficients (scaleX to scaleY), inverse
 * coefficients (axisA to axisD), the visible region and three ClipContext frames. The clipping
 * paths turn each input point into a ClipVertex measured against one frame, holding a longitude
 * unwrapped around the view centre and a four-bit outcode. Segments are then cut to the frame,
 * with antimeridian jumps handled by IntersectWrap, and the projected pixel points go into a
 * Polyline or a PolylineClipper. Great-circle edges go through the recursive Subdivide. Anchored
 * changes use CenterOn, which pans step by step until a chosen geographic point sits under a
 * chosen pixel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// Keeps a rotatable viewport in step with a geographic centre, a scale and a heading, and
    /// converts between positions and screen pixels. Every setter that changes the view must end in
    /// UpdateTransform (or FitTo), because the projection coefficients, the visible region and
    /// the clip frames are all cached from those inputs.
    /// </summary>
    internal class RouteSmoother : IRouteSearch<GeoPoint>, IWeatherSource, IRouteSearch<TileIndex3>
    {
        /// <summary>
        /// Passed as the state argument to every ComputeScaleFactors call; the constructor sets it
        /// to Option2 and nothing here changes it.
        /// </summary>
        private readonly TrimState model;
        /// <summary>
        /// Supplies ToProjected, ProjectY, ProjectLatitude/UnprojectLatitude and the scale factors;
        /// every projection and clip step goes through it.
        /// </summary>
        private MapProjection projection;
        /// <summary>
        /// Limiting box for the view centre. UpdateTransform clamps the centre against it through
        /// ClampLatitude and ClampLongitude. The constructor limits its latitudes to ±83 degrees.
        /// </summary>
        private GeoBox region;
        /// <summary>
        /// Frame used by polygon clipping (AddRing, TryClipPolygon) and as the inner search box in
        /// TryClipRoute; UpdateTransform and FitTo assign it a struct copy of baseFrame.
        /// </summary>
        private ClipContext innerFrame;
        /// <summary>
        /// Frame with a zero pixel margin; TryClipRoute clips against it.
        /// </summary>
        private ClipContext outerFrame;
        /// <summary>
        /// Frame widened by bufferSize pixels; record clipping and edge subdivision clip against
        /// it.
        /// </summary>
        private ClipContext baseFrame;
        /// <summary>
        /// View centre in encoded integer units. Project measures every longitude offset from it,
        /// and UpdateTransform may replace it with a clamped copy.
        /// </summary>
        private GeoPoint currentPosition;
        private Angle heading;
        /// <summary>
        /// Length that, multiplied by resolution, gives the ground length that UpdateTransform
        /// converts to degrees; exposed as BaseResolution.
        /// </summary>
        private Length2 tolerance;
        private bool isReady;
        /// <summary>
        /// Screen rectangle that TryProject and TryUnproject treat as hidden: a pixel inside it is
        /// reported as not visible. Only the constructor assigns it, as an all-zero rectangle.
        /// </summary>
        private IntRect2 clipBounds;
        /// <summary>
        /// Geographic box currently on screen. UpdateTransform derives it through UnprojectArea;
        /// FitTo sets it straight to the fitted bounds.
        /// </summary>
        private GeoBox currentRegion;
        /// <summary>
        /// scaleX, skewX, skewY and scaleY form the forward 2×2 matrix from (longitude offset,
        /// projected-latitude offset) in encoded units to a pixel offset from viewCenter.
        /// </summary>
        private double scaleX;
        private double skewX;
        private double skewY;
        private double scaleY;
        private int bufferSize;
        /// <summary>
        /// axisA to axisD form the inverse matrix, from a pixel offset to an encoded longitude
        /// offset (A, B) and a projected-latitude offset (C, D); Unproject reads them.
        /// </summary>
        private double axisA;
        private double axisB;
        private double axisC;
        private double axisD;
        /// <summary>
        /// Projected latitude of the centre in degrees; Project and Unproject measure projected y
        /// relative to it.
        /// </summary>
        private double originY;
        /// <summary>
        /// Projection scale factors at the clamped centre; UpdateTransform divides the per-pixel
        /// spans by them.
        /// </summary>
        private double stepX;
        private double stepY;
        /// <summary>
        /// Map scale, exposed as Scale; default 10000. It multiplies tolerance in UpdateTransform
        /// and SegmentTolerance.
        /// </summary>
        private int resolution;
        /// <summary>
        /// Heading rotation scaled by 10000 (cos, −sin), handed to every PolylineClipper.
        /// </summary>
        private ScaledOffset offsetScale;
        private PixelOffset viewExtent;
        private IntRect2 viewBounds;
        private CellIndex viewCenter;
        /// <summary>
        /// Method-group delegates built once in the constructor, so the explicit interface methods
        /// pass the same instance to the generic clip methods on every call.
        /// </summary>
        private Func<GeoPoint, ScaledPoint2> projectPoint;
        private Func<TileIndex3, ScaledPoint2> projectTile;

        /// <summary>
        /// Sets every default and then builds all derived state with a single UpdateTransform call.
        /// </summary>
        internal RouteSmoother(MapProjection mapProjection, GeoBox bounds)
        {
            this.projection = mapProjection;
            this.projectPoint = new Func<GeoPoint, ScaledPoint2>(this.projection.ToProjected);
            this.projectTile = new Func<TileIndex3, ScaledPoint2>(this.projection.ToProjected);
            this.tolerance = Length2.FromNullable(new double?(0.0002));
            // Only the latitudes are clamped; west and east pass through unchanged.
            this.region = new GeoBox(MathExtensions2.Clamp(bounds.NorthDegrees, -83d, 83d), MathExtensions2.Clamp(bounds.SouthDegrees, -83d, 83d), bounds.WestDegrees, bounds.EastDegrees, Severity2.None);
            this.model = TrimState.Option2;
            this.resolution = 10000;
            this.currentPosition = new GeoPoint(0.0, 0.0, Severity2.None);
            this.originY = 0.0;
            this.stepX = 1.0;
            this.stepY = 1.0;
            // The pixel centre (500, 500) matches the 1000×1000 default extent, using the same
            // (extent + 1) / 2 rule as the ViewSize setter.
            this.viewCenter = new CellIndex(500, 500);
            this.viewExtent = new PixelOffset(1000, 1000);
            this.bufferSize = 20;
            // An all-zero rectangle, which TryProject uses as the hidden screen area.
            this.clipBounds = new IntRect2(default(int), default(int), default(int), default(int));
            this.heading = Angle.FromDegrees(new double?(0.0));
            // Must run last, because it reads every field assigned above.
            this.UpdateTransform();
        }

        /// <summary>
        /// Picks the smallest stepped scale that fits the box on both axes, then centres on it.
        /// Spans are turned into metres at 60 nautical miles per degree and 1852 m per mile: a
        /// projected span of 1 degree gives 111120 m.
        /// </summary>
        public void ZoomToArea(GeoBox bounds)
        {
            double latitudeSpan = Math.Abs(this.projection.ProjectLatitude(bounds.NorthDegrees) - this.projection.ProjectLatitude(bounds.SouthDegrees));
            double middleProjected = (this.projection.ProjectLatitude(bounds.NorthDegrees) + this.projection.ProjectLatitude(bounds.SouthDegrees)) / 2.0;
            // The centre latitude is the midpoint in projected space, not in degrees, so the box
            // sits vertically centred on screen.
            double middleLatitude = this.projection.UnprojectLatitude(middleProjected);
            double heightMeters = latitudeSpan * 60.0 * 1852.0;
            // The span derived from latitude is divided by the Height of ViewBounds, and the longitude
            // span by its Width.
            double heightScale = heightMeters / (this.ViewBounds.Height * this.BaseResolution.Meters);
            double widthMeters = bounds.LongitudeSpan.Degrees * 60.0 * 1852.0;
            double widthScale = widthMeters / (this.ViewBounds.Width * this.BaseResolution.Meters);
            // The larger ratio is kept so both spans fit; the cast truncates the fraction.
            int scale = (int)Math.Max(heightScale, widthScale);
            int roundedScale = MapScale.RoundToStep(scale, MapScale.Rounding.Ceiling);
            // When the first rounding lands less than 1% above the raw scale, RoundToStep runs
            // again on the rounded value. For example, a raw scale of 10000 rounded to 10050 is
            // under 10100 and is rounded again.
            if ((double)roundedScale < 1.01 * scale)
            {
                roundedScale = MapScale.RoundToStep(roundedScale, MapScale.Rounding.Ceiling);
            }
            // CellIndex.Invalid (-1) means there is no anchor. SetScale then rescales around the
            // current centre, and SetCenter re-centres outright instead of pinning a pixel.
            this.SetScale(roundedScale, CellIndex.Invalid);
            this.SetCenter(Coordinate3.FromAngles(middleLatitude, bounds.Center.LongitudeDegrees, Severity2.None), CellIndex.Invalid);
        }

        public Length2 BaseResolution
        {
            get
            {
                return this.tolerance;
            }

            // Every setter here rebuilds the cached transform, so reads that follow see the new
            // value.
            set
            {
                this.tolerance = value;
                this.UpdateTransform();
            }
        }

        /// <summary>
        /// Pixel margin for baseFrame and innerFrame; outerFrame always uses zero.
        /// </summary>
        public int SearchMargin
        {
            get
            {
                return this.bufferSize;
            }

            set
            {
                this.bufferSize = value;
                this.UpdateTransform();
            }
        }

        public PixelOffset ViewSize
        {
            get
            {
                return this.viewExtent;
            }

            // The centre uses (extent + 1) / 2, so an 801-pixel width puts the centre at 401.
            // UpdateTransform then places viewBounds at left/top 0.
            set
            {
                this.viewExtent = value;
                this.viewCenter = new CellIndex((this.viewExtent.X + 1) / 2, (this.viewExtent.Y + 1) / 2);
                this.UpdateTransform();
            }
        }

        /// <summary>
        /// point.Y holds the encoded longitude and point.DegreesX the projected latitude in
        /// degrees. The longitude is unwrapped around the centre so points just across the
        /// antimeridian give a small dx, not one of nearly a full turn.
        /// </summary>
        private void Project(out Vector2 screenPoint, ScaledPoint2 point)
        {
            double dx = UnwrapLongitude(point.Y, this.currentPosition.Longitude) - this.currentPosition.Longitude;
            double dy = (point.DegreesX - this.originY) * CoordinateEncoding.UnitsPerDegree;
            float x = (float)(this.scaleX * dx + this.skewX * dy + (double)this.viewCenter.X);
            float y = (float)(this.skewY * dx + this.scaleY * dy + (double)this.viewCenter.Y);
            screenPoint = new Vector2(x, y);
        }

        private void Project(out Vector2 screenPoint, GeoPoint point)
        {
            double dx = UnwrapLongitude(point.Longitude, this.currentPosition.Longitude) - this.currentPosition.Longitude;
            double dy = (this.ProjectY(point) - this.originY) * CoordinateEncoding.UnitsPerDegree;
            float x = (float)(this.scaleX * dx + this.skewX * dy + (double)this.viewCenter.X);
            float y = (float)(this.skewY * dx + this.scaleY * dy + (double)this.viewCenter.Y);
            screenPoint = new Vector2(x, y);
        }

        /// <summary>
        /// The vertex already holds a longitude unwrapped around the centre, so it is used as it
        /// stands.
        /// </summary>
        private Vector2 Project(ref ClipVertex vertex)
        {
            double dx = vertex.GetX() - this.currentPosition.Longitude;
            ScaledPoint2 node = vertex.GetNode();
            double dy = (node.DegreesX - this.originY) * CoordinateEncoding.UnitsPerDegree;
            return new Vector2((float)(this.scaleX * dx + this.skewX * dy + (double)this.viewCenter.X), (float)(this.skewY * dx + this.scaleY * dy + (double)this.viewCenter.Y));
        }

        /// <summary>
        /// screenPoint is always written, even when false is returned. The result is true only when
        /// the point lies in currentRegion, its truncated pixel lies in viewBounds, and that pixel
        /// is outside clipBounds. Truncation is toward zero, so an x of −0.5 becomes pixel 0.
        /// </summary>
        public bool TryProject(out Vector2 screenPoint, GeoPoint point)
        {
            this.Project(out screenPoint, point);
            if (this.currentRegion.Intersects(point))
            {
                CellIndex cell = new CellIndex((int)screenPoint.X, (int)screenPoint.Y);
                if (this.viewBounds.ContainsPoint(cell) && !this.clipBounds.ContainsPoint(cell))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Projects with no visibility test, so the result may lie off screen.
        /// </summary>
        public Vector2 Project(GeoPoint point)
        {
            Vector2 result;
            this.Project(out result, point);
            return result;
        }

        /// <summary>
        /// Inverts the transform and normalises the result. One full-turn correction brings most
        /// longitudes into range. If the latitude or longitude is still out of range, the latitude
        /// is clamped, the longitude is wrapped repeatedly, and the normalised point is returned
        /// with false.
        /// </summary>
        public bool TryUnproject(out GeoPoint point, Vector2 screenPoint)
        {
            this.Unproject(out long latitude, out long longitude, screenPoint);
            if (longitude > (long)CoordinateEncoding.HalfTurn)
            {
                longitude -= CoordinateEncoding.FullTurn;
            }
            else if (longitude < -(long)CoordinateEncoding.HalfTurn)
            {
                longitude += CoordinateEncoding.FullTurn;
            }
            if (latitude < -(long)CoordinateEncoding.MaxLatitude || latitude > (long)CoordinateEncoding.MaxLatitude || longitude < -(long)CoordinateEncoding.HalfTurn || longitude > (long)CoordinateEncoding.HalfTurn)
            {
                latitude = MathExtensions2.Clamp(latitude, -(long)CoordinateEncoding.MaxLatitude, (long)CoordinateEncoding.MaxLatitude);
                while (longitude > (long)CoordinateEncoding.HalfTurn)
                {
                    longitude -= CoordinateEncoding.FullTurn;
                }
                while (longitude < -(long)CoordinateEncoding.HalfTurn)
                {
                    longitude += CoordinateEncoding.FullTurn;
                }
                point = new GeoPoint((int)latitude, (int)longitude);
                return false;
            }
            point = new GeoPoint((int)latitude, (int)longitude);
            // The point is only visible when it lies in currentRegion, its pixel lies in
            // viewBounds, and that pixel is outside clipBounds.
            if (this.currentRegion.Intersects(point))
            {
                CellIndex cell = new CellIndex((int)screenPoint.X, (int)screenPoint.Y);
                return this.viewBounds.ContainsPoint(cell) && !this.clipBounds.ContainsPoint(cell);
            }
            return false;
        }

        /// <summary>
        /// All edges add to one polyline. The final RemoveLastRun runs once after the last edge,
        /// and the result is true when anything remains.
        /// </summary>
        public bool TryClipEdges(out Polyline polyline, IEnumerable<SphericalEdge> edges)
        {
            polyline = default(Polyline);
            using (IEnumerator<SphericalEdge> enumerator = edges.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SphericalEdge current = enumerator.Current;
                    this.AddEdge(ref polyline, current);
                }
            }
            polyline.RemoveLastRun();
            return !polyline.IsEmpty;
        }

        public bool TryClipEdge(out Polyline polyline, SphericalEdge edge)
        {
            polyline = default(Polyline);
            this.AddEdge(ref polyline, edge);
            polyline.RemoveLastRun();
            return !polyline.IsEmpty;
        }

        /// <summary>
        /// Invalid edges add nothing. The hemisphere value sets the first-level deviation and depth
        /// budget for Subdivide. Case 0 uses depth 0, which adds the straight segment at once
        /// unless it crosses the antimeridian. The negative deviations force at least one split,
        /// because the flatness stop needs deviation ≥ 0. Depth 1000 also switches off the
        /// short-segment stop and crossing cut-off on the first level.
        /// </summary>
        private void AddEdge(ref Polyline polyline, SphericalEdge edge)
        {
            if (edge.IsValid)
            {
                ExtentMatch start = new ExtentMatch(edge.Start, this.projection.ToProjected(edge.Start), this);
                ExtentMatch end = new ExtentMatch(edge.End, this.projection.ToProjected(edge.End), this);
                ExtentClipper clipper = new ExtentClipper(edge, new BoundingBox(this.baseFrame.bounds));
                switch ((int)edge.Hemisphere)
                {
                    case 0:
                        this.Subdivide(ref polyline, clipper, start, end, 0.0, 0);
                        return;
                    case 1:
                        this.Subdivide(ref polyline, clipper, start, end, -1.0, 999);
                        return;
                    default:
                        this.Subdivide(ref polyline, clipper, start, end, -4.0, 1000);
                        return;
                }
            }
        }

        /// <summary>
        /// Sampling step for polygon edges: 0.0001 times the scale, so the step grows as the view
        /// zooms out.
        /// </summary>
        public Length2 SegmentTolerance
        {
            get
            {
                return Length2.Multiply(Length2.FromNullable(new double?(0.0001)), (double)this.resolution);
            }
        }

        /// <summary>
        /// Reads records inside baseFrame.view and feeds each consecutive pair to ClipSegment,
        /// which collects visible nodes into points and flushes finished runs into the polyline. An
        /// empty reader returns false at once.
        /// </summary>
        private bool TryClipRecords<TItem, TReader>(out Polyline polyline, TReader reader, Func<TItem, ScaledPoint2> toProjected)
        where TReader : IRecordReader2<TItem>
        {
            polyline = default(Polyline);
            IEnumerator<TItem> enumerator = reader.ReadRecords(this.baseFrame.view);
            if (!enumerator.MoveNext())
            {
                return false;
            }
            List<ScaledPoint2> points = new List<ScaledPoint2>();
            ClipVertex previous = new ClipVertex(toProjected.Invoke(enumerator.Current), this.currentPosition.Longitude, ref this.baseFrame);
            // A first vertex inside the frame (outcode 0) starts the run; otherwise the first
            // segment that enters the frame starts it.
            if (previous.GetOutcode() == 0)
            {
                points.Add(previous.GetNode());
            }
            while (enumerator.MoveNext())
            {
                ClipVertex next = new ClipVertex(toProjected.Invoke(enumerator.Current), this.currentPosition.Longitude, ref this.baseFrame);
                this.ClipSegment(ref polyline, points, previous, next, ref this.baseFrame);
                previous = next;
            }
            // Flushes the run still open when the records end inside the frame.
            if (points.Count > 0)
            {
                this.FlushPoints(ref polyline, points);
            }
            polyline.RemoveLastRun();
            return !polyline.IsEmpty;
        }

        /// <summary>
        /// Asks the finder for the route within the visible area and both frame boxes, then clips
        /// each consecutive pair against outerFrame. Closed sequences use ClipPolygonEdge, which
        /// also reports centre-meridian crossings; others use ClipPolylineEdge. After the loop an
        /// edge from the last vertex back to the first is clipped, and Finish builds the rings.
        /// </summary>
        private bool TryClipRoute<TItem, TFinder>(out RingSet rings, TFinder finder, Func<TItem, ScaledPoint2> toProjected)
        where TFinder : IRouteFinder<TItem>
        {
            rings = default(RingSet);
            GeoBox extent = this.VisibleArea;
            IPagedSequence<TItem> sequence = finder.FindRoute(extent, this.outerFrame.view, this.innerFrame.view);
            bool isFirst = true;
            ClipVertex first = default(ClipVertex);
            ClipVertex previous = default(ClipVertex);
            PolylineClipper clipper = new PolylineClipper(this.outerFrame.bounds, this.offsetScale);
            bool isClosed = sequence.IsClosed;
            using (IEnumerator<TItem> enumerator = sequence.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    TItem current = enumerator.Current;
                    ScaledPoint2 projected = toProjected.Invoke(current);
                    if (isFirst)
                    {
                        // The first vertex is projected and passed to AddPoint whether or not it
                        // lies inside the frame.
                        first = new ClipVertex(projected, this.currentPosition.Longitude, ref this.outerFrame);
                        clipper.AddPoint(this.Project(ref first));
                        previous = first;
                        isFirst = false;
                    }
                    else if (isClosed)
                    {
                        ClipVertex next = new ClipVertex(projected, this.currentPosition.Longitude, ref this.outerFrame);
                        this.ClipPolygonEdge(ref clipper, previous, next, ref this.outerFrame);
                        previous = next;
                    }
                    else
                    {
                        ClipVertex next = new ClipVertex(projected, this.currentPosition.Longitude, ref this.outerFrame);
                        this.ClipPolylineEdge(ref clipper, previous, next, ref this.outerFrame);
                        previous = next;
                    }
                }
            }
            if (!isFirst)
            {
                if (isClosed)
                {
                    this.ClipPolygonEdge(ref clipper, previous, first, ref this.outerFrame);
                }
                else
                {
                    this.ClipPolylineEdge(ref clipper, previous, first, ref this.outerFrame);
                }
            }
            clipper.Finish(ref rings, default(Polyline));
            return !rings.IsEmpty;
        }

        /// <summary>
        /// SplitByRect returns how many parts of the polygon meet innerFrame.view. Each part is
        /// sampled into points at SegmentTolerance and clipped as a ring. Zero parts returns false,
        /// and any other count throws.
        /// </summary>
        public bool TryClipPolygon(out RingSet rings, SphericalPolygon polygon)
        {
            rings = default(RingSet);
            SphericalPolygon firstPart;
            SphericalPolygon secondPart;
            switch (polygon.SplitByRect(out firstPart, out secondPart, this.innerFrame.view))
            {
                case 0:
                    return false;
                case 1:
                    this.AddRing(ref rings, firstPart.SampleEdges(this.SegmentTolerance));
                    break;
                case 2:
                    this.AddRing(ref rings, firstPart.SampleEdges(this.SegmentTolerance));
                    this.AddRing(ref rings, secondPart.SampleEdges(this.SegmentTolerance));
                    break;
                default:
                    throw new ArithmeticException(ResourceStrings.GetString(79860));
            }
            return !rings.IsEmpty;
        }

        /// <summary>
        /// Clips an already sampled ring against innerFrame; fewer than three points leaves the
        /// result at its default, empty value.
        /// </summary>
        public RingSet ClipRing(List<GeoPoint> points)
        {
            RingSet result = default(RingSet);
            this.AddRing(ref result, points);
            return result;
        }

        /// <summary>
        /// Cohen–Sutherland style bits: 1 above the projected north bound (X2), 2 below X1, 4 east
        /// of maxX, 8 west of maxY, which holds the frame's unwrapped west edge. Bits combine, so 5
        /// means north and east, and 0 means inside.
        /// </summary>
        private static int ComputeOutcode(int northing, long x, ref ClipContext context)
        {
            int outcode = 0;
            if (northing > context.clipBounds.X2)
            {
                outcode |= 1;
            }
            if (northing < context.clipBounds.X1)
            {
                outcode |= 2;
            }
            if (x > context.maxX)
            {
                outcode |= 4;
            }
            if (x < context.maxY)
            {
                outcode |= 8;
            }
            return outcode;
        }

        /// <summary>
        /// The clipper starts at the projected first vertex. Each edge, including the closing edge
        /// back to the first vertex, goes through ClipPolygonEdge against innerFrame. previous
        /// starts as a copy of first.
        /// </summary>
        private void AddRing(ref RingSet rings, List<GeoPoint> points)
        {
            if (points.Count >= 3)
            {
                GeoPoint point = points.First<GeoPoint>();
                ClipVertex first = new ClipVertex(this.projection.ToProjected(point), this.currentPosition.Longitude, ref this.innerFrame);
                ClipVertex previous = new ClipVertex(first);
                PolylineClipper clipper = new PolylineClipper(this.innerFrame.bounds, this.offsetScale, this.Project(ref first));
                int i = 1;
                while (i < points.Count)
                {
                    point = points[i];
                    ClipVertex next = new ClipVertex(this.projection.ToProjected(point), this.currentPosition.Longitude, ref this.innerFrame);
                    this.ClipPolygonEdge(ref clipper, previous, next, ref this.innerFrame);
                    previous = next;
                    i++;
                }
                this.ClipPolygonEdge(ref clipper, previous, first, ref this.innerFrame);
                clipper.Finish(ref rings, default(Polyline));
                return;
            }
        }

        /// <summary>
        /// After both longitudes are unwrapped about the centre, a gap larger than a half turn
        /// means the segment goes round the other side of the globe.
        /// </summary>
        private static bool CrossesAntimeridian(ScaledPoint2 first, ScaledPoint2 second, int centerLongitude)
        {
            long firstX = UnwrapLongitude(first.Y, centerLongitude);
            long secondX = UnwrapLongitude(second.Y, centerLongitude);
            return Math.Abs(firstX - secondX) > CoordinateEncoding.HalfTurn;
        }

        /// <summary>
        /// Recursively bisects a great-circle edge in pixel space. Each call compares the arc
        /// midpoint with the chord midpoint, drops a half that lies wholly off one side of the
        /// frame, and stops once the curve is flat. The deviation argument is the squared pixel
        /// deviation found one level up; depth is the remaining budget.
        /// </summary>
        private void Subdivide(ref Polyline polyline, ExtentClipper clipper, ExtentMatch start, ExtentMatch end, double deviation, int depth)
        {
            bool crosses = CrossesAntimeridian(start.Owner, end.Owner, this.currentPosition.Longitude);
            // At zero budget the chord is drawn as it is, unless it crosses the antimeridian.
            if (depth <= 0)
            {
                if (!crosses)
                {
                    clipper.AddClippedSegment(ref polyline, start.Station, end.Station);
                }
                return;
            }
            double startX = start.Station.X;
            double startY = start.Station.Y;
            double endX = end.Station.X;
            double endY = end.Station.Y;
            // Squared pixel length; under 100 (10 px) the chord is drawn directly, except at the
            // first level, where depth is 1000.
            double lengthSquared = Math.Pow(endX - startX, 2.0) + Math.Pow(endY - startY, 2.0);
            if (lengthSquared < 100.0 && depth < 1000)
            {
                if (!crosses)
                {
                    clipper.AddClippedSegment(ref polyline, start.Station, end.Station);
                }
                return;
            }
            // The midpoint is taken along the great circle between the two ends, not from pixel
            // coordinates.
            Coordinate3 midCoordinate = clipper.Edge.MidpointOf(start.Region, end.Region);
            ExtentMatch middle = new ExtentMatch(midCoordinate, this.projection.ToProjected(midCoordinate), this);
            // A crossing piece keeps splitting so the side that stays near the view can be drawn.
            // Once its raw longitude gap is under 10 units, or within 10 of a full turn, the piece
            // is dropped. At depth 1000 the gap test is skipped.
            if (crosses)
            {
                if (depth < 1000)
                {
                    uint longitudeGap = AbsDifference(start.Owner.Y, end.Owner.Y);
                    if (longitudeGap < 10u || longitudeGap > (uint)(360 * CoordinateEncoding.UnitsPerDegree - 10))
                    {
                        return;
                    }
                }
                this.Subdivide(ref polyline, clipper, start, middle, deviation, depth - 1);
                this.Subdivide(ref polyline, clipper, middle, end, deviation, depth - 1);
                return;
            }
            double chordX = (startX + endX) / 2.0;
            double chordY = (startY + endY) / 2.0;
            double midX = middle.Station.X;
            double midY = middle.Station.Y;
            bool keepFirst = true;
            bool keepSecond = true;
            BoundingBox box = new BoundingBox(this.baseFrame.bounds);
            // Each SideOf call tests which side of the line from the chord midpoint through the
            // arc midpoint a frame corner lies on. sides is 1 or 2 only when all four corners are
            // clearly on the same side. The half whose endpoint lies on the other side is then
            // marked for dropping, decided by the start point's side.
            if (midX != chordX || midY != chordY)
            {
                int sides = 0;
                sides |= SideOf((box.MinY - chordY) * (midX - chordX) - (box.MinX - chordX) * (midY - chordY));
                sides |= SideOf((box.MinY - chordY) * (midX - chordX) - (box.MaxX - chordX) * (midY - chordY));
                sides |= SideOf((box.MaxY - chordY) * (midX - chordX) - (box.MinX - chordX) * (midY - chordY));
                sides |= SideOf((box.MaxY - chordY) * (midX - chordX) - (box.MaxX - chordX) * (midY - chordY));
                if (sides == 1)
                {
                    double side = (startY - chordY) * (midX - chordX) - (startX - chordX) * (midY - chordY);
                    if (side < 0.0)
                    {
                        keepSecond = false;
                    }
                    else if (side > 0.0)
                    {
                        keepFirst = false;
                    }
                }
                else if (sides == 2)
                {
                    double side = (startY - chordY) * (midX - chordX) - (startX - chordX) * (midY - chordY);
                    if (side < 0.0)
                    {
                        keepFirst = false;
                    }
                    else if (side > 0.0)
                    {
                        keepSecond = false;
                    }
                }
            }
            // Squared perpendicular distance of the arc midpoint from the chord. For a chord
            // (0,0)–(10,0) with midpoint (5,3), the cross term is 30, squared 900, divided by 100
            // gives 9, so 3 px. The 0.1 floor avoids dividing by zero for a degenerate chord.
            double deviationSquared = Math.Pow((midX - chordX) * (startY - endY) - (midY - chordY) * (startX - endX), 2.0) / Math.Max(lengthSquared, 0.1);
            // Only when the deviation has shrunk since the level above is a half culled
            // geometrically. A half is dropped if it and the midpoint both lie beyond the same
            // side of the frame widened by twice the deviation distance; a deviation of 9 gives a
            // 6-px margin.
            if (depth < 1000 && deviationSquared < deviation)
            {
                BoundingBox expanded = new BoundingBox(box);
                float margin = (float)(Math.Sqrt(deviationSquared) * 2.0);
                expanded = BoundingBox.Expand(expanded, new BoundingBox(margin, margin, margin, margin));
                if (keepFirst)
                {
                    if ((start.Station.Y < expanded.MinY && middle.Station.Y < expanded.MinY)
                        || (start.Station.X < expanded.MinX && middle.Station.X < expanded.MinX)
                        || (start.Station.X > expanded.MaxX && middle.Station.X > expanded.MaxX)
                        || (start.Station.Y > expanded.MaxY && middle.Station.Y > expanded.MaxY))
                    {
                        keepFirst = false;
                    }
                }
                if (keepSecond)
                {
                    if ((end.Station.Y < expanded.MinY && middle.Station.Y < expanded.MinY)
                        || (end.Station.X < expanded.MinX && middle.Station.X < expanded.MinX)
                        || (end.Station.X > expanded.MaxX && middle.Station.X > expanded.MaxX)
                        || (end.Station.Y > expanded.MaxY && middle.Station.Y > expanded.MaxY))
                    {
                        keepSecond = false;
                    }
                }
            }
            // Flat enough at this level and the level above (both under 4, so 2 px): the kept
            // halves are drawn as two chords. A negative first-level deviation always fails this
            // test.
            if (deviationSquared < 4.0 && deviation < 4.0 && deviation >= 0.0)
            {
                if (!crosses)
                {
                    if (keepFirst)
                    {
                        clipper.AddClippedSegment(ref polyline, start.Station, middle.Station);
                    }
                    if (keepSecond)
                    {
                        clipper.AddClippedSegment(ref polyline, middle.Station, end.Station);
                    }
                }
                return;
            }
            // When both halves survive, the half with the shorter pixel length from the midpoint
            // gets depth / 2 and the longer gets depth − 1. From 999 that gives 499 and 998, so
            // most of the budget goes to the longer half.
            if (keepFirst)
            {
                if (keepSecond)
                {
                    if (Math.Pow(midX - startX, 2.0) + Math.Pow(midY - startY, 2.0) < Math.Pow(midX - endX, 2.0) + Math.Pow(midY - endY, 2.0))
                    {
                        this.Subdivide(ref polyline, clipper, start, middle, deviationSquared, depth / 2);
                        this.Subdivide(ref polyline, clipper, middle, end, deviationSquared, depth - 1);
                        return;
                    }
                    this.Subdivide(ref polyline, clipper, start, middle, deviationSquared, depth - 1);
                    this.Subdivide(ref polyline, clipper, middle, end, deviationSquared, depth / 2);
                    return;
                }
                else
                {
                    this.Subdivide(ref polyline, clipper, start, middle, deviationSquared, depth - 1);
                }
            }
            else if (keepSecond)
            {
                this.Subdivide(ref polyline, clipper, middle, end, deviationSquared, depth - 1);
            }
        }

        /// <summary>
        /// Unsigned distance between two encoded longitudes, so first 5 and second −3 give 8.
        /// </summary>
        private static uint AbsDifference(int first, int second)
        {
            if (first >= second)
            {
                return (uint)(first - second);
            }
            return (uint)(second - first);
        }

        /// <summary>
        /// One record segment against a frame. A longitude jump over a half turn is treated as an
        /// antimeridian wrap: the run is cut at the wrap boundary on the inside side and a new run
        /// begins. Otherwise segments whose outcodes share a bit are skipped as wholly outside on
        /// one side. Outside ends are cut to the frame, and reaching an outside end flushes the
        /// run.
        /// </summary>
        private void ClipSegment(ref Polyline polyline, List<ScaledPoint2> points, ClipVertex previous, ClipVertex current, ref ClipContext context)
        {
            if (Math.Abs(current.GetX() - previous.GetX()) > (long)CoordinateEncoding.HalfTurn)
            {
                if (current.GetOutcode() != 0 && previous.GetOutcode() != 0)
                {
                    return;
                }
                if (previous.GetOutcode() == 0)
                {
                    ScaledPoint2 exitPoint = this.IntersectWrap(previous, current, ref context);
                    points.Add(exitPoint);
                    this.FlushPoints(ref polyline, points);
                    points.Clear();
                }
                if (current.GetOutcode() == 0)
                {
                    ScaledPoint2 entryPoint = this.IntersectWrap(current, previous, ref context);
                    points.Add(entryPoint);
                    points.Add(current.GetNode());
                    return;
                }
            }
            else if ((current.GetOutcode() & previous.GetOutcode()) == 0)
            {
                if (previous.GetOutcode() != 0)
                {
                    // The cut start is kept only if the current end is inside or the cut point
                    // itself lands inside the frame, which filters segments that only graze a
                    // corner.
                    ScaledPoint2 clippedStart = this.ClipToBounds(current, previous, previous.GetOutcode(), ref context);
                    if (current.GetOutcode() == 0 || ComputeOutcode(clippedStart.X, UnwrapLongitude(clippedStart.Y, this.currentPosition.Longitude), ref context) == 0)
                    {
                        points.Add(clippedStart);
                    }
                }
                if (current.GetOutcode() != 0)
                {
                    ScaledPoint2 clippedEnd = this.ClipToBounds(previous, current, current.GetOutcode(), ref context);
                    if (previous.GetOutcode() == 0 || ComputeOutcode(clippedEnd.X, UnwrapLongitude(clippedEnd.Y, this.currentPosition.Longitude), ref context) == 0)
                    {
                        points.Add(clippedEnd);
                    }
                    // The segment leaves the frame here, so the run is finished and cleared; the
                    // next entry starts a fresh run.
                    this.FlushPoints(ref polyline, points);
                    points.Clear();
                    return;
                }
                points.Add(current.GetNode());
            }
        }

        /// <summary>
        /// Projects each collected node and joins neighbours into segments; fewer than two nodes
        /// adds nothing. The caller clears the list afterwards.
        /// </summary>
        private void FlushPoints(ref Polyline polyline, List<ScaledPoint2> points)
        {
            if (points.Count < 2)
            {
                return;
            }
            polyline.EnsureCapacity(points.Count);
            Vector2 previousPoint;
            this.Project(out previousPoint, points[0]);
            for (int i = 1; i < points.Count; i++)
            {
                Vector2 nextPoint;
                this.Project(out nextPoint, points[i]);
                polyline.AddSegment(previousPoint, nextPoint);
                previousPoint = nextPoint;
            }
        }

        /// <summary>
        /// Cuts the outside end first to the north or south bound, interpolating the unwrapped
        /// longitude, and recomputes the outcode; it then cuts to the east or west edge,
        /// interpolating northing. For inside (0,0), outside (200,100) and a bound at northing 100,
        /// x = 0 + 100·100/200 = 50. A zero delta skips that stage, and integer division truncates.
        /// </summary>
        private ScaledPoint2 ClipToBounds(ClipVertex inside, ClipVertex outside, int outcode, ref ClipContext context)
        {
            ClipVertex clipped = new ClipVertex(outside);
            if ((outcode & 3) != 0)
            {
                int northing = clipped.GetNode().X;
                long northingDelta = (long)(northing - inside.GetNode().X);
                if (northingDelta != 0L)
                {
                    long clippedX = clipped.GetX();
                    long insideX = inside.GetX();
                    int edge = ((outcode & 1) != 0) ? context.clipBounds.X2 : context.clipBounds.X1;
                    long x = insideX + (clippedX - insideX) * (long)(edge - inside.GetNode().X) / northingDelta;
                    clipped = new ClipVertex(edge, x, this.currentPosition.Longitude, ref context);
                    outcode = clipped.GetOutcode();
                }
            }
            if ((outcode & 12) != 0)
            {
                long clippedX = clipped.GetX();
                long insideX = inside.GetX();
                long xDelta = clippedX - insideX;
                if (xDelta != 0L)
                {
                    long edgeX = ((outcode & 4) != 0) ? context.maxX : context.maxY;
                    long insideNorthing = inside.GetNode().X;
                    long northing = insideNorthing + (long)(clipped.GetNode().X - inside.GetNode().X) * (edgeX - insideX) / xDelta;
                    clipped = new ClipVertex((int)northing, edgeX, this.currentPosition.Longitude, ref context);
                }
            }
            return clipped.GetNode();
        }

        /// <summary>
        /// Same clipping as ClipPolylineEdge, plus a report of every crossing of the meridian
        /// through the frame centre (edgeTop) to the clipper. A crossing north of the centre
        /// northing (edgeLeft) goes to Enter/ExitHorizontal, one south of it to Enter/ExitVertical.
        /// The choice between Enter and Exit depends on which side of that meridian the current
        /// vertex lies.
        /// </summary>
        private void ClipPolygonEdge(ref PolylineClipper clipper, ClipVertex previous, ClipVertex current, ref ClipContext context)
        {
            if (Math.Abs(current.GetX() - previous.GetX()) > (long)CoordinateEncoding.HalfTurn)
            {
                if (current.GetOutcode() != 0 && previous.GetOutcode() != 0)
                {
                    return;
                }
                if (previous.GetOutcode() == 0)
                {
                    Vector2 exitPoint;
                    this.Project(out exitPoint, this.IntersectWrap(previous, current, ref context));
                    clipper.TrackPoint(exitPoint);
                    clipper.StartNewGroup();
                }
                if (current.GetOutcode() == 0)
                {
                    Vector2 entryPoint;
                    this.Project(out entryPoint, this.IntersectWrap(current, previous, ref context));
                    clipper.AddPoint(entryPoint);
                    clipper.TrackPoint(entryPoint);
                    Vector2 currentPoint;
                    this.Project(out currentPoint, current.GetNode());
                    clipper.TrackPoint(currentPoint);
                    return;
                }
            }
            else
            {
                if ((current.GetOutcode() & previous.GetOutcode()) == 0)
                {
                    if (previous.GetOutcode() != 0)
                    {
                        clipper.AddPoint(this.Project(ref previous));
                    }
                    if (current.GetOutcode() != 0)
                    {
                        clipper.TrackPoint(this.Project(ref current));
                        clipper.StartNewGroup();
                    }
                    else
                    {
                        clipper.TrackPoint(this.Project(ref current));
                    }
                }
                // The edge crosses the centre meridian only when its two ends lie on opposite
                // sides of edgeTop.
                if ((current.GetX() > context.edgeTop) != (previous.GetX() > context.edgeTop))
                {
                    bool currentAbove = current.GetNode().X > context.edgeLeft;
                    bool previousAbove = previous.GetNode().X > context.edgeLeft;
                    if (currentAbove == previousAbove)
                    {
                        if (currentAbove)
                        {
                            if (current.GetX() > context.edgeTop)
                            {
                                clipper.EnterHorizontal();
                                return;
                            }
                            clipper.ExitHorizontal();
                            return;
                        }
                        else
                        {
                            if (current.GetX() < context.edgeTop)
                            {
                                clipper.EnterVertical();
                                return;
                            }
                            clipper.ExitVertical();
                            return;
                        }
                    }
                    else if (currentAbove || previousAbove)
                    {
                        if (IsLeftOf(previous, current, context.edgeLeft, context.edgeTop))
                        {
                            if (current.GetX() > context.edgeTop)
                            {
                                clipper.EnterHorizontal();
                                return;
                            }
                            clipper.ExitHorizontal();
                            return;
                        }
                        else
                        {
                            if (current.GetX() < context.edgeTop)
                            {
                                clipper.EnterVertical();
                                return;
                            }
                            clipper.ExitVertical();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clips one open edge: a wrap jump is cut at the wrap boundary and splits into a new
        /// group, an edge leaving the frame ends the group, and inside points are tracked. Edges
        /// whose outcodes share a bit add nothing.
        /// </summary>
        private void ClipPolylineEdge(ref PolylineClipper clipper, ClipVertex previous, ClipVertex current, ref ClipContext context)
        {
            if (Math.Abs(current.GetX() - previous.GetX()) > (long)CoordinateEncoding.HalfTurn)
            {
                if (current.GetOutcode() != 0 && previous.GetOutcode() != 0)
                {
                    return;
                }
                if (previous.GetOutcode() == 0)
                {
                    Vector2 exitPoint;
                    this.Project(out exitPoint, this.IntersectWrap(previous, current, ref context));
                    clipper.TrackPoint(exitPoint);
                    clipper.StartNewGroup();
                }
                if (current.GetOutcode() == 0)
                {
                    Vector2 entryPoint;
                    this.Project(out entryPoint, this.IntersectWrap(current, previous, ref context));
                    clipper.AddPoint(entryPoint);
                    clipper.TrackPoint(entryPoint);
                    Vector2 currentPoint;
                    this.Project(out currentPoint, current.GetNode());
                    clipper.TrackPoint(currentPoint);
                    return;
                }
            }
            else
            {
                if ((current.GetOutcode() & previous.GetOutcode()) == 0)
                {
                    if (previous.GetOutcode() != 0)
                    {
                        clipper.AddPoint(this.Project(ref previous));
                    }
                    if (current.GetOutcode() != 0)
                    {
                        clipper.TrackPoint(this.Project(ref current));
                        clipper.StartNewGroup();
                        return;
                    }
                    clipper.TrackPoint(this.Project(ref current));
                    return;
                }
            }
        }

        /// <summary>
        /// Returns true when the edge, at longitude x, lies at or north of the given northing.
        /// cross equals (edge northing at x − northing) × xDelta, so its sign is flipped when
        /// xDelta is negative. For (0,0)→(10,10) against northing 3 at x 5, cross is 10·5 − 3·10 =
        /// 20, giving true.
        /// </summary>
        private static bool IsLeftOf(ClipVertex from, ClipVertex to, int northing, long x)
        {
            long xDelta = to.GetX() - from.GetX();
            long cross = (long)(to.GetNode().X - from.GetNode().X) * (x - from.GetX()) + (long)(from.GetNode().X - northing) * xDelta;
            if (xDelta <= 0L)
            {
                return cross <= 0L;
            }
            return cross >= 0L;
        }

        /// <summary>
        /// Finds where a wrapping edge leaves the frame. The outside x is first shifted a full turn
        /// onto the inside vertex's side of the centre. Northing is then interpolated at the east
        /// edge (maxX) or west edge (maxY), whichever lies on the inside side. If that northing is
        /// past the north or south bound, the point is moved back along the edge to that bound. The
        /// x is finally wrapped to a stored longitude.
        /// </summary>
        private ScaledPoint2 IntersectWrap(ClipVertex inside, ClipVertex outside, ref ClipContext context)
        {
            long x = outside.GetX();
            ScaledPoint2 outsideNode = outside.GetNode();
            int northing = outsideNode.X;
            long insideX = inside.GetX();
            int centerLongitude = this.currentPosition.Longitude;
            if (insideX < (long)centerLongitude)
            {
                if (x > (long)centerLongitude)
                {
                    x -= CoordinateEncoding.FullTurn;
                }
            }
            else if (x < (long)centerLongitude)
            {
                x += CoordinateEncoding.FullTurn;
            }
            long xDelta = x - insideX;
            if (xDelta != 0L)
            {
                x = ((insideX >= (long)centerLongitude) ? context.maxX : context.maxY);
                long startNorthing = (long)inside.GetNode().X;
                northing = (int)(startNorthing + (long)(northing - inside.GetNode().X) * (x - insideX) / xDelta);
            }
            if (northing > context.clipBounds.X2)
            {
                long northingDelta = (long)(northing - inside.GetNode().X);
                if (northingDelta != 0L)
                {
                    northing = context.clipBounds.X2;
                    x = insideX + (x - insideX) * ((long)northing - (long)inside.GetNode().X) / northingDelta;
                }
            }
            else if (northing < context.clipBounds.X1)
            {
                long northingDelta = (long)(northing - inside.GetNode().X);
                if (northingDelta != 0L)
                {
                    northing = context.clipBounds.X1;
                    x = insideX + (x - insideX) * ((long)northing - (long)inside.GetNode().X) / northingDelta;
                }
            }
            return new ScaledPoint2(northing, WrapLongitude(x, this.currentPosition.Longitude));
        }

        /// <summary>
        /// The ±0.01 dead band returns 3 for a corner on the line, which sets both bits so no half
        /// is dropped.
        /// </summary>
        private static int SideOf(double value)
        {
            if (value < -0.01)
            {
                return 1;
            }
            if (value > 0.01)
            {
                return 2;
            }
            return 3;
        }

        /// <summary>
        /// Shifts a longitude by a full turn plus one when it lies more than a half turn away from
        /// a non-zero centre, so longitudes near the centre stay continuous across the
        /// antimeridian. WrapLongitude applies the opposite shift, including the +1.
        /// </summary>
        private static long UnwrapLongitude(long longitude, int centerLongitude)
        {
            if (centerLongitude > 0)
            {
                if (longitude < (long)centerLongitude - (long)CoordinateEncoding.HalfTurn)
                {
                    return longitude + CoordinateEncoding.FullTurn + 1;
                }
            }
            else if (centerLongitude < 0 && longitude > (long)centerLongitude + (long)CoordinateEncoding.HalfTurn)
            {
                return longitude - CoordinateEncoding.FullTurn - 1;
            }
            return longitude;
        }

        /// <summary>
        /// Maps an unwrapped longitude back into range by the same full turn plus one that
        /// UnwrapLongitude added.
        /// </summary>
        private static int WrapLongitude(long longitude, int centerLongitude)
        {
            if (centerLongitude > 0)
            {
                if (longitude > (long)CoordinateEncoding.HalfTurn)
                {
                    return (int)(longitude - CoordinateEncoding.FullTurn - 1);
                }
            }
            else if (centerLongitude < 0 && longitude < -(long)CoordinateEncoding.HalfTurn)
            {
                return (int)(longitude + CoordinateEncoding.FullTurn + 1);
            }
            return (int)longitude;
        }

        private void ComputeScaleFactors(out double factorX, out double factorY, TrimState state, Angle4 latitude, Angle4 span, int scale)
        {
            this.projection.ComputeScaleFactors(out factorX, out factorY, state, latitude, span, scale);
        }

        /// <summary>
        /// margin is negative, so the centre may move past the region edge by 30% of the smaller of
        /// half the region height and halfSpan. With half-height 40 and halfSpan 10, margin is −3,
        /// so the upper limit is north + 3. Both limits are also capped at ±89.9.
        /// </summary>
        private static Angle4 ClampLatitude(Angle4 latitude, Angle4 halfSpan, GeoBox bounds)
        {
            double north = (double)bounds.North * 1.0 / (double)CoordinateEncoding.UnitsPerDegree;
            double south = (double)bounds.South * 1.0 / (double)CoordinateEncoding.UnitsPerDegree;
            double margin = Math.Min((north - south) * 0.5, halfSpan.ValueIn(Severity2.None)) * -0.3;
            double upper = Math.Min(north - margin, 89.0 + 0.9);
            double lower = Math.Max(south + margin, -89.0 - 0.9);
            double? degrees = new double?(MathExtensions2.Clamp(latitude.ValueIn(Severity2.None), lower, upper));
            return Angle4.FromDegrees(degrees);
        }

        /// <summary>
        /// A region a full turn wide or wider leaves the longitude unchanged. The width adds 360
        /// when east &lt; west, for regions that cross the antimeridian. A longitude more than 180
        /// from the region centre is moved a full turn toward it before clamping, and the result is
        /// brought back into ±180.
        /// </summary>
        private static Angle4 ClampLongitude(Angle4 longitude, Angle4 halfSpan, GeoBox bounds)
        {
            double result;
            if (bounds.Width >= CoordinateEncoding.FullTurn)
            {
                return longitude;
            }
            double east = (double)bounds.East * 1.0 / (double)CoordinateEncoding.UnitsPerDegree;
            double west = (double)bounds.West * 1.0 / (double)CoordinateEncoding.UnitsPerDegree;
            double margin = Math.Min((east - west + ((east < west) ? 360.0 : 0.0)) * 0.5, Math.Min(halfSpan.ValueIn(Severity2.None), 180.0)) * -0.3;
            double upper = east - margin;
            double lower = west + margin;
            double degrees = longitude.ValueIn(Severity2.None);
            if (Math.Abs(degrees - bounds.Center.LongitudeDegrees) > 180.0)
            {
                if (degrees > 0.0)
                {
                    degrees -= 360.0;
                }
                else
                {
                    degrees += 360.0;
                }
            }
            degrees = MathExtensions2.Clamp(degrees, lower, upper);
            if (degrees > 180.0)
            {
                result = degrees - 360.0;
            }
            else
            {
                result = degrees;
                if (result < -180.0)
                {
                    result += 360.0;
                }
            }
            double? value = new double?(result);
            return Angle4.FromDegrees(value);
        }

        private double ProjectY(GeoPoint point)
        {
            return this.projection.ProjectY(point);
        }

        private double ProjectY(TileIndex3 tile)
        {
            return this.projection.ProjectY(tile);
        }

        private double ProjectLatitude(double latitude)
        {
            return this.projection.ProjectLatitude(latitude);
        }

        private double UnprojectLatitude(double projectedY)
        {
            return this.projection.UnprojectLatitude(projectedY);
        }

        /// <summary>
        /// Inverse of Project. The pixel offset from viewCenter goes through axisA–axisD to an
        /// encoded longitude and a projected latitude, which UnprojectLatitude turns back into
        /// degrees and then encoded units. Values are clamped to the long range before the cast and
        /// rounded half away from zero, so 2.5 gives 3 and −2.5 gives −3.
        /// </summary>
        private void Unproject(out long latitude, out long longitude, Vector2 screenPoint)
        {
            double dx = (double)screenPoint.X - (double)this.viewCenter.X;
            double dy = (double)screenPoint.Y - (double)this.viewCenter.Y;
            double rawLongitude = (double)this.currentPosition.Longitude + this.axisA * dx + this.axisB * dy;
            double projectedY = this.originY + (this.axisC * dx + this.axisD * dy) / (double)CoordinateEncoding.UnitsPerDegree;
            double rawLatitude = this.UnprojectLatitude(projectedY) * (double)CoordinateEncoding.UnitsPerDegree;
            double clampedLongitude = MathExtensions2.Clamp(rawLongitude, -9.223372036854776E+18, 9.223372036854776E+18);
            double clampedLatitude = MathExtensions2.Clamp(rawLatitude, -9.223372036854776E+18, 9.223372036854776E+18);
            longitude = ((clampedLongitude >= 0.0) ? ((long)(clampedLongitude + 0.5)) : (-(long)(-clampedLongitude + 0.5)));
            latitude = ((clampedLatitude >= 0.0) ? ((long)(clampedLatitude + 0.5)) : (-(long)(-clampedLatitude + 0.5)));
        }

        public GeoBox VisibleArea
        {
            get
            {
                return this.currentRegion;
            }
        }

        public GeoBox InnerSearchArea
        {
            get
            {
                return this.innerFrame.view;
            }
        }

        public GeoBox OuterSearchArea
        {
            get
            {
                return this.outerFrame.view;
            }
        }

        /// <summary>
        /// Unprojects the four corners of rect, adjusted by margin and cut to the adjusted view
        /// bounds, and builds a geographic box. The heading decides which corner supplies each
        /// side: at heading 0, north comes from the top-left corner, east from top-right, south
        /// from bottom-right and west from bottom-left. At 90 the roles move back one corner. The
        /// cast truncates, so 45 behaves as 0.
        /// </summary>
        public GeoBox UnprojectArea(IntRect2 rect, IntRect2 margin)
        {
            IntRect2 expandedRect = IntRect2.Subtract(rect, margin);
            IntRect2 expandedView = IntRect2.Subtract(this.viewBounds, margin);
            IntRect2 area = IntRect2.Intersect(expandedRect, expandedView);
            Vector2[] corners = new Vector2[]
            {
                new Vector2((float)area.left, (float)area.top),
                new Vector2((float)area.right, (float)area.top),
                new Vector2((float)area.right, (float)area.bottom),
                new Vector2((float)area.left, (float)area.bottom)
            };
            long[] latitudes = new long[4];
            long[] longitudes = new long[4];
            for (int i = 0; i < 4; i++)
            {
                this.Unproject(out latitudes[i], out longitudes[i], corners[i]);
            }
            int index = 4 - (int)(this.heading.GetValueIn(Severity2.None) / 90.0);
            if (index == 4)
            {
                index = 0;
            }
            long north = latitudes[index];
            index = ((index == 3) ? 0 : (index + 1));
            long east = longitudes[index];
            index = ((index == 3) ? 0 : (index + 1));
            long south = latitudes[index];
            index = ((index == 3) ? 0 : (index + 1));
            long west = longitudes[index];
            // East and west are held to within MaxLongitude − 5 of the centre, so the box never
            // spans a full turn.
            long eastLimit = (long)this.currentPosition.Longitude + (long)CoordinateEncoding.MaxLongitude - 5L;
            long westLimit = (long)this.currentPosition.Longitude - (long)CoordinateEncoding.MaxLongitude + 5L;
            if (east > eastLimit)
            {
                east = eastLimit;
            }
            if (west < westLimit)
            {
                west = westLimit;
            }
            north = MathExtensions2.Clamp(north, (long)(-(long)CoordinateEncoding.LatitudeLimit), (long)CoordinateEncoding.LatitudeLimit);
            south = MathExtensions2.Clamp(south, (long)(-(long)CoordinateEncoding.LatitudeLimit), (long)CoordinateEncoding.LatitudeLimit);
            // The longitudes are then wrapped back into ±MaxLongitude for the stored box.
            while (east > (long)CoordinateEncoding.MaxLongitude)
            {
                east -= CoordinateEncoding.FullTurn;
            }
            while (east < -(long)CoordinateEncoding.MaxLongitude)
            {
                east += CoordinateEncoding.FullTurn;
            }
            while (west > (long)CoordinateEncoding.MaxLongitude)
            {
                west -= CoordinateEncoding.FullTurn;
            }
            while (west < -(long)CoordinateEncoding.MaxLongitude)
            {
                west += CoordinateEncoding.FullTurn;
            }
            return GeoBox.FromBounds((int)north, (int)south, (int)east, (int)west);
        }

        /// <summary>
        /// Rebuilds every cached value from the centre, scale, heading and extent. Order matters:
        /// the centre is clamped and originY set before the rotation coefficients, and the frames
        /// are built last because ClipContext calls UnprojectArea and TryProject, which read those
        /// coefficients and currentRegion.
        /// </summary>
        private void UpdateTransform()
        {
            // With the centre set by ViewSize, left and top come out as 0, so viewBounds spans
            // 0..extent.
            this.viewBounds.left = this.viewCenter.X - (this.viewExtent.X + 1) / 2;
            this.viewBounds.top = this.viewCenter.Y - (this.viewExtent.Y + 1) / 2;
            this.viewBounds.right = this.viewBounds.left + this.viewExtent.X;
            this.viewBounds.bottom = this.viewBounds.top + this.viewExtent.Y;
            double cos = (double)this.heading.GetCosine();
            double sin = (double)this.heading.GetSine();
            // Uses half the shorter side, so clamping uses the smaller visible span.
            double halfSize = (double)Math.Min(this.viewExtent.X, this.viewExtent.Y) * 0.5;
            Length2 extent = Length2.Multiply(this.tolerance, (double)this.resolution);
            // Ground length per pixel, converted to degrees at 60 nautical miles per degree.
            double ySpan = extent.ValueIn(Length2.LengthUnit.NauticalMiles) / 60.0;
            double xSpan = ySpan;
            double latitude = this.currentPosition.LatitudeDegrees;
            double factorX;
            double factorY;
            // First pass at the unclamped latitude with zero span, used only to estimate the half
            // spans for clamping; the second call, at the clamped latitude and with that span,
            // gives the factors actually kept.
            this.ComputeScaleFactors(out factorX, out factorY, this.model, Angle4.FromDegrees(new double?(latitude)), Angle4.Zero, this.resolution);
            double latitudeStep = ySpan / factorX;
            double longitudeStep = xSpan / factorY;
            Angle4 latitudeHalfSpan = Angle4.FromDegrees(new double?(latitudeStep * halfSize));
            Angle4 longitudeHalfSpan = Angle4.FromDegrees(new double?(longitudeStep * halfSize));
            Angle4 clampedLatitude = RouteSmoother.ClampLatitude(Angle4.FromDegrees(new double?(latitude)), latitudeHalfSpan, this.region);
            Angle4 clampedLongitude = RouteSmoother.ClampLongitude(Angle4.FromDegrees(new double?(this.currentPosition.LongitudeDegrees)), longitudeHalfSpan, this.region);
            this.ComputeScaleFactors(out this.stepX, out this.stepY, this.model, clampedLatitude, latitudeHalfSpan, this.resolution);
            this.currentPosition = new GeoPoint(clampedLatitude.ValueIn(Severity2.None), clampedLongitude.ValueIn(Severity2.None), Severity2.None);
            this.originY = this.ProjectLatitude(clampedLatitude.ValueIn(Severity2.None));
            // The rotation handed to PolylineClipper, scaled by 10000.
            this.offsetScale = new ScaledOffset((float)cos * 10000f, -(float)sin * 10000f);
            double yScale = xSpan / this.stepY;
            double xScale = ySpan / this.stepX;
            // The inverse matrix is a rotation by heading with per-axis spans. axisD is negative,
            // so moving down the screen lowers the projected latitude.
            this.axisA = yScale * cos * (double)CoordinateEncoding.UnitsPerDegree;
            this.axisB = -(yScale * sin) * (double)CoordinateEncoding.UnitsPerDegree;
            this.axisC = -(xScale * sin) * (double)CoordinateEncoding.UnitsPerDegree;
            this.axisD = -(xScale * cos) * (double)CoordinateEncoding.UnitsPerDegree;
            // currentRegion must be set before the frames below, because TryProject tests
            // against it.
            this.currentRegion = this.UnprojectArea(this.viewBounds, new IntRect2(0, 0, 0, 0));
            // The forward coefficients are the exact algebraic inverse of axisA–axisD: the
            // determinant is −xScale·yScale·UnitsPerDegree², so each term reduces to ±cos or ±sin
            // over one span.
            double inverseX = 1.0 / xScale;
            double inverseY = 1.0 / yScale;
            this.scaleX = cos * inverseY / (double)CoordinateEncoding.UnitsPerDegree;
            this.skewX = -(sin * inverseX) / (double)CoordinateEncoding.UnitsPerDegree;
            this.skewY = -(sin * inverseY) / (double)CoordinateEncoding.UnitsPerDegree;
            this.scaleY = -(cos * inverseX) / (double)CoordinateEncoding.UnitsPerDegree;
            // Built last: each ClipContext calls UnprojectArea and TryProject, which need the
            // coefficients and currentRegion set above.
            this.baseFrame = new RouteSmoother.ClipContext(this, this.viewBounds, this.bufferSize, this.currentPosition.Longitude);
            this.outerFrame = new RouteSmoother.ClipContext(this, this.viewBounds, 0, this.currentPosition.Longitude);
            // A struct copy, so innerFrame holds the same values as baseFrame, with the same
            // margin.
            this.innerFrame = this.baseFrame;
            this.isReady = this.CheckReady();
        }

        /// <summary>
        /// Fits the view exactly to a box with no rotation and no clamping against region. It sets
        /// the coefficients directly instead of calling UpdateTransform, and derives the scale from
        /// the box. An empty box returns false and changes nothing.
        /// </summary>
        public bool FitTo(GeoBox bounds)
        {
            if (bounds.IsEmpty)
            {
                return false;
            }
            double north = this.ProjectLatitude(bounds.NorthDegrees);
            double south = this.ProjectLatitude(bounds.SouthDegrees);
            double middle = (north + south) * 0.5;
            double middleLatitude = this.UnprojectLatitude(middle);
            GeoPoint center = new GeoPoint(Coordinate3.FromAngles(middleLatitude, bounds.Center.LongitudeDegrees, Severity2.None));
            this.currentPosition = center;
            this.originY = this.ProjectLatitude(this.currentPosition.LatitudeDegrees);
            // The visible region is the requested box itself, not one derived from the corners.
            this.currentRegion = bounds;
            this.heading = Angle.Zero;
            this.viewBounds.left = this.viewCenter.X - (this.viewExtent.X + 1) / 2;
            this.viewBounds.top = this.viewCenter.Y - (this.viewExtent.Y + 1) / 2;
            this.viewBounds.right = this.viewBounds.left + this.viewExtent.X;
            this.viewBounds.bottom = this.viewBounds.top + this.viewExtent.Y;
            // Per-pixel spans: projected degrees per row and longitude degrees per column. A
            // projected span of 10 over 1000 px gives 0.01, which is 0.6 nautical miles per pixel.
            double pixelHeight = (this.ProjectLatitude(this.currentRegion.NorthDegrees) - this.ProjectLatitude(this.currentRegion.SouthDegrees)) / (double)this.viewExtent.Y;
            double pixelWidth = (double)this.currentRegion.Width / (double)CoordinateEncoding.UnitsPerDegree / (double)this.viewExtent.X;
            Length2 height = new Length2(60.0 * pixelHeight, Length2.LengthUnit.NauticalMiles);
            Coordinate3 coordinate = this.currentPosition.ToCoordinate3();
            Angle4 latitude = coordinate.Latitude;
            double factorX;
            double factorY;
            this.ComputeScaleFactors(out factorX, out factorY, this.model, latitude, Angle4.Zero, 0);
            // The scale is the height per pixel divided by the base length, times the projection
            // factor, rounded by Convert.ToInt32.
            this.resolution = Convert.ToInt32(Length2.Divide(height, this.tolerance) * factorX);
            this.stepX = 1.0;
            this.stepY = 1.0;
            // Zero heading, so the clipper rotation is the identity scaled by 10000 and both skews
            // are zero.
            this.offsetScale = new ScaledOffset(10000f, 0f);
            this.axisA = pixelWidth * (double)CoordinateEncoding.UnitsPerDegree;
            this.axisB = 0.0;
            this.axisC = 0.0;
            this.axisD = -pixelHeight * (double)CoordinateEncoding.UnitsPerDegree;
            double inverseHeight = 1.0 / pixelHeight;
            double inverseWidth = 1.0 / pixelWidth;
            this.scaleX = inverseWidth / (double)CoordinateEncoding.UnitsPerDegree;
            this.skewX = 0.0;
            this.skewY = 0.0;
            this.scaleY = -inverseHeight / (double)CoordinateEncoding.UnitsPerDegree;
            this.baseFrame = new RouteSmoother.ClipContext(this, this.viewBounds, this.bufferSize, this.currentPosition.Longitude);
            this.outerFrame = new RouteSmoother.ClipContext(this, this.viewBounds, 0, this.currentPosition.Longitude);
            this.innerFrame = this.baseFrame;
            this.isReady = this.CheckReady();
            return true;
        }

        private bool CheckReady()
        {
            return true;
        }

        public IntRect2 ViewBounds
        {
            get
            {
                return this.viewBounds;
            }
        }

        public int Scale
        {
            get
            {
                return this.resolution;
            }
        }

        /// <summary>
        /// Does nothing when the scale is unchanged. Without an anchor the view rescales around its
        /// centre. With one, the geographic point under the anchor pixel is read first, and
        /// CenterOn puts it back under that pixel after the change. The TryUnproject result is not
        /// checked, so an off-screen anchor still uses its normalised point.
        /// </summary>
        public void SetScale(int newResolution, CellIndex anchor)
        {
            if (this.resolution != newResolution)
            {
                if (anchor.X == -1 || anchor.Y == -1)
                {
                    this.resolution = newResolution;
                    this.UpdateTransform();
                    return;
                }
                GeoPoint anchorPoint;
                this.TryUnproject(out anchorPoint, new Vector2(anchor));
                this.resolution = newResolution;
                this.CenterOn(anchorPoint, anchor);
            }
        }

        /// <summary>
        /// The new centre is the geographic point under viewCenter + offset, so the content moves
        /// by −offset. A zero offset returns false and leaves the view unchanged.
        /// </summary>
        public bool Pan(PixelOffset offset, bool force)
        {
            if (offset.X != 0 || offset.Y != 0)
            {
                GeoPoint target;
                this.TryUnproject(out target, new Vector2((float)(this.viewCenter.X + offset.X), (float)(this.viewCenter.Y + offset.Y)));
                this.currentPosition = target;
                this.UpdateTransform();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the centre until target projects onto anchor, in up to 20 passes. It stops when
        /// the offset is zero, when the squared error more than doubles, or when the rounded step
        /// is zero. A residual longer than 10000 px jumps the centre to target. A final correction
        /// then removes the remaining error in encoded units.
        /// </summary>
        private void CenterOn(GeoPoint target, CellIndex anchor)
        {
            this.UpdateTransform();
            double previousDistance = 1E+20;
            for (int i = 0; i < 20; i++)
            {
                Vector2 screenPoint;
                this.TryProject(out screenPoint, target);
                PixelOffset offset = new PixelOffset(anchor, new CellIndex(screenPoint));
                if (offset.X == 0 && offset.Y == 0)
                {
                    break;
                }
                double distance = Math.Pow((double)offset.X, 2.0) + Math.Pow((double)offset.Y, 2.0);
                if (distance > 2.0 * previousDistance)
                {
                    break;
                }
                previousDistance = distance;
                if (distance > 100000000.0)
                {
                    this.currentPosition = target;
                    this.UpdateTransform();
                }
                else
                {
                    GeoPoint anchorPoint;
                    this.TryUnproject(out anchorPoint, new Vector2(anchor));
                    double alpha = 1.0;
                    Coordinate3 coordinate = anchorPoint.ToCoordinate3();
                    Angle4 latitude = coordinate.Latitude;
                    // Compares the 1/cos(latitude) stretch at the anchor and at target; the larger
                    // the difference, the smaller the fraction of the offset panned per pass. For
                    // latitudes 0 and 60 the stretches are 1 and 2, a difference of exactly 1, so
                    // the divisor is 4.
                    double anchorStretch = Math.Abs(alpha / Math.Cos(latitude.Radians));
                    double alpha2 = 1.0;
                    coordinate = target.ToCoordinate3();
                    latitude = coordinate.Latitude;
                    double stretchDifference = Math.Abs(anchorStretch - Math.Abs(alpha2 / Math.Cos(latitude.Radians)));
                    int divisor = 1;
                    if (stretchDifference > 1.0)
                    {
                        divisor = 8;
                    }
                    else if (stretchDifference > 0.1)
                    {
                        divisor = 4;
                    }
                    else if (stretchDifference > 0.01)
                    {
                        divisor = 2;
                    }
                    PixelOffset step = default(PixelOffset);
                    // Rounds up for positive offsets and truncates toward zero for negative ones:
                    // 10 over 4 gives 3, −10 over 4 gives −1.
                    step.X = (offset.X + (divisor - 1)) / divisor;
                    step.Y = (offset.Y + (divisor - 1)) / divisor;
                    PixelOffset move = new PixelOffset(-step.X, -step.Y);
                    if (move.Y == 0 && move.X == 0)
                    {
                        break;
                    }
                    this.Pan(move, true);
                }
            }
            GeoPoint anchorPosition;
            this.TryUnproject(out anchorPosition, new Vector2(anchor));
            // The leftover error between the point under the anchor and target. Its longitude part
            // is rescaled by cos(target latitude)/cos(centre latitude) before it is removed from
            // the centre.
            long latitudeShift = (long)anchorPosition.Latitude - (long)target.Latitude;
            double longitudeShift = (double)anchorPosition.Longitude - (double)target.Longitude;
            Coordinate3 targetCoordinate = target.ToCoordinate3();
            Angle4 targetLatitude = targetCoordinate.Latitude;
            double scaledShift = longitudeShift * Math.Cos(targetLatitude.Radians);
            Coordinate3 currentCoordinate = this.currentPosition.ToCoordinate3();
            Angle4 currentLatitude = currentCoordinate.Latitude;
            long adjustedShift = (long)(scaledShift / Math.Cos(currentLatitude.Radians));
            long newLatitude = (long)this.currentPosition.Latitude - latitudeShift;
            // The corrected latitude is clamped and the longitude wrapped once, then the transform
            // is rebuilt.
            newLatitude = MathExtensions2.Clamp(newLatitude, (long)(-(long)CoordinateEncoding.MaxLatitude), (long)CoordinateEncoding.MaxLatitude);
            long newLongitude = (long)this.currentPosition.Longitude - adjustedShift;
            if (newLongitude > (long)CoordinateEncoding.HalfTurn)
            {
                newLongitude -= CoordinateEncoding.FullTurn;
            }
            else if (newLongitude < -(long)CoordinateEncoding.HalfTurn)
            {
                newLongitude += CoordinateEncoding.FullTurn;
            }
            this.currentPosition = new GeoPoint((int)newLatitude, (int)newLongitude);
            this.UpdateTransform();
        }

        public Coordinate3 Center
        {
            get
            {
                return this.currentPosition.ToCoordinate3();
            }
        }

        /// <summary>
        /// Invalid coordinates are ignored. A move is made only when IsFarFrom finds the new point
        /// beyond half of tolerance × scale from the current centre, or from the point under the
        /// anchor; nearer targets leave the view unchanged. Anchored moves go through CenterOn.
        /// </summary>
        public void SetCenter(Coordinate3 coordinate, CellIndex anchor)
        {
            if (!coordinate.IsValid)
            {
                return;
            }
            GeoPoint item = new GeoPoint(coordinate);
            Length2 extent = Length2.Multiply(this.tolerance, (double)this.resolution);
            if (anchor.X == -1 || anchor.Y == -1)
            {
                if (this.currentPosition.IsFarFrom(item, Length2.Multiply(extent, 0.5)))
                {
                    this.currentPosition = item;
                    this.UpdateTransform();
                    return;
                }
            }
            else
            {
                GeoPoint anchorPoint;
                this.TryUnproject(out anchorPoint, new Vector2((float)anchor.X, (float)anchor.Y));
                if (anchorPoint.IsFarFrom(item, Length2.Multiply(extent, 0.5)))
                {
                    this.CenterOn(item, anchor);
                }
            }
        }

        public Angle Heading
        {
            get
            {
                return this.heading;
            }
        }

        /// <summary>
        /// Nothing happens when the heading is unchanged. Otherwise it uses the same anchor
        /// handling as SetScale: the point under the anchor is read before rotating and restored by
        /// CenterOn.
        /// </summary>
        public void SetHeading(Angle newHeading, CellIndex anchor)
        {
            if (!Angle.AreNotEqual(this.heading, newHeading))
            {
                return;
            }
            if (anchor.X == -1 || anchor.Y == -1)
            {
                this.heading = newHeading;
                this.UpdateTransform();
                return;
            }
            GeoPoint anchorPoint;
            this.TryUnproject(out anchorPoint, new Vector2((float)anchor.X, (float)anchor.Y));
            this.heading = newHeading;
            this.CenterOn(anchorPoint, anchor);
        }

        /// <summary>
        /// Tile overloads turn the tile into a GeoPoint with ToEnvelope and reuse the GeoPoint
        /// paths.
        /// </summary>
        public bool TryProject(out Vector2 screenPoint, TileIndex3 tile)
        {
            return this.TryProject(out screenPoint, tile.ToEnvelope());
        }

        /// <summary>
        /// The tile is built from the unprojected point even when the point is not visible.
        /// </summary>
        public bool TryUnproject(out TileIndex3 tile, Vector2 screenPoint)
        {
            GeoPoint point;
            bool result = this.TryUnproject(out point, screenPoint);
            tile = new TileIndex3(point.ToCoordinate3());
            return result;
        }

        public Vector2 Project(TileIndex3 tile)
        {
            return this.Project(tile.ToEnvelope());
        }

        public RingSet ClipRing(List<TileIndex3> tiles)
        {
            return this.ClipRing(tiles.Select(tile => tile.ToEnvelope()).ToList<GeoPoint>());
        }

        public bool TryProject(out Vector2 screenPoint, Coordinate3 coordinate)
        {
            return this.TryProject(out screenPoint, new GeoPoint(coordinate));
        }

        /// <summary>
        /// The explicit interface members differ only in the cached delegate they pass for
        /// projecting items.
        /// </summary>
        bool IRouteSearch<GeoPoint>.TryClipRecords(out Polyline polyline, IRecordReader2<GeoPoint> reader)
        {
            return this.TryClipRecords<GeoPoint, IRecordReader2<GeoPoint>>(out polyline, reader, this.projectPoint);
        }

        bool IRouteSearch<GeoPoint>.TryClipRoute(out RingSet rings, IRouteFinder<GeoPoint> finder)
        {
            return this.TryClipRoute<GeoPoint, IRouteFinder<GeoPoint>>(out rings, finder, this.projectPoint);
        }

        bool IRouteSearch<TileIndex3>.TryClipRecords(out Polyline polyline, IRecordReader2<TileIndex3> reader)
        {
            return this.TryClipRecords<TileIndex3, IRecordReader2<TileIndex3>>(out polyline, reader, this.projectTile);
        }

        bool IRouteSearch<TileIndex3>.TryClipRoute(out RingSet rings, IRouteFinder<TileIndex3> finder)
        {
            return this.TryClipRoute<TileIndex3, IRouteFinder<TileIndex3>>(out rings, finder, this.projectTile);
        }

        /// <summary>
        /// Caches, for one point and one frame, its projected node, its longitude unwrapped about
        /// the centre, and its outcode computed when it is built. The second constructor takes a
        /// cut point's northing and unwrapped x and re-wraps the longitude for the node.
        /// </summary>
        private struct ClipVertex
        {
            public ClipVertex(ScaledPoint2 point, int centerLongitude, ref RouteSmoother.ClipContext context)
            {
                this.node = point;
                this.x = RouteSmoother.UnwrapLongitude(point.Y, centerLongitude);
                this.outcode = RouteSmoother.ComputeOutcode(point.X, this.x, ref context);
            }

            public ClipVertex(int northing, long x, int centerLongitude, ref RouteSmoother.ClipContext context)
            {
                this.node = new ScaledPoint2(northing, RouteSmoother.WrapLongitude(x, centerLongitude));
                this.x = x;
                this.outcode = RouteSmoother.ComputeOutcode(northing, this.x, ref context);
            }

            internal ClipVertex(RouteSmoother.ClipVertex other)
            {
                this.node = other.node;
                this.x = other.x;
                this.outcode = other.outcode;
            }

            public ScaledPoint2 GetNode()
            {
                return this.node;
            }

            public long GetX()
            {
                return this.x;
            }

            public int GetOutcode()
            {
                return this.outcode;
            }

            private ScaledPoint2 node;

            private long x;

            private int outcode;
        }

        /// <summary>
        /// One clipping frame for the current view. It holds the geographic box of the view
        /// rectangle widened by the margin plus one pixel, that box's unwrapped east and west
        /// edges, its projected north–south bounds, and the reference point at the box centre used
        /// for meridian crossings. bounds is the pixel rectangle widened by margin, then narrowed
        /// to the pixel extent of the projected box corners.
        /// </summary>
        private struct ClipContext
        {
            internal ClipContext(RouteSmoother owner, IntRect2 viewRect, int margin, int centerLongitude)
            {
                // The margin passed to UnprojectArea is margin + 1 on each side, one pixel more than the
                // screen limits below.
                this.view = owner.UnprojectArea(viewRect, new IntRect2(margin + 1, margin + 1, margin + 1, margin + 1));
                this.maxX = RouteSmoother.UnwrapLongitude(this.view.East, centerLongitude);
                this.maxY = RouteSmoother.UnwrapLongitude(this.view.West, centerLongitude);
                ScaledPoint2 center = owner.projection.ToProjected(this.view.Center);
                this.edgeLeft = center.X;
                this.edgeTop = RouteSmoother.UnwrapLongitude(this.view.Center.Longitude, centerLongitude);
                this.clipBounds = owner.projection.ToProjectedBounds(this.view);
                Vector2 firstCorner;
                // The visibility result is ignored; only the projected corner positions are used.
                owner.TryProject(out firstCorner, this.view.NorthWest);
                Vector2 secondCorner;
                owner.TryProject(out secondCorner, this.view.NorthEast);
                Vector2 thirdCorner;
                owner.TryProject(out thirdCorner, this.view.SouthEast);
                Vector2 fourthCorner;
                owner.TryProject(out fourthCorner, this.view.SouthWest);
                long minX = (long)Math.Ceiling((double)MathExtensions2.Minimum(new float[]
                {
                    firstCorner.X,
                    secondCorner.X,
                    thirdCorner.X,
                    fourthCorner.X
                }));
                long maxScreenX = (long)Math.Floor((double)MathExtensions2.Maximum(new float[]
                {
                    firstCorner.X,
                    secondCorner.X,
                    thirdCorner.X,
                    fourthCorner.X
                }));
                long minY = (long)Math.Ceiling((double)MathExtensions2.Minimum(new float[]
                {
                    firstCorner.Y,
                    secondCorner.Y,
                    thirdCorner.Y,
                    fourthCorner.Y
                }));
                long maxScreenY = (long)Math.Floor((double)MathExtensions2.Maximum(new float[]
                {
                    firstCorner.Y,
                    secondCorner.Y,
                    thirdCorner.Y,
                    fourthCorner.Y
                }));
                // For viewRect 0..1000 and margin 20, the start is −20..1020. If the corners span
                // −15.3..1012.7 in x, the result is −15..1012, rounded inward by ceiling and
                // floor.
                this.bounds.left = (int)Math.Max((long)(viewRect.left - margin), minX);
                this.bounds.right = (int)Math.Min((long)(viewRect.right + margin), maxScreenX);
                this.bounds.top = (int)Math.Max((long)(viewRect.top - margin), minY);
                this.bounds.bottom = (int)Math.Min((long)(viewRect.bottom + margin), maxScreenY);
            }

            internal IntRect2 bounds;

            internal readonly GeoBox view;

            /// <summary>
            /// Projected north–south range of the frame: X1 is the south bound and X2 the north
            /// bound tested by ComputeOutcode.
            /// </summary>
            internal GridBox clipBounds;

            /// <summary>
            /// Unwrapped east edge; maxY beside it holds the unwrapped west edge.
            /// </summary>
            internal long maxX;

            internal long maxY;

            /// <summary>
            /// Projected northing of the frame centre; edgeTop holds its unwrapped longitude.
            /// ClipPolygonEdge uses both to classify meridian crossings.
            /// </summary>
            internal int edgeLeft;

            internal long edgeTop;
        }
    }
}
