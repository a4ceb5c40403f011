using Xunit;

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
            Assert.Equal(90.0, arc.LowerChord.Degrees, 3);
        }
    }
}
