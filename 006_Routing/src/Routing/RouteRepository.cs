/*
 * Turns a route computed by a shared RoutingDataSource into a Route5 voyage plan. Each
 * BuildRequestAsync overload gets a RoutePlanner from the data source on a worker thread.
 * BuildRequest then runs that planner and flattens every leg's waypoints into plan waypoints. It
 * also stores an XML summary of the routing and distance points as a plan property. Three kinds of
 * planner failure are rethrown as RouteException.
 */
namespace Routing
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Xml.Linq;

  public class RouteRepository
  {
    /// <summary>
    /// Created once per repository and used by every route build, port lookup and station-name
    /// lookup.
    /// </summary>
    private RoutingDataSource Router { get; set; } = new RoutingDataSource();

    public IEnumerable<Port2> DistanceTables
    {
      get { return this.Router.DistanceTables; }
    }

    /// <summary>
    /// Both planning steps run inside Task.Run, so the caller's thread is not blocked by route
    /// calculation. Exceptions from BuildRequest surface when the task is awaited.
    /// </summary>
    public async Task<Route5> BuildRequestAsync(string startPoint, string endPoint, IEnumerable<Harbour> managementPoints, bool mustCallAtStart, int routeId)
    {
      return await Task.Run(() =>
      {
        RoutePlanner planner = this.Router.BuildRoute(startPoint, endPoint, managementPoints, mustCallAtStart);
        return this.BuildRequest(planner, managementPoints, routeId, mustCallAtStart);
      });
    }

    public async Task<Route5> BuildRequestAsync(double fromLatitude, double fromLong, string endPoint, IEnumerable<Harbour> managementPoints, bool mustCallAtStart, int routeId)
    {
      return await Task.Run(() =>
      {
        RoutePlanner planner = this.Router.BuildRoute(fromLatitude, fromLong, endPoint, managementPoints, mustCallAtStart);
        Route5 voyagePlan = this.BuildRequest(planner, managementPoints, routeId, mustCallAtStart);
        // A start given by coordinates has no port, so the first plan waypoint gets an extra
        // property. First() throws if the plan has no waypoints.
        voyagePlan.Waypoints.First().SetProperty(ResourceStrings.GetString(456892), ResourceStrings.GetString(43001));
        return voyagePlan;
      });
    }

    private Route5 BuildRequest(RoutePlanner planner, IEnumerable<Harbour> managementPoints, int routeId, bool mustCallAtStart)
    {
      try
      {
        RouteReport optRoute = planner.BuildRoute();
        var routingPoints = GetAllRoutingPoints(optRoute);

        var voyagePlan = GetVoyagePlan(optRoute);
        // The plan keeps the id of the route it recalculates (0 for a new route).
        voyagePlan.Id = routeId;
        voyagePlan.DistanceTablesDate = optRoute.DataVersionInfo.Date;
        voyagePlan.SetProperty(ResourceStrings.GetString(22279), GetRoutingpoints(routingPoints, managementPoints, mustCallAtStart).ToString());
        voyagePlan.AutoRoute = true;
        return voyagePlan;
      }
      catch (PortStateException)
      {
        // PortStateException and LicenceFormatException become fixed resource messages, and
        // XmlParseException keeps its own message. Any other exception passes through unchanged.
        throw new RouteException(ResourceStrings.GetString(22497));
      }
      catch (LicenceFormatException)
      {
        throw new RouteException(ResourceStrings.GetString(22657));
      }
      catch (XmlParseException x)
      {
        throw new RouteException(x.Message);
      }
    }

    public Route5 GetVoyagePlan(RouteReport routeResult)
    {
      Route5 voyagePlan = new Route5() { Name = GetVoyagePlanName(routeResult) };

      int legNo = 1;
      foreach (var outWaypoint in routeResult.Legs.SelectMany(x => x.Waypoints))
      {
        // Each Leg3 is attached to the previous waypoint and takes the incoming waypoint's
        // great-circle flag, so the last waypoint never gets a leg. For A, B, C: A.Leg uses B's
        // flag, B.Leg uses C's flag, and C has none.
        if (voyagePlan.Waypoints.Any())
        {
          voyagePlan.Waypoints.Last().Leg = new Leg3()
          {
            GreatCircle = outWaypoint.GreatCircleToPrevious
          };
        }

        voyagePlan.Waypoints.Add(new Waypoint4()
        {
          Name = !string.IsNullOrEmpty(outWaypoint.Name) ? outWaypoint.Name : string.Format(ResourceStrings.GetString(22805), legNo),
          Lat = outWaypoint.Location.LatGeodetic,
          Lon = outWaypoint.Location.Longitude
        });
        legNo++;
      }

      return voyagePlan;
    }

    internal string GetVoyagePlanName(RouteReport outRoute)
    {
      var firstWaypoint = outRoute.Legs.First();
      // A missing start port falls back to a resource string. The end-only name format is used
      // only when the start name ends up empty.
      var startPoint = firstWaypoint.Start.Port != null ? firstWaypoint.Start.Port.Name : ResourceStrings.GetString(22818);
      var endPoint = outRoute.Legs.Last().End.Port.Name;

      return !string.IsNullOrEmpty(startPoint) ? string.Format(ResourceStrings.GetString(22829), startPoint, endPoint) : string.Format(ResourceStrings.GetString(22850), endPoint);
    }

    internal Port2 FindPort(string name)
    {
      return Router.FindPort(name);
    }

    private XElement GetRoutingpoints(IEnumerable<Harbour> legs, IEnumerable<Harbour> managementPoints, bool mustCallAtStart)
    {
      XElement routingPoints = new XElement(ResourceStrings.GetString(19944));
      XElement distancePoints = new XElement(ResourceStrings.GetString(22875));

      List<Harbour> distancepointCandidates = new List<Harbour>();
      distancepointCandidates.AddRange(legs);
      // Routed points are combined with the closed management points only. Distinct then drops
      // duplicates under Harbour's equality before each point is sorted by Open into one of the
      // two groups.
      distancepointCandidates.AddRange(managementPoints.Where(x => !x.Open));

      foreach (var routingPoint in distancepointCandidates.Distinct().ToList())
      {
        if (routingPoint.Open)
        {
          routingPoints.Add(CreateCalculatedPointXElement(routingPoint));
        }
        else
        {
          distancePoints.Add(CreateCalculatedPointXElement(routingPoint));
        }
      }

      XElement combinedPoints = new XElement(ResourceStrings.GetString(22279));
      combinedPoints.Add(routingPoints);
      combinedPoints.Add(distancePoints);
      // The must-call flag is written as the bool's text inside its own element, after the two
      // point groups.
      combinedPoints.Add(new XElement(ResourceStrings.GetString(22350), mustCallAtStart));

      return combinedPoints;
    }

    private XElement CreateCalculatedPointXElement(Harbour routingPoint)
    {
      XElement pointXElement = new XElement(ResourceStrings.GetString(22888));
      pointXElement.Add(new XAttribute(ResourceStrings.GetString(21938), routingPoint.Name));
      pointXElement.Add(new XAttribute(ResourceStrings.GetString(21941), routingPoint.ShortCode));

      // When the location is invalid, only the name and short-code attributes are written.
      if (routingPoint.WaypointLocation.IsValid)
      {
        pointXElement.Add(new XAttribute(ResourceStrings.GetString(21944), XmlVoyageExporter.FormatDegreesMinutes(routingPoint.WaypointLocation.Latitude.Degrees, true)));
        pointXElement.Add(new XAttribute(ResourceStrings.GetString(21955), XmlVoyageExporter.FormatDegreesMinutes(routingPoint.WaypointLocation.Longitude.Degrees, false)));
      }

      return pointXElement;
    }

    private IEnumerable<Harbour> GetAllRoutingPoints(RouteReport outRoute)
    {
      IEnumerable<RouteSegment3> legPoints = outRoute.Legs.SelectMany(x => x.Waypoints);
      // Only waypoints with a non-empty RoutingPoint become harbours.
      return legPoints.Where(p => !string.IsNullOrEmpty(p.RoutingPoint)).Select(ToHarbour);
    }

    private Harbour ToHarbour(RouteSegment3 segment)
    {
      Coordinate3 location = Coordinate3.FromAngles(segment.Location.LatGeodetic, segment.Location.Longitude, Severity2.None);
      // The RoutingPoint string is used both as the short code and as the key for the station-name
      // lookup.
      return new Harbour(Router.FindStationName(segment.RoutingPoint), segment.RoutingPoint, true, location);
    }
  }
}
