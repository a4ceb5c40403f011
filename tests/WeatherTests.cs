using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LORVETRO.NorreDor.Weather.WeatherDMI;
using Xunit;

namespace Routing.Tests
{
    [Collection("Application folders")]
    public class WeatherTests
    {
        /// <summary>
        /// A forecast file in the format the weather importer reads for route optimisation: one
        /// grid with two valid times of one parameter, and a critical area.
        /// </summary>
        const string Forecast =
            "<seaPlanner><content>" +
            "<gridData firstLatitude='55' firstLongitude='5' numberOfLatitudes='2' numberOfLongitudes='2'" +
            " latitudeIncrement='0.5' longitudeIncrement='0.5' scan='incrementLatitudeFirst'>" +
            "<analyseTime>2026-03-01T00:00:00Z</analyseTime>" +
            "<validTimeList>2026-03-01T00:00:00Z 2026-03-01T06:00:00Z</validTimeList>" +
            "<parameters><parameter id='wave' undefined='-9999' scalingOffset='0' scalingMultiply='0.1'>" +
            "<list>10 20 30 -9999</list><list>15 25 35 45</list></parameter></parameters></gridData>" +
            "<criticalAreas><criticalArea type='ice' issueTime='2026-02-28T12:00:00Z'>" +
            "<latitudeList>60 61.5 61</latitudeList><longitudeList>-5 -4 -3</longitudeList>" +
            "<description>ice edge</description></criticalArea></criticalAreas>" +
            "</content></seaPlanner>";

        [Fact]
        public void ForecastFileIsReadIntoItsGridScansAndCriticalAreas()
        {
            var forecast = (WeatherForecast)new XmlSerializer(typeof(WeatherForecast)).Deserialize(new StringReader(Forecast));

            var grid = forecast.Content.GridData;
            Assert.Equal(Routing.AxisOrder.IncrementLatitudeFirst, grid.ScanOrder);
            Assert.Equal(new[] { 6.0 }, grid.ValidTimeList.Skip(1).Select(t => (t - grid.ValidTimeList.First()).TotalHours));
            var wave = Assert.Single(grid.Parameters);
            Assert.Equal(new[] { 15, 25, 35, 45 }, wave.DataScans[1]);
            Assert.Equal(-9999, wave.DataScans[0].Last());

            var area = CriticalAreaCoordinates.FromCriticalArea(Assert.Single(forecast.Content.CriticalAreas));
            Assert.Equal(new DateTime(2026, 2, 28, 12, 0, 0), area.IssueTime.ToUniversalTime());
            area.GetCoordinate(1).GetDegrees(out var latitude, out var longitude);
            Assert.Equal(61.5, latitude, 6);
            Assert.Equal(-4, longitude, 6);

            // Spaces around and between the listed values only separate them.
            var spaced = Forecast.Replace("Z 2026", "Z  2026").Replace("Z</validTimeList>", "Z </validTimeList>").Replace("<latitudeList>60", "<latitudeList> 60");
            forecast = (WeatherForecast)new XmlSerializer(typeof(WeatherForecast)).Deserialize(new StringReader(spaced));
            Assert.Equal(2, forecast.Content.GridData.ValidTimeList.Count);
            Assert.Equal(3, Assert.Single(forecast.Content.CriticalAreas).LatitudeList.Count);
        }
    

