using System;
using GaldaNia.Web.APIData;
using Xunit;

namespace Routing.Tests
{
    public class FleetTrackTests
    {
        // Job 29: a vessel's position between two fixes lies on the great circle at the elapsed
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
    }
}
