/*
 * Maps geographic coordinates to screen pixels and back for a rotated, zoomable map view, and
 * clips routes, polylines, polygons and rings to that view. The view state is kept in fields:
 * centre, rotation, zoom level, base resolution, view size and search margin. Each change to it
 * goes through Recalculate (or FitTo), which clamps the centre to the limits, rebuilds the forward
 * and inverse matrices and their fixed-point copies, and then builds the search windows. Transform
 * and Unproject read those matrices. The clipping paths wrap each input point in a PathSample that
 * holds an unwrapped longitude and an outcode against a SearchWindow, so edges that cross the date
 * line are cut at the window's east or west limit. Reanchor keeps a chosen pixel over the same
 * geographic point when zoom, rotation or centre change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
  internal partial class RoutePlanner4 : IVoyageLeg, ILegacyReader, IRecordReader<HexCoordinate>
  {
    /// <summary>
    /// Display mode passed to every scale-factor computation; it is set once in the constructor and
    /// not changed afterwards.
    /// </summary>
    private readonly DisplayMode _displayMode;
    /// <summary>
    /// Supplies the Forward and Inverse latitude mapping and the scale factors, so every vertical
    /// offset in the matrices is in projected units rather than raw latitude.
    /// </summary>
    private readonly Projection _projection;
    /// <summary>
    /// Region the centre is clamped into by ClampLatitude and ClampLongitude; the constructor
    /// replaces an empty rectangle with the full one.
    /// </summary>
    private readonly LatLngRect _limits;

    /// <summary>
    /// Recalculate and FitTo set this to the same value as _window; polygon and ring clipping use
    /// it, and it is reported as InnerSearchArea.
    /// </summary>
    private SearchWindow _startWindow;
    /// <summary>
    /// Window built with a padding from the constant table rather than _searchMargin; route
    /// clipping samples against it, and it is reported as OuterSearchArea.
    /// </summary>
    private SearchWindow _endWindow;
    /// <summary>
    /// Pixel and geographic window padded by _searchMargin; interval and record clipping test
    /// against it.
    /// </summary>
    private SearchWindow _window;

    /// <summary>
    /// Centre of the view, kept inside _limits by Recalculate; its raw longitude is the reference
    /// for every longitude unwrapping in this class.
    /// </summary>
    private HexCoordinate _center;

    /// <summary>
    /// Fixed-point copies of the forward matrix: each entry is rounded after being scaled by a
    /// factor that Recalculate and FitTo reduce until the largest entry stays under a bound; the
    /// shift records how far the factor was reduced.
    /// </summary>
    private int _fixedOffset;
    private int _fixedShift;
    private int _fixedM00;
    private int _fixedM01;
    private int _fixedM10;
    private int _fixedM11;

    /// <summary>
    /// View rotation; its cosine and sine feed both matrices and _direction. FitTo resets it to
    /// zero.
    /// </summary>
    private Angle2 _rotation;
    /// <summary>
    /// Ground length per zoom step; the working resolution is this value times _zoomLevel.
    /// </summary>
    private Length3 _baseResolution;
    /// <summary>
    /// Result of Validate, stored after each rebuild.
    /// </summary>
    private bool _isValid;

    /// <summary>
    /// Pixel rectangle inside the view where points count as not visible in TryProjectWaypoint and
    /// are tested separately in TryUnproject.
    /// </summary>
    private IntBounds _excludedArea;
    /// <summary>
    /// Geographic rectangle of the view. Recalculate sets it from UnprojectArea; ZoomToArea and
    /// FitTo overwrite it with the requested area.
    /// </summary>
    private LatLngRect _visibleRect;

    /// <summary>
    /// Forward matrix: multiplies a raw longitude offset and a projected latitude offset to give a
    /// pixel offset from _origin.
    /// </summary>
    private double _m00;
    private double _m01;
    private double _m10;
    private double _m11;

    /// <summary>
    /// Padding in pixels used to grow _window beyond the view bounds.
    /// </summary>
    private int _searchMargin;

    /// <summary>
    /// Inverse matrix: maps a pixel offset from _origin back to a raw longitude offset and a
    /// projected latitude offset.
    /// </summary>
    private double _inv00;
    private double _inv01;
    private double _inv10;
    private double _inv11;
    /// <summary>
    /// Projected y of the centre latitude; Transform subtracts it and Unproject adds it back, so
    /// the centre maps to _origin.
    /// </summary>
    private double _centerY;
    /// <summary>
    /// Per-axis scale factors from the projection at the clamped centre latitude; dividing the
    /// pixel size by them gives the per-axis scales in the matrices.
    /// </summary>
    private double _scaleX;
    private double _scaleY;
    /// <summary>
    /// Integer multiplier of _baseResolution; SegmentTolerance and the resolution in SetCenter are
    /// proportional to it.
    /// </summary>
    private int _zoomLevel;

    /// <summary>
    /// Rotation direction handed to every RegionClipper; built from the rotation's cosine and sine.
    /// </summary>
    private FloatVector _direction;

    private IntVector _viewSize;

    /// <summary>
    /// Pixel rectangle of the view placed around _origin; its width and height equal _viewSize.
    /// </summary>
    private IntBounds _viewBounds;

    /// <summary>
    /// Pixel where the centre is drawn; the ViewSize setter derives it from the size.
    /// </summary>
    private GridPoint _origin;

    /// <summary>
    /// All starting state is read from the constant table; the final Recalculate derives the
    /// matrices, visible rectangle and windows, so projection and clipping methods depend on it
    /// having run.
    /// </summary>
    internal RoutePlanner4(Projection projection, LatLngRect limits)
    {
      _projection = projection;
      _baseResolution = Length3.FromMeters(Constants.GetDouble(9528));

      // An empty limits rectangle is swapped for the full rectangle, so ClampLatitude and
      // ClampLongitude clamp against the whole globe instead of an empty range.
      _limits = !limits.IsEmpty ? limits : LatLngRect.CreateFull();
      _displayMode = (DisplayMode)Constants.GetInt(9536);
      _zoomLevel = Constants.GetInt(9540);
      _center = new HexCoordinate(Constants.GetDouble(9544), Constants.GetDouble(9552), (Phase2)Constants.GetInt(9560));
      _centerY = Constants.GetDouble(9564);
      _scaleX = Constants.GetDouble(9572);
      _scaleY = Constants.GetDouble(9580);
      _origin = new GridPoint(Constants.GetInt(9588), Constants.GetInt(9592));
      _viewSize = new IntVector(Constants.GetInt(9596), Constants.GetInt(9600));
      _searchMargin = Constants.GetInt(9604);
      _excludedArea = new IntBounds(Constants.GetInt(9608), Constants.GetInt(9612), Constants.GetInt(9616), Constants.GetInt(9620));
      _rotation = Angle2.FromRadians(Constants.GetDouble(9624));
      // Runs last because it reads every field assigned above.
      Recalculate();

    }
    /// <summary>
    /// Setting this changes the pixel size used for the margins and matrices, so the setter
    /// rebuilds all derived state.
    /// </summary>
    public Length3 BaseResolution
    {
      get
      {
        return _baseResolution;
      }
      set
      {
        _baseResolution = value;
        Recalculate();
      }
    }
    /// <summary>
    /// Recalculate rebuilds _window with the new padding; _endWindow does not depend on this value.
    /// </summary>
    public int SearchMargin
    {
      get
      {
        return _searchMargin;
      }
      set
      {
        _searchMargin = value;
        Recalculate();
      }
    }
    /// <summary>
    /// The setter derives a new _origin from the new size before Recalculate, so the view bounds
    /// are placed around the updated origin.
    /// </summary>
    public IntVector ViewSize
    {
      get
      {
        return _viewSize;
      }
      set
      {
        _viewSize = value;
        // Origin per axis is (size + a constant) divided by a constant with integer division, so
        // odd sizes round the same way on both axes.
        _origin = new GridPoint((_viewSize.X + Constants.GetInt(7932)) / Constants.GetInt(7936), (_viewSize.Y + Constants.GetInt(7940)) / Constants.GetInt(7944));
        Recalculate();
      }
    }


    /// <summary>
    /// Chooses a zoom level at which the area fits the view on both axes, then centres on the area.
    /// For each axis the span is turned into a ground length with two constants and divided by the
    /// view's pixel extent times base resolution, giving a level; the larger level wins so that
    /// both spans fit. SearchTables.FindNearest then snaps that level to a table entry.
    /// </summary>
    public void ZoomToArea(LatLngRect area)
    {
      var latitudeSpan = Math.Abs(_projection.Forward(area.North) - _projection.Forward(area.South));
      // The centre is the midpoint in projected space, not the mean latitude; the two differ
      // wherever Forward is not linear.
      var centerY = (_projection.Forward(area.North) + _projection.Forward(area.South)) / Constants.GetDouble(7948);
      var centerLatitude = _projection.Inverse(centerY);
      var verticalExtent = latitudeSpan * Constants.GetDouble(7956) * Constants.GetDouble(7964);
      var viewBounds = ViewBounds;
      var height = viewBounds.Height;
      var baseResolution = BaseResolution;
      // Example: a vertical extent of 10000 metres over a 500 pixel height at a base resolution of
      // 2 metres gives level 10000 / (500 × 2) = 10.
      var verticalLevel = verticalExtent / (height * baseResolution.GetMeters());

      var longitudeSpan = area.LongitudeSpan;
      var horizontalExtent = longitudeSpan.Degrees * Constants.GetDouble(7972) * Constants.GetDouble(7980);
      viewBounds = ViewBounds;
      var width = viewBounds.Width;
      baseResolution = BaseResolution;
      var horizontalLevel = horizontalExtent / (width * baseResolution.GetMeters());

      // The coarser of the two levels is taken and truncated to an int, so the axis needing more
      // room decides.
      var level = (int)Math.Max(verticalLevel, horizontalLevel);
      var zoomLevel = SearchTables.FindNearest(level, (SearchTables.Direction2)Constants.GetInt(7988));
      // When the snapped level falls below a fraction of the computed level, a second lookup in
      // another direction replaces it.
      if (zoomLevel < Constants.GetDouble(7992) * level)
      {
        zoomLevel = SearchTables.FindNearest(zoomLevel, (SearchTables.Direction2)Constants.GetInt(8000));
      }

      // Zoom is set before the centre, so SetCenter's reach test uses the resolution of the new
      // zoom level.
      SetZoomLevel(zoomLevel, GridPoint.Invalid);

      SetCenter(GeoCoordinate.Create2(centerLatitude, area.Center.Longitude, (Phase2)Constants.GetInt(8004)), GridPoint.Invalid);

      // Assigned after SetZoomLevel and SetCenter, whose Recalculate would otherwise leave the
      // unprojected view rectangle here.
      _visibleRect = area;
    }

    /// <summary>
    /// Forward projection: the longitude offset is taken from the centre after unwrapping, the
    /// latitude offset is the projected difference from _centerY in raw units, and the 2×2 matrix
    /// plus _origin gives the pixel. A point equal to the centre has both offsets zero and lands
    /// exactly on _origin.
    /// </summary>
    private void Transform(out FloatPoint screenPoint, in HexCoordinate coordinate)
    {
      // Unwrapping keeps a point just across the date line next to the centre instead of a full
      // circle away.
      double longitudeOffset = UnwrapLongitude(coordinate.RawLongitude, _center.RawLongitude) - _center.RawLongitude;
      double latitudeOffset = (Forward(coordinate.Latitude) - _centerY) * CoordinateConverter.UnitsPerDegree;
      screenPoint.X = (float)(_m00 * longitudeOffset + _m01 * latitudeOffset + _origin.X);
      screenPoint.Y = (float)(_m10 * longitudeOffset + _m11 * latitudeOffset + _origin.Y);
    }

    /// <summary>
    /// Same mapping as above, but it takes the sample's stored unwrapped longitude, so the pixel
    /// lies in the same longitude frame as that sample's outcode.
    /// </summary>
    private FloatPoint Transform(in PathSample sample)
    {
      double longitudeOffset = sample.GetUnwrappedLongitude() - _center.RawLongitude;

      var point = sample.GetPoint();
      double latitudeOffset = (Forward(point.Latitude) - _centerY) * CoordinateConverter.UnitsPerDegree;
      return new FloatPoint((float)(_m00 * longitudeOffset + _m01 * latitudeOffset + _origin.X), (float)(_m10 * longitudeOffset + _m11 * latitudeOffset + _origin.Y));
    }

    /// <summary>
    /// Converts to a HexCoordinate and applies the same visibility tests as TryProjectWaypoint.
    /// </summary>
    public bool TryProjectGeo(out FloatPoint screenPoint, in GeoCoordinate position)
    {
      var coordinate = new HexCoordinate(position);
      return TryProjectWaypoint(out screenPoint, in coordinate);
    }

    /// <summary>
    /// The out point is computed before any test, so callers get the pixel even when the result
    /// reports the point as not visible. One table flag is returned only when the coordinate lies
    /// in _visibleRect, its pixel in _viewBounds and not in _excludedArea; every other case returns
    /// another flag.
    /// </summary>
    public bool TryProjectWaypoint(out FloatPoint screenPoint, in HexCoordinate coordinate)
    {
      Transform(out screenPoint, in coordinate);
      if (_visibleRect.Contains(coordinate))
      {
        // The casts truncate toward zero, so a point at -0.5 falls in pixel column 0.
        var pixel = new GridPoint((int)screenPoint.X, (int)screenPoint.Y);
        if (_viewBounds.Contains(pixel) && !_excludedArea.Contains(pixel))
        {
          return Constants.GetInt(8008) != 0;
        }
      }
      return Constants.GetInt(8012) != 0;
    }

    /// <summary>
    /// Plain projection with no visibility tests.
    /// </summary>
    public FloatPoint ProjectToPoint(in HexCoordinate coordinate)
    {
      FloatPoint screenPoint;
      Transform(out screenPoint, in coordinate);
      return screenPoint;
    }

    /// <summary>
    /// Inverse of TryProjectWaypoint. Unproject gives rounded raw latitude and longitude. The
    /// longitude is then wrapped once, and if either value is still out of range it is clamped or
    /// wrapped fully and a fixed flag is returned. Otherwise the result depends on _visibleRect,
    /// _viewBounds and _excludedArea.
    /// </summary>
    public bool TryUnproject(out HexCoordinate coordinate, in FloatPoint screenPoint)
    {
      // Starting values for the ref parameters; Unproject overwrites both.
      long latitude = Constants.GetInt(8016);
      long longitude = Constants.GetInt(8020);
      Unproject(ref latitude, ref longitude, in screenPoint);
      // A single wrap handles values at most one extra circle out; the loops below handle anything
      // farther.
      if (longitude > CoordinateConverter.HalfCircle)
      {
        longitude -= CoordinateConverter.FullCircle;
      }
      else if (longitude < -CoordinateConverter.HalfCircle)
      {
        longitude += CoordinateConverter.FullCircle;
      }
      // Latitude beyond a quarter circle or longitude still beyond half a circle: latitude is
      // clamped and longitude wrapped into range before the coordinate is built.
      if (latitude < -CoordinateConverter.QuarterCircle || latitude > CoordinateConverter.QuarterCircle || longitude < -CoordinateConverter.HalfCircle || longitude > CoordinateConverter.HalfCircle)
      {
        latitude = MathExtensions.Clamp(latitude, -CoordinateConverter.QuarterCircle, (long)CoordinateConverter.QuarterCircle);
        while (longitude > CoordinateConverter.HalfCircle)
        {
          longitude -= CoordinateConverter.FullCircle;
        }
        while (longitude < -CoordinateConverter.HalfCircle)
        {
          longitude += CoordinateConverter.FullCircle;
        }

        coordinate = new HexCoordinate((int)latitude, (int)longitude);
        return Constants.GetInt(8024) != 0;
      }
      else
      {
        coordinate = new HexCoordinate((int)latitude, (int)longitude);
        if (_visibleRect.Contains(coordinate))
        {
          var pixel = new GridPoint((int)screenPoint.X, (int)screenPoint.Y);
          if (_viewBounds.Contains(pixel))
          {
            // Inside the view, the result is whether the pixel's membership in _excludedArea
            // matches a table value.
            return (_excludedArea.Contains(pixel) ? 1 : 0) == Constants.GetInt(8028);
          }
          return Constants.GetInt(8032) != 0;
        }
        return Constants.GetInt(8036) != 0;
      }
    }

    /// <summary>
    /// Every interval is appended to one shared PolylineSet and TrimLast runs once at the end; an
    /// empty sequence leaves lines at its default value. The result compares emptiness with a table
    /// value.
    /// </summary>
    public bool TryClipEdges(out PolylineSet lines, IEnumerable<Interval> intervals)
    {
      lines = default;
      foreach (var interval in intervals)
      {
        ClipInterval(ref lines, interval);
      }
      lines.TrimLast();
      return (lines.IsEmpty ? 1 : 0) == Constants.GetInt(8040);
    }

    /// <summary>
    /// Single-interval form of TryClipEdges with its own result constant.
    /// </summary>
    public bool TryClipEdge(out PolylineSet lines, Interval interval)
    {
      lines = default;
      ClipInterval(ref lines, interval);
      lines.TrimLast();
      return (lines.IsEmpty ? 1 : 0) == Constants.GetInt(8044);
    }

    /// <summary>
    /// Invalid intervals add nothing. Both ends become ClipResults, and a LineClipper is built over
    /// _window's pixel rectangle; the interval's kind selects the tolerance and depth budget passed
    /// to Subdivide.
    /// </summary>
    private void ClipInterval(ref PolylineSet lines, Interval interval)
    {
      if (interval.IsValid)
      {
        var start = new ClipResult(interval.Start, this);
        var end = new ClipResult(interval.End, this);
        var clipper = new LineClipper(interval, new FloatBounds(_window.Window));
        var kind = interval.Kind;
        // Kind 0 has one tolerance and depth pair, the kind from the table another, and any other
        // kind a third.
        if (kind == 0)
        {
          Subdivide(ref lines, clipper, start, end, Constants.GetDouble(8052), Constants.GetInt(8060));
        }
        else if (kind == (ToggleState3)Constants.GetInt(8048))
        {
          Subdivide(ref lines, clipper, start, end, Constants.GetDouble(8064), Constants.GetInt(8072));
        }
        else
        {
          Subdivide(ref lines, clipper, start, end, Constants.GetDouble(8076), Constants.GetInt(8084));
        }
      }
    }

    /// <summary>
    /// Proportional to the zoom level: doubling _zoomLevel doubles the tolerance passed to
    /// BuildSegments, so coarser views produce fewer vertices.
    /// </summary>
    public Length3 SegmentTolerance
    {
      get
      {
        return Length3.FromMeters(Constants.GetDouble(8088)) * (double)_zoomLevel;
      }
    }

    /// <summary>
    /// Enumerates the source within _window's geographic bounds and collects runs of inside points,
    /// flushing a run to pixel segments whenever the path leaves the window. A null enumerator and
    /// an empty one return separate flags.
    /// </summary>
    public bool TryClipRecords(out PolylineSet lines, IRecordSource<HexCoordinate> source)
    {
      lines = default;

      var enumerator = source.Enumerate(_window.Bounds);
      if (enumerator == null)
      {
        return Constants.GetInt(8096) != 0;
      }
      if (enumerator.MoveNext())
      {
        var points = new List<HexCoordinate>();
        // The first point is kept only when it is inside; an outside first point enters the run
        // later through ClipToWindow in AddPolylinePoint.
        var previous = new PathSample(enumerator.Current, _center.RawLongitude, _window);
        if (previous.GetOutcode() == 0)
        {
          points.Add(previous.GetPoint());
        }
        while (enumerator.MoveNext())
        {
          var current = new PathSample(enumerator.Current, _center.RawLongitude, _window);
          // Each step may append points, or append an exit point, flush and clear the list.
          AddPolylinePoint(ref lines, points, previous, current, _window);
          previous = current;
        }
        // The last open run is flushed only when it holds more points than a table threshold.
        if (points.Count > Constants.GetInt(8104))
        {
          FlushPolyline(ref lines, points);
        }
        lines.TrimLast();
        return (lines.IsEmpty ? 1 : 0) == Constants.GetInt(8108);
      }
      return Constants.GetInt(8100) != 0;
    }

    /// <summary>
    /// Queries the points with the visible area and both windows' bounds, samples them against
    /// _endWindow and feeds a RegionClipper that starts at the first point. Both branches finish
    /// with an edge back to the first point, so the output is closed before Flush.
    /// </summary>
    public bool TryClipRoute(out RingSet2 rings, IRangeQuery<HexCoordinate> query)
    {
      rings = default;
      var sequence = query.Query(VisibleArea, _endWindow.Bounds, _startWindow.Bounds);
      if (sequence == null)
      {
        return Constants.GetInt(8112) != 0;
      }
      var enumerator = sequence.GetEnumerator();
      if (!enumerator.MoveNext())
      {
        return Constants.GetInt(8116) != 0;
      }
      var first = new PathSample(enumerator.Current, _center.RawLongitude, _endWindow);
      var clipper = new RegionClipper(_endWindow.Window, _direction);
      clipper.ProcessPoint(Transform(in first));
      var previous = first;
      // A complete sequence uses AddRingEdge, which also updates the clipper's depth counters
      // around the window centre; otherwise AddOpenEdge clips without touching the counters.
      if (sequence.IsComplete)
      {
        while (enumerator.MoveNext())
        {
          var current = new PathSample(enumerator.Current, _center.RawLongitude, _endWindow);
          AddRingEdge(ref clipper, in previous, in current, in _endWindow);
          previous = current;
        }
        // Closing edge from the last sample back to the first.
        AddRingEdge(ref clipper, in previous, in first, in _endWindow);
      }
      else
      {
        while (enumerator.MoveNext())
        {
          var current = new PathSample(enumerator.Current, _center.RawLongitude, _endWindow);
          AddOpenEdge(ref clipper, previous, current, _endWindow);
          previous = current;
        }
        AddOpenEdge(ref clipper, previous, first, _endWindow);
      }
      clipper.Flush(ref rings, default(PolylineSet));
      return (rings.IsEmpty ? 1 : 0) == Constants.GetInt(8120);
    }

    /// <summary>
    /// Split reports how many pieces the polygon gives within _startWindow's bounds: zero returns a
    /// table flag, one or two build a ring for each piece, and any other count throws
    /// ArithmeticException.
    /// </summary>
    public bool TryClipPolygon(out RingSet2 rings, Polygon2 polygon)
    {
      rings = default;

      Polygon2 first;
      Polygon2 second;
      switch (polygon.Split(out first, out second, _startWindow.Bounds))
      {
        case 0:
          return Constants.GetInt(8124) != 0;
        case 1:
          // SegmentTolerance ties the vertex density of the built outline to the zoom level.
          var points = first.BuildSegments(SegmentTolerance);
          BuildRing(ref rings, points);
          break;
        case 2:
          var firstPoints = first.BuildSegments(SegmentTolerance);
          BuildRing(ref rings, firstPoints);

          var secondPoints = second.BuildSegments(SegmentTolerance);
          BuildRing(ref rings, secondPoints);
          break;
        default:
          throw new ArithmeticException(Messages.GetString(108));
      }
      return (rings.IsEmpty ? 1 : 0) == Constants.GetInt(8128);
    }

    /// <summary>
    /// Builds rings against _startWindow; a list below the size threshold in BuildRing gives back
    /// an empty default RingSet2.
    /// </summary>
    public RingSet2 ClipRing(List<HexCoordinate> points)
    {
      RingSet2 rings = default;
      BuildRing(ref rings, points);
      return rings;
    }

    /// <summary>
    /// Walks the points as a closed ring against _startWindow: the first point seeds the clipper,
    /// each later point adds an edge from its predecessor, and the final edge returns to the first
    /// point.
    /// </summary>
    private void BuildRing(ref RingSet2 rings, List<HexCoordinate> points)
    {
      if (points.Count < Constants.GetInt(8152))
      {
        return;
      }
      PathSample first = new PathSample(points.First(), _center.RawLongitude, _startWindow);
      // previous starts as a separate copy of first, and the loop then replaces it with each new
      // sample.
      PathSample previous = new PathSample(first);
      var clipper = new RegionClipper(_startWindow.Window, _direction, Transform(in first));
      for (int i = Constants.GetInt(8156); i < points.Count; i += Constants.GetInt(8160))
      {
        PathSample current = new PathSample(points[i], _center.RawLongitude, _startWindow);
        AddRingEdge(ref clipper, in previous, in current, in _startWindow);
        previous = current;
      }
      AddRingEdge(ref clipper, in previous, in first, in _startWindow);
      clipper.Flush(ref rings, default(PolylineSet));
    }

    /// <summary>
    /// Both longitudes are unwrapped around the reference; when they still differ by more than half
    /// a circle the edge is treated as crossing the date line. For example, with one point just
    /// below +HalfCircle and the other just above -HalfCircle and neither shifted, the difference
    /// is nearly a full circle, so the edge counts as crossing.
    /// </summary>
    private bool CrossesAntimeridian(HexCoordinate a, HexCoordinate b, int referenceLongitude)
    {
      var first = UnwrapLongitude(a.RawLongitude, referenceLongitude);
      var second = UnwrapLongitude(b.RawLongitude, referenceLongitude);
      return Math.Abs(first - second) > CoordinateConverter.HalfCircle;
    }

    /// <summary>
    /// Adaptive subdivision of a line between two clip results: depth is the remaining recursion budget
    /// and tolerance the deviation tolerance. Segments that cross the date line are never drawn directly;
    /// they are split until each piece lies on one side or is dropped.
    /// </summary>
    private void Subdivide(ref PolylineSet lines, LineClipper clipper, ClipResult start, ClipResult end, double tolerance, int depth)
    {
      // The crossing test uses the geographic points of both clip results, not their pixels.
      var crosses = CrossesAntimeridian(start.Window, end.Window, _center.RawLongitude);
      // Depth budget spent: a non-crossing piece is drawn as a straight chord and a crossing piece
      // is dropped.
      if (depth <= Constants.GetInt(8164))
      {
        if (!crosses)
        {
          clipper.ClipLine(ref lines, start.Point, end.Point);
        }
        return;
      }
      FloatPoint startPoint = start.Point;
      // Chord length measure from the pixel differences of the two ends, reused below for the
      // short-chord test, the deviation and the choice of split.
      double x1 = startPoint.X, y1 = start.Point.Y, x2 = end.Point.X, y2 = end.Point.Y, lengthSquared = Math.Pow(x2 - x1, Constants.GetDouble(8168)) + Math.Pow(y2 - y1, Constants.GetDouble(8176));
      // Short chords at shallow depth are drawn directly without further splitting.
      if (lengthSquared < Constants.GetDouble(8184) && depth < Constants.GetInt(8192))
      {
        if (!crosses)
        {
          clipper.ClipLine(ref lines, start.Point, end.Point);
        }
        return;
      }
      // The midpoint is taken in the clipper's own parameter range and projected through
      // ClipResult, so it lies on the curve rather than on the straight chord; its distance from
      // the chord midpoint drives the tests below.
      ClipResult middle = new ClipResult(clipper.Range.MidpointOf(start.Context, end.Context), this);
      if (crosses)
      {
        if (depth < Constants.GetInt(8196))
        {
          var startLongitude = start.Window.RawLongitude;
          var endLongitude = end.Window.RawLongitude;
          // At shallow depth a crossing piece whose raw longitudes are nearly equal or nearly a
          // full circle apart is dropped instead of split further.
          var gap = Difference(startLongitude, endLongitude);
          if (gap < (uint)Constants.GetInt(8200) || gap > (uint)(Constants.GetInt(8204) * CoordinateConverter.UnitsPerDegree - Constants.GetInt(8208)))
          {
            return;
          }
        }
        // Crossing pieces are split in both halves with reduced depth, whatever their deviation.
        Subdivide(ref lines, clipper, start, middle, tolerance, depth - Constants.GetInt(8212));
        Subdivide(ref lines, clipper, middle, end, tolerance, depth - Constants.GetInt(8216));
      }
      else
      {
        // Pixel midpoint of the straight chord, compared with the curve midpoint.
        var midX = (x1 + x2) / Constants.GetDouble(8220);
        var midY = (y1 + y2) / Constants.GetDouble(8228);
        var middlePoint = middle.Point;
        double px = middlePoint.X, py = middle.Point.Y;
        var keepFirst = (byte)Constants.GetInt(8236) != 0;
        var keepSecond = (byte)Constants.GetInt(8240) != 0;
        var bounds = new FloatBounds(_window.Window);
        // When the curve bends away from the chord, each window corner is tested against the line
        // from the chord midpoint to the curve midpoint, and the signs are ORed together.
        if (px != midX || py != midY)
        {
          var side = Constants.GetInt(8244);
          // Sign yields one of three table values, so the OR records on which sides of that line
          // the corners lie.
          side |= Sign((bounds.MinY - midY) * (px - midX) - (bounds.MinX - midX) * (py - midY));
          side |= Sign((bounds.MinY - midY) * (px - midX) - (bounds.MaxX - midX) * (py - midY));
          side |= Sign((bounds.MaxY - midY) * (px - midX) - (bounds.MinX - midX) * (py - midY));
          side |= Sign((bounds.MaxY - midY) * (px - midX) - (bounds.MaxX - midX) * (py - midY));
          // When all corners fall on one side, the side of the start point decides which half of
          // the piece cannot meet the window, and that half's flag is changed.
          if (side == Constants.GetInt(8248))
          {
            var cross = (y1 - midY) * (px - midX) - (x1 - midX) * (py - midY);
            if (cross < Constants.GetDouble(8256))
            {
              keepSecond = (byte)Constants.GetInt(8264) != 0;
            }
            else if (cross > Constants.GetDouble(8268))
            {
              keepFirst = (byte)Constants.GetInt(8276) != 0;
            }
          }
          else if (side == Constants.GetInt(8252))
          {
            var cross = (y1 - midY) * (px - midX) - (x1 - midX) * (py - midY);
            if (cross < Constants.GetDouble(8280))
            {
              keepFirst = (byte)Constants.GetInt(8288) != 0;
            }
            else if (cross > Constants.GetDouble(8292))
            {
              keepSecond = (byte)Constants.GetInt(8300) != 0;
            }
          }
        }
        // The deviation is the squared cross-product distance of the curve midpoint from the
        // chord, divided by the chord length measure; Math.Max keeps the divisor at least a
        // constant, so a zero-length chord does not divide by zero.
        var deviation = Math.Pow((px - midX) * (y1 - y2) - (py - midY) * (x1 - x2), Constants.GetDouble(8304)) / Math.Max(lengthSquared, Constants.GetDouble(8312));
        // Within tolerance at shallow depth, the window is grown by a margin proportional to the
        // square root of the deviation, and a half is dropped when both of its endpoints lie
        // beyond the same side of that grown window.
        if (depth < Constants.GetInt(8320) && deviation < tolerance)
        {
          var expanded = new FloatBounds(bounds);
          float margin = (float)(Math.Sqrt(deviation) * Constants.GetDouble(8324));
          expanded = FloatBounds.Expand(expanded, new FloatBounds(margin, margin, margin, margin));

          // Example: when start.Point.Y and middle.Point.Y are both below expanded.MinY, the first
          // half lies entirely above the window and is dropped.
          if (keepFirst && ((start.Point.Y < expanded.MinY && middle.Point.Y < expanded.MinY) || (start.Point.X < expanded.MinX && middle.Point.X < expanded.MinX) || (start.Point.X > expanded.MaxX && middle.Point.X > expanded.MaxX) || (start.Point.Y > expanded.MaxY && middle.Point.Y > expanded.MaxY)))
          {
            keepFirst = (byte)Constants.GetInt(8332) != 0;
          }
          if (keepSecond && ((end.Point.Y < expanded.MinY && middle.Point.Y < expanded.MinY) || (end.Point.X < expanded.MinX && middle.Point.X < expanded.MinX) || (end.Point.X > expanded.MaxX && middle.Point.X > expanded.MaxX) || (end.Point.Y > expanded.MaxY && middle.Point.Y > expanded.MaxY)))
          {
            keepSecond = (byte)Constants.GetInt(8336) != 0;
          }
        }
        // Stopping test: a small deviation with a tolerance inside a table band draws the kept
        // halves as straight segments, unless the piece crosses the date line.
        if (deviation < Constants.GetDouble(8340) && tolerance < Constants.GetDouble(8348) && tolerance >= Constants.GetDouble(8356))
        {
          if (!crosses)
          {
            if (keepFirst)
            {
              clipper.ClipLine(ref lines, start.Point, middle.Point);
            }
            if (keepSecond)
            {
              clipper.ClipLine(ref lines, middle.Point, end.Point);
            }
          }
          return;
        }
        // When both halves are kept, the one whose curve midpoint lies nearer its end is split
        // with the depth divided, and the other with the depth reduced by a step; the measured
        // deviation becomes the tolerance for both.
        if (keepFirst && keepSecond)
        {
          if (Math.Pow(px - x1, Constants.GetDouble(8364)) + Math.Pow(py - y1, Constants.GetDouble(8372)) < Math.Pow(px - x2, Constants.GetDouble(8380)) + Math.Pow(py - y2, Constants.GetDouble(8388)))
          {
            // Curve midpoint nearer the start: the first half gets the divided depth.
            Subdivide(ref lines, clipper, start, middle, deviation, depth / Constants.GetInt(8396));
            Subdivide(ref lines, clipper, middle, end, deviation, depth - Constants.GetInt(8400));
          }
          else
          {
            Subdivide(ref lines, clipper, start, middle, deviation, depth - Constants.GetInt(8404));
            Subdivide(ref lines, clipper, middle, end, deviation, depth / Constants.GetInt(8408));
          }
        }
        else if (keepFirst)
        {
          Subdivide(ref lines, clipper, start, middle, deviation, depth - Constants.GetInt(8412));
        }
        else if (keepSecond)
        {
          Subdivide(ref lines, clipper, middle, end, deviation, depth - Constants.GetInt(8416));
        }
      }
    }
    /// <summary>
    /// Unsigned distance between two ints: for a = -5 and b = 10 it returns 15. In an unchecked
    /// context the wrapped int difference cast to uint still equals the true distance, because that
    /// distance is below 2^32.
    /// </summary>
    private static uint Difference(int a, int b)
    {
      if (a < b)
      {
        return (uint)(b - a);
      }
      else
      {
        return (uint)(a - b);
      }
    }
    /// <summary>
    /// Adds one edge of a polyline to the current run. An edge that crosses the date line ends the
    /// run at the crossing point if previous is inside, and starts a new run at the matching
    /// crossing point if current is inside; when both ends are outside nothing is added. Other
    /// edges are clipped with ClipToWindow.
    /// </summary>
    private void AddPolylinePoint(ref PolylineSet lines, List<HexCoordinate> points, PathSample previous, PathSample current, SearchWindow window)
    {
      if (Math.Abs(current.GetUnwrappedLongitude() - previous.GetUnwrappedLongitude()) > CoordinateConverter.HalfCircle)
      {
        if (current.GetOutcode() == 0 || previous.GetOutcode() == 0)
        {
          if (previous.GetOutcode() == 0)
          {
            var crossing = CrossingPoint(in previous, in current, window);
            points.Add(crossing);
            FlushPolyline(ref lines, points);
            points.Clear();
          }
          if (current.GetOutcode() == 0)
          {
            var crossing = CrossingPoint(in current, in previous, window);
            points.Add(crossing);
            points.Add(current.GetPoint());
          }
        }
      }
      else if ((current.GetOutcode() & previous.GetOutcode()) == 0)
      {
        // Previous is outside: the entry point is added when current is inside, or when the
        // clipped point itself lands inside, which covers an edge with both ends outside that
        // passes through the window.
        if (previous.GetOutcode() != 0)
        {
          var entry = ClipToWindow(in current, in previous, previous.GetOutcode(), in window);
          if (current.GetOutcode() == 0 || ComputeOutcode(entry.RawLatitude, UnwrapLongitude(entry.RawLongitude, _center.RawLongitude), window) == 0)
          {
            points.Add(entry);
          }
        }
        // Current is outside: the exit point ends the run, which is flushed and then cleared so
        // the next entry starts a fresh run.
        if (current.GetOutcode() != 0)
        {
          var exit = ClipToWindow(in previous, in current, current.GetOutcode(), in window);
          if (previous.GetOutcode() == 0 || ComputeOutcode(exit.RawLatitude, UnwrapLongitude(exit.RawLongitude, _center.RawLongitude), window) == 0)
          {
            points.Add(exit);
          }
          FlushPolyline(ref lines, points);
          points.Clear();
        }
        else
        {
          points.Add(current.GetPoint());
        }
      }
    }

    /// <summary>
    /// Runs shorter than a table threshold are discarded. Otherwise the points are projected and
    /// each consecutive pair becomes a segment. The list is not cleared here; the callers clear it.
    /// </summary>
    private void FlushPolyline(ref PolylineSet lines, List<HexCoordinate> points)
    {
      if (points.Count < Constants.GetInt(8420))
      {
        return;
      }
      // Capacity is reserved from the point count before the segments are added.
      lines.EnsureCapacity(points.Count);
      FloatPoint previous;
      var point = points[Constants.GetInt(8424)];
      Transform(out previous, in point);
      for (int i = Constants.GetInt(8428); i < points.Count; i += Constants.GetInt(8432))
      {
        point = points[i];
        FloatPoint current;
        Transform(out current, in point);
        lines.AddSegment(previous, current);
        previous = current;
      }
    }

    /// <summary>
    /// Feeds one ring edge to the region clipper, using the same date-line and outcode handling as
    /// AddOpenEdge, and also updates the clipper's depth counters when the edge crosses the
    /// window's centre longitude.
    /// </summary>
    private void AddRingEdge(ref RegionClipper clipper, in PathSample previous, in PathSample current, in SearchWindow window)
    {
      if (Math.Abs(current.GetUnwrappedLongitude() - previous.GetUnwrappedLongitude()) > CoordinateConverter.HalfCircle)
      {
        if (current.GetOutcode() == 0 || previous.GetOutcode() == 0)
        {
          if (previous.GetOutcode() == 0)
          {
            // Inside previous: the segment runs to the exit crossing, and a new group is started
            // so the part after the crossing is kept separate.
            var crossing = CrossingPoint(in previous, in current, window);
            FloatPoint exitPoint;
            Transform(out exitPoint, in crossing);
            clipper.ClipSegment(exitPoint);
            clipper.StartNewGroup();
          }
          if (current.GetOutcode() == 0)
          {
            // Inside current: the clipper is moved to the entry crossing, and segments are then
            // added from it up to the current point.
            var crossing = CrossingPoint(in current, in previous, window);
            FloatPoint entryPoint;
            Transform(out entryPoint, in crossing);
            clipper.ProcessPoint(entryPoint);
            clipper.ClipSegment(entryPoint);

            var point = current.GetPoint();
            FloatPoint nextPoint;
            Transform(out nextPoint, in point);
            clipper.ClipSegment(nextPoint);
          }
        }
      }
      else
      {
        // Previous outside: the clipper is moved to it without drawing. Current outside: the
        // segment to it closes the group.
        if ((current.GetOutcode() & previous.GetOutcode()) == 0)
        {
          if (previous.GetOutcode() != 0)
          {
            clipper.ProcessPoint(Transform(in previous));
          }
          if (current.GetOutcode() != 0)
          {
            clipper.ClipSegment(Transform(in current));
            clipper.StartNewGroup();
          }
          else
          {
            clipper.ClipSegment(Transform(in current));
          }
        }
        // This block runs even when the outcode test above skipped the edge, so every edge that
        // crosses the window's centre longitude updates a counter. Edges above the centre latitude
        // change the horizontal counter and edges below change the vertical one, with the
        // direction of travel choosing increment or decrement.
        if (current.GetUnwrappedLongitude() > window.centerLongitude != previous.GetUnwrappedLongitude() > window.centerLongitude)
        {
          bool currentAbove = current.GetPoint().RawLatitude > window.centerLatitude;
          bool previousAbove = previous.GetPoint().RawLatitude > window.centerLatitude;
          if (currentAbove == previousAbove)
          {
            if (currentAbove)
            {
              if (current.GetUnwrappedLongitude() > window.centerLongitude)
              {
                clipper.IncrementHorizontalDepth();
              }
              else
              {
                clipper.DecrementHorizontalDepth();
              }
            }
            else if (current.GetUnwrappedLongitude() < window.centerLongitude)
            {
              clipper.IncrementVerticalDepth();
            }
            else
            {
              clipper.DecrementVerticalDepth();
            }
          }
          else if (previousAbove || currentAbove)
          {
            if (IsLeftOf(in previous, in current, window.centerLatitude, window.centerLongitude))
            {
              if (current.GetUnwrappedLongitude() > window.centerLongitude)
              {
                clipper.IncrementHorizontalDepth();
              }
              else
              {
                clipper.DecrementHorizontalDepth();
              }
            }
            else if (current.GetUnwrappedLongitude() < window.centerLongitude)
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

    /// <summary>
    /// Same clipping as AddRingEdge for edges of an open sequence, but without any depth-counter
    /// updates.
    /// </summary>
    private void AddOpenEdge(ref RegionClipper clipper, PathSample previous, PathSample current, SearchWindow window)
    {
      if (Math.Abs(current.GetUnwrappedLongitude() - previous.GetUnwrappedLongitude()) > CoordinateConverter.HalfCircle)
      {
        if (current.GetOutcode() == 0 || previous.GetOutcode() == 0)
        {
          if (previous.GetOutcode() == 0)
          {
            var crossing = CrossingPoint(in previous, in current, window);
            FloatPoint exitPoint;
            Transform(out exitPoint, in crossing);
            clipper.ClipSegment(exitPoint);
            clipper.StartNewGroup();
          }
          if (current.GetOutcode() == 0)
          {
            var crossing = CrossingPoint(in current, in previous, window);
            FloatPoint entryPoint;
            Transform(out entryPoint, in crossing);
            clipper.ProcessPoint(entryPoint);
            clipper.ClipSegment(entryPoint);
            var point = current.GetPoint();
            FloatPoint nextPoint;
            Transform(out nextPoint, in point);
            clipper.ClipSegment(nextPoint);
          }
        }
      }
      else if ((current.GetOutcode() & previous.GetOutcode()) == 0)
      {
        if (previous.GetOutcode() != 0)
        {
          clipper.ProcessPoint(Transform(in previous));
        }
        if (current.GetOutcode() != 0)
        {
          clipper.ClipSegment(Transform(in current));
          clipper.StartNewGroup();
        }
        else
        {
          clipper.ClipSegment(Transform(in current));
        }
      }
    }

    /// <summary>
    /// Cross product of the edge with the vector from its start to the window centre, using raw
    /// latitude and unwrapped longitude; the sign test is flipped with the direction of span.
    /// Example: start (0, 0), end (10, 10) and centre (0, 5) as (latitude, longitude) give span 10,
    /// product 10 × 5 = 50 and cross 50 + 0 × 10 = 50.
    /// </summary>
    private static bool IsLeftOf(in PathSample start, in PathSample end, int centerLatitude, long centerLongitude)
    {
      var span = end.GetUnwrappedLongitude() - start.GetUnwrappedLongitude();
      int endLatitude = end.GetPoint().RawLatitude;
      long product = (endLatitude - start.GetPoint().RawLatitude) * (centerLongitude - start.GetUnwrappedLongitude());
      long cross = product + (start.GetPoint().RawLatitude - centerLatitude) * span;
      if (span <= Constants.GetInt(8452))
      {
        return (cross > Constants.GetInt(8456) ? 1 : 0) == Constants.GetInt(8460);
      }
      return (cross < Constants.GetInt(8464) ? 1 : 0) == Constants.GetInt(8468);
    }

    /// <summary>
    /// Three-way classification: a value below one threshold, above another, or between them maps
    /// to one of three table values.
    /// </summary>
    private int Sign(double value)
    {
      if (value < Constants.GetDouble(8472))
      {
        return Constants.GetInt(8480);
      }
      if (value > Constants.GetDouble(8484))
      {
        return Constants.GetInt(8492);
      }
      return Constants.GetInt(8496);
    }

    /// <summary>
    /// Shifts a longitude by a full circle toward referenceLongitude when it lies more than half a circle
    /// away, so differences along a path stay continuous across the date line.
    /// </summary>
    private static long UnwrapLongitude(long longitude, int referenceLongitude)
    {
      // A shift is applied only when the reference is beyond a table bound on one side and the
      // longitude lies more than half a circle away on the other. For example, with a reference
      // near +HalfCircle, a longitude near -HalfCircle is moved up by a full circle (plus a table
      // offset) so it sits next to the reference.
      if (referenceLongitude > Constants.GetInt(8500))
      {
        if (longitude < (long)referenceLongitude - (long)CoordinateConverter.HalfCircle)
        {
          return longitude + CoordinateConverter.FullCircle + Constants.GetInt(8504);
        }
      }
      else if (referenceLongitude < Constants.GetInt(8508))
      {
        if (longitude > (long)referenceLongitude + (long)CoordinateConverter.HalfCircle)
        {
          return longitude - CoordinateConverter.FullCircle - Constants.GetInt(8512);
        }
      }
      return longitude;
    }

    /// <summary>
    /// Reverse of UnwrapLongitude: a value pushed past ±HalfCircle by unwrapping is brought back by
    /// a full circle (plus a table offset), and values in range are returned unchanged as int.
    /// </summary>
    private static int WrapLongitude(long longitude, int referenceLongitude)
    {
      if (referenceLongitude > Constants.GetInt(8516))
      {
        if (longitude > CoordinateConverter.HalfCircle)
        {
          return (int)(longitude - CoordinateConverter.FullCircle - Constants.GetInt(8520));
        }
      }
      else if (referenceLongitude < Constants.GetInt(8524))
      {
        if (longitude < -CoordinateConverter.HalfCircle)
        {
          return (int)(longitude + CoordinateConverter.FullCircle + Constants.GetInt(8528));
        }
      }
      return (int)longitude;
    }

    /// <summary>
    /// The sum is capped by a minimum and the difference floored by a maximum. Because upper +
    /// lower equals sum + difference after those clamps, ordering the two does not change the
    /// result; the cosine is taken of that total, scaled.
    /// </summary>
    private double ConvergenceFactor(Angle5 a, Angle5 b)
    {
      double sum = Math.Min(a.ValueIn((Phase2)Constants.GetInt(8532)) + b.ValueIn((Phase2)Constants.GetInt(8536)), Constants.GetDouble(8540));
      double difference = Math.Max(a.ValueIn((Phase2)Constants.GetInt(8548)) - b.ValueIn((Phase2)Constants.GetInt(8552)), Constants.GetDouble(8556));
      var upper = Math.Max(sum, difference);
      var lower = Math.Min(sum, difference);
      return Math.Cos(MathExtensions.ScaleDown((upper + lower) * Constants.GetDouble(8564)));
    }

    /// <summary>
    /// Accepts a single display mode and throws for any other. Above one threshold of d it returns
    /// a constant, below another it returns the convergence factor, and in between a linear
    /// expression in d that mixes the factor with constants.
    /// </summary>
    private double Interpolate(DisplayMode mode, Angle5 b, Angle5 c, int d)
    {
      if ((int)mode != Constants.GetInt(8572))
      {
        throw new ArgumentOutOfRangeException(Messages.GetString(1547));
      }
      if (d > Constants.GetDouble(8576))
      {
        return Constants.GetDouble(8584);
      }
      var factor = ConvergenceFactor(b, c);
      if (d < Constants.GetDouble(8592))
      {
        return factor;
      }
      return ((Constants.GetDouble(8600) - factor) * d - Constants.GetDouble(8608) + factor * Constants.GetDouble(8616)) / Constants.GetDouble(8624);
    }

    /// <summary>
    /// Forwards to the projection unchanged.
    /// </summary>
    private void ComputeScaleFactors(out double horizontalFactor, out double verticalFactor, DisplayMode mode, Angle5 latitude, Angle5 margin, int level)
    {
      _projection.ComputeScaleFactors(out horizontalFactor, out verticalFactor, mode, latitude, margin, level);
    }

    /// <summary>
    /// The limits are converted to degrees. The margin is the smaller of a fraction of the latitude
    /// span and the view margin, scaled by a constant, and the centre is clamped between south +
    /// margin and north − margin, each also capped by a constant. Example: limits 40 to 60 give a
    /// span of 20 degrees before scaling.
    /// </summary>
    private Angle5 ClampLatitude(Angle5 centerLatitude, Angle5 viewMargin, LatLngRect limits)
    {
      var north = (double)limits.North / (double)CoordinateConverter.UnitsPerDegree;
      var south = (double)limits.South / (double)CoordinateConverter.UnitsPerDegree;
      var margin = Math.Min((north - south) * Constants.GetDouble(8632), viewMargin.ValueIn((Phase2)Constants.GetInt(8640))) * Constants.GetDouble(8644);
      var upper = Math.Min(north - margin, Constants.GetDouble(8652));
      var lower = Math.Max(south + margin, Constants.GetDouble(8660));
      return Angle5.FromRadians(MathExtensions.Clamp(centerLatitude.ValueIn((Phase2)Constants.GetInt(8668)), lower, upper));
    }

    /// <summary>
    /// Limits at least a full circle wide leave the longitude unchanged. Otherwise the centre is
    /// shifted by a constant when far from the limits' centre, clamped between west + margin and
    /// east − margin, and wrapped back by a constant when out of range.
    /// </summary>
    private Angle5 ClampLongitude(Angle5 centerLongitude, Angle5 viewMargin, LatLngRect limits)
    {
      if (limits.Width >= CoordinateConverter.FullCircle)
      {
        return centerLongitude;
      }
      var east = (double)limits.East / (double)CoordinateConverter.UnitsPerDegree;
      var west = (double)limits.West / (double)CoordinateConverter.UnitsPerDegree;
      var span = east - west;
      // When east is below west the raw span is negative, and a different constant is added to it
      // before the margin fraction is taken.
      var wrap = !(east < west) ? Constants.GetDouble(8672) : Constants.GetDouble(8680);
      var margin = Math.Min((span + wrap) * Constants.GetDouble(8688), Math.Min(viewMargin.ValueIn((Phase2)Constants.GetInt(8696)), Constants.GetDouble(8700))) * Constants.GetDouble(8708);
      var upper = east - margin;
      var lower = west + margin;
      var longitude = centerLongitude.ValueIn((Phase2)Constants.GetInt(8716));
      if (Math.Abs(longitude - limits.Center.Longitude) > Constants.GetDouble(8720))
      {
        if (longitude > Constants.GetDouble(8728))
        {
          longitude -= Constants.GetDouble(8736);
        }
        else
        {
          longitude += Constants.GetDouble(8744);
        }
      }
      longitude = MathExtensions.Clamp(longitude, lower, upper);
      if (longitude > Constants.GetDouble(8752))
      {
        longitude -= Constants.GetDouble(8760);
      }
      else if (longitude < Constants.GetDouble(8768))
      {
        longitude += Constants.GetDouble(8776);
      }
      return Angle5.FromRadians(longitude);
    }

    /// <summary>
    /// Projected y for a latitude; every vertical offset in the matrices is measured in this space.
    /// </summary>
    private double Forward(double latitude)
    {
      return _projection.Forward(latitude);
    }

    private double Inverse(double projectedY)
    {
      return _projection.Inverse(projectedY);
    }

    /// <summary>
    /// Inverse of Transform: the pixel offset from _origin is multiplied by the inverse matrix,
    /// longitude is taken relative to the centre, and the vertical part goes back through _centerY
    /// and Inverse. Both results are clamped to table ranges and rounded with mirrored rounding for
    /// negative values, so x and −x round to values of opposite sign.
    /// </summary>
    private void Unproject(ref long roundedLatitude, ref long roundedLongitude, in FloatPoint screenPoint)
    {
      double dx = screenPoint.X - _origin.X;
      double dy = screenPoint.Y - _origin.Y;
      var longitude = _center.RawLongitude + _inv00 * dx + _inv01 * dy;
      var projectedY = _centerY + (_inv10 * dx + _inv11 * dy) / CoordinateConverter.UnitsPerDegree;
      var latitude = Inverse(projectedY) * CoordinateConverter.UnitsPerDegree;
      var clampedLongitude = MathExtensions.Clamp(longitude, Constants.GetDouble(8784), Constants.GetDouble(8792));
      var clampedLatitude = MathExtensions.Clamp(latitude, Constants.GetDouble(8800), Constants.GetDouble(8808));
      roundedLongitude = !(clampedLongitude < Constants.GetDouble(8816)) ? (long)(clampedLongitude + Constants.GetDouble(8824)) : -(long)(-clampedLongitude + Constants.GetDouble(8832));
      roundedLatitude = clampedLatitude < Constants.GetDouble(8840) ? -(long)(-clampedLatitude + Constants.GetDouble(8856)) : (long)(clampedLatitude + Constants.GetDouble(8848));
    }

    /// <summary>
    /// Geographic rectangle last set by Recalculate, ZoomToArea or FitTo.
    /// </summary>
    public LatLngRect VisibleArea
    {
      get
      {
        return _visibleRect;
      }
    }

    public LatLngRect InnerSearchArea
    {
      get
      {
        return _startWindow.Bounds;
      }
    }

    public LatLngRect OuterSearchArea
    {
      get
      {
        return _endWindow.Bounds;
      }
    }

    /// <summary>
    /// Unprojects the part of the padded area that overlaps the padded view. The four corners are
    /// converted to raw coordinates, and latitudes and longitudes are read from corners chosen by
    /// the rotation; the longitudes are then held within LongitudeLimit of the centre, the
    /// latitudes within MercatorLimit, and both wrapped into range.
    /// </summary>
    public LatLngRect UnprojectArea(IntBounds area, IntBounds padding)
    {
      // Initial value; the intersection below replaces it.
      var bounds = new IntBounds(Constants.GetInt(8864), Constants.GetInt(8868), Constants.GetInt(8872), Constants.GetInt(8876));
      var expanded = IntBounds.Expand(area, padding);

      var expandedView = IntBounds.Expand(_viewBounds, padding);
      bounds = IntBounds.Intersect(expanded, expandedView);

      // Corners run min-min, max-min, max-max, min-max, so consecutive indices are adjacent
      // corners.
      var corners = new FloatPoint[Constants.GetInt(8880)];
      corners[Constants.GetInt(8884)] = new FloatPoint((float)bounds.MinX, (float)bounds.MinY);
      corners[Constants.GetInt(8888)] = new FloatPoint((float)bounds.MaxX, (float)bounds.MinY);
      corners[Constants.GetInt(8892)] = new FloatPoint((float)bounds.MaxX, (float)bounds.MaxY);
      corners[Constants.GetInt(8896)] = new FloatPoint((float)bounds.MinX, (float)bounds.MaxY);

      var latitudes = new long[Constants.GetInt(8900)];
      var longitudes = new long[Constants.GetInt(8904)];
      for (int i = Constants.GetInt(8908); i < Constants.GetInt(8916); i += Constants.GetInt(8912))
      {
        Unproject(ref latitudes[i], ref longitudes[i], in corners[i]);
      }
      // The starting corner index comes from the rotation divided by a table step, subtracted from
      // a table value, with one result remapped.
      int corner = Constants.GetInt(8920) - (int)(_rotation.InUnit((Phase2)Constants.GetInt(8924)) / Constants.GetDouble(8928));
      if (corner == Constants.GetInt(8936))
      {
        corner = Constants.GetInt(8940);
      }
      var firstLatitude = latitudes[corner];
      // Each read advances to the next corner with wraparound, so the four reads walk round the
      // rectangle from the rotation-chosen corner.
      corner = corner == Constants.GetInt(8944) ? Constants.GetInt(8952) : corner + Constants.GetInt(8948);
      var firstLongitude = longitudes[corner];
      corner = corner == Constants.GetInt(8956) ? Constants.GetInt(8964) : corner + Constants.GetInt(8960);
      var secondLatitude = latitudes[corner];
      corner = corner == Constants.GetInt(8968) ? Constants.GetInt(8976) : corner + Constants.GetInt(8972);
      var secondLongitude = longitudes[corner];
      // Longitude limits relative to the centre keep the two longitudes from running more than
      // LongitudeLimit either side of it before wrapping.
      long upperLimit = _center.RawLongitude + CoordinateConverter.LongitudeLimit - Constants.GetInt(8980);
      long lowerLimit = _center.RawLongitude - CoordinateConverter.LongitudeLimit + Constants.GetInt(8984);
      if (firstLongitude > upperLimit)
      {
        firstLongitude = upperLimit;
      }
      if (secondLongitude < lowerLimit)
      {
        secondLongitude = lowerLimit;
      }
      firstLatitude = MathExtensions.Clamp(firstLatitude, -CoordinateConverter.MercatorLimit, CoordinateConverter.MercatorLimit);
      secondLatitude = MathExtensions.Clamp(secondLatitude, -CoordinateConverter.MercatorLimit, CoordinateConverter.MercatorLimit);
      while (firstLongitude > CoordinateConverter.LongitudeLimit)
      {
        firstLongitude -= CoordinateConverter.FullCircle;
      }
      while (firstLongitude < -CoordinateConverter.LongitudeLimit)
      {
        firstLongitude += CoordinateConverter.FullCircle;
      }
      while (secondLongitude > CoordinateConverter.LongitudeLimit)
      {
        secondLongitude -= CoordinateConverter.FullCircle;
      }
      while (secondLongitude < -CoordinateConverter.LongitudeLimit)
      {
        secondLongitude += CoordinateConverter.FullCircle;
      }
      return LatLngRect.Create((int)firstLatitude, (int)secondLatitude, (int)firstLongitude, (int)secondLongitude);
    }

    /// <summary>
    /// Rebuilds every derived value from centre, rotation, scale, view size and search margin. Each setter
    /// calls it; the order matters, because the centre is clamped before the matrices and windows
    /// are built from it.
    /// </summary>
    private void Recalculate()
    {
      // The view rectangle is placed around _origin with integer division; Max is Min plus size,
      // so the width and height match _viewSize exactly.
      _viewBounds.MinX = _origin.X - (_viewSize.X + Constants.GetInt(8988)) / Constants.GetInt(8992);
      _viewBounds.MinY = _origin.Y - (_viewSize.Y + Constants.GetInt(8996)) / Constants.GetInt(9000);
      _viewBounds.MaxX = _viewBounds.MinX + _viewSize.X;
      _viewBounds.MaxY = _viewBounds.MinY + _viewSize.Y;
      double cosine = _rotation.Cosine();
      double sine = _rotation.Sine();
      // Half extent is taken from the smaller view dimension, so the margins fit both axes.
      double halfExtent = Math.Min(_viewSize.X, _viewSize.Y) * Constants.GetDouble(9004);
      // Example: a base resolution of 2 metres at zoom level 5 gives 10 metres.
      var resolution = _baseResolution * (double)_zoomLevel;
      double pixelSize = resolution.GetValueIn((Length3.LengthUnit)Constants.GetInt(9012)) / Constants.GetDouble(9016);
      double centerLatitude = _center.Latitude;
      double horizontalFactor, verticalFactor;
      // First scale factors at the unclamped centre with zero margin; they only size the angular
      // margins used for clamping.
      ComputeScaleFactors(out horizontalFactor, out verticalFactor, _displayMode, Angle5.FromRadians(centerLatitude), Angle5.Zero, _zoomLevel);
      var latitudeMargin = Angle5.FromRadians(pixelSize / horizontalFactor * halfExtent);
      var longitudeMargin = Angle5.FromRadians(pixelSize / verticalFactor * halfExtent);
      // The centre is clamped into _limits, leaving room for the margins so the view stays within
      // the limits where the span allows.
      var latitude = ClampLatitude(Angle5.FromRadians(centerLatitude), latitudeMargin, _limits);
      var longitude = ClampLongitude(Angle5.FromRadians(_center.Longitude), longitudeMargin, _limits);
      // Scale factors recomputed at the clamped latitude and kept for the matrices.
      ComputeScaleFactors(out _scaleX, out _scaleY, _displayMode, latitude, latitudeMargin, _zoomLevel);
      // The clamped centre replaces _center; every value below depends on it.
      _center = new HexCoordinate(latitude.ValueIn((Phase2)Constants.GetInt(9024)), longitude.ValueIn((Phase2)Constants.GetInt(9028)), (Phase2)Constants.GetInt(9032));
      _centerY = Forward(latitude.ValueIn((Phase2)Constants.GetInt(9036)));
      _direction = new FloatVector((float)cosine * Constants.GetFloat(9040), -(float)sine * Constants.GetFloat(9044));

      // The inverse matrix combines rotation with the per-axis scales; the sign of the second row
      // flips screen y against projected y.
      var verticalScale = pixelSize / _scaleY;
      var horizontalScale = pixelSize / _scaleX;
      _inv00 = verticalScale * cosine * CoordinateConverter.UnitsPerDegree;
      _inv01 = -verticalScale * sine * CoordinateConverter.UnitsPerDegree;
      _inv10 = -horizontalScale * sine * CoordinateConverter.UnitsPerDegree;
      _inv11 = -horizontalScale * cosine * CoordinateConverter.UnitsPerDegree;

      // Must follow the inverse matrix, _center and _centerY above, because UnprojectArea reads
      // them through Unproject.
      _visibleRect = UnprojectArea(_viewBounds, new IntBounds(Constants.GetInt(9048), Constants.GetInt(9052), Constants.GetInt(9056), Constants.GetInt(9060)));

      // The forward matrix mirrors the inverse matrix's layout, pairing each cosine or sine with a
      // constant divided by the matching scale.
      var inverseHorizontal = Constants.GetDouble(9064) / horizontalScale;
      var inverseVertical = Constants.GetDouble(9072) / verticalScale;
      _m00 = cosine * inverseVertical / CoordinateConverter.UnitsPerDegree;
      _m01 = -sine * inverseHorizontal / CoordinateConverter.UnitsPerDegree;
      _m10 = -sine * inverseVertical / CoordinateConverter.UnitsPerDegree;
      _m11 = -cosine * inverseHorizontal / CoordinateConverter.UnitsPerDegree;
      // The largest matrix magnitude limits the fixed-point factor.
      var magnitudes = new double[Constants.GetInt(9080)];
      magnitudes[Constants.GetInt(9084)] = Math.Abs(_m00);
      magnitudes[Constants.GetInt(9088)] = Math.Abs(_m01);
      magnitudes[Constants.GetInt(9092)] = Math.Abs(_m10);
      magnitudes[Constants.GetInt(9096)] = Math.Abs(_m11);
      var largest = MathExtensions.MaxOf(magnitudes);
      _fixedShift = Constants.GetInt(9100);
      double factor = (long)Constants.GetInt(9104) << (_fixedShift & Constants.GetInt(9108));
      // Each pass lowers the shift and scales the factor until the largest entry times the factor
      // is within the bound.
      while (largest * factor > Constants.GetDouble(9124))
      {
        _fixedShift -= Constants.GetInt(9112);
        factor *= Constants.GetDouble(9116);
      }
      _fixedOffset = MathExtensions.RoundToInt(factor * Constants.GetDouble(9132) - Constants.GetDouble(9140));
      _fixedM00 = MathExtensions.RoundToInt(_m00 * factor);
      _fixedM01 = MathExtensions.RoundToInt(_m01 * factor);
      _fixedM10 = MathExtensions.RoundToInt(_m10 * factor);
      _fixedM11 = MathExtensions.RoundToInt(_m11 * factor);
      // Windows are built last because SearchWindow calls UnprojectArea and TryProjectWaypoint,
      // which read the matrices, centre and visible rectangle set above.
      _window = new SearchWindow(this, _viewBounds, _searchMargin, _center.RawLongitude);
      _endWindow = new SearchWindow(this, _viewBounds, Constants.GetInt(9148), _center.RawLongitude);
      // A struct copy of _window, so both fields hold the same window.
      _startWindow = _window;
      _isValid = Validate();
    }
    /// <summary>
    /// Fits the view to the rectangle with no rotation and derives the zoom level from its
    /// projected height. An empty rectangle returns early with nothing changed.
    /// </summary>
    public bool FitTo(LatLngRect area)
    {
      // Returns a table flag without changing any state.
      if (area.IsEmpty)
      {
        return Constants.GetInt(9152) != 0;
      }
      var north = Forward(area.North);
      var south = Forward(area.South);
      // Projected-space midpoint, as in ZoomToArea.
      var centerY = (north + south) * Constants.GetDouble(9156);
      var centerLatitude = Inverse(centerY);
      var center = area.Center;
      // This centre is not passed through ClampLatitude or ClampLongitude, because FitTo does not
      // call Recalculate.
      _center = new HexCoordinate(GeoCoordinate.Create2(centerLatitude, center.Longitude, (Phase2)Constants.GetInt(9164)));
      _centerY = Forward(_center.Latitude);
      _visibleRect = area;
      _rotation = Angle2.Zero;
      // Same placement of the view rectangle as in Recalculate, using its own table constants.
      _viewBounds.MinX = _origin.X - (_viewSize.X + Constants.GetInt(9168)) / Constants.GetInt(9172);
      _viewBounds.MinY = _origin.Y - (_viewSize.Y + Constants.GetInt(9176)) / Constants.GetInt(9180);
      _viewBounds.MaxX = _viewBounds.MinX + _viewSize.X;
      _viewBounds.MaxY = _viewBounds.MinY + _viewSize.Y;
      var top = Forward(_visibleRect.North);
      var bottom = Forward(_visibleRect.South);
      // Projected units per pixel vertically; Forward is applied to the rectangle's edges before
      // dividing by the height.
      var verticalScale = (top - bottom) / _viewSize.Y;
      double rawWidth = _visibleRect.Width;
      // Degrees of longitude per pixel horizontally.
      var horizontalScale = rawWidth / CoordinateConverter.UnitsPerDegree / _viewSize.X;
      var extent = new Length3(Constants.GetDouble(9184) * verticalScale, (Length3.LengthUnit)Constants.GetInt(9192));
      var latitude = _center.ToGeoPoint().Latitude;
      double horizontalFactor, verticalFactor;
      ComputeScaleFactors(out horizontalFactor, out verticalFactor, _displayMode, latitude, Angle5.Zero, Constants.GetInt(9196));
      // The zoom level is rounded to the nearest integer, so the fit is only as close as a whole
      // zoom step allows.
      _zoomLevel = Convert.ToInt32(extent / _baseResolution * horizontalFactor);
      // With rotation zero both matrices are diagonal; the off-diagonal entries and scale factors
      // come from table constants.
      _scaleX = Constants.GetDouble(9200);
      _scaleY = Constants.GetDouble(9208);
      _direction = new FloatVector(Constants.GetFloat(9216), Constants.GetFloat(9220));
      _inv00 = horizontalScale * CoordinateConverter.UnitsPerDegree;
      _inv01 = Constants.GetDouble(9224);
      _inv10 = Constants.GetDouble(9232);
      _inv11 = -verticalScale * CoordinateConverter.UnitsPerDegree;

      var inverseVertical = Constants.GetDouble(9240) / verticalScale;
      var inverseHorizontal = Constants.GetDouble(9248) / horizontalScale;
      // Forward diagonal entries mirror the inverse diagonal ones built from the same scales.
      _m00 = inverseHorizontal / CoordinateConverter.UnitsPerDegree;
      _m01 = Constants.GetDouble(9256);
      _m10 = Constants.GetDouble(9264);
      _m11 = -inverseVertical / CoordinateConverter.UnitsPerDegree;

      var magnitudes = new double[Constants.GetInt(9272)];
      magnitudes[Constants.GetInt(9276)] = Math.Abs(_m00);
      magnitudes[Constants.GetInt(9280)] = Math.Abs(_m01);
      magnitudes[Constants.GetInt(9284)] = Math.Abs(_m10);
      magnitudes[Constants.GetInt(9288)] = Math.Abs(_m11);
      var largest = MathExtensions.MaxOf(magnitudes);
      _fixedShift = Constants.GetInt(9292);
      double factor = (long)Constants.GetInt(9296) << (_fixedShift & Constants.GetInt(9300));
      while (largest * factor > Constants.GetDouble(9316))
      {
        _fixedShift -= Constants.GetInt(9304);
        factor *= Constants.GetDouble(9308);
      }
      // Convert.ToInt32 rounds to the nearest even integer and throws OverflowException for
      // out-of-range values, unlike the rounding used in Recalculate.
      _fixedOffset = Convert.ToInt32(factor * Constants.GetDouble(9324) - Constants.GetDouble(9332));
      _fixedM00 = Convert.ToInt32(_m00 * factor);
      _fixedM01 = Constants.GetInt(9340);
      _fixedM10 = Constants.GetInt(9344);
      _fixedM11 = Convert.ToInt32(_m11 * factor);
      // Windows are rebuilt last for the same reason as in Recalculate.
      _window = new SearchWindow(this, _viewBounds, _searchMargin, _center.RawLongitude);
      _endWindow = new SearchWindow(this, _viewBounds, Constants.GetInt(9348), _center.RawLongitude);
      _startWindow = _window;
      _isValid = Validate();
      return Constants.GetInt(9352) != 0;
    }
    /// <summary>
    /// Returns a table flag; no field is inspected.
    /// </summary>
    private bool Validate()
    {
      return Constants.GetInt(9356) != 0;
    }

    public IntBounds ViewBounds
    {
      get
      {
        return _viewBounds;
      }
    }

    public int ZoomLevel
    {
      get
      {
        return _zoomLevel;
      }
    }

    /// <summary>
    /// No effect when the level is unchanged. When an anchor pixel is given, the point under it is
    /// read before the level changes, and Reanchor then moves the centre so that point returns to
    /// that pixel; otherwise the view zooms about its centre.
    /// </summary>
    public void SetZoomLevel(int zoomLevel, GridPoint anchorPixel)
    {
      if (_zoomLevel != zoomLevel)
      {
        if (anchorPixel.X != Constants.GetInt(9360) && anchorPixel.Y != Constants.GetInt(9364))
        {
          HexCoordinate anchor;
          FloatPoint point = new FloatPoint(anchorPixel);
          // Must run before _zoomLevel changes, so the anchor is read through the old matrices.
          TryUnproject(out anchor, in point);
          _zoomLevel = zoomLevel;
          Reanchor(anchor, anchorPixel);
          return;
        }
        _zoomLevel = zoomLevel;
        Recalculate();
      }
    }

    public bool Pan(IntVector offset, bool force)
    {
      // A zero offset in both axes means no move is made.
      if (offset.X == 0 && offset.Y == 0)
      {
        return Constants.GetInt(9372) != 0;
      }
      HexCoordinate center;
      // The new centre is whatever geographic point lies under the pixel offset from _origin;
      // Recalculate then clamps it to the limits.
      FloatPoint point = new FloatPoint((float)(_origin.X + offset.X), (float)(_origin.Y + offset.Y));
      TryUnproject(out center, in point);
      _center = center;
      Recalculate();
      return Constants.GetInt(9368) != 0;
    }

    /// <summary>
    /// Iteratively moves the centre until the geographic point target is projected back onto anchorPixel.
    /// The loop stops when the point is exact, when it begins to diverge, or when the step limit is
    /// reached; a final latitude-aware shift settles what remains.
    /// </summary>
    private void Reanchor(HexCoordinate target, GridPoint anchorPixel)
    {
      // Rebuilds first so the new zoom or rotation is in the matrices before target is projected.
      Recalculate();
      var previousDistance = Constants.GetDouble(9376);
      int step = Constants.GetInt(9384);
      while (step < Constants.GetInt(9492))
      {
        FloatPoint projected;
        TryProjectWaypoint(out projected, in target);
        // Pixel offset between the anchor and where the target currently lands.
        IntVector offset = new IntVector(anchorPixel, new GridPoint(projected));
        if (offset.X == 0 && offset.Y == 0)
        {
          break;
        }
        double distance = Math.Pow(offset.X, Constants.GetDouble(9388)) + Math.Pow(offset.Y, Constants.GetDouble(9396));
        // Stops when the squared distance grows beyond a multiple of the previous one, which ends
        // a diverging loop.
        if (distance > Constants.GetDouble(9404) * previousDistance)
        {
          break;
        }
        previousDistance = distance;
        // Far off: the centre jumps to the target and the next pass measures again.
        if (distance > Constants.GetDouble(9412))
        {
          _center = target;
          Recalculate();
        }
        else
        {
          FloatPoint anchorPoint = new FloatPoint(anchorPixel);
          HexCoordinate anchor;
          TryUnproject(out anchor, in anchorPoint);
          // Drift compares a table value divided by the cosine at the anchor's latitude with the
          // same at the target's; larger drift selects a different divisor for the correction
          // step.
          double anchorNumerator = Constants.GetDouble(9420);
          var latitude = anchor.ToGeoPoint().Latitude;
          double anchorSpan = Math.Abs(anchorNumerator / Math.Cos(latitude.Radians));
          double targetNumerator = Constants.GetDouble(9428);
          latitude = target.ToGeoPoint().Latitude;
          double drift = Math.Abs(anchorSpan - Math.Abs(targetNumerator / Math.Cos(latitude.Radians)));
          int divisor = Constants.GetInt(9436);
          if (drift > Constants.GetDouble(9440))
          {
            divisor = Constants.GetInt(9448);
          }
          else if (drift > Constants.GetDouble(9452))
          {
            divisor = Constants.GetInt(9460);
          }
          else if (drift > Constants.GetDouble(9464))
          {
            divisor = Constants.GetInt(9472);
          }
          // Each axis adds divisor minus a table value before integer division, which sets how the
          // step is rounded.
          IntVector scaled = new IntVector
          {
            X = (offset.X + divisor - Constants.GetInt(9476)) / divisor,
            Y = (offset.Y + divisor - Constants.GetInt(9480)) / divisor
          };
          IntVector correction = new IntVector(-scaled.X, -scaled.Y);
          // A step that rounds to zero in both axes cannot move the view, so the loop stops.
          if (correction.Y == 0 && correction.X == 0)
          {
            break;
          }
          Pan(correction, Constants.GetInt(9484) != 0);
        }
        step += Constants.GetInt(9488);
      }
      FloatPoint endPoint = new FloatPoint(anchorPixel);
      HexCoordinate reached;
      TryUnproject(out reached, in endPoint);
      // Final correction: the raw difference between the point under the anchor and the target is
      // removed from the centre. The longitude part is rescaled by cos(target latitude) /
      // cos(centre latitude); for example, a shift of 100 raw units at a target latitude of 60
      // degrees (cosine 0.5) with the centre on the equator becomes 50.
      long latitudeShift = (long)reached.RawLatitude - (long)target.RawLatitude;
      double longitudeShift = (double)reached.RawLongitude - (double)target.RawLongitude;
      var targetLatitude = target.ToGeoPoint().Latitude;
      double scaledShift = longitudeShift * Math.Cos(targetLatitude.Radians);
      var centerLatitude = _center.ToGeoPoint().Latitude;
      long correctedShift = (long)(scaledShift / Math.Cos(centerLatitude.Radians));
      long newLatitude = _center.RawLatitude - latitudeShift;
      // Latitude is clamped to a quarter circle and longitude wrapped once into ±HalfCircle before
      // the final rebuild.
      newLatitude = MathExtensions.Clamp(newLatitude, -CoordinateConverter.QuarterCircle, (long)CoordinateConverter.QuarterCircle);
      long newLongitude = _center.RawLongitude - correctedShift;
      if (newLongitude > CoordinateConverter.HalfCircle)
      {
        newLongitude -= CoordinateConverter.FullCircle;
      }
      else if (newLongitude < -CoordinateConverter.HalfCircle)
      {
        newLongitude += CoordinateConverter.FullCircle;
      }
      _center = new HexCoordinate((int)newLatitude, (int)newLongitude);
      Recalculate();
    }

    public GeoCoordinate Center
    {
      get
      {
        return _center.ToGeoPoint();
      }
    }

    public Angle2 Rotation
    {
      get
      {
        return _rotation;
      }
    }

    /// <summary>
    /// No effect when the rotation is unchanged. With an anchor, the point under it is read before
    /// _rotation changes, and Reanchor then restores it to that pixel; otherwise the view turns
    /// about its centre.
    /// </summary>
    public void SetRotation(Angle2 rotation, GridPoint anchorPixel)
    {
      if (!Angle2.NotEqualTo(_rotation, rotation))
      {
        return;
      }
      if (anchorPixel.X != Constants.GetInt(9496) && anchorPixel.Y != Constants.GetInt(9500))
      {
        HexCoordinate anchor;
        FloatPoint point = new FloatPoint((float)anchorPixel.X, (float)anchorPixel.Y);
        TryUnproject(out anchor, in point);
        _rotation = rotation;
        Reanchor(anchor, anchorPixel);
      }
      else
      {
        _rotation = rotation;
        Recalculate();
      }
    }
    /// <summary>
    /// Invalid positions are ignored. Without an anchor the centre moves only when the target is
    /// within reach of the current centre at a multiple of the resolution, and farther targets are
    /// dropped. With an anchor the same kind of test is made against the point under the anchor,
    /// and Reanchor then places the target at that pixel.
    /// </summary>
    public void SetCenter(GeoCoordinate center, GridPoint anchorPixel)
    {
      if (!center.IsValid)
      {
        return;
      }
      var target = new HexCoordinate(center);
      // Ground resolution at the current zoom; both reach limits scale with it.
      var resolution = _baseResolution * (double)_zoomLevel;
      if (anchorPixel.X == Constants.GetInt(9504) || anchorPixel.Y == Constants.GetInt(9508))
      {
        if (_center.IsWithinReach(target, resolution * Constants.GetDouble(9512)))
        {
          _center = target;
          Recalculate();
        }
        return;
      }
      HexCoordinate anchor;
      FloatPoint point = new FloatPoint((float)anchorPixel.X, (float)anchorPixel.Y);
      TryUnproject(out anchor, in point);
      if (anchor.IsWithinReach(target, resolution * Constants.GetDouble(9520)))
      {
        Reanchor(target, anchorPixel);
      }
    }
    /// <summary>
    /// The interface members forward to the public projection methods without any extra tests.
    /// </summary>
    bool IRecordReader<HexCoordinate>.TryProject(out FloatPoint screenPoint, in HexCoordinate coordinate)
    {
      return TryProjectWaypoint(out screenPoint, in coordinate);
    }
    bool IRecordReader<HexCoordinate>.TryUnproject(out HexCoordinate coordinate, in FloatPoint screenPoint)
    {
      return TryUnproject(out coordinate, in screenPoint);
    }

    FloatPoint IRecordReader<HexCoordinate>.Project(in HexCoordinate coordinate)
    {
      return ProjectToPoint(in coordinate);
    }

    /// <summary>
    /// Both projection overloads route to TryProjectWaypoint, the GeoCoordinate one after
    /// converting.
    /// </summary>
    bool ILegacyReader.TryProject(out FloatPoint screenPoint, in GeoCoordinate position)
    {
      return TryProjectGeo(out screenPoint, in position);
    }

    bool ILegacyReader.TryProject(out FloatPoint screenPoint, in HexCoordinate coordinate)
    {
      return TryProjectWaypoint(out screenPoint, in coordinate);
    }

    bool ILegacyReader.TryUnproject(out HexCoordinate coordinate, in FloatPoint screenPoint)
    {
      return TryUnproject(out coordinate, in screenPoint);
    }

    FloatPoint ILegacyReader.Project(in HexCoordinate coordinate)
    {
      return ProjectToPoint(in coordinate);
    }

    /// <summary>
    /// Outcode of a point against a window: one bit for each side the point lies beyond (north,
    /// south, east, west), with the longitude taken on the window's unwrapped axis. Zero means
    /// inside.
    /// </summary>
    private static int ComputeOutcode(int latitude, long longitude, SearchWindow window)
    {
      // Example: a point north of the window and west of it gives 1 | 8 = 9; a point inside gives
      // 0.
      int outcode = 0;
      if (latitude > window.Bounds.North)
      {
        outcode |= 1;
      }
      if (latitude < window.Bounds.South)
      {
        outcode |= 2;
      }
      if (longitude > window.east)
      {
        outcode |= 4;
      }
      if (longitude < window.west)
      {
        outcode |= 8;
      }
      return outcode;
    }

    /// <summary>
    /// Moves the outside end of the edge from inside onto the window: the latitude limit first, then,
    /// with the outcode taken again, the east or west limit.
    /// </summary>
    private HexCoordinate ClipToWindow(in PathSample inside, in PathSample outside, int outcode, in SearchWindow window)
    {
      // The outside sample is copied so the caller's sample is unchanged.
      var clipped = new PathSample(outside);
      if ((outcode & 3) != 0)
      {
        // A zero latitude difference means the edge runs along a latitude and cannot meet the
        // north or south limit, and it would also divide by zero.
        long latitudeDelta = (long)clipped.GetPoint().RawLatitude - inside.GetPoint().RawLatitude;
        if (latitudeDelta != 0)
        {
          int edgeLatitude = (outcode & 1) != 0 ? window.Bounds.North : window.Bounds.South;
          // Linear interpolation along the edge. Example: inside (latitude 0, longitude 0),
          // outside (20, 40) and a north limit of 10 give longitude 0 + 40 × 10 / 20 = 20.
          long edgeLongitude = inside.GetUnwrappedLongitude() + (clipped.GetUnwrappedLongitude() - inside.GetUnwrappedLongitude()) * (edgeLatitude - inside.GetPoint().RawLatitude) / latitudeDelta;
          clipped = new PathSample(edgeLatitude, edgeLongitude, _center.RawLongitude, window);
          // The outcode is taken again, because cutting at the latitude limit may already have
          // brought the point within east and west.
          outcode = clipped.GetOutcode();
        }
      }
      if ((outcode & 12) != 0)
      {
        long longitudeDelta = clipped.GetUnwrappedLongitude() - inside.GetUnwrappedLongitude();
        if (longitudeDelta != 0)
        {
          // Cut at the east or west limit, interpolating latitude in the same way.
          long edgeLongitude = (outcode & 4) != 0 ? window.east : window.west;
          long edgeLatitude = inside.GetPoint().RawLatitude + ((long)clipped.GetPoint().RawLatitude - inside.GetPoint().RawLatitude) * (edgeLongitude - inside.GetUnwrappedLongitude()) / longitudeDelta;
          clipped = new PathSample((int)edgeLatitude, edgeLongitude, _center.RawLongitude, window);
        }
      }
      return clipped.GetPoint();
    }

    /// <summary>
    /// Where an edge that crosses the date line leaves the window on the side of the inside point:
    /// the outside point is brought round a full circle next to it, the edge is cut at the
    /// east or west limit and, when that cut lies beyond the north or south limit, at that limit.
    /// </summary>
    private HexCoordinate CrossingPoint(in PathSample inside, in PathSample outside, SearchWindow window)
    {
      long longitude = outside.GetUnwrappedLongitude();
      long latitude = outside.GetPoint().RawLatitude;
      long insideLongitude = inside.GetUnwrappedLongitude();
      long insideLatitude = inside.GetPoint().RawLatitude;
      long centerLongitude = _center.RawLongitude;
      // The outside longitude is moved by a full circle to the same side of the centre as the
      // inside point, so the edge becomes continuous for interpolation.
      if (insideLongitude < centerLongitude)
      {
        if (longitude > centerLongitude)
        {
          longitude -= CoordinateConverter.FullCircle;
        }
      }
      else if (longitude < centerLongitude)
      {
        longitude += CoordinateConverter.FullCircle;
      }
      long longitudeDelta = longitude - insideLongitude;
      if (longitudeDelta != 0)
      {
        // The cut is at the east limit when the inside point is east of (or at) the centre,
        // otherwise at the west limit. Example: inside (latitude 0, longitude 100), shifted
        // outside (20, 300) and east 200 give latitude 0 + 20 × 100 / 200 = 10.
        longitude = insideLongitude >= centerLongitude ? window.east : window.west;
        latitude = insideLatitude + (latitude - insideLatitude) * (longitude - insideLongitude) / longitudeDelta;
      }
      // When that cut lies beyond the north or south limit, the edge is cut at the latitude limit
      // instead.
      if (latitude > window.Bounds.North || latitude < window.Bounds.South)
      {
        long latitudeDelta = latitude - insideLatitude;
        if (latitudeDelta != 0)
        {
          long edgeLatitude = latitude > window.Bounds.North ? window.Bounds.North : window.Bounds.South;
          longitude = insideLongitude + (longitude - insideLongitude) * (edgeLatitude - insideLatitude) / latitudeDelta;
          latitude = edgeLatitude;
        }
      }
      // The longitude is wrapped back into the normal range relative to the centre.
      return new HexCoordinate((int)latitude, WrapLongitude(longitude, _center.RawLongitude));
    }

    /// <summary>
    /// Holds a point, its longitude unwrapped around a reference and its outcode against a window,
    /// all fixed at construction, so the edge helpers read them without recomputing.
    /// </summary>
    private class PathSample
    {
      public PathSample(HexCoordinate point, int referenceLongitude, SearchWindow window)
      {
        _point = point;
        _unwrappedLongitude = UnwrapLongitude(point.RawLongitude, referenceLongitude);
        _outcode = ComputeOutcode(point.RawLatitude, _unwrappedLongitude, window);
      }

      /// <summary>
      /// Built from an already unwrapped longitude: the stored point gets the wrapped value while
      /// the unwrapped one is kept as given.
      /// </summary>
      public PathSample(int latitude, long longitude, int referenceLongitude, SearchWindow window)
      {
        _point = new HexCoordinate(latitude, WrapLongitude(longitude, referenceLongitude));
        _unwrappedLongitude = longitude;
        _outcode = ComputeOutcode(latitude, _unwrappedLongitude, window);
      }

      /// <summary>
      /// Copy constructor, so a clipped sample can be built from another without changing it.
      /// </summary>
      internal PathSample(PathSample other)
      {
        _point = other._point;
        _unwrappedLongitude = other._unwrappedLongitude;
        _outcode = other._outcode;
      }

      public HexCoordinate GetPoint()
      {
        return _point;
      }
      public long GetUnwrappedLongitude()
      {
        return _unwrappedLongitude;
      }

      public int GetOutcode()
      {
        return _outcode;
      }


      private HexCoordinate _point;
      private long _unwrappedLongitude;
      private readonly int _outcode;
    }

    /// <summary>
    /// A padded view as both a pixel rectangle and a geographic rectangle, plus the unwrapped east
    /// and west limits and centre that outcodes and depth counts use.
    /// </summary>
    private struct SearchWindow
    {
      /// <summary>
      /// Pixel rectangle given to LineClipper and RegionClipper.
      /// </summary>
      internal IntBounds Window;
      internal readonly LatLngRect Bounds;
      /// <summary>
      /// East and west limits unwrapped around the reference longitude, so they compare directly
      /// with PathSample's unwrapped longitudes.
      /// </summary>
      internal long east;
      internal long west;
      /// <summary>
      /// Centre of Bounds, used by AddRingEdge to decide which depth counter an edge changes.
      /// </summary>
      internal int centerLatitude;
      internal long centerLongitude;
      internal SearchWindow(RoutePlanner4 planner, IntBounds area, int padding, int referenceLongitude)
      {
        // The geographic bounds come from the view grown by padding pixels on every side.
        Bounds = planner.UnprojectArea(area, new IntBounds(padding + Constants.GetInt(12336), padding + Constants.GetInt(12340), padding + Constants.GetInt(12344), padding + Constants.GetInt(12348)));
        // Unwrapping both limits around the same reference keeps east above west for windows that
        // cross the date line.
        east = UnwrapLongitude(Bounds.East, referenceLongitude);
        west = UnwrapLongitude(Bounds.West, referenceLongitude);
        var center = Bounds.Center;
        centerLatitude = center.RawLatitude;
        center = Bounds.Center;
        centerLongitude = UnwrapLongitude(center.RawLongitude, referenceLongitude);
        // The four geographic corners are projected back to pixels, and their pixel bounding box
        // (ceiling of the minimum, floor of the maximum) is collected.
        var corner = Bounds.NorthWest;
        FloatPoint first;
        planner.TryProjectWaypoint(out first, in corner);
        corner = Bounds.NorthEast;
        FloatPoint second;
        planner.TryProjectWaypoint(out second, in corner);
        corner = Bounds.SouthEast;
        FloatPoint third;
        planner.TryProjectWaypoint(out third, in corner);
        corner = Bounds.SouthWest;
        FloatPoint fourth;
        planner.TryProjectWaypoint(out fourth, in corner);
        var xValues = new float[Constants.GetInt(12352)];
        xValues[Constants.GetInt(12356)] = first.X;
        xValues[Constants.GetInt(12360)] = second.X;
        xValues[Constants.GetInt(12364)] = third.X;
        xValues[Constants.GetInt(12368)] = fourth.X;
        var lowestX = (long)Math.Ceiling((double)MathExtensions.MinOf(xValues));
        var xValues2 = new float[Constants.GetInt(12372)];
        xValues2[Constants.GetInt(12376)] = first.X;
        xValues2[Constants.GetInt(12380)] = second.X;
        xValues2[Constants.GetInt(12384)] = third.X;
        xValues2[Constants.GetInt(12388)] = fourth.X;
        var highestX = (long)Math.Floor((double)MathExtensions.MaxOf(xValues2));
        var yValues = new float[Constants.GetInt(12392)];
        yValues[Constants.GetInt(12396)] = first.Y;
        yValues[Constants.GetInt(12400)] = second.Y;
        yValues[Constants.GetInt(12404)] = third.Y;
        yValues[Constants.GetInt(12408)] = fourth.Y;
        var lowestY = (long)Math.Ceiling((double)MathExtensions.MinOf(yValues));
        var yValues2 = new float[Constants.GetInt(12412)];
        yValues2[Constants.GetInt(12416)] = first.Y;
        yValues2[Constants.GetInt(12420)] = second.Y;
        yValues2[Constants.GetInt(12424)] = third.Y;
        yValues2[Constants.GetInt(12428)] = fourth.Y;
        var highestY = (long)Math.Floor((double)MathExtensions.MaxOf(yValues2));
        // The window is the padded area cut to that bounding box on each side. Example: area MinX
        // 0 with padding 10 gives −10, and with a lowest corner x of −5 MinX becomes −5.
        Window.MinX = (int)Math.Max((long)(area.MinX - padding), lowestX);
        Window.MaxX = (int)Math.Min((long)(area.MaxX + padding), highestX);
        Window.MinY = (int)Math.Max((long)(area.MinY - padding), lowestY);
        Window.MaxY = (int)Math.Min((long)(area.MaxY + padding), highestY);
      }
    }
  }
}
