using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Routing.Tests
{
    public class RouteTests
    {
        [Fact]
        public void ZoneDataGivesTheZonesInsideWithTotalsLessTheDestination()
        {
            var zones = new XElement("Zones",
                new XElement("ERPositionOnRoute", new XAttribute("Name", "ECA"), new XAttribute("Inside", true), new XAttribute("DistanceOverGroundNM", "12.5"), new XAttribute("TimeSpentNS", "3600")),
                new XElement("ERPositionOnRoute", new XAttribute("Name", "SAR"), new XAttribute("Inside", false), new XAttribute("DistanceOverGroundNM", "40")),
                new XElement("ERPositionOnRoute", new XAttribute("Name", "DestinationPoint"), new XAttribute("Inside", true), new XAttribute("DistanceOverGroundNM", "2.5"), new XAttribute("TimeSpentNS", "NaN")));
            // The parser finds the zones two levels below the root, inside the two elements named
            // from the resource strings.
            var source = new XElement("Envelope", new XElement(ResourceStrings.GetString(31147), new XElement(ResourceStrings.GetString(31063), zones)));

            var crossings = ZoneCrossing.ParseZoneCrossings(source.ToString(), out var distance, out var time);

            // Zones marked as not inside, here SAR, are dropped, while the destination point is
            // kept in the list.
            Assert.Equal(new[] { "ECA", "DestinationPoint" }, crossings.Select(c => c.Name));
            Assert.Equal(12.5, crossings[0].DistanceInZone.ValueIn(Length2.LengthUnit.NauticalMiles), 6);
            // The total leaves out the destination point: 12.5 NM, not 12.5 + 2.5 = 15 NM.
            Assert.Equal(12.5, distance.ValueIn(Length2.LengthUnit.NauticalMiles), 6);
            // 3600 becomes one hour, and the destination's "NaN" does not reach the total.
            Assert.Equal(TimeSpan.FromHours(1), time);
            // Empty input gives an empty list rather than an exception.
            Assert.Empty(ZoneCrossing.ParseZoneCrossings("", out _, out _));
        }

        [Fact]
        public void RouteLegMatchesAChartAreaItsCorridorCrossesAndTheBareTrackMisses()
        {
            // The charts along a route are chosen leg by leg; the area lies 6-18 NM north
            // of the track, inside a 20 NM corridor (10 NM each side).
            var area = new DataSeries { Extent = new RouteCollection(new[] { new Route3(new[] {
                GeoPoint.FromDegrees(50.1, 0.9), GeoPoint.FromDegrees(50.1, 1.1), GeoPoint.FromDegrees(50.3, 1.1), GeoPoint.FromDegrees(50.3, 0.9) }) }) };
            var start = GeoPoint.FromDegrees(50, 0);
            var end = GeoPoint.FromDegrees(50, 2);

            // At 50° N the area starts 0.1° north of the track, which is 6 NM. A 20 NM corridor
            // reaches 10 NM to each side, so it crosses the area, and the bare track does not.
            var withCorridor = new RouteLeg(1, 2, start, end, OptionState.Disabled, new Length2(20, Length2.LengthUnit.NauticalMiles));
            var bareTrack = new RouteLeg(1, 2, start, end, OptionState.Disabled, Length2.Zero);

            Assert.True(withCorridor.Matches(area));
            Assert.False(bareTrack.Matches(area));

            // The same area as stored, with an inner segment after its outline, reads back whole.
            var stored = RouteCollection.FromXml(XElement.Parse("<Polygons><Polygon><Polyline>50.1,0.9 50.1,1.1 50.3,1.1 50.3,0.9</Polyline>"
                + "<Polyline>50.15,0.95 50.15,1.05 50.25,1.0</Polyline></Polygon></Polygons>"));
            // The second polyline is read as an inner segment of the same polygon, keeping its 3
            // points.
            Assert.Equal(3, stored.Routes.Single().InnerSegments.Single().Count);
            Assert.True(withCorridor.Matches(new DataSeries { Extent = stored }));
        }
    }
}
