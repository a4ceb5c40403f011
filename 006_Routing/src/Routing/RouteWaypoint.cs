namespace Routing{using System;/// <summary>
/// A waypoint along a route.
/// </summary>
public class RouteWaypoint{
/// <summary>
/// Waypoint identifier.
/// </summary>
private int waypointId;/// <summary>
/// Distance from route start for this waypoint.
/// </summary>
private Length2 distanceFromRouteStart;/// <summary>
/// Intersection type for this waypoint.
/// </summary>
private OBBEBEX.Planning.Model.IntersectionType type;/// <summary>
/// Latitude of the waypoint.
/// </summary>
private double lat;/// <summary>
/// Longitude of the waypoint.
/// </summary>
private double lon;/// <summary>
/// ETA of the waypoint.
/// </summary>
private System.Nullable<System.DateTime> eta;/// <summary>
/// Waypoint identifier.
/// </summary>
public int WaypointId{get{return this.waypointId;}set{this.waypointId = value;}}/// <summary>
/// Distance from route start for this waypoint.
/// </summary>
public Length2 DistanceFromRouteStart{get{return this.distanceFromRouteStart;}set{this.distanceFromRouteStart = value;}}/// <summary>
/// Intersection type for this waypoint.
/// </summary>
public OBBEBEX.Planning.Model.IntersectionType Type{get{return this.type;}set{this.type = value;}}/// <summary>
/// Latitude of the waypoint.
/// </summary>
public double Lat{get{return this.lat;}set{this.lat = value;}}/// <summary>
/// Longitude of the waypoint.
/// </summary>
public double Lon{get{return this.lon;}set{this.lon = value;}}/// <summary>
/// ETA of the waypoint.
/// </summary>
public System.Nullable<System.DateTime> Eta{get{return this.eta;}set{this.eta = value;}}}}
