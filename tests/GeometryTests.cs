using System.Collections.Generic;
using System.Linq;
using LORVETRO.NorreDor.RouteCalculator;
using Xunit;
using Coordinate = LORVETRO.NorreDor.Bathymetry.Coordinate;

namespace Routing.Tests
{
    public class GeometryTests
    {
        // The great-circle track the route legs and the fleet positions rest on: a quarter of the
        // equator is a quarter of the earth's circumference, and the course from the start is east.
        [Fact]
        public void GreatCircleArcGivesLengthAndCourse()
        {
            var arc = new GreatCircleArc(Coordinate3.FromAngles(0, 0, Severity2.None), Coordinate3.FromAngles(0, 90, Severity2.None));
            var quarter = arc.GetLength().Value;
            var half = new GreatCircleArc(Coordinate3.FromAngles(0, 0, Severity2.None), Coordinate3.FromAngles(0, 45, Severity2.None)).GetLength().Value;
            Assert.True(quarter > 0);
            Assert.Equal(quarter / 2, half, 3);
            Assert.Equal(90.0, arc.StartBearing.Degrees, 3);
        }
            private static Polygon Square(double south, double west, double size)
        {
            var polygon = new Polygon();
            polygon.AddPoint(new Coordinate(south, west));
            polygon.AddPoint(new Coordinate(south, west + size));
            polygon.AddPoint(new Coordinate(south + size, west + size));
            polygon.AddPoint(new Coordinate(south + size, west));
            return polygon;
        }

        private static List<GeoPoint> Ring(params (double lat, double lon)[] points)
        {
            return points.Select(p => GeoPoint.FromDegrees(p.lat, p.lon)).ToList();
        }

        // Point in polygon, as the route calculator's zones (PolygonGeometry, by winding angle)
        // and the chart cells along a route (MercatorGeometry, by winding count) test it: inside,
        // outside past the bounding box, inside the box but outside a concave ring, on a vertex.
        [Fact]
        public void PointInPolygonSeparatesInsideFromOutside()
        {
            var square = Square(10, 20, 10);
            Assert.True(PolygonGeometry.PointInPolygon(new Coordinate(15, 25), square));
            Assert.False(PolygonGeometry.PointInPolygon(new Coordinate(15, 35), square));
            Assert.True(PolygonGeometry.PointInPolygon(new Coordinate(10, 20), square));
            var notch = new Polygon();
            foreach (var (lat, lon) in new[] { (0.0, 0.0), (0.0, 10.0), (10.0, 10.0), (5.0, 5.0), (10.0, 0.0) })
            {
                notch.AddPoint(new Coordinate(lat, lon));
            }
            Assert.False(PolygonGeometry.PointInPolygon(new Coordinate(9, 5), notch));
            Assert.True(PolygonGeometry.PointInPolygon(new Coordinate(2, 5), notch));

            var ring = Ring((0, 0), (0, 10), (10, 10), (5, 5), (10, 0));
            var inside = GeoPoint.FromDegrees(2, 5);
            var inNotch = GeoPoint.FromDegrees(9, 5);
            var outside = GeoPoint.FromDegrees(5, 15);
            Assert.True(MercatorGeometry.IsInsideRing(in inside, ring));
            Assert.False(MercatorGeometry.IsInsideRing(in inNotch, ring));
            Assert.False(MercatorGeometry.IsInsideRing(in outside, ring));
        }

        // Degree text as the bathymetry coordinate takes it: degrees, minutes, seconds and side.
        [Fact]
        public void CoordinateIsParsedFromDegreeText()
        {
            new Coordinate("52\u00b030'N", "4*15'36\"W").GetDegrees(out var latitude, out var longitude);
            Assert.Equal(52.5, latitude, 10);
            Assert.Equal(-4.26, longitude, 10);
        }

