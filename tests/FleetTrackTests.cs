using System;
using System.Linq;
using GaldaNia.Web.APIData;
using Xunit;

namespace Routing.Tests
{
    public class FleetTrackTests
    {
        // A vessel's position between two fixes lies on the great circle at the elapsed
        // fraction; past the last fix it runs on, and stops at the allowed gap.
        [Fact]
        public void PositionIsInterpolatedAndExtrapolatedAlongTheTrack()
        {
            var t0 = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);
            var fixes = new[] { new Fix { Time = t0, Lat = 0, Lon = 0 }, new Fix { Time = t0.AddMinutes(10), Lat = 0, Lon = 1 } };

            var between = PointInterpolator.InterpolateAt(fixes, t0.AddMinutes(4));
            Assert.Equal(0.4, between.Lon, 3);
            Assert.Equal(0.0, between.Lat, 3);

            var leading = PointInterpolator.InterpolateWithGap(fixes, t0.AddMinutes(15), TimeSpan.FromMinutes(10));
            Assert.Equal(1.5, leading.Lon, 3);
            var trailing = PointInterpolator.InterpolateWithGap(fixes, t0.AddMinutes(40), TimeSpan.FromMinutes(10));
            Assert.Equal(2.0, trailing.Lon, 3);
            Assert.Equal(t0.AddMinutes(20), trailing.Time);
            Assert.NotEqual(leading.PositionKind, trailing.PositionKind);
        }

        // The fleet track cache: fixes stored for a vessel are written to the week files and index, read
        // back by a new cache on the same folder, bracketed for a window and written as the host's
        // fix XML with the interpolated edge points.
        [Fact]
        public async System.Threading.Tasks.Task StoredFixesAreReadBackBracketedAndWrittenAsXml()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var t0 = new DateTime(2026, 1, 5, 10, 0, 0, DateTimeKind.Utc);
            var cache = new VesselFixCache(dir);
            await cache.MergeVesselsAsync(new[] { new VesselInfo { VesselID = 7, Name = "A" } });
            await cache.StoreFixesAsync(7, new[] {
                new Fix { Time = t0, Lat = 0, Lon = 0, Serial = 1 },
                new Fix { Time = t0.AddHours(1), Lat = 0, Lon = 1, Serial = 2 },
                new Fix { Time = t0.AddHours(2), Lat = 0, Lon = 2, Serial = 3 } });

            var monitor = new VesselFeedMonitor(dir, true, null, null, null);
            Assert.Equal(3, cache.GetLastFixSerial(7));
            var xml = monitor.GetBracketedFixes(7, t0.AddHours(1.5), TimeSpan.FromHours(1)).ToXml();
            var fixes = xml.Element("Fixes").Elements("Fix").ToList();
            Assert.Single(fixes);
            Assert.Equal("1", fixes[0].Element("Lon").Value);
            Assert.NotNull(xml.Element("IpTail"));
            Assert.NotNull(xml.Element("IpHead"));
            System.IO.Directory.Delete(dir, true);
        }
    }
}
