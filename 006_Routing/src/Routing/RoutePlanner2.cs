/*
 * Converts between geographic points and pixels of a rotated, scaled map view, and cuts lines,
 * routes and polygons down to the visible part of that view. The view state is the center,
 * heading, scale (`resolution`), base resolution (`tolerance`), view size and margin. Each setter
 * ends in `Recalculate` or `CenterOn`, and these rebuild the forward coefficients, the inverse
 * coefficients, the fixed-point copies, `currentRegion` and the search frames, in that order. The
 * clipping paths work in integer geographic units: `RouteNode` unwraps a longitude around the
 * center and classifies it against a `SearchFrame` with a 4-bit outcode. Segments are then cut at
 * frame edges or at the longitude wrap and projected into a `Polyline` or `PolylineClipper`.
 * `FitTo` is a second way to set up the view; it writes an axis-aligned mapping directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
	/// <summary>
	/// Acts as the weather source and route search for `GeoPoint` data, and keeps one view
	/// transform that every projection, unprojection and clip call reads.
	/// </summary>
	internal class RoutePlanner2: IWeatherSource, IRouteSearch<GeoPoint>
	{
		/// <summary>
		/// Trim option passed to every `ComputeScaleFactors` call; it is fixed at construction.
		/// </summary>
		private readonly TrimState model;
		private readonly MapProjection projection;
		private readonly GeoBox region;
		/// <summary>
		/// Frame the polygon and ring clipping paths use; after each rebuild it is a copy of
		/// `baseFrame`, because `SearchFrame` is a struct.
		/// </summary>
		private RoutePlanner2.SearchFrame innerFrame;
		/// <summary>
		/// Frame built with zero pixel margin; route finding and route clipping classify their
		/// points against it.
		/// </summary>
		private RoutePlanner2.SearchFrame outerFrame;
		/// <summary>
		/// Frame built with `bufferSize` pixels of margin; edge clipping and record clipping use
		/// its bounds.
		/// </summary>
		private RoutePlanner2.SearchFrame baseFrame;
		/// <summary>
		/// Geographic center of the view in integer units. Its longitude is the reference that
		/// every unwrap and wrap in the clipping code is measured from.
		/// </summary>
		private GeoPoint currentPosition;
		/// <summary>
		/// Fixed-point value derived from the working multiplier: half the multiplier minus 2,
		/// rounded.
		/// </summary>
		private int fixedPointHalf;
		private int exponent;
		/// <summary>
		/// The four forward coefficients scaled by 2^`exponent` and rounded to int; they are
		/// rebuilt together with the double coefficients.
		/// </summary>
		private int fixedPointX;
		private int fixedPointY;
		private int fixedPointZ;
		private int fixedPointW;
		/// <summary>
		/// View rotation. `UnprojectArea` uses it to decide which corner supplies each compass
		/// side.
		/// </summary>
		private Angle heading;
		/// <summary>
		/// Base resolution. Multiplied by `resolution`, it gives the ground extent that
		/// `Recalculate` converts to degrees at 60 nautical miles per degree.
		/// </summary>
		private Length2 tolerance;
		private bool isReady;
		/// <summary>
		/// Pixel rectangle that makes `TryProject` and `TryUnproject` report failure for cells
		/// inside it; it starts as the empty rectangle (0,0,0,0).
		/// </summary>
		private IntRect2 clipBounds;
		/// <summary>
		/// Geographic box covered by the view. `Recalculate` unprojects `viewBounds` to get it, and
		/// `FitTo` sets it directly to the requested bounds.
		/// </summary>
		private GeoBox currentRegion;
		/// <summary>
		/// Region calculation constantss
		/// </summary>
		private double scaleX;
		/// <summary>
		/// Forward matrix: pixel X = `scaleX`·dLon + `skewX`·dLat, and pixel Y = `skewY`·dLon +
		/// `scaleY`·dLat, each plus `viewCenter`, with both offsets in integer units.
		/// </summary>
		private double skewX;
		private double skewY;
		private double scaleY;
		/// <summary>
		/// Extra pixel margin for `baseFrame`; it defaults to 20.
		/// </summary>
		private int bufferSize;
		/// <summary>
		/// Inverse matrix used by `Unproject`: `axisA`/`axisB` map pixel offsets to longitude
		/// units, and `axisC`/`axisD` map them to projected-latitude units.
		/// </summary>
		private double axisA;
		private double axisB;
		private double axisC;
		private double axisD;
		/// <summary>
		/// Projected latitude of the center; latitude offsets are measured from it in both
		/// directions.
		/// </summary>
		private double originY;
		/// <summary>
		/// Projection scale factors at the adjusted center latitude; `Recalculate` divides the
		/// degree extent by them to get degrees per pixel.
		/// </summary>
		private double stepX;
		private double stepY;
		/// <summary>
		/// Map scale; the constructor sets 10000, and `SetScale` and `FitTo` change it.
		/// </summary>
		private int resolution;
		/// <summary>
		/// Heading cosine and negated sine, times 10000, handed to each `PolylineClipper`.
		/// </summary>
		private ScaledOffset offset;
		private PixelOffset viewExtent;
		private IntRect2 viewBounds;
		/// <summary>
		/// Half size of area
		/// </summary>
		private CellIndex viewCenter;

		/// <summary>
		/// Seeds every input of `Recalculate` and then calls it once, so all derived fields are
		/// consistent before any public method runs. With center (500,500) and extent 1000×1000,
		/// the view bounds come out as 0..1000 on both axes.
		/// </summary>
		internal RoutePlanner2(MapProjection mapProjection, GeoBox bounds)
		{
			this.projection = mapProjection;
			this.tolerance = Length2.FromNullable(new double?(0.0002));
			// An empty bounds argument means no restriction: the center may move over the whole
			// globe.
			this.region = !bounds.IsEmpty ? bounds : GeoBox.Full();
			this.model = TrimState.Option2;
			this.resolution = 10000;
			this.currentPosition = new GeoPoint(0.0, 0.0, Severity2.None);
			this.originY = 0.0;
			this.stepX = 1.0;
			this.stepY = 1.0;
			this.viewCenter = new CellIndex(500, 500);
			this.viewExtent = new PixelOffset(1000, 1000);
			this.bufferSize = 20;
			this.clipBounds = new IntRect2(0, 0, 0, 0);
			this.heading = Angle.FromDegrees(new double?(0));
			this.Recalculate();
		}

		/// <summary>
		/// Setting it rebuilds the whole transform, because the degrees-per-pixel value depends on
		/// it.
		/// </summary>
		public Length2 BaseResolution
		{
			get
			{
				return this.tolerance;
			}
			set
			{
				this.tolerance = value;
				this.Recalculate();
			}
		}

		/// <summary>
		/// Setting it rebuilds the frames through `Recalculate`, because `baseFrame` takes its
		/// margin from this value.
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
				this.Recalculate();
			}
		}

		/// <summary>
		/// The setter puts `viewCenter` at the rounded-up half of the size. For a width of 1001,
		/// the center X is 501, the left edge 0 and the right edge 1001.
		/// </summary>
		public PixelOffset ViewSize
		{
			get
			{
				return this.viewExtent;
			}
			set
			{
				this.viewExtent = value;
				this.viewCenter = new CellIndex((this.viewExtent.X + 1) / 2, (this.viewExtent.Y + 1) / 2);
				this.Recalculate();
			}
		}

		/// <summary>
		/// Chooses a map scale so the box fits the current view, then centers on the box. The
		/// height in projected degrees and the width in degrees are converted to meters (1852 m per
		/// arc minute) and divided by pixels × base resolution. The larger of the two is truncated
		/// to int and rounded up to a `MapScale` step.
		/// </summary>
		public void ZoomToArea(GeoBox bounds)
		{
			// Latitude span and midpoint are taken in projected space. The center is unprojected
			// from the projected midpoint, so it sits at the visual middle of the box rather than
			// at the mean latitude.
			var latitudeSpan = System.Math.Abs(this.projection.ProjectLatitude(bounds.NorthDegrees) - this.projection.ProjectLatitude(bounds.SouthDegrees));
			var projectedCenter = (this.projection.ProjectLatitude(bounds.NorthDegrees) + this.projection.ProjectLatitude(bounds.SouthDegrees)) / 2.0;
			var centerLatitude = this.projection.UnprojectLatitude(projectedCenter);
			// Example: a projected span of 1.0 gives 1 × 60 × 1852 = 111120 m. With a 1000 px
			// height and 0.2 m base resolution, the vertical scale is 555.6.
			var latitudeSpanMeters = latitudeSpan * 60.0 * 1852.0;
			var verticalScale = latitudeSpanMeters / (this.ViewBounds.Height * this.BaseResolution.Meters);
			var horizontalScale = bounds.LongitudeSpan.Degrees * 60.0 * 1852.0 / (this.ViewBounds.Width * this.BaseResolution.Meters);
			var scale = (int)System.Math.Max(verticalScale, horizontalScale);
			var roundedScale = MapScale.RoundToStep(scale, MapScale.Rounding.Ceiling);
			// When the rounded step exceeds the raw scale by less than 1%, a second ceiling
			// rounding is applied to the rounded value.
			if(roundedScale < 1.01 * scale)
			{
				roundedScale = MapScale.RoundToStep(roundedScale, MapScale.Rounding.Ceiling);
			}
			// Scale is set before center because `SetCenter` compares the move against half the
			// extent, and that extent depends on `resolution`.
			this.SetScale(roundedScale, CellIndex.Invalid);
			this.SetCenter(Coordinate3.FromAngles(centerLatitude, bounds.Center.LongitudeDegrees, Severity2.None), CellIndex.Invalid);
			this.currentRegion.IsBefore(bounds);
		}

		/// <summary>
		/// Forward transform. The longitude is unwrapped around the center so a point just across
		/// the antimeridian lands beside the view, not a full turn away. The latitude offset is
		/// taken in projected degrees and scaled to integer units so both offsets share one unit.
		/// </summary>
		private void ProjectPoint(out Vector2 point, GeoPoint position)
		{
			double longitudeOffset = UnwrapLongitude(position.Longitude, this.currentPosition.Longitude) - this.currentPosition.Longitude;
			var latitudeOffset = (this.ProjectLatitude(position.LatitudeDegrees) - this.originY) * CoordinateEncoding.UnitsPerDegree;
			point.X = (float)(this.scaleX * longitudeOffset + this.skewX * latitudeOffset + this.viewCenter.X);
			point.Y = (float)(this.skewY * longitudeOffset + this.scaleY * latitudeOffset + this.viewCenter.Y);
		}

		/// <summary>
		/// Same transform as the other overload, but uses the node's already-unwrapped longitude
		/// instead of unwrapping again.
		/// </summary>
		private Vector2 ProjectPoint(RoutePlanner2.RouteNode node)
		{
			double longitudeOffset = node.GetDistance() - this.currentPosition.Longitude;
			var position = node.GetPosition();
			var latitudeOffset = (this.ProjectLatitude(position.LatitudeDegrees) - this.originY) * CoordinateEncoding.UnitsPerDegree;
			return new Vector2((float)(this.scaleX * longitudeOffset + this.skewX * latitudeOffset + this.viewCenter.X), (float)(this.skewY * longitudeOffset + this.scaleY * latitudeOffset + this.viewCenter.Y));
		}

		public bool TryProject(out Vector2 point, Coordinate3 coordinate)
		{
			return this.TryProject(out point, new GeoPoint(coordinate));
		}

		/// <summary>
		/// `point` is always written, even on failure. The result is true only if the position is
		/// in `currentRegion`, the truncated pixel is inside `viewBounds`, and that pixel is
		/// outside `clipBounds`.
		/// </summary>
		public bool TryProject(out Vector2 point, GeoPoint position)
		{
			this.ProjectPoint(out point, position);
			if(this.currentRegion.Intersects(position))
			{
				var cell = new CellIndex((int)point.X, (int)point.Y);
				if(this.viewBounds.ContainsPoint(cell))
				{
					if(!this.clipBounds.ContainsPoint(cell))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Projects with no visibility checks, so off-view positions give pixels outside the view
		/// bounds.
		/// </summary>
		public Vector2 Project(GeoPoint position)
		{
			this.ProjectPoint(out var point, position);
			return point;
		}

		/// <summary>
		/// Unprojects, folds the longitude once into ±HalfCircle, then range-checks. An
		/// out-of-range result is clamped, wrapped repeatedly and returned with false. An in-range
		/// result is true only under the same region, view and clip tests `TryProject` uses.
		/// </summary>
		public bool TryUnproject(out GeoPoint position, Vector2 point)
		{
			long latitude = 0;
			long longitude = 0;
			this.Unproject(ref latitude, ref longitude, point);
			if(longitude > CoordinateEncoding.HalfCircle)
			{
				longitude -= CoordinateEncoding.FullCircle;
			}
			else if(longitude < -CoordinateEncoding.HalfCircle)
			{
				longitude += CoordinateEncoding.FullCircle;
			}
			// A single fold is not enough for pixels far outside the view, so the loops below keep
			// wrapping until the longitude is in range.
			if(latitude < -CoordinateEncoding.MaxLatitude || latitude > CoordinateEncoding.MaxLatitude || longitude < -CoordinateEncoding.HalfCircle || longitude > CoordinateEncoding.HalfCircle)
			{
				latitude = MathExtensions2.Clamp(latitude, (long)(-CoordinateEncoding.MaxLatitude), (long)CoordinateEncoding.MaxLatitude);
				while(longitude > CoordinateEncoding.HalfCircle)
				{
					longitude -= CoordinateEncoding.FullCircle;
				}
				while(longitude < -CoordinateEncoding.HalfCircle)
				{
					longitude += CoordinateEncoding.FullCircle;
				}
				position = new GeoPoint((int)latitude, (int)longitude);
				return false;
			}
			position = new GeoPoint((int)latitude, (int)longitude);
			if(this.currentRegion.Intersects(position))
			{
				var cell = new CellIndex((int)point.X, (int)point.Y);
				if(this.viewBounds.ContainsPoint(cell))
				{
					return !this.clipBounds.ContainsPoint(cell);
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// All edges are added to one polyline. `RemoveLastRun` runs once at the end, and the
		/// result reports whether anything survived.
		/// </summary>
		public bool TryClipEdges(out Polyline polyline, IEnumerable<SphericalEdge> edges)
		{
			polyline = default(Polyline);
			foreach(var edge in edges)
			{
				this.AddEdge(ref polyline, edge);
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
		/// Invalid edges add nothing. `Hemisphere` selects the starting deviation limit and depth
		/// for `Subdivide`. Depth 0 (the `Disabled` case) clips the straight chord unless it
		/// crosses the wrap. In the other cases the negative limit and depth of at least 999 force
		/// real subdivision.
		/// </summary>
		private void AddEdge(ref Polyline polyline, SphericalEdge edge)
		{
			if(edge.IsValid)
			{
				var start = new ClippedPoint(edge.Start, this);
				var end = new ClippedPoint(edge.End, this);
				// The clipper works against `baseFrame`'s pixel bounds, which include the
				// `bufferSize` margin.
				var clipper = new ExtentClipper(edge, new BoundingBox(this.baseFrame.Bounds));
				switch(edge.Hemisphere)
				{
					case OptionState.Disabled:
						this.Subdivide(ref polyline, clipper, start, end, 0.0, 0);
						break;
					case OptionState.Enabled:
						this.Subdivide(ref polyline, clipper, start, end, -1.0, 999);
						break;
					default:
						this.Subdivide(ref polyline, clipper, start, end, -4.0, 1000);
						break;
				}
			}
		}

		/// <summary>
		/// Grows linearly with scale: 0.0001 × `resolution`. Polygon edges are sampled at this
		/// spacing before ring clipping.
		/// </summary>
		public Length2 SegmentTolerance
		{
			get
			{
				return Length2.Multiply(Length2.FromNullable(new double?(0.0001)), (double)this.resolution);
			}
		}

		/// <summary>
		/// Streams the records in `baseFrame.Region` and builds runs of inside points.
		/// `ClipSegment` extends a run or flushes it into the polyline whenever the path leaves the
		/// frame, and any run left at the end is flushed here. A null reader result or an empty
		/// sequence returns false.
		/// </summary>
		public bool TryClipRecords(out Polyline polyline, IRecordReader2<GeoPoint> reader)
		{
			polyline = default(Polyline);
			var records = reader.ReadRecords(this.baseFrame.Region);
			if(records == null)
			{
				return false;
			}
			if(!records.MoveNext())
			{
				return false;
			}
			var points = new List<GeoPoint>();
			var previous = new RoutePlanner2.RouteNode(records.Current, this.currentPosition.Longitude, this.baseFrame);
			// The first point starts a run only if it lies inside the frame; otherwise the run
			// begins at the first entry point found by `ClipSegment`.
			if(previous.GetOutcode() == 0)
			{
				points.Add(previous.GetPosition());
			}
			while(records.MoveNext())
			{
				var current = new RoutePlanner2.RouteNode(records.Current, this.currentPosition.Longitude, this.baseFrame);
				this.ClipSegment(ref polyline, points, previous, current, this.baseFrame);
				previous = current;
			}
			if(points.Count > 0)
			{
				this.FlushPoints(ref polyline, points);
			}
			polyline.RemoveLastRun();
			return !polyline.IsEmpty;
		}

		/// <summary>
		/// Fetches a route for the visible, outer and inner areas, then feeds the projected,
		/// clipped points to a `PolylineClipper` bound to `outerFrame`. Closed routes go through
		/// `AddClosedSegment`, which also reports crossings of the frame's center meridian; open
		/// routes go through `AddOpenSegment`. Both branches finish with a segment from the last
		/// point back to the first.
		/// </summary>
		public bool TryClipRoute(out RingSet rings, IRouteFinder<GeoPoint> finder)
		{
			rings = default(RingSet);
			var route = finder.FindRoute(this.VisibleArea, this.outerFrame.Region, this.innerFrame.Region);
			if(route == null)
			{
				return false;
			}
			var points = route.GetEnumerator();
			if(!points.MoveNext())
			{
				return false;
			}
			var first = new RoutePlanner2.RouteNode(points.Current, this.currentPosition.Longitude, this.outerFrame);
			// The first projected point seeds the clipper before any segment is added.
			var clipper = new PolylineClipper(this.outerFrame.Bounds, this.offset);
			clipper.AddPoint(this.ProjectPoint(first));
			var previous = first;
			if(route.IsClosed)
			{
				while(points.MoveNext())
				{
					var current = new RoutePlanner2.RouteNode(points.Current, this.currentPosition.Longitude, this.outerFrame);
					this.AddClosedSegment(ref clipper, previous, current, this.outerFrame);
					previous = current;
				}
				this.AddClosedSegment(ref clipper, previous, first, this.outerFrame);
			}
			else
			{
				while(points.MoveNext())
				{
					var current = new RoutePlanner2.RouteNode(points.Current, this.currentPosition.Longitude, this.outerFrame);
					this.AddOpenSegment(ref clipper, previous, current, this.outerFrame);
					previous = current;
				}
				this.AddOpenSegment(ref clipper, previous, first, this.outerFrame);
			}
			clipper.Finish(ref rings, default(Polyline));
			return !rings.IsEmpty;
		}

		/// <summary>
		/// Splits the polygon against `innerFrame.Region` into zero, one or two pieces. Each piece
		/// is sampled at `SegmentTolerance` and clipped as a ring. A count of zero returns false,
		/// and any count above two throws.
		/// </summary>
		public bool TryClipPolygon(out RingSet rings, SphericalPolygon polygon)
		{
			rings = default(RingSet);
			var parts = polygon.SplitByRect(out var first, out var second, this.innerFrame.Region);
			switch(parts)
			{
				case 0:
					return false;
				case 1:
					var single = first.SampleEdges(this.SegmentTolerance);
					this.AddRing(ref rings, single);
					break;
				case 2:
					var firstPoints = first.SampleEdges(this.SegmentTolerance);
					this.AddRing(ref rings, firstPoints);
					var secondPoints = second.SampleEdges(this.SegmentTolerance);
					this.AddRing(ref rings, secondPoints);
					break;
				default:
					throw new ArithmeticException(ResourceStrings.GetString(79860));
			}
			return !rings.IsEmpty;
		}

		/// <summary>
		/// Clips a single point list as a closed ring against `innerFrame`; fewer than three points
		/// give an empty `RingSet`.
		/// </summary>
		public RingSet ClipRing(List<GeoPoint> points)
		{
			var rings = default(RingSet);
			this.AddRing(ref rings, points);
			return rings;
		}

		/// <summary>
		/// Outcode bits: 1 north of the frame, 2 south, 4 east, 8 west; 0 means inside. The
		/// longitude must already be unwrapped around the same center as the frame's min and max.
		/// Example: a point both north and east gives 5.
		/// </summary>
		private static int ComputeOutcode(int latitude, long longitude, RoutePlanner2.SearchFrame frame)
		{
			var outcode = 0;
			if(latitude > frame.Region.North)
			{
				outcode = outcode | 1;
			}
			if(latitude < frame.Region.South)
			{
				outcode = outcode | 2;
			}
			if(longitude > frame.maxLongitude)
			{
				outcode = outcode | 4;
			}
			if(longitude < frame.minLongitude)
			{
				outcode = outcode | 8;
			}
			return outcode;
		}

		/// <summary>
		/// Needs at least three points. The ring is closed explicitly by a final segment from the
		/// last point back to the first.
		/// </summary>
		private void AddRing(ref RingSet rings, List<GeoPoint> points)
		{
			if(points.Count < 3)
			{
				return;
			}
			var first = new RoutePlanner2.RouteNode(points.First<GeoPoint>(), this.currentPosition.Longitude, this.innerFrame);
			// `previous` starts as a copy of `first`, so stepping `previous` along the ring leaves
			// `first` available for the closing segment.
			var previous = new RoutePlanner2.RouteNode(first);
			var clipper = new PolylineClipper(this.innerFrame.Bounds, this.offset, this.ProjectPoint(first));
			for(var index = 1; index < points.Count; index++)
			{
				var current = new RoutePlanner2.RouteNode(points[index], this.currentPosition.Longitude, this.innerFrame);
				this.AddClosedSegment(ref clipper, previous, current, this.innerFrame);
				previous = current;
			}
			this.AddClosedSegment(ref clipper, previous, first, this.innerFrame);
			clipper.Finish(ref rings, default(Polyline));
		}

		/// <summary>
		/// After both longitudes are unwrapped around the center, a gap of more than half a circle
		/// means the shorter way between them crosses the wrap.
		/// </summary>
		private bool CrossesAntimeridian(GeoPoint first, GeoPoint second, int centerLongitude)
		{
			var firstLongitude = UnwrapLongitude(first.Longitude, centerLongitude);
			var secondLongitude = UnwrapLongitude(second.Longitude, centerLongitude);
			return System.Math.Abs(firstLongitude - secondLongitude) > CoordinateEncoding.HalfCircle;
		}

		/// <summary>
		/// Recursive subdivision of a spherical edge in pixel space. The edge's true midpoint is
		/// compared with the chord midpoint: halves that cannot reach the frame are dropped, and
		/// pieces are emitted as straight chords once they are short or flat enough. `limit`
		/// carries the parent's deviation, and `depth` bounds the recursion. Wrap-crossing pieces
		/// are split but never emitted.
		/// </summary>
		private void Subdivide(ref Polyline polyline, ExtentClipper clipper, ClippedPoint start, ClippedPoint end, double limit, int depth)
		{
			var crossesWrap = this.CrossesAntimeridian(start.Cell, end.Cell, this.currentPosition.Longitude);
			if(depth <= 0)
			{
				if(!crossesWrap)
				{
					clipper.AddClippedSegment(ref polyline, start.Position, end.Position);
				}
				return;
			}
			double startX = start.Position.X;
			double startY = start.Position.Y;
			double endX = end.Position.X;
			double endY = end.Position.Y;
			var chordLengthSquared = System.Math.Pow(endX - startX, 2.0) + System.Math.Pow(endY - startY, 2.0);
			// Chords shorter than 10 px are emitted directly. The `depth < 1000` test makes the
			// top call of the default case always split at least once.
			if(chordLengthSquared < 100.0 && depth < 1000)
			{
				if(!crossesWrap)
				{
					clipper.AddClippedSegment(ref polyline, start.Position, end.Position);
				}
				return;
			}
			var middle = new ClippedPoint(clipper.Edge.MidpointOf(start.Envelope, end.Envelope), this);
			if(crossesWrap)
			{
				if(depth < 1000)
				{
					// When both endpoints sit within 10 units of the same meridian across the
					// wrap, the piece has collapsed onto the wrap line and is dropped.
					var longitudeDifference = AbsDifference(start.Cell.Longitude, end.Cell.Longitude);
					if(longitudeDifference < 10u || longitudeDifference > (uint)(360 * CoordinateEncoding.UnitsPerDegree - 10))
					{
						return;
					}
				}
				this.Subdivide(ref polyline, clipper, start, middle, limit, depth - 1);
				this.Subdivide(ref polyline, clipper, middle, end, limit, depth - 1);
				return;
			}
			var chordMidX = (startX + endX) / 2.0;
			var chordMidY = (startY + endY) / 2.0;
			double middleX = middle.Position.X;
			double middleY = middle.Position.Y;
			var keepFirst = true;
			var keepSecond = true;
			var bounds = new BoundingBox(this.baseFrame.Bounds);
			// If the curve midpoint differs from the chord midpoint, each frame corner is tested
			// against the line through those two midpoints. `SideOf` marks each corner 1 or 2 for
			// a clear side, or 3 near the line. An OR of exactly 1 or 2 means every corner is on
			// one side, so the half whose endpoint lies on the other side cannot reach the frame.
			if(middleX != chordMidX || middleY != chordMidY)
			{
				var sides = 0;
				sides = sides | this.SideOf((bounds.MinY - chordMidY) * (middleX - chordMidX) - (bounds.MinX - chordMidX) * (middleY - chordMidY));
				sides = sides | this.SideOf((bounds.MinY - chordMidY) * (middleX - chordMidX) - (bounds.MaxX - chordMidX) * (middleY - chordMidY));
				sides = sides | this.SideOf((bounds.MaxY - chordMidY) * (middleX - chordMidX) - (bounds.MinX - chordMidX) * (middleY - chordMidY));
				sides = sides | this.SideOf((bounds.MaxY - chordMidY) * (middleX - chordMidX) - (bounds.MaxX - chordMidX) * (middleY - chordMidY));
				var startSide = (startY - chordMidY) * (middleX - chordMidX) - (startX - chordMidX) * (middleY - chordMidY);
				switch(sides)
				{
					case 1:
						if(startSide < 0.0)
						{
							keepSecond = false;
						}
						else if(startSide > 0.0)
						{
							keepFirst = false;
						}
						break;
					case 2:
						if(startSide < 0.0)
						{
							keepFirst = false;
						}
						else if(startSide > 0.0)
						{
							keepSecond = false;
						}
						break;
				}
			}
			// Squared perpendicular distance of the curve midpoint from the chord. Example: chord
			// (0,0)–(10,0) with midpoint (5,1) gives a cross product of 10, squared 100, divided
			// by 100, so 1 px².
			var deviation = System.Math.Pow((middleX - chordMidX) * (startY - endY) - (middleY - chordMidY) * (startX - endX), 2.0) / System.Math.Max(chordLengthSquared, 0.1);
			// Once the curve is flattening (deviation below the parent's), the frame is grown by
			// twice the deviation distance. A half is then dropped when its endpoint and the
			// midpoint both lie beyond the same side.
			if(depth < 1000 && deviation < limit)
			{
				var expanded = new BoundingBox(bounds);
				var margin = (float)(System.Math.Sqrt(deviation) * 2.0);
				expanded = BoundingBox.Expand(expanded, new BoundingBox(margin, margin, margin, margin));
				if(keepFirst)
				{
					var first = start.Position;
					var mid = middle.Position;
					if((first.Y < expanded.MinY && mid.Y < expanded.MinY) || (first.X < expanded.MinX && mid.X < expanded.MinX) || (first.X > expanded.MaxX && mid.X > expanded.MaxX) || (first.Y > expanded.MaxY && mid.Y > expanded.MaxY))
					{
						keepFirst = false;
					}
				}
				if(keepSecond)
				{
					var last = end.Position;
					var mid = middle.Position;
					if((last.Y < expanded.MinY && mid.Y < expanded.MinY) || (last.X < expanded.MinX && mid.X < expanded.MinX) || (last.X > expanded.MaxX && mid.X > expanded.MaxX) || (last.Y > expanded.MaxY && mid.Y > expanded.MaxY))
					{
						keepSecond = false;
					}
				}
			}
			// Within 2 px of the chord, the two halves are emitted as chords. A negative `limit`
			// only occurs on the first level of the `Enabled` and default cases, so those first
			// levels always recurse.
			if(deviation < 4.0 && limit < 4.0 && limit >= 0.0)
			{
				if(!crossesWrap)
				{
					if(keepFirst)
					{
						clipper.AddClippedSegment(ref polyline, start.Position, middle.Position);
					}
					if(keepSecond)
					{
						clipper.AddClippedSegment(ref polyline, middle.Position, end.Position);
					}
				}
				return;
			}
			if(keepFirst)
			{
				if(keepSecond)
				{
					// The half whose endpoint is closer to the midpoint gets only half the
					// remaining depth; the other half gets depth − 1.
					if(System.Math.Pow(middleX - startX, 2.0) + System.Math.Pow(middleY - startY, 2.0) < System.Math.Pow(middleX - endX, 2.0) + System.Math.Pow(middleY - endY, 2.0))
					{
						this.Subdivide(ref polyline, clipper, start, middle, deviation, depth / 2);
						this.Subdivide(ref polyline, clipper, middle, end, deviation, depth - 1);
						return;
					}
					this.Subdivide(ref polyline, clipper, start, middle, deviation, depth - 1);
					this.Subdivide(ref polyline, clipper, middle, end, deviation, depth / 2);
					return;
				}
				this.Subdivide(ref polyline, clipper, start, middle, deviation, depth - 1);
				return;
			}
			if(keepSecond)
			{
				this.Subdivide(ref polyline, clipper, middle, end, deviation, depth - 1);
			}
		}

		/// <summary>
		/// Returns the unsigned gap between two ints. In the default unchecked context the int
		/// subtraction wraps, and the uint cast still yields the true magnitude.
		/// </summary>
		private static uint AbsDifference(int first, int second)
		{
			if(first < second)
			{
				return (uint)(second - first);
			}
			return (uint)(first - second);
		}

		/// <summary>
		/// Handles one record segment. It either extends the current run of inside points, or
		/// closes the run with an exit point and flushes it into the polyline.
		/// </summary>
		private void ClipSegment(ref Polyline polyline, List<GeoPoint> points, RoutePlanner2.RouteNode previous, RoutePlanner2.RouteNode current, RoutePlanner2.SearchFrame frame)
		{
			// More than half a circle between unwrapped longitudes means the segment crosses the
			// wrap. It is then cut at the frame's east or west edge by `ClipAtWrap`, not by
			// outcode clipping.
			if(System.Math.Abs(current.GetDistance() - previous.GetDistance()) > CoordinateEncoding.HalfCircle)
			{
				if(current.GetOutcode() != 0 && previous.GetOutcode() != 0)
				{
					return;
				}
				if(previous.GetOutcode() == 0)
				{
					var exitPoint = this.ClipAtWrap(previous, current, frame);
					points.Add(exitPoint);
					this.FlushPoints(ref polyline, points);
					points.Clear();
				}
				if(current.GetOutcode() == 0)
				{
					var entryPoint = this.ClipAtWrap(current, previous, frame);
					points.Add(entryPoint);
					points.Add(current.GetPosition());
				}
				return;
			}
			// Both ends beyond the same side (a shared outcode bit) means the segment cannot touch
			// the frame.
			if((current.GetOutcode() & previous.GetOutcode()) != 0)
			{
				return;
			}
			if(previous.GetOutcode() != 0)
			{
				var entryPoint = this.ClipToEdge(current, previous, previous.GetOutcode(), frame);
				// When both ends are outside, the entry point is kept only if it really lands in
				// the frame. Otherwise the segment passes outside a corner and contributes
				// nothing.
				if(current.GetOutcode() == 0 || ComputeOutcode(entryPoint.Latitude, UnwrapLongitude(entryPoint.Longitude, this.currentPosition.Longitude), frame) == 0)
				{
					points.Add(entryPoint);
				}
			}
			if(current.GetOutcode() != 0)
			{
				var exitPoint = this.ClipToEdge(previous, current, current.GetOutcode(), frame);
				if(previous.GetOutcode() == 0 || ComputeOutcode(exitPoint.Latitude, UnwrapLongitude(exitPoint.Longitude, this.currentPosition.Longitude), frame) == 0)
				{
					points.Add(exitPoint);
				}
				this.FlushPoints(ref polyline, points);
				points.Clear();
				return;
			}
			// Both ends inside: the run simply grows by the current point.
			points.Add(current.GetPosition());
		}

		/// <summary>
		/// Fewer than two points add nothing. Otherwise each point is projected and consecutive
		/// pairs become segments, so 3 points give 2 segments. Callers clear the list themselves.
		/// </summary>
		private void FlushPoints(ref Polyline polyline, List<GeoPoint> points)
		{
			if(points.Count < 2)
			{
				return;
			}
			polyline.EnsureCapacity(points.Count);
			this.ProjectPoint(out var previous, points[0]);
			var index = 1;
			while(index < points.Count)
			{
				this.ProjectPoint(out var current, points[index]);
				polyline.AddSegment(previous, current);
				previous = current;
				index++;
			}
		}

		/// <summary>
		/// Moves `outside` onto the frame boundary by linear interpolation in (latitude, unwrapped
		/// longitude). It cuts at the north or south edge first, recomputes the outcode, then cuts
		/// at the east or west edge if still needed. Example: inside (0,0), outside (100,200),
		/// north edge 50 gives longitude 0 + 200·50/100 = 100. A zero delta skips that cut.
		/// </summary>
		private GeoPoint ClipToEdge(RoutePlanner2.RouteNode inside, RoutePlanner2.RouteNode outside, int outcode, RoutePlanner2.SearchFrame frame)
		{
			var node = new RoutePlanner2.RouteNode(outside);
			if((outcode & 3) != 0)
			{
				long latitudeDelta = node.GetPosition().Latitude - inside.GetPosition().Latitude;
				if(latitudeDelta != 0L)
				{
					var edgeLatitude = (outcode & 1) == 0 ? frame.Region.South : frame.Region.North;
					var longitude = inside.GetDistance() + (node.GetDistance() - inside.GetDistance()) * (edgeLatitude - inside.GetPosition().Latitude) / latitudeDelta;
					node = new RoutePlanner2.RouteNode(edgeLatitude, longitude, this.currentPosition.Longitude, frame);
					outcode = node.GetOutcode();
				}
			}
			if((outcode & 12) != 0)
			{
				var longitudeDelta = node.GetDistance() - inside.GetDistance();
				if(longitudeDelta != 0L)
				{
					var edgeLongitude = (outcode & 4) != 0 ? frame.maxLongitude : frame.minLongitude;
					long insideLatitude = inside.GetPosition().Latitude;
					node = new RoutePlanner2.RouteNode((int)(insideLatitude + (node.GetPosition().Latitude - inside.GetPosition().Latitude) * (edgeLongitude - inside.GetDistance()) / longitudeDelta), edgeLongitude, this.currentPosition.Longitude, frame);
				}
			}
			return node.GetPosition();
		}

		/// <summary>
		/// Same cut logic as `ClipSegment`, but it drives a `PolylineClipper`. `AddPoint` marks a
		/// re-entry, `TrackPoint` adds a point on the path, and `StartNewGroup` follows each exit.
		/// It also reports crossings of the frame's center longitude.
		/// </summary>
		private void AddClosedSegment(ref PolylineClipper clipper, RoutePlanner2.RouteNode previous, RoutePlanner2.RouteNode current, RoutePlanner2.SearchFrame frame)
		{
			if(System.Math.Abs(current.GetDistance() - previous.GetDistance()) > CoordinateEncoding.HalfCircle)
			{
				if(current.GetOutcode() != 0 && previous.GetOutcode() != 0)
				{
					return;
				}
				if(previous.GetOutcode() == 0)
				{
					this.ProjectPoint(out var exitPoint, this.ClipAtWrap(previous, current, frame));
					clipper.TrackPoint(exitPoint);
					clipper.StartNewGroup();
				}
				if(current.GetOutcode() == 0)
				{
					this.ProjectPoint(out var entryPoint, this.ClipAtWrap(current, previous, frame));
					clipper.AddPoint(entryPoint);
					clipper.TrackPoint(entryPoint);
					this.ProjectPoint(out var currentPoint, current.GetPosition());
					clipper.TrackPoint(currentPoint);
				}
				return;
			}
			if((current.GetOutcode() & previous.GetOutcode()) == 0)
			{
				if(previous.GetOutcode() != 0)
				{
					clipper.AddPoint(this.ProjectPoint(previous));
				}
				if(current.GetOutcode() != 0)
				{
					clipper.TrackPoint(this.ProjectPoint(current));
					clipper.StartNewGroup();
				}
				else
				{
					clipper.TrackPoint(this.ProjectPoint(current));
				}
			}
			// This test sits outside the rejection check above, so segments lying wholly outside
			// the frame still report their center-meridian crossings.
			if((current.GetDistance() > frame.centerX) != (previous.GetDistance() > frame.centerX))
			{
				var currentPosition = current.GetPosition();
				var currentAbove = currentPosition.Latitude > frame.centerY;
				var previousPosition = previous.GetPosition();
				var previousAbove = previousPosition.Latitude > frame.centerY;
				// Both ends above the center: an eastward crossing (ending east of the center)
				// calls `EnterHorizontal`, a westward one `ExitHorizontal`. Both below: a westward
				// crossing calls `EnterVertical`, an eastward one `ExitVertical`.
				if(currentAbove == previousAbove)
				{
					if(currentAbove)
					{
						if(current.GetDistance() > frame.centerX)
						{
							clipper.EnterHorizontal();
							return;
						}
						clipper.ExitHorizontal();
						return;
					}
					else
					{
						if(current.GetDistance() < frame.centerX)
						{
							clipper.EnterVertical();
							return;
						}
						clipper.ExitVertical();
						return;
					}
				}
				else if(currentAbove | previousAbove)
				{
					// The ends straddle the center latitude, so `PassesAbove` decides which pair
					// of calls applies from where the segment meets the center longitude.
					if(RoutePlanner2.PassesAbove(previous, current, frame.centerY, frame.centerX))
					{
						if(current.GetDistance() > frame.centerX)
						{
							clipper.EnterHorizontal();
							return;
						}
						clipper.ExitHorizontal();
						return;
					}
					else
					{
						if(current.GetDistance() < frame.centerX)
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

		/// <summary>
		/// Same handling as `AddClosedSegment` without the center-crossing reports.
		/// </summary>
		private void AddOpenSegment(ref PolylineClipper clipper, RoutePlanner2.RouteNode previous, RoutePlanner2.RouteNode current, RoutePlanner2.SearchFrame frame)
		{
			if(System.Math.Abs(current.GetDistance() - previous.GetDistance()) > CoordinateEncoding.HalfCircle)
			{
				if(current.GetOutcode() != 0 && previous.GetOutcode() != 0)
				{
					return;
				}
				if(previous.GetOutcode() == 0)
				{
					this.ProjectPoint(out var exitPoint, this.ClipAtWrap(previous, current, frame));
					clipper.TrackPoint(exitPoint);
					clipper.StartNewGroup();
				}
				if(current.GetOutcode() == 0)
				{
					this.ProjectPoint(out var entryPoint, this.ClipAtWrap(current, previous, frame));
					clipper.AddPoint(entryPoint);
					clipper.TrackPoint(entryPoint);
					this.ProjectPoint(out var currentPoint, current.GetPosition());
					clipper.TrackPoint(currentPoint);
				}
				return;
			}
			if((current.GetOutcode() & previous.GetOutcode()) == 0)
			{
				if(previous.GetOutcode() != 0)
				{
					clipper.AddPoint(this.ProjectPoint(previous));
				}
				if(current.GetOutcode() != 0)
				{
					clipper.TrackPoint(this.ProjectPoint(current));
					clipper.StartNewGroup();
					return;
				}
				clipper.TrackPoint(this.ProjectPoint(current));
			}
		}

		/// <summary>
		/// Tells whether the segment passes at or above the given latitude at the given longitude,
		/// using the sign of a cross product flipped by the direction of travel. Example: from (lat
		/// 0, lon 0) to (10,10) tested at lat 3, lon 5 gives cross = 10·5 − 3·10 = 20 ≥ 0, so true.
		/// </summary>
		private static bool PassesAbove(RoutePlanner2.RouteNode from, RoutePlanner2.RouteNode to, int latitude, long longitude)
		{
			var longitudeDelta = to.GetDistance() - from.GetDistance();
			long cross = (to.GetPosition().Latitude - from.GetPosition().Latitude) * (longitude - from.GetDistance());
			cross = cross + (from.GetPosition().Latitude - latitude) * longitudeDelta;
			if(longitudeDelta <= 0)
			{
				return cross <= 0L;
			}
			return cross >= 0L;
		}

		/// <summary>
		/// Finds where a wrap-crossing segment leaves the frame. The outside point is shifted a
		/// full circle to the inside point's side of the center, and latitude is interpolated at
		/// the frame's east edge (inside point east of center) or west edge. If that latitude falls
		/// beyond north or south, the cut moves onto that edge. The result is rewrapped around the
		/// center.
		/// </summary>
		private GeoPoint ClipAtWrap(RoutePlanner2.RouteNode inside, RoutePlanner2.RouteNode outside, RoutePlanner2.SearchFrame frame)
		{
			var longitude = outside.GetDistance();
			var latitude = outside.GetPosition().Latitude;
			var insideLongitude = inside.GetDistance();
			long centerLongitude = this.currentPosition.Longitude;
			if(insideLongitude < centerLongitude)
			{
				if(longitude > centerLongitude)
				{
					longitude -= CoordinateEncoding.FullCircle;
				}
			}
			else if(longitude < centerLongitude)
			{
				longitude += CoordinateEncoding.FullCircle;
			}
			var longitudeDelta = longitude - insideLongitude;
			if(longitudeDelta != 0L)
			{
				longitude = ((insideLongitude >= centerLongitude) ? frame.maxLongitude : frame.minLongitude);
				latitude = (int)(inside.GetPosition().Latitude + (latitude - inside.GetPosition().Latitude) * (longitude - insideLongitude) / longitudeDelta);
			}
			if(latitude > frame.Region.North)
			{
				long latitudeDelta = latitude - inside.GetPosition().Latitude;
				if(latitudeDelta != 0L)
				{
					latitude = frame.Region.North;
					longitude = insideLongitude + (longitude - insideLongitude) * (latitude - inside.GetPosition().Latitude) / latitudeDelta;
				}
			}
			else if(latitude < frame.Region.South)
			{
				long latitudeDelta = latitude - inside.GetPosition().Latitude;
				if(latitudeDelta != 0L)
				{
					latitude = frame.Region.South;
					longitude = insideLongitude + (longitude - insideLongitude) * (latitude - inside.GetPosition().Latitude) / latitudeDelta;
				}
			}
			return new GeoPoint(latitude, RoutePlanner2.WrapLongitude(longitude, this.currentPosition.Longitude));
		}

		/// <summary>
		/// The ±0.01 dead band returns 3, which counts as both sides, so a corner almost on the
		/// line never allows a half to be dropped.
		/// </summary>
		private int SideOf(double value)
		{
			if(value < -0.01)
			{
				return 1;
			}
			if(value > 0.01)
			{
				return 2;
			}
			return 3;
		}

		/// <summary>
		/// For a positive center, longitudes more than half a circle west of it move east by
		/// FullCircle + 1. The mirror applies for a negative center, and a zero center leaves
		/// values unchanged. Results can exceed the int range of a wrapped longitude, hence the
		/// long.
		/// </summary>
		private static long UnwrapLongitude(long longitude, int centerLongitude)
		{
			if(centerLongitude > 0)
			{
				if(longitude < (long)centerLongitude - (long)CoordinateEncoding.HalfCircle)
				{
					longitude += CoordinateEncoding.FullCircle + 1L;
				}
			}
			else if(centerLongitude < 0)
			{
				if(longitude > (long)centerLongitude + (long)CoordinateEncoding.HalfCircle)
				{
					longitude -= CoordinateEncoding.FullCircle + 1L;
				}
			}
			return longitude;
		}

		/// <summary>
		/// Reverses `UnwrapLongitude`, folding a value past ±HalfCircle back by the same FullCircle
		/// + 1 for the center's sign.
		/// </summary>
		private static int WrapLongitude(long longitude, int centerLongitude)
		{
			if(centerLongitude > 0)
			{
				if(longitude > CoordinateEncoding.HalfCircle)
				{
					return (int)(longitude - CoordinateEncoding.FullCircle - 1L);
				}
			}
			else if(centerLongitude < 0 && longitude < -CoordinateEncoding.HalfCircle)
			{
				return (int)(longitude + CoordinateEncoding.FullCircle + 1L);
			}
			return (int)longitude;
		}

		/// <summary>
		/// Thin pass-through to the projection.
		/// </summary>
		private void ComputeScaleFactors(out double factorX, out double factorY, TrimState trim, Angle4 latitude, Angle4 margin, int scale)
		{
			this.projection.ComputeScaleFactors(out factorX, out factorY, trim, latitude, margin, scale);
		}

		/// <summary>
		/// Clamps the center latitude to the region, allowing it 0.3 × min(half height, margin)
		/// beyond each edge and capping it at ±89.9°. Example: region 10° to −10° with a 2° margin
		/// gives a shift of −0.6, so a center of 20° clamps to 10.6°.
		/// </summary>
		private Angle4 AdjustLatitude(Angle4 latitude, Angle4 margin, GeoBox bounds)
		{
			var north = (double)bounds.North / (double)CoordinateEncoding.UnitsPerDegree;
			var south = (double)bounds.South / (double)CoordinateEncoding.UnitsPerDegree;
			var shift = System.Math.Min((north - south) * 0.50, margin.ValueIn(Severity2.None)) * -0.30;
			var upper = System.Math.Min(north - shift, 89.9);
			var lower = System.Math.Max(south + shift, -89.9);
			return Angle4.FromDegrees(new double?(MathExtensions2.Clamp(latitude.ValueIn(Severity2.None), lower, upper)));
		}

		/// <summary>
		/// Regions a full circle wide leave the longitude unchanged. Otherwise the width counts a
		/// region whose east edge is west of its west edge as crossing the antimeridian. The value
		/// is moved by 360° if it is over 180° from the region center, clamped with the same 0.3
		/// rule, and folded back into ±180°. Example: region 0°..20° with a 5° margin allows
		/// −1.5°..21.5°.
		/// </summary>
		private Angle4 AdjustLongitude(Angle4 longitude, Angle4 margin, GeoBox bounds)
		{
			if(bounds.Width < CoordinateEncoding.FullCircle)
			{
				var east = (double)bounds.East / (double)CoordinateEncoding.UnitsPerDegree;
				var west = (double)bounds.West / (double)CoordinateEncoding.UnitsPerDegree;
				var shift = System.Math.Min((east - west + ((east < west) ? 360.0 : 0.0)) * 0.50, System.Math.Min(margin.ValueIn(Severity2.None), 180.0)) * -0.30;
				var upper = east - shift;
				var lower = west + shift;
				var value = longitude.ValueIn(Severity2.None);
				if(System.Math.Abs(value - bounds.Center.LongitudeDegrees) > 180.0)
				{
					if(value > 0.0)
					{
						value -= 360.0;
					}
					else
					{
						value += 360.0;
					}
				}
				value = MathExtensions2.Clamp(value, lower, upper);
				if(value > 180.0)
				{
					value -= 360.0;
				}
				else
				{
					if(value < -180.0)
					{
						value += 360.0;
					}
				}
				return Angle4.FromDegrees(new double?(value));
			}
			return longitude;
		}

		private double ProjectLatitude(double latitude)
		{
			return this.projection.ProjectLatitude(latitude);
		}

		private double UnprojectLatitude(double projectedLatitude)
		{
			return this.projection.UnprojectLatitude(projectedLatitude);
		}

		/// <summary>
		/// Inverse of the forward transform. Pixel offsets go through the `axisA`..`axisD` matrix;
		/// longitude comes out in integer units, and latitude comes out projected and is then
		/// unprojected. Both are rounded half away from zero.
		/// </summary>
		private void Unproject(ref long latitude, ref long longitude, Vector2 point)
		{
			double dx = point.X - this.viewCenter.X;
			double dy = point.Y - this.viewCenter.Y;
			var projectedLongitude = (double)this.currentPosition.Longitude + this.axisA * dx + this.axisB * dy;
			var projectedLatitude = this.originY + (this.axisC * dx + this.axisD * dy) / CoordinateEncoding.UnitsPerDegree;
			var latitudeUnits = this.UnprojectLatitude(projectedLatitude) * CoordinateEncoding.UnitsPerDegree;
			// Clamping to the long range keeps the cast below defined for pixels that map to huge
			// values.
			var clampedLongitude = MathExtensions2.Clamp(projectedLongitude, -9.223372036854776E+18, 9.223372036854776E+18);
			var clampedLatitude = MathExtensions2.Clamp(latitudeUnits, -9.223372036854776E+18, 9.223372036854776E+18);
			longitude = ((clampedLongitude < 0.0) ? (-(long)(-clampedLongitude + 0.5)) : ((long)(clampedLongitude + 0.5)));
			latitude = ((clampedLatitude < 0.0) ? (-(long)(-clampedLatitude + 0.5)) : ((long)(clampedLatitude + 0.5)));
		}

		#region Grab bag / public API for items from external projects

		public GeoBox VisibleArea
		{
			get
			{
				return this.currentRegion;
			}
		}

		/// <summary>
		/// Get lat/lon region boundary
		/// </summary>
		public GeoBox InnerSearchArea
		{
			get
			{
				return this.innerFrame.Region;
			}
		}

		public GeoBox OuterSearchArea
		{
			get
			{
				return this.outerFrame.Region;
			}
		}

		/// <summary>
		/// Adjusts both the rectangle and the view by the margin (via `IntRect2.Subtract`),
		/// intersects them, and unprojects the four corners. Because the view may be rotated, the
		/// heading quadrant picks which corner gives each compass side. East and west are then
		/// limited to `LongitudeLimit` − 5 units from the center, and all sides are folded into
		/// legal ranges.
		/// </summary>
		public GeoBox UnprojectArea(IntRect2 bounds, IntRect2 margin)
		{
			var expanded = IntRect2.Subtract(bounds, margin);
			var view = IntRect2.Subtract(this.viewBounds, margin);
			var area = IntRect2.Intersect(expanded, view);
			var corners = new Vector2[]
			{
				new Vector2((float)area.left, (float)area.top),
				new Vector2((float)area.right, (float)area.top),
				new Vector2((float)area.right, (float)area.bottom),
				new Vector2((float)area.left, (float)area.bottom)
			};
			var latitudes = new long[4];
			var longitudes = new long[4];
			for(int n = 0; n < 4; n++)
			{
				this.Unproject(ref latitudes[n], ref longitudes[n], corners[n]);
			}
			// Heading value / 90, truncated and subtracted from 4, picks the corner for north;
			// each later side takes the next corner clockwise. At heading 0: north from top-left,
			// east from top-right, south from bottom-right, west from bottom-left. At a value of
			// 100, north comes from bottom-left.
			var corner = 4 - (int)(this.heading.GetValueIn(Severity2.None) / 90.0);
			if(corner == 4)
			{
				corner = 0;
			}
			var north = latitudes[corner];
			corner = ((corner == 3) ? 0 : (corner + 1));
			var east = longitudes[corner];
			corner = ((corner == 3) ? 0 : (corner + 1));
			var south = latitudes[corner];
			corner = ((corner == 3) ? 0 : (corner + 1));
			var west = longitudes[corner];
			var eastLimit = this.currentPosition.Longitude + CoordinateEncoding.LongitudeLimit - 5L;
			var westLimit = this.currentPosition.Longitude - CoordinateEncoding.LongitudeLimit + 5L;
			if(east > eastLimit)
			{
				east = eastLimit;
			}
			if(west < westLimit)
			{
				west = westLimit;
			}
			north = MathExtensions2.Clamp(north, -CoordinateEncoding.LatitudeLimit, CoordinateEncoding.LatitudeLimit);
			south = MathExtensions2.Clamp(south, -CoordinateEncoding.LatitudeLimit, CoordinateEncoding.LatitudeLimit);
			while(east > CoordinateEncoding.LongitudeLimit)
			{
				east -= CoordinateEncoding.FullCircle;
			}
			while(east < -CoordinateEncoding.LongitudeLimit)
			{
				east += CoordinateEncoding.FullCircle;
			}
			while(west > CoordinateEncoding.LongitudeLimit)
			{
				west -= CoordinateEncoding.FullCircle;
			}
			while(west < -CoordinateEncoding.LongitudeLimit)
			{
				west += CoordinateEncoding.FullCircle;
			}
			return GeoBox.FromBounds((int)north, (int)south, (int)east, (int)west);
		}

		/// <summary>
		/// Rebuilds the whole view transform from its inputs, in an order where each step only
		/// reads values already set. It first recomputes the view bounds and the half-view margin
		/// in degrees, then clamps the center into `region`, then derives the inverse matrix.
		/// `currentRegion` and the forward matrix follow, then the fixed-point copies, and the
		/// frames come last.
		/// </summary>
		private void Recalculate()
		{
			this.viewBounds.left = this.viewCenter.X - (this.viewExtent.X + 1) / 2;
			this.viewBounds.top = this.viewCenter.Y - (this.viewExtent.Y + 1) / 2;
			this.viewBounds.right = this.viewBounds.left + this.viewExtent.X;
			this.viewBounds.bottom = this.viewBounds.top + this.viewExtent.Y;
			var cos = this.heading.GetCosine();
			var sin = this.heading.GetSine();
			var halfSize = System.Math.Min(this.viewExtent.X, this.viewExtent.Y) * 0.5;
			var extent = Length2.Multiply(this.tolerance, (double)this.resolution);
			var extentDegrees = extent.ValueIn(Length2.LengthUnit.NauticalMiles) / 60.0;
			var extentDegreesY = extentDegrees;
			var centerLatitude = this.currentPosition.LatitudeDegrees;
			// First pass at the unadjusted latitude with no margin; it only sizes the margins that
			// the clamping below uses.
			this.ComputeScaleFactors(out var factorX, out var factorY, this.model, Angle4.FromDegrees(new double?(centerLatitude)), Angle4.Zero, this.resolution);
			var degreesPerPixelX = extentDegrees / factorX;
			var degreesPerPixelY = extentDegreesY / factorY;
			var latitudeMargin = Angle4.FromDegrees(new double?(degreesPerPixelX * halfSize));
			var longitudeMargin = Angle4.FromDegrees(new double?(degreesPerPixelY * halfSize));
			var adjustedLatitude = this.AdjustLatitude(Angle4.FromDegrees(new double?(centerLatitude)), latitudeMargin, this.region);
			var adjustedLongitude = this.AdjustLongitude(Angle4.FromDegrees(new double?(this.currentPosition.LongitudeDegrees)), longitudeMargin, this.region);
			// Second pass at the adjusted latitude. The resulting `stepX`/`stepY` set degrees per
			// pixel, so the clamp must run before this call.
			this.ComputeScaleFactors(out this.stepX, out this.stepY, this.model, adjustedLatitude, latitudeMargin, this.resolution);
			this.currentPosition = new GeoPoint(adjustedLatitude.ValueIn(Severity2.None), adjustedLongitude.ValueIn(Severity2.None), Severity2.None);
			this.originY = this.ProjectLatitude(adjustedLatitude.ValueIn(Severity2.None));
			this.offset = new ScaledOffset((float)cos * 10000.0f, -(float)sin * 10000.0f);
			var unitsY = extentDegreesY / this.stepY;
			var unitsX = extentDegrees / this.stepX;
			// With heading 0, longitude grows with pixel X and latitude falls as pixel Y grows,
			// since `axisD` is negative.
			this.axisA = unitsY * cos * CoordinateEncoding.UnitsPerDegree;
			this.axisB = -unitsY * sin * CoordinateEncoding.UnitsPerDegree;
			this.axisC = -unitsX * sin * CoordinateEncoding.UnitsPerDegree;
			this.axisD = -unitsX * cos * CoordinateEncoding.UnitsPerDegree;
			// currentRegion must be computed after axisA..axisD are set, because UnprojectArea calls
			// Unproject, which reads them.
			this.currentRegion = this.UnprojectArea(this.viewBounds, new IntRect2(0, 0, 0, 0));
			var inverseX = 1.0 / unitsX;
			var inverseY = 1.0 / unitsY;
			// These are the exact inverse of the `axisA`..`axisD` matrix, whose determinant is
			// −unitsX·unitsY·UnitsPerDegree², so projecting and unprojecting round-trip up to
			// rounding.
			this.scaleX = cos * inverseY / CoordinateEncoding.UnitsPerDegree;
			this.skewX = -sin * inverseX / CoordinateEncoding.UnitsPerDegree;
			this.skewY = -sin * inverseY / CoordinateEncoding.UnitsPerDegree;
			this.scaleY = -cos * inverseX / CoordinateEncoding.UnitsPerDegree;
			var maximum = MathExtensions2.Maximum(new double[]
			{
				System.Math.Abs(this.scaleX),
				System.Math.Abs(this.skewX),
				System.Math.Abs(this.skewY),
				System.Math.Abs(this.scaleY)
			});
			// Picks the largest exponent ≤ 32 for which the biggest coefficient × 2^exponent still
			// fits in an int. Example: a maximum of 0.5 gives 2^31 after one halving.
			this.exponent = 32;
			double multiplier;
			for(multiplier = 1L << this.exponent; maximum * multiplier > 2.147483647E+09; multiplier *= 0.5)
			{
				this.exponent--;
			}
			this.fixedPointHalf = MathExtensions2.RoundToInt(multiplier * 0.5 - 2.0);
			this.fixedPointX = MathExtensions2.RoundToInt(this.scaleX * multiplier);
			this.fixedPointY = MathExtensions2.RoundToInt(this.skewX * multiplier);
			this.fixedPointZ = MathExtensions2.RoundToInt(this.skewY * multiplier);
			this.fixedPointW = MathExtensions2.RoundToInt(this.scaleY * multiplier);
			// The frames come last because SearchFrame calls UnprojectArea and TryProject, which
			// need every coefficient and currentRegion already updated. innerFrame shares
			// baseFrame, which uses bufferSize pixels of margin; outerFrame has no extra margin.
			this.baseFrame = new RoutePlanner2.SearchFrame(this, this.viewBounds, this.bufferSize, this.currentPosition.Longitude);
			this.outerFrame = new RoutePlanner2.SearchFrame(this, this.viewBounds, 0, this.currentPosition.Longitude);
			this.innerFrame = this.baseFrame;
			this.isReady = this.CheckReady();
		}

		/// <summary>
		/// Sets an axis-aligned view that shows exactly the given box, bypassing `Recalculate`.
		/// Heading becomes zero, the center becomes the projected midpoint, and `currentRegion`
		/// becomes the box without clamping into `region`. The scale is derived from the box
		/// instead of being kept. An empty box returns false and changes nothing.
		/// </summary>
		public bool FitTo(GeoBox bounds)
		{
			if(bounds.IsEmpty)
			{
				return false;
			}
			var projectedNorth = this.ProjectLatitude(bounds.NorthDegrees);
			var projectedSouth = this.ProjectLatitude(bounds.SouthDegrees);
			var projectedCenter = (projectedNorth + projectedSouth) * 0.5;
			var centerLatitude = this.UnprojectLatitude(projectedCenter);
			var center = bounds.Center;
			center = new GeoPoint(Coordinate3.FromAngles(centerLatitude, center.LongitudeDegrees, Severity2.None));
			this.currentPosition = center;
			this.originY = this.ProjectLatitude(this.currentPosition.LatitudeDegrees);
			this.currentRegion = bounds;
			this.heading = Angle.Zero;
			this.viewBounds.left = this.viewCenter.X - (this.viewExtent.X + 1) / 2;
			this.viewBounds.top = this.viewCenter.Y - (this.viewExtent.Y + 1) / 2;
			this.viewBounds.right = this.viewBounds.left + this.viewExtent.X;
			this.viewBounds.bottom = this.viewBounds.top + this.viewExtent.Y;
			// Projected degrees per pixel vertically, and degrees per pixel horizontally. Example:
			// a 10° wide box in a 1000 px view gives 0.01 per pixel.
			var unitsY = (this.ProjectLatitude(this.currentRegion.NorthDegrees) - this.ProjectLatitude(this.currentRegion.SouthDegrees)) / this.viewExtent.Y;
			var unitsX = (double)this.currentRegion.Width / (double)CoordinateEncoding.UnitsPerDegree / this.viewExtent.X;
			var pixelSize = new Length2(60.0 * unitsY, Length2.LengthUnit.NauticalMiles);
			var centerCoordinate = this.currentPosition.ToCoordinate3();
			var latitude = centerCoordinate.Latitude;
			this.ComputeScaleFactors(out var factorX, out var factorY, this.model, latitude, Angle4.Zero, 0);
			// Back-computes the scale from one pixel's height in nautical miles (60 per degree)
			// divided by the base resolution and multiplied by the projection's X factor.
			this.resolution = System.Convert.ToInt32(Length2.Divide(pixelSize, this.tolerance) * factorX);
			this.stepX = 1.0;
			this.stepY = 1.0;
			// Offset for zero heading: cosine 1, sine 0, times 10000.
			this.offset = new ScaledOffset(10000f, 0f);
			this.axisA = unitsX * CoordinateEncoding.UnitsPerDegree;
			this.axisB = 0.0;
			this.axisC = 0.0;
			this.axisD = -unitsY * CoordinateEncoding.UnitsPerDegree;
			var inverseY = 1.0 / unitsY;
			var inverseX = 1.0 / unitsX;
			this.scaleX = inverseX / CoordinateEncoding.UnitsPerDegree;
			this.skewX = 0.0;
			this.skewY = 0.0;
			this.scaleY = -inverseY / CoordinateEncoding.UnitsPerDegree;
			var maximum = MathExtensions2.Maximum(new double[]
			{
				System.Math.Abs(this.scaleX),
				System.Math.Abs(this.skewX),
				System.Math.Abs(this.skewY),
				System.Math.Abs(this.scaleY)
			});
			this.exponent = 32;
			double multiplier;
			for(multiplier = 1L << this.exponent; maximum * multiplier > 2.147483647E+09; multiplier *= 0.5)
			{
				this.exponent--;
			}
			this.fixedPointHalf = System.Convert.ToInt32(multiplier * 0.5 - 2.0);
			this.fixedPointX = System.Convert.ToInt32(this.scaleX * multiplier);
			this.fixedPointY = 0;
			this.fixedPointZ = 0;
			this.fixedPointW = System.Convert.ToInt32(this.scaleY * multiplier);
			// As in `Recalculate`, the frames are built last because `SearchFrame` projects and
			// unprojects with the coefficients set above.
			this.baseFrame = new RoutePlanner2.SearchFrame(this, this.viewBounds, this.bufferSize, this.currentPosition.Longitude);
			this.outerFrame = new RoutePlanner2.SearchFrame(this, this.viewBounds, 0, this.currentPosition.Longitude);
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
		/// Setting the current scale does nothing. An anchor with −1 in either coordinate rescales
		/// about the view center. Otherwise the position under the anchor pixel is captured first
		/// and `CenterOn` puts it back under that pixel at the new scale.
		/// </summary>
		public void SetScale(int scale, CellIndex anchor)
		{
			if(this.resolution != scale)
			{
				if(anchor.X == -1 || anchor.Y == -1)
				{
					this.resolution = scale;
					this.Recalculate();
					return;
				}
				this.TryUnproject(out var anchorPosition, new Vector2(anchor));
				this.resolution = scale;
				this.CenterOn(anchorPosition, anchor);
			}
		}

		/// <summary>
		/// Does a quick position shift of the map
		/// </summary>
		public bool Pan(PixelOffset shift, bool immediate)
		{
			// Re-centers on the position now shown at `viewCenter` + `shift`. The position from
			// `TryUnproject` is used whether or not it reports success, so a far pixel pans to its
			// clamped position.
			if(shift.X != 0 || shift.Y != 0)
			{
				this.TryUnproject(out var position, new Vector2((float)(this.viewCenter.X + shift.X), (float)(this.viewCenter.Y + shift.Y)));
				this.currentPosition = position;
				this.Recalculate();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Moves the view so `position` appears at the `anchor` pixel. Up to 20 project-and-pan
		/// steps are taken, stopping when the offset is zero or more than doubles. A final
		/// correction in geographic units follows, and then a rebuild.
		/// </summary>
		private void CenterOn(GeoPoint position, CellIndex anchor)
		{
			this.Recalculate();
			var previousError = 1E+20;
			for(int n = 0; n < 20; n++)
			{
				this.TryProject(out Vector2 point, position);
				var shift = new PixelOffset(anchor, new CellIndex(point));
				if(shift.X == 0 && shift.Y == 0)
				{
					break;
				}
				var error = System.Math.Pow((double)shift.X, 2.0) + System.Math.Pow((double)shift.Y, 2.0);
				if(error > 2.0 * previousError)
				{
					break;
				}
				previousError = error;
				// An offset over 10000 px (1e8 squared) jumps the center straight to the target
				// rather than panning.
				if(error > 1E+08)
				{
					this.currentPosition = position;
					this.Recalculate();
				}
				else
				{
					this.TryUnproject(out var anchorPosition, new Vector2(anchor));
					// The more the 1/cos(latitude) stretch differs between anchor and target, the
					// larger the divisor, so pans are damped where scale changes fast across the
					// view.
					var anchorStretch = System.Math.Abs(1.0 / System.Math.Cos(anchorPosition.ToCoordinate3().Latitude.Radians));
					var difference = System.Math.Abs(anchorStretch - System.Math.Abs(1.0 / System.Math.Cos(position.ToCoordinate3().Latitude.Radians)));
					var divisor = 1;
					if(difference > 1.0)
					{
						divisor = 8;
					}
					else
					{
						if(difference > 0.1)
						{
							divisor = 4;
						}
						else
						{
							if(difference > 0.01)
							{
								divisor = 2;
							}
						}
					}
					var step = default(PixelOffset);
					// Rounds positive offsets up, e.g. 10/4 gives 3. Negative offsets truncate
					// toward zero, e.g. −10 gives −1.
					step.X = (shift.X + divisor - 1) / divisor;
					step.Y = (shift.Y + divisor - 1) / divisor;
					var move = new PixelOffset(-step.X, -step.Y);
					if(move.Y == 0 && move.X == 0)
					{
						break;
					}
					this.Pan(move, true);
				}
			}
			this.TryUnproject(out var finalPosition, new Vector2(anchor));
			long latitudeError = (long)finalPosition.Latitude - (long)position.Latitude;
			var longitudeError = (double)finalPosition.Longitude - (double)position.Longitude;
			// The longitude error is turned into a ground distance at the target latitude, then
			// back into a longitude step at the center latitude.
			var groundError = longitudeError * System.Math.Cos(position.ToCoordinate3().Latitude.Radians);
			var longitudeCorrection = (long)(groundError / System.Math.Cos(this.currentPosition.ToCoordinate3().Latitude.Radians));
			var latitude = this.currentPosition.Latitude - latitudeError;
			latitude = MathExtensions2.Clamp(latitude, (long)(-CoordinateEncoding.MaxLatitude), (long)CoordinateEncoding.MaxLatitude);
			var longitude = this.currentPosition.Longitude - longitudeCorrection;
			if(longitude > CoordinateEncoding.HalfCircle)
			{
				longitude -= CoordinateEncoding.FullCircle;
			}
			else
			{
				if(longitude < -CoordinateEncoding.HalfCircle)
				{
					longitude += CoordinateEncoding.FullCircle;
				}
			}
			this.currentPosition = new GeoPoint((int)latitude, (int)longitude);
			this.Recalculate();
		}

		/// <summary>
		/// Quadrilateral position
		/// </summary>
		public Coordinate3 Center
		{
			get
			{
				return this.currentPosition.ToCoordinate3();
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
		/// Works like `SetScale`: with a real anchor, the position under it is captured before the
		/// heading changes and restored by `CenterOn`.
		/// </summary>
		public void SetHeading(Angle newHeading, CellIndex anchor)
		{
			if(Angle.AreNotEqual(this.heading, newHeading))
			{
				if(anchor.X == -1 || anchor.Y == -1)
				{
					this.heading = newHeading;
					this.Recalculate();
					return;
				}
				this.TryUnproject(out var anchorPosition, new Vector2((float)anchor.X, (float)anchor.Y));
				this.heading = newHeading;
				this.CenterOn(anchorPosition, anchor);
			}
		}

		/// <summary>
		/// Invalid coordinates are ignored. Without an anchor, the view moves only if the target is
		/// more than half the extent (base resolution × scale) from the current center. With an
		/// anchor, the target is compared with the position under the anchor, and `CenterOn` is
		/// used.
		/// </summary>
		public void SetCenter(Coordinate3 coordinate, CellIndex anchor)
		{
			if(!coordinate.IsValid)
			{
				return;
			}
			var target = new GeoPoint(coordinate);
			var extent = Length2.Multiply(this.tolerance, (double)this.resolution);
			if(anchor.X == -1 || anchor.Y == -1)
			{
				if(this.currentPosition.IsFarFrom(target, Length2.Multiply(extent, 0.5)))
				{
					this.currentPosition = target;
					this.Recalculate();
					return;
				}
			}
			else
			{
				this.TryUnproject(out var anchorPosition, new Vector2((float)anchor.X, (float)anchor.Y));
				if(anchorPosition.IsFarFrom(target, Length2.Multiply(extent, 0.5)))
				{
					this.CenterOn(target, anchor);
				}
			}
		}
		#endregion

		#region Auxillary classes
		/// <summary>
		/// Reports Quad boundary side intersections
		/// </summary>
		private class RouteNode
		{
			/// <summary>
			/// Position, its longitude unwrapped around the center, and its outcode against one
			/// frame. All three are fixed at construction, so a node only applies to the frame and
			/// center it was made with.
			/// </summary>
			private GeoPoint position;
			private long longitude;
			private int outcode;

			public RouteNode(GeoPoint position, int centerLongitude, RoutePlanner2.SearchFrame frame)
			{
				this.position = position;
				this.longitude = RoutePlanner2.UnwrapLongitude(position.Longitude, centerLongitude);
				this.outcode = RoutePlanner2.ComputeOutcode(position.Latitude, this.longitude, frame);
			}

			/// <summary>
			/// Takes an already-unwrapped longitude, keeps it as is, and stores the wrapped form in
			/// `position`.
			/// </summary>
			public RouteNode(int latitude, long longitude, int centerLongitude, RoutePlanner2.SearchFrame frame)
			{
				this.position = new GeoPoint(latitude, RoutePlanner2.WrapLongitude(longitude, centerLongitude));
				this.longitude = longitude;
				this.outcode = RoutePlanner2.ComputeOutcode(latitude, this.longitude, frame);
			}

			internal RouteNode(RoutePlanner2.RouteNode other)
			{
				this.position = other.position;
				this.longitude = other.longitude;
				this.outcode = other.outcode;
			}

			public GeoPoint GetPosition()
			{
				return this.position;
			}

			/// <summary>
			/// Returns the unwrapped longitude, not a distance.
			/// </summary>
			public long GetDistance()
			{
				return this.longitude;
			}

			public int GetOutcode()
			{
				return this.outcode;
			}
		}
		/// <summary>
		/// Area boundary functions
		/// </summary>
		private struct SearchFrame
		{

			/// <summary>
			/// `Region` is the unprojected view adjusted by margin + 1 pixels per side. The
			/// longitude limits and center are unwrapped around the given center so they compare
			/// directly with `RouteNode` values. `Bounds` is the view widened by the margin and
			/// narrowed to the box spanned by the four projected region corners. It must be built
			/// after the planner's coefficients and `currentRegion` are current.
			/// </summary>
			internal SearchFrame(RoutePlanner2 planner, IntRect2 bounds, int margin, int centerLongitude)
			{
				this.Region = planner.UnprojectArea(bounds, new IntRect2(margin + 1, margin + 1, margin + 1, margin + 1));
				this.maxLongitude = RoutePlanner2.UnwrapLongitude(this.Region.East, centerLongitude);
				this.minLongitude = RoutePlanner2.UnwrapLongitude(this.Region.West, centerLongitude);
				this.centerY = this.Region.Center.Latitude;
				this.centerX = RoutePlanner2.UnwrapLongitude(this.Region.Center.Longitude, centerLongitude);
				planner.TryProject(out Vector2 topLeft, this.Region.NorthWest);
				planner.TryProject(out Vector2 topRight, this.Region.NorthEast);
				planner.TryProject(out Vector2 bottomRight, this.Region.SouthEast);
				planner.TryProject(out Vector2 bottomLeft, this.Region.SouthWest);
				// Rounding the minimum up and the maximum down keeps the pixel box inside the
				// projected corners.
				var minX = (long)System.Math.Ceiling((double)MathExtensions2.Minimum(new float[]
				{
					topLeft.X,
					topRight.X,
					bottomRight.X,
					bottomLeft.X
				}));
				var maxX = (long)System.Math.Floor((double)MathExtensions2.Maximum(new float[]
				{
					topLeft.X,
					topRight.X,
					bottomRight.X,
					bottomLeft.X
				}));
				var minY = (long)System.Math.Ceiling((double)MathExtensions2.Minimum(new float[]
				{
					topLeft.Y,
					topRight.Y,
					bottomRight.Y,
					bottomLeft.Y
				}));
				var maxY = (long)System.Math.Floor((double)MathExtensions2.Maximum(new float[]
				{
					topLeft.Y,
					topRight.Y,
					bottomRight.Y,
					bottomLeft.Y
				}));
				Bounds.left = (int)System.Math.Max((long)(bounds.left - margin), minX);
				Bounds.right = (int)System.Math.Min((long)(bounds.right + margin), maxX);
				Bounds.top = (int)System.Math.Max((long)(bounds.top - margin), minY);
				Bounds.bottom = (int)System.Math.Min((long)(bounds.bottom + margin), maxY);
			}

			internal IntRect2 Bounds;

			internal readonly GeoBox Region;

			/// <summary>
			/// Unwrapped east and west limits, used by outcodes and by the clip cuts at the frame's
			/// east and west edges.
			/// </summary>
			internal long maxLongitude;

			internal long minLongitude;

			/// <summary>
			/// Center latitude and unwrapped center longitude; `AddClosedSegment` tests
			/// center-meridian crossings against them.
			/// </summary>
			internal int centerY;

			internal long centerX;
		}
		#endregion
	}
}