        // Segment and polygon crossings: a leg through a zone crosses it, one that passes beside
        // it, or runs parallel to an edge, does not; a leg with one end inside counts as touching
        // the ring for the chart-cell test.
        [Fact]
        public void SegmentCrossingsFollowTheEdges()
        {
            var square = Square(10, 20, 10);
            Assert.True(PolygonGeometry.SegmentCrossesPolygon(new Coordinate(15, 10), new Coordinate(15, 40), square));
            Assert.False(PolygonGeometry.SegmentCrossesPolygon(new Coordinate(35, 10), new Coordinate(35, 40), square));
            Assert.False(PolygonGeometry.SegmentsIntersect(new Coordinate(0, 0), new Coordinate(0, 10), new Coordinate(1, 0), new Coordinate(1, 10)));
            Assert.True(PolygonGeometry.SegmentsIntersect(new Coordinate(0, 0), new Coordinate(10, 10), new Coordinate(0, 10), new Coordinate(10, 0)));

            Assert.True(MercatorGeometry.SegmentsIntersect(GeoPoint.FromDegrees(-5, -5), GeoPoint.FromDegrees(5, 5), GeoPoint.FromDegrees(-5, 5), GeoPoint.FromDegrees(5, -5)));
            Assert.False(MercatorGeometry.SegmentsIntersect(GeoPoint.FromDegrees(-5, -5), GeoPoint.FromDegrees(5, 5), GeoPoint.FromDegrees(6, 0), GeoPoint.FromDegrees(6, 10)));
            var ring = Ring((0, 0), (0, 10), (10, 10), (10, 0));
            var a = GeoPoint.FromDegrees(5, -5);
            var b = GeoPoint.FromDegrees(5, 15);
            var c = GeoPoint.FromDegrees(20, -5);
            var d = GeoPoint.FromDegrees(20, 15);
            var e = GeoPoint.FromDegrees(5, 5);
            Assert.True(MercatorGeometry.IntersectsPolygon(in a, in b, ring));
            Assert.False(MercatorGeometry.IntersectsPolygon(in c, in d, ring));
            Assert.True(MercatorGeometry.IntersectsPolygon(in e, in e, ring));
        }

        private sealed class Cell : IPageSource, System.IEquatable<Cell>
        {
            public Cell(int id, GeoBox bounds) { Id = id; Bounds = bounds; }
            public int Id { get; }
            public GeoBox Bounds { get; }
            public bool Equals(Cell other) => other != null && other.Id == Id;
            public override bool Equals(object obj) => Equals(obj as Cell);
            public override int GetHashCode() => Id;
        }

        // The tile index that the chart catalogue searches by area: once enough cells are added
        // for its nodes to split, a query still returns every cell whose box meets the area, each
        // once, and no other; a cell straddling a split stays findable from either side.
        [Fact]
        public void TileIndexSearchFindsExactlyTheCellsMeetingTheArea()
        {
            var index = new TileIndex<Cell>(GeoBox.Full());
            var cells = new List<Cell>();
            int id = 0;
            for (int lat = -60; lat < 60; lat += 7)
            {
                for (int lon = -170; lon < 170; lon += 11)
                {
                    cells.Add(new Cell(id++, new GeoBox(lat + 2, lat, lon + 3, lon, Severity2.None)));
                }
            }
            cells.Add(new Cell(id++, new GeoBox(1, -1, 1, -1, Severity2.None)));
            foreach (var cell in cells)
            {
                index.Insert(cell);
            }
            foreach (var area in new[] { new GeoBox(10, -10, 10, -10, Severity2.None), new GeoBox(50, 30, -100, -140, Severity2.None), new GeoBox(0.5, 0.2, 0.5, 0.2, Severity2.None) })
            {
                var found = index.Query(area).Select(c => c.Id).ToList();
                var expected = cells.Where(c => c.Bounds.Intersects(area)).Select(c => c.Id).OrderBy(i => i).ToList();
                Assert.NotEmpty(expected);
                Assert.Equal(expected, found.OrderBy(i => i).ToList());
            }
        }
        // A box shrunk past zero size (the chart-cell margins) keeps one row and one meridian at
        // its old middle, rather than turning empty or wrapping round the world.
        [Fact]
        public void BoxShrunkPastZeroSizeKeepsItsMiddle()
        {
            var box = new GeoBox(1001, 0, 1001, 0).Translate(-600, -600);
            Assert.False(box.IsEmpty);
            Assert.Equal(box.South, box.North);
            Assert.Equal(box.West, box.East);
        }

