using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Routing.Tests
{
    public class RouteImportExportTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("routetests").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private const string HostRouteXml =
            "<Root><Route ID='7' Name='Dover-Calais' Comment='first' AutoRoute='0'>" +
            "<Waypoint ID='1' Name='Dover' Comment='' Latitude='51.1' Longitude='1.3' DistanceToNext='1852' Speed='12' Tweaked='1' ETA='2026-01-01T10:00:00Z'/>" +
            "<Waypoint ID='2' Name='Mid' Comment='' Latitude='51.0' Longitude='1.5' DistanceToNext='3704'/>" +
            "<Waypoint ID='3' Name='Calais' Comment='' Latitude='50.9' Longitude='1.8' DistanceToNext='99'/>" +
            "</Route><RouteList>" +
            "<Route ID='8' Name='Alternative' Active='true' HiddenOnChart='false' OriginalRouteId='7'/>" +
            "<Route ID='9' Name='Return' Active='false' HiddenOnChart='true'/>" +
            "</RouteList></Root>";

        private static Route5 MakeRoute()
        {
            var route = new Route5 { Name = "Test", Waypoints = new List<Waypoint4>() };
            route.Waypoints.Add(new Waypoint4 { Id = 1, Name = "A", Lat = 51.5, Lon = -1.25, Leg = new Leg3 { GreatCircle = true } });
            route.Waypoints.Add(new Waypoint4 { Id = 2, Name = "B", Lat = -12.5, Lon = 130.75, Leg = new Leg3 { GreatCircle = false } });
            route.Waypoints.Add(new Waypoint4 { Id = 3, Name = "C", Lat = 1.25, Lon = 179.5 });
            return route;
        }

        private string Path(string name) => System.IO.Path.Combine(folder, name);

        [Fact]
        public void HostRouteXmlGivesWaypointsLegsAndTotalDistance()
        {
            var route = RouteXmlReader.ParseRoute(HostRouteXml);

            Assert.Equal(7, route.Id);
            Assert.Equal(new[] { "Dover", "Mid", "Calais" }, route.Waypoints.Select(w => w.Name));
            Assert.True(route.Waypoints[0].Leg.GreatCircle);
            // The last waypoint has no leg.
            Assert.Equal(12, route.Waypoints[0].Leg.Speed.Degrees, 6);
            Assert.Null(route.Waypoints[2].Leg);
            Assert.Equal(new DateTime(2026, 1, 1, 10, 0, 0), route.Waypoints[0].Eta);
            // 1852 m and 3704 m: the last waypoint's distance is not counted.
            Assert.Equal(3.0, route.GetTotalDistance().ValueIn(Length2.LengthUnit.NauticalMiles), 6);
        }

        [Fact]
        public void HostRouteXmlGivesTheOtherRoutesOfTheVoyage()
        {
            var others = RouteXmlReader.ParseRoute(HostRouteXml).OtherRoutesInVoyage;

            Assert.Equal(new[] { 8, 9 }, others.Select(o => o.Id));
            Assert.Equal(new[] { 7, 0 }, others.Select(o => o.OriginalRouteId));
            Assert.True(others[1].HiddenOnChart);
        }

        private static string KntXml(string version) =>
            "<RouteName xmlns='urn:route:knt:2.1' Version='" + version + "'><Name Value='Solent'/><PolRoute>" +
            "<PolRoutePoint Id='1' Name='P1'><PolPos Lat='50.7' Lon='-1.3'/></PolRoutePoint>" +
            "<PolRoutePoint Id='2' Name='P2'><PolPos Lat='50.8' Lon='-1.1'/><PolLeg GCircle='true' PlannedPortXtk='0.5'/></PolRoutePoint>" +
            "</PolRoute></RouteName>";

        [Fact]
        public void LoaderImportsARouteFileAndTheSameFileInsideAZip()
        {
            File.WriteAllText(Path("solent.knt"), KntXml("3"));
            using (var zip = ZipFile.Open(Path("solent.zip"), ZipArchiveMode.Create))
                zip.CreateEntryFromFile(Path("solent.knt"), "inner/solent.knt");

            foreach (var file in new[] { "solent.knt", "solent.zip" })
            {
                Assert.True(RouteFileLoader.CanLoad(Path(file)));
                var route = RouteFileLoader.LoadRoutes(Path(file)).Single();
                Assert.Equal("Solent", route.Name);
                Assert.Equal(new[] { 50.7, 50.8 }, route.Waypoints.Select(w => w.Lat));
                // The leg on the second point belongs to the first waypoint.
                Assert.True(route.Waypoints[0].Leg.GreatCircle);
                Assert.Equal(0.5, route.Waypoints[0].Leg.PlannedPortCrossTrack.ValueIn(Length2.LengthUnit.NauticalMiles), 6);
            }
        }

        [Fact]
        public void LoaderReportsTheReaderThatFailedAndRejectsUnknownFiles()
        {
            File.WriteAllText(Path("bad.knt"), KntXml("9"));
            File.WriteAllText(Path("notes.abc"), "x");

            var failed = Assert.Throws<InvalidDataException>(() => RouteFileLoader.LoadRoutes(Path("bad.knt")));
            Assert.Contains(nameof(XmlRouteReader), failed.Message);
            Assert.False(RouteFileLoader.CanLoad(Path("notes.abc")));
            Assert.Throws<InvalidDataException>(() => RouteFileLoader.LoadRoutes(Path("notes.abc")));
            Assert.ThrowsAny<Exception>(() => RouteFileLoader.LoadRoutes(Path("missing.knt")));
        }

        public static IEnumerable<object[]> WriterReaderPairs()
        {
            yield return new object[] { new CompactBinaryExporter(), new LegacyRecordFileReader() };
            yield return new object[] { new TextReportWriter(), new GpsTrackReader() };
            yield return new object[] { new XmlRouteWriter(), new FeedReader() };
            yield return new object[] { new CoordinateListWriter(), new RouteFileReader() };
            yield return new object[] { new DetailedReportWriter(), new RecordParser() };
        }

        [Theory]
        [MemberData(nameof(WriterReaderPairs))]
        public void WrittenRouteReadsBackToTheSameWaypoints(object writer, object reader)
        {
            var route = MakeRoute();
            ((ILogWriter)writer).Write(route, Path("route.out"));

            Route5 read;
            using (var stream = File.OpenRead(Path("route.out")))
                read = ((IDocumentReader)reader).ParseRecords(stream).Single();

            Assert.Equal(route.Waypoints.Select(w => w.Name), read.Waypoints.Select(w => w.Name.Trim('\0')));
            Assert.Equal(route.Waypoints.Select(w => w.Lat), read.Waypoints.Select(w => Math.Round(w.Lat, 4)));
            Assert.Equal(route.Waypoints.Select(w => w.Lon), read.Waypoints.Select(w => Math.Round(w.Lon, 4)));
        }

        [Fact]
        public void WriterRejectsAPathWhoseExtensionDoesNotFitTheFormat()
        {
            var route = MakeRoute();

            Assert.Throws<FileFormatException>(() => RouteFileWriter.Write(route, Zalvedor.RouteFormats.FileFormat.Rtz, Path("route")));
            Assert.Throws<FileFormatException>(() => RouteFileWriter.Write(route, Zalvedor.RouteFormats.FileFormat.Rtz, Path("route.txt")));
            Assert.False(File.Exists(Path("route.txt")));
        }
    }
}