        // A forecast file is fetched from the weather service (its address is the licence
        // service setting, pointed here at a local server) into the weather folder, a failed answer
        // is retried, and a file already in the folder is not fetched again.
        [Fact]
        public void ForecastFileIsDownloadedOnceIntoTheWeatherFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "grib-" + Guid.NewGuid().ToString("N"));
            int requests = 0;
            var listener = new System.Net.HttpListener();
            int port = 0;
            for (int candidate = 47000; port == 0; candidate++)
            {
                try { listener.Prefixes.Add("http://127.0.0.1:" + candidate + "/"); listener.Start(); port = candidate; }
                catch (System.Net.HttpListenerException) { listener = new System.Net.HttpListener(); }
            }
            var server = System.Threading.Tasks.Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    System.Net.HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (System.Net.HttpListenerException) { return; }
                    // The first request fails, so the download has to try again.
                    context.Response.StatusCode = ++requests == 1 ? 503 : 200;
                    byte[] body = System.Text.Encoding.ASCII.GetBytes("ice chart");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            try
            {
                // Done by the licence manager at start: the folders are named after the application.
                AppPaths2.SetApplicationName("RoutingTests");
                AppPaths.GribFolder = folder;
                typeof(LicenceService).GetProperty(nameof(LicenceService.AdeptLicensingWebService)).SetValue(null, "http://127.0.0.1:" + port + "/");
                var cache = new WeatherFileCache(DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow);
                string url = "http://127.0.0.1:" + port + "/" + ResourceStrings.GetString(3075) + "/" + ResourceStrings.GetString(3283) + "north";

                Assert.True(cache.DownloadFileAsync(url, System.Threading.CancellationToken.None, "token").GetAwaiter().GetResult());
                string file = Path.Combine(folder, ResourceStrings.GetString(3075), ResourceStrings.GetString(3283) + "north");
                Assert.Equal("ice chart", File.ReadAllText(file));
                Assert.False(cache.DownloadFileAsync(url, System.Threading.CancellationToken.None, "token").GetAwaiter().GetResult());
                Assert.Equal(2, requests);
                // A forecast archive that can't be unpacked is not kept as if it were cached: the
                // next call fetches it again.
                string general = "http://127.0.0.1:" + port + "/" + ResourceStrings.GetString(2558) + "/" + ResourceStrings.GetString(3375) + "north";
                for (int i = 0; i < 2; i++)
                    Assert.ThrowsAny<Exception>(() => cache.DownloadFileAsync(general, System.Threading.CancellationToken.None, "token").GetAwaiter().GetResult());
            }
            finally
            {
                listener.Stop();
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        // Before a forecast download the licence service is asked whether the licence is
        // valid; its 302 is the portal redirect, reported with its location rather than followed
        // (the client is made as StatusViewModel makes it).
        [Fact]
        public void LicenceServiceRedirectIsReportedWithItsLocation()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            string address = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            System.Threading.Tasks.Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    System.Net.HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (System.Net.HttpListenerException) { return; }
                    // The check is sent to the portal; the portal page itself answers 200.
                    if (context.Request.QueryString["command"] == "validate")
                        context.Response.Redirect(address + "portal");
                    context.Response.Close();
                }
            });
            try
            {
                typeof(LicenceService).GetProperty(nameof(LicenceService.AdeptLicensingWebService)).SetValue(null, address);

                var check = LicenseCheck.CheckLicenseAsync(new System.Net.Http.HttpClient()).GetAwaiter().GetResult();

                Assert.Equal(LicenseCheck.LicenseStatus.Redirected, check.Result);
                Assert.Equal(address + "portal", check.Redirect);
            }
            finally
            {
                listener.Stop();
            }
        }

        // Packed forecast values are scaled by powers of two: a negative shift multiplies.
        [Fact]
        public void PackedValueShiftMovesByTheGivenBits()
        {
            Assert.Equal(3u, RasterCodec.ShiftBits(12, 2));
            Assert.Equal(12u, RasterCodec.ShiftBits(3, -2));
        }

        // Three 12-bit values end half way through a byte; the decoder reads them back most
        // significant bit first, the last one included.
        [Fact]
        public void PackedValuesEndingInPartOfAByteDecodeToThemselves()
        {
            var payload = RasterCodec.EncodeBlock(new double[,] { { 1 }, { 2050 }, { 4095 } }, out _, 0, 0, 0, 12, new TileFlags(0));

            Assert.Equal(4u, payload.Header.UnusedBits);
            Assert.Equal(new[] { 1.0, 2050, 4095 }, SampleDecoder.Decode(payload.Bytes, 12, 0, 0, 0));
        }

        // A forecast record converted for the older edition moves a global grid from 0° to 180°
        // west, and leaves a regional grid where it lies.
        [Fact]
        public void OnlyAGlobalForecastGridIsMovedToTheDateLine()
        {
            var shift = typeof(ImageEncoder).GetMethod("ShiftToDateLine", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            VolumeImage Grid(int firstLongitude, ushort increment)
            {
                var info = new TimeSeriesHeader(false, 11, 1, 1, 6, new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), ErrorKind.Value1);
                var packing = default(Header);
                packing.BitsPerValue = 12;
                packing.Flags = new TileFlags(0);
                var grid = new ChunkData { ColumnCount = 8, RowCount = 1, FirstLongitude = new MilliSpan(firstLongitude), LongitudeIncrement = new CompactMilliSpan(increment) };
                var shape = new Chunk(new ChunkHeader { Length = ChunkHeader.Size + ChunkData.Length }, grid);
                var source = new VolumeImage(info, shape, null, new Payload(packing, new byte[0]));
                return VolumeImage.Create(source, shape, new double[,] { { 1 }, { 2 }, { 3 }, { 4 }, { 5 }, { 6 }, { 7 }, { 8 } });
            }

            var global = (VolumeImage)shift.Invoke(null, new object[] { Grid(0, 45000) });
            Assert.Equal(-180000, global.Shape.LatLonGrid.FirstLongitude.FixedPoint);
            Assert.Equal(5.0, global.ToGrid()[0, 0], 3);

            var regional = (VolumeImage)shift.Invoke(null, new object[] { Grid(10000, 1000) });
            Assert.Equal(10000, regional.Shape.LatLonGrid.FirstLongitude.FixedPoint);
            Assert.Equal(1.0, regional.ToGrid()[0, 0], 3);
        }
    }
}
