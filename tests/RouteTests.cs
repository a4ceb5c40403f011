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
            var source = new XElement("Envelope", new XElement(ResourceStrings.GetString(31147), new XElement(ResourceStrings.GetString(31063), zones)));

            var crossings = ZoneCrossing.ParseZoneCrossings(source.ToString(), out var distance, out var time);

            Assert.Equal(new[] { "ECA", "DestinationPoint" }, crossings.Select(c => c.Name));
            Assert.Equal(12.5, crossings[0].DistanceInZone.ValueIn(Length2.LengthUnit.NauticalMiles), 6);
            Assert.Equal(12.5, distance.ValueIn(Length2.LengthUnit.NauticalMiles), 6);
            Assert.Equal(TimeSpan.FromHours(1), time);
            Assert.Empty(ZoneCrossing.ParseZoneCrossings("", out _, out _));
        }
    }
}