        // A zone whose east side is an arc through three vertices holds the points of the arc's
        // bulge, also on the parallel through the arc's centre, and not those beyond it.
        [Fact]
        public void ArcZoneHoldsThePointsOfItsBulge()
        {
            var zone = new SphericalPolygon(new List<Coordinate3>
            {
                Coordinate3.FromAngles(0, 0), Coordinate3.FromAngles(0, 1), Coordinate3.FromAngles(0.5, 1.2),
                Coordinate3.FromAngles(1, 1), Coordinate3.FromAngles(1, 0)
            }, new List<int> { 2 });
            Assert.Equal(SphericalPolygon.PointLocation.Inside, zone.LocatePoint(Coordinate3.FromAngles(0.2, 1.1)));
            Assert.Equal(SphericalPolygon.PointLocation.Inside, zone.LocatePoint(Coordinate3.FromAngles(0.497, 1.1)));
            Assert.Equal(SphericalPolygon.PointLocation.Outside, zone.LocatePoint(Coordinate3.FromAngles(0.3, 1.19)));
        }

        // Clipping the vertices of a track with fewer than two points (no edge yet) gives no
        // point rather than failing; two points give their start and end.
        [Fact]
        public void ClipperWithoutAnEdgeGivesNoVertices()
        {
            var window = Length2.Multiply(Length2.Meter, 1000000.0);
            var clipper = new GeometryClipper();
            Assert.Empty(clipper.ClipVertices(window));
            clipper.AddVertex(default(OptionState), GeoPoint.FromDegrees(10, 20));
            Assert.Empty(clipper.ClipVertices(window));
            clipper.AddVertex(default(OptionState), GeoPoint.FromDegrees(10, 21));
            Assert.Equal(2, clipper.ClipVertices(window).Count());
        }

            // The weather download for a route asks for the 9-degree tiles (grown by their
        // border) that the boxes around the leg's samples meet, each once, and for the north ice
        // area only when the route reaches it.
        [Fact]
        public void DownloadPlanAsksForTheTilesTheRouteMeets()
        {
            var route = new Route5 { Name = "R", Waypoints = new List<Waypoint4>() };
            route.Waypoints.Add(new Waypoint4 { Id = 1, Lat = 40.5, Lon = -31.5, Leg = new Leg3 { GreatCircle = false } });
            route.Waypoints.Add(new Waypoint4 { Id = 2, Lat = 40.5, Lon = -31.0, Leg = new Leg3 { GreatCircle = false } });
            var plan = DownloadPlan.FromRoute(route);
            Assert.Equal(new[] { ResourceStrings.GetString(2941) + "Tile_r4_c16" }, plan.Downloads);

            route.Waypoints.Add(new Waypoint4 { Id = 3, Lat = 60.5, Lon = -31.0, Leg = new Leg3 { GreatCircle = false } });
            var north = DownloadPlan.FromRoute(route).Downloads;
            Assert.Contains(ResourceStrings.GetString(3519), north);
            Assert.Contains(ResourceStrings.GetString(2941) + "Tile_r2_c16", north);
            Assert.Equal(north.Distinct().Count(), north.Count);
        }

        // Grid steps held as compact spans add up while the total fits 65.535 degrees; a larger
        // total throws, as Multiply does, instead of wrapping to a small angle.
        [Fact]
        public void CompactSpanSumPastItsRangeThrows()
        {
            var forty = new CompactMilliSpan((ushort)40000);
            Assert.Equal(50000, CompactMilliSpan.Add(new CompactMilliSpan((ushort)20000), new CompactMilliSpan((ushort)30000)).FixedPoint);
            Assert.ThrowsAny<System.ArithmeticException>(() => CompactMilliSpan.Add(forty, forty));
        }
    }
}
