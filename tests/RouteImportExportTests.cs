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
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, deleted in
        /// Dispose.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("routetests").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The distances are metres: 1852 m is 1 NM and 3704 m is 2 NM. The 99 on the last waypoint
        /// is ignored.
        /// </summary>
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
            // The positions cover both hemispheres and a longitude near 180; the last waypoint has
            // no leg.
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
            // DateTime equality ignores Kind, so this checks that 10:00Z is kept as 10:00, not
            // shifted to local time.
            Assert.Equal(new DateTime(2026, 1, 1, 10, 0, 0), route.Waypoints[0].Eta);
            // 1852 m and 3704 m: the last waypoint's distance is not counted.
            Assert.Equal(3.0, route.GetTotalDistance().ValueIn(Length2.LengthUnit.NauticalMiles), 6);
            // With no ETA at the end the legs are summed: 1852 m + 3704 m at 12 m/s take 463 s.
            route.Waypoints[1].Leg.Speed = route.Waypoints[0].Leg.Speed;
            Assert.Equal(463, route.GetDuration().TotalSeconds, 6);
            // The stored line-break marker comes back as a real line break.
            Assert.Equal("first\r\nsecond", RouteXmlReader.ParseRoute(HostRouteXml.Replace("first", @"first\n\nsecond")).Comment);
        }

        [Fact]
        public void HostRouteXmlGivesTheOtherRoutesOfTheVoyage()
        {
            var others = RouteXmlReader.ParseRoute(HostRouteXml).OtherRoutesInVoyage;

            Assert.Equal(new[] { 8, 9 }, others.Select(o => o.Id));
            // A route without OriginalRouteId gets 0.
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
            // The route sits in a subfolder of the zip, so the loader must search entries rather
            // than just the root.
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
                // PlannedPortXtk is taken as nautical miles.
                Assert.Equal(0.5, route.Waypoints[0].Leg.PlannedPortCrossTrack.ValueIn(Length2.LengthUnit.NauticalMiles), 6);
            }
        }

        [Fact]
        public void LoaderReportsTheReaderThatFailedAndRejectsUnknownFiles()
        {
            File.WriteAllText(Path("bad.knt"), KntXml("9"));
            File.WriteAllText(Path("notes.abc"), "x");

            var failed = Assert.Throws<InvalidDataException>(() => RouteFileLoader.LoadRoutes(Path("bad.knt")));
            // The error names the reader that failed.
            Assert.Contains(nameof(XmlRouteReader), failed.Message);
            Assert.False(RouteFileLoader.CanLoad(Path("notes.abc")));
            // An unknown extension makes loading throw, not return an empty list.
            Assert.Throws<InvalidDataException>(() => RouteFileLoader.LoadRoutes(Path("notes.abc")));
            Assert.ThrowsAny<Exception>(() => RouteFileLoader.LoadRoutes(Path("missing.knt")));
        }

        private static string R(int n) => ResourceStrings.GetString(n);

        // The format-to-writer choice of RouteFileWriter. Write itself stops earlier here: it
        // compares the path's extension with the hidden extension strings, which no placeholder
        // matches (Path.GetExtension keeps the dot).
        private static void Export(Route5 route, Zalvedor.RouteFormats.FileFormat format, string path)
        {
            // CreateWriter is private, so it is reached by reflection. Renaming it makes create
            // null and every export test fail.
            var create = typeof(RouteFileWriter).GetMethod("CreateWriter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            ((ILogWriter)create.Invoke(null, new object[] { format })).Write(route, path);
        }

        private static IEnumerable<double> LatLons(IEnumerable<Waypoint4> waypoints) =>
            waypoints.SelectMany(w => new[] { Math.Round(w.Lat, 4), Math.Round(w.Lon, 4) });

        // Each row: a format, the reader of the same extension, and whether that format carries
        // the waypoint names.
        public static IEnumerable<object[]> WriterReaderPairs()
        {
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.JrcRtn, new LegacyRecordFileReader(), true };
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.KongsbergRut, new GpsTrackReader(), true };
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.KongsbergRux, new FeedReader(), true };
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.Nmea0183Txt, new RouteFileReader(), true };
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.MarisRou, new RecordParser(), true };
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.Rt3, new SurveyParser(), true };
            // Rt4 keeps positions but not waypoint names.
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.Rt4, new XmlTrackReader(), false };
        }

        [Theory]
        [MemberData(nameof(WriterReaderPairs))]
        public void WrittenRouteReadsBackToTheSameWaypoints(Zalvedor.RouteFormats.FileFormat format, object reader, bool keepsNames)
        {
            var route = MakeRoute();
            Export(route, format, Path("route.out"));

            Route5 read;
            using (var stream = File.OpenRead(Path("route.out")))
                read = ((IDocumentReader)reader).ParseRecords(stream).Single();

            if (keepsNames)
                Assert.Equal(route.Waypoints.Select(w => w.Name), read.Waypoints.Select(w => w.Name.Trim('\0')));
            Assert.Equal(LatLons(route.Waypoints), LatLons(read.Waypoints));
        }

        private static double Number(XElement e, string name) =>
            double.Parse(e.Attribute(name)?.Value ?? e.Elements().First(c => c.Name.LocalName == name).Value, System.Globalization.CultureInfo.InvariantCulture);

        private static IEnumerable<double> XmlPositions(string path, string element, string lat, string lon) =>
            XDocument.Load(path).Descendants().Where(e => e.Name.LocalName == element).SelectMany(e => new[] { Number(e, lat), Number(e, lon) });

        private static IEnumerable<double> PrefixedLines(string path, string lat, string lon) =>
            File.ReadLines(path).Where(l => l.StartsWith(lat) || l.StartsWith(lon))
                .Select(l => double.Parse(l.Substring(lat.Length), System.Globalization.CultureInfo.InvariantCulture));

        private static IEnumerable<double> BinaryPositions(string path, int count)
        {
            // Header: the hidden signature, 4 ints and 204 bytes; then 304-byte records with the
            // position at byte 136.
            var header = System.Text.Encoding.ASCII.GetByteCount(R(104929)) + 16 + 204;
            using (var reader = new BinaryReader(File.OpenRead(path)))
                for (int i = 0; i < count; i++)
                {
                    reader.BaseStream.Position = header + i * 304 + 136;
                    yield return reader.ReadDouble();
                    yield return reader.ReadDouble();
                }
        }

        // Formats with no reader of their own layout: each row says where its writer puts the
        // positions.
        public static IEnumerable<object[]> WriterLayouts()
        {
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.Rtz, (Func<string, IEnumerable<double>>)(p => XmlPositions(p, "position", "lat", "lon")) };
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.Rtzp, (Func<string, IEnumerable<double>>)(p =>
            {
                // This writer swaps the extension for .rtzp and stores one XML entry, extracted
                // next to the output.
                using (var zip = ZipFile.OpenRead(System.IO.Path.ChangeExtension(p, ".rtzp")))
                {
                    zip.Entries.Single().ExtractToFile(p + ".xml");
                    return XmlPositions(p + ".xml", "position", "lat", "lon");
                }
            }) };
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.Rx4, (Func<string, IEnumerable<double>>)(p => XmlPositions(p, "waypoint", "plannedLatitude", "plannedLongitude")) };
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.SamChartpilotXml, (Func<string, IEnumerable<double>>)(p => XmlPositions(p, "routePosition", "latitude", "longitude")) };
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.ChartworldEglobeRte, (Func<string, IEnumerable<double>>)(p => XmlPositions(p, "Position", "lat", "lon")) };
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.SperryVisionmasterRoute, (Func<string, IEnumerable<double>>)(p => XmlPositions(p, R(107342), R(37018), R(37035))) };
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.SperryVp, (Func<string, IEnumerable<double>>)(p => PrefixedLines(p, R(113612), R(113621))) };
            // Three records, one per waypoint of MakeRoute.
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.RaytheonNscRoute, (Func<string, IEnumerable<double>>)(p => BinaryPositions(p, 3)) };
            yield return new object[] { Zalvedor.RouteFormats.FileFormat.SamChartpilotSam, (Func<string, IEnumerable<double>>)(p =>
            {
                var lines = File.ReadAllLines(p);
                // A line "3,28,1" marks a position; the next two lines hold latitude and
                // longitude.
                return Enumerable.Range(0, lines.Length).Where(i => lines[i] == "3,28,1")
                    .SelectMany(i => new[] { double.Parse(lines[i + 1], System.Globalization.CultureInfo.InvariantCulture), double.Parse(lines[i + 2], System.Globalization.CultureInfo.InvariantCulture) });
            }) };
        }

        [Theory]
        [MemberData(nameof(WriterLayouts))]
        public void ExportedRouteHoldsEveryWaypointPositionInOrder(Zalvedor.RouteFormats.FileFormat format, Func<string, IEnumerable<double>> positions)
        {
            var route = MakeRoute();
            Export(route, format, Path("route.out"));

            Assert.Equal(LatLons(route.Waypoints), positions(Path("route.out")).Select(v => Math.Round(v, 4)));
        }

        // Route "Trip": P1 at the start time, P2 3600 s later. The start date's format is the
        // hidden string 104839; its placeholder reads as seconds followed by literal digits.
        private static readonly string TripXml =
                "<Root><" + R(104746) + "><" + R(104761) + " " + R(11696) + "='Trip'><" + R(104806) + ">05" + R(104839).Substring(1) + "</" + R(104806) + ">" +
                "<" + R(104776) + "><" + R(4596) + ">" +
                "<" + R(104789) + " " + R(11696) + "='P1'><" + R(37018) + ">45</" + R(37018) + "><" + R(37035) + ">-30</" + R(37035) + "><" + R(104878) + ">x</" + R(104878) + "><" + R(104893) + ">0</" + R(104893) + "></" + R(104789) + ">" +
                "<" + R(104789) + " " + R(11696) + "='P2'><" + R(37018) + ">1.5</" + R(37018) + "><" + R(37035) + ">2</" + R(37035) + "><" + R(104878) + ">x</" + R(104878) + "><" + R(104893) + ">3600</" + R(104893) + "></" + R(104789) + ">" +
                "</" + R(4596) + "></" + R(104776) + "></" + R(104761) + "></" + R(104746) + "></Root>";

        // Files the test writes in each reader's own layout; element and key names that the
        // readers take from the hidden strings use the same placeholders here.
        public static IEnumerable<object[]> ReaderFiles()
        {
            // Radian inputs: π/4 is 45° and −π/6 is −30°.
            const string rad45 = "0.7853981633974483", radMinus30 = "-0.5235987755982988";
            yield return new object[] { new RouteParser(),
                R(113967) + "\n" + R(113990) + "\n" + R(114099) + "\n" +
                "P1,45-0'N,30-0'W,,,,,," + R(74469) + "\nP2,46-30'S,2-15'E,,,,,,x\n",
                new[] { "P1", "P2" }, new[] { 45, -30, -46.5, 2.25 } };
            yield return new object[] { new XmlRouteParser(),
                "<nav><steps><eta>2026-03-01T08:00:00Z</eta></steps>" +
                "<waypoint><last_wp>L1</last_wp><name>P1</name><lat>" + rad45 + "</lat><lon>" + radMinus30 + "</lon><leg>gc</leg><speed>12</speed></waypoint>" +
                "<waypoint><last_wp>L1</last_wp><name>P2</name><lat>0</lat><lon>" + rad45 + "</lon><leg>rl</leg></waypoint></nav>",
                new[] { "P1", "P2" }, new[] { 45, -30, 0.0, 45 } };
            yield return new object[] { new StreamingXmlImporter(),
                "<" + R(69896) + " xmlns='" + R(104675) + "'>" +
                "<" + R(70860) + " " + R(164) + "='P1'><" + R(104607) + " " + R(104624) + "='45' " + R(104641) + "='-30'/></" + R(70860) + ">" +
                "<" + R(70860) + " " + R(164) + "='P2'><" + R(104607) + " " + R(104624) + "='1.5' " + R(104641) + "='2'/></" + R(70860) + "></" + R(69896) + ">",
                new[] { "P1", "P2" }, new[] { 45, -30, 1.5, 2.0 } };
            yield return new object[] { new SeriesXmlReader(),
                "<" + R(69896) + " xmlns='" + R(106857) + "'>" +
                "<" + R(70860) + " " + R(104624) + "='45' " + R(104641) + "='-30' " + R(104660) + "='" + R(106800) + "'/>" +
                "<" + R(70860) + " " + R(104624) + "='1.5' " + R(104641) + "='2'/></" + R(69896) + ">",
                null, new[] { 45, -30, 1.5, 2.0 } };
            yield return new object[] { new IniRouteParser(),
                "[" + R(107145) + "1]\n" + R(107162) + "=P1\n" + R(150) + "=" + rad45 + "\n" + R(157) + "=" + radMinus30 + "\n" + R(107177) + "=100\n" + R(107200) + "=1\n" +
                "[other]\nx=y\n" +
                "[" + R(107145) + "2]\n" + R(107162) + "=P2\n" + R(150) + "=0\n" + R(157) + "=" + rad45 + "\n" + R(107177) + "=100\n" + R(107200) + "=2\n",
                new[] { "P1", "P2" }, new[] { 45, -30, 0.0, 45 } };
            yield return new object[] { new XDocumentImporter(), TripXml,
                new[] { "P1", "P2" }, new[] { 45, -30, 1.5, 2.0 } };
            // The leg type is optional.
            yield return new object[] { new XDocumentImporter(), TripXml.Replace("<" + R(104878) + ">x</" + R(104878) + ">", ""),
                new[] { "P1", "P2" }, new[] { 45, -30, 1.5, 2.0 } };
            // The last entry of these two ends at the end of the file, with no blank line after it.
            yield return new object[] { new RecordParser(),
                "Chart system\n" + R(107145) + ": \"P1\"\n" + R(37018) + ": 45\n" + R(37035) + ": -30\n\n" + R(107145) + ": \"P2\"\n" + R(37018) + ": 1.5\n" + R(37035) + ": 2\n",
                new[] { "P1", "P2" }, new[] { 45, -30, 1.5, 2.0 } };
            yield return new object[] { new GpsTrackReader(),
                "[Fuel] \"P1\"\n[-ID] 450000 -0300000\n\n[Fuel] \"P2\"\n[-ID] 013000 0020000\n",
                new[] { "P1", "P2" }, new[] { 45, -30, 1.5, 2.0 } };
        }

        [Theory]
        [MemberData(nameof(ReaderFiles))]
        public void ReaderParsesASmallFileOfItsFormat(object reader, string content, string[] names, double[] latLons)
        {
            List<Route5> routes;
            using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content)))
                routes = ((IDocumentReader)reader).ParseRecords(stream);

            var waypoints = routes.SelectMany(r => r.Waypoints).ToList();
            // A null names array skips the name check.
            if (names != null)
                Assert.Equal(names, waypoints.Select(w => w.Name));
            Assert.Equal(latLons, LatLons(waypoints));
        }

        // Readers the loader picks by a plain extension, each given a small file of its layout.
        public static IEnumerable<object[]> LoaderFiles()
        {
            const string rad45 = "0.7853981633974483", radMinus30 = "-0.5235987755982988";
            yield return new object[] { "channel.seg",
                "VER,RIF,4.7b2\nRNAME,Channel\nHEDGR,NAME,LAT,LIGHT,LEG,SPEED\nSTATE,WP,0\u00b00.0N,0\u00b00.0E,Rhumb Line,10 knots\n" +
                "TABLE,NAME,LAT,LIGHT,LEG,SPEED\nLEG,P1,45\u00b00.0N,30\u00b00.0W,Great Circle,12 knots\nLEG,P2,1\u00b030.0N,2\u00b00.0E,Rhumb Line,10 knots\n",
                new[] { "P1", "P2" } };
            // [3,2] marks a position, given as latitude and longitude in radians. The "R" format
            // round-trips the doubles exactly.
            yield return new object[] { "positions.bin",
                "[FORMAT 3.0B]\n[1,1]\nheader\n[3,2]\n" + rad45 + "\n" + radMinus30 + "\n\n[3,2]\n" + (1.5 * Math.PI / 180).ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "\n" + (2 * Math.PI / 180).ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "\n",
                null };
            // TransactionId holds the latitude and CaptureStartTime the longitude, both in
            // radians.
            yield return new object[] { "transactions.xml",
                "<Transactions><Transaction><TransactionId>" + rad45 + "</TransactionId><CaptureStartTime>" + radMinus30 + "</CaptureStartTime><NherVehicleCouplingType>1</NherVehicleCouplingType><ExternalIdentifier>P1</ExternalIdentifier></Transaction>" +
                "<Transaction><TransactionId>" + (1.5 * Math.PI / 180).ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "</TransactionId><CaptureStartTime>" + (2 * Math.PI / 180).ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "</CaptureStartTime><NherVehicleCouplingType>2</NherVehicleCouplingType><ExternalIdentifier>P2</ExternalIdentifier></Transaction></Transactions>",
                new[] { "P1", "P2" } };
        }

        [Theory]
        [MemberData(nameof(LoaderFiles))]
        public void LoaderImportsEachReaderFamilyItRecognisesByExtension(string file, string content, string[] names)
        {
            File.WriteAllText(Path(file), content);

            Assert.True(RouteFileLoader.CanLoad(Path(file)));
            var waypoints = RouteFileLoader.LoadRoutes(Path(file)).Single().Waypoints;

            if (names != null)
                Assert.Equal(names, waypoints.Select(w => w.Name));
            Assert.Equal(new[] { 45, -30, 1.5, 2.0 }, LatLons(waypoints));
        }

        [Fact]
        public void ImportsKeepRouteNamesGroupsAndArrivalTimes()
        {
            // .seg: RNAME names the route, an ETA is the TOA date plus time, and an empty cell
            // takes the STATE row's default.
            File.WriteAllText(Path("eta.seg"),
                "VER,RIF,4.7b2\nRNAME,Channel\nHEDGR,NAME,LAT,LIGHT,TOADATE,TOATIME\nSTATE,WP,0\u00b00.0N,0\u00b00.0E,01/01/2026,09:15\n" +
                "TABLE,NAME,LAT,LIGHT,TOADATE,TOATIME\nLEG,P1,45\u00b00.0N,30\u00b00.0W,02/03/2026,14:30\nLEG,P2,1\u00b030.0N,2\u00b00.0E,03/03/2026,\n");
            var seg = RouteFileLoader.LoadRoutes(Path("eta.seg")).Single();
            Assert.Equal("Channel", seg.Name);
            // Dates are day/month. P1 uses its own 02/03 14:30; P2's empty time takes STATE's
            // 09:15.
            Assert.Equal(new DateTime?[] { new DateTime(2026, 3, 2, 14, 30, 0), new DateTime(2026, 3, 3, 9, 15, 0) }, seg.Waypoints.Select(w => w.Eta));
            // An empty cell inside a row keeps the later cells in their own columns.
            File.WriteAllText(Path("gap.seg"), "VER,RIF,4.7b2\nHEDGR,NAME,LAT,LIGHT,TOADATE,TOATIME\nSTATE,WP,0\u00b00.0N,0\u00b00.0E,01/01/2026,09:15\n" +
                "TABLE,NAME,LAT,LIGHT,TOADATE,TOATIME\nLEG,P1,45\u00b00.0N,30\u00b00.0W,,14:30\n");
            // Here the date comes from STATE (01/01/2026) and the time from the row (14:30).
            Assert.Equal(new DateTime(2026, 1, 1, 14, 30, 0), RouteFileLoader.LoadRoutes(Path("gap.seg")).Single().Waypoints.Single().Eta);

            // Offsets count from the route start, not from the previous waypoint.
            List<Route5> trip;
            using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(TripXml)))
                trip = new XDocumentImporter().ParseRecords(stream);
            Assert.Equal("Trip", trip.Single().Name);
            // P2's 3600 s counts from the start time, so it lands one hour after P1.
            Assert.Equal(TimeSpan.FromHours(1), trip[0].Waypoints[1].Eta - trip[0].Waypoints[0].Eta);

            // NAV: one route per last_wp value, the file's ETA on the first waypoint only; a "gc" leg
            // is a great-circle leg.
            const string point = "<waypoint><last_wp>{0}</last_wp><name>{1}</name><lat>0.1</lat><lon>0.2</lon><leg>gc</leg></waypoint>";
            var nav = "<nav><steps><eta>2026-03-01T08:00:00Z</eta></steps>" + string.Format(point, "L1", "A") + string.Format(point, "L2", "B") +
                string.Format(point, "L1", "C") + string.Format(point, "L2", "D") + "</nav>";
            List<Route5> parts;
            using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(nav)))
                parts = new XmlRouteParser().ParseRecords(stream);
            // Routes follow the first appearance of each last_wp, and each keeps its waypoints in
            // file order.
            Assert.Equal(new[] { "L1: A C", "L2: B D" }, parts.Select(r => r.Name + ": " + string.Join(" ", r.Waypoints.Select(w => w.Name))));
            Assert.Equal(new DateTime?[] { new DateTime(2026, 3, 1, 8, 0, 0), null, null, null }, parts.SelectMany(r => r.Waypoints).Select(w => w.Eta));
            Assert.All(parts.SelectMany(r => r.Waypoints), w => Assert.True(w.Leg.GreatCircle));
        }

        [Fact]
        public void StreamedRouteGivesEveryWaypointTheFileDefaults()
        {
            // The defaults element's cross-track distance, in metres, reaches both waypoints.
            var content = "<" + R(69896) + " xmlns='" + R(104675) + "'><" + R(112708) + "><" + R(104579) + "><" + R(104586) + ">100</" + R(104586) + "></" + R(104579) + "></" + R(112708) + ">" +
                "<" + R(70860) + " " + R(164) + "='P1'><" + R(104607) + " " + R(104624) + "='45' " + R(104641) + "='-30'/></" + R(70860) + ">" +
                "<" + R(70860) + " " + R(164) + "='P2'><" + R(104607) + " " + R(104624) + "='1.5' " + R(104641) + "='2'/></" + R(70860) + "></" + R(69896) + ">";
            List<Route5> routes;
            using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content)))
                routes = new StreamingXmlImporter().ParseRecords(stream);

            // The default of 100 is metres, not nautical miles.
            Assert.All(routes.Single().Waypoints, w => Assert.Equal(100, w.Leg.PlannedPortCrossTrack.Meters, 6));
        }

        [Fact]
        public void WriterRejectsAPathWhoseExtensionDoesNotFitTheFormat()
        {
            var route = MakeRoute();

            // A path with no extension at all is refused.
            Assert.Throws<FileFormatException>(() => RouteFileWriter.Write(route, Zalvedor.RouteFormats.FileFormat.Rtz, Path("route")));
            Assert.Throws<FileFormatException>(() => RouteFileWriter.Write(route, Zalvedor.RouteFormats.FileFormat.Rtz, Path("route.txt")));
            // A refused path leaves no file behind.
            Assert.False(File.Exists(Path("route.txt")));
        }
    }
}
