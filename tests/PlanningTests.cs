using System.Collections.Generic;
using System.Xml.Linq;
using Xunit;

namespace Routing.Tests
{
    public class PlanningTests
    {
        // The route plan template's fields are filled through RouteViewModel3, the context
        // RoutePlanningViewModel hands the report builder. The header answers first, then the route,
        // then the waypoint; a key nobody knows comes back blank and not enabled.
        [Fact]
        public void RoutePlanTemplateFieldsResolveThroughHeaderRouteAndWaypoint()
        {
            var form = MissionForm.ParseXml(new XElement(ResourceStrings.GetString(70501),
                new XAttribute(ResourceStrings.GetString(39135), 1),
                new XAttribute(ResourceStrings.GetString(70780), "rev 7")).ToString());
            var route = new Route5 { Name = "Dover-Calais", Waypoints = new List<Waypoint4>() };
            route.Properties.SetValue("Master", "Smith");
            var dover = new Waypoint4 { Id = 1, Name = "Dover" };
            dover.Properties.SetValue("Berth", "B4");
            route.Waypoints.Add(dover);
            route.Waypoints.Add(new Waypoint4 { Id = 2, Name = "Calais" });

            // Only the form and the route are needed to resolve these fields.
            var plan = new RouteViewModel3(null, form, route, null);

            IPackageResolver first = plan.Waypoints[0];
            // This key is answered by the form's header attribute before the route is consulted.
            Assert.Equal("rev 7", first.Resolve("Route.PlannedMoveText").Label);
            Assert.Equal("Dover-Calais", first.Resolve(ResourceStrings.GetString(22417)).Label);
            // A key not named by the header falls through to the route's own properties.
            Assert.Equal("Smith", first.Resolve("Master").Label);
            Assert.Equal("Dover", first.Resolve(ResourceStrings.GetString(36962)).Label);
            Assert.Equal("B4", first.Resolve("Berth").Label);
            Assert.Equal("Calais", plan.Waypoints[1].Resolve(ResourceStrings.GetString(36962)).Label);
            // Dover's berth does not carry over; a waypoint without the property gets an empty
            // label.
            Assert.Equal(string.Empty, plan.Waypoints[1].Resolve("Berth").Label);
            OptionValue unknown = plan.Route.Resolve("NoSuchField");
            // An unknown key gives a disabled value, not an exception.
            Assert.False(unknown.IsEnabled);
            Assert.Equal(string.Empty, unknown.Label);
        }
    }
}
