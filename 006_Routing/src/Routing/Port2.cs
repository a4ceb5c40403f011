/*
 * Public read-only view of an internal RoutingPort: simple values pass straight through, channel
 * and alias names are projected out, and the position is copied into a GeoPoint4 once at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
  public class Port2
  {
    private readonly RoutingPort _port;
    private readonly GeoPoint4 _location;

    internal Port2(RoutingPort port)
    {
      this._port = port;
      // Taken once here, so Location keeps these coordinates even if the wrapped port's values
      // change later.
      this._location = new GeoPoint4(this._port.LatGeodetic, this._port.Lon);
    }

    public string Name
    {
      get
      {
        return this._port.Name;
      }
    }

    public string Code
    {
      get
      {
        return this._port.Code;
      }
    }

    public string Locode
    {
      get
      {
        return this._port.Locode;
      }
    }

    public GeoPoint4 Location
    {
      get
      {
        return this._location;
      }
    }

    public TimeZoneInfo TimeZone
    {
      get
      {
        return this._port.TimeZone;
      }
    }

    public IEnumerable<string> Channels
    {
      get
      {
        // Deferred projection: each enumeration reads the port's current channels again.
        return this._port.Channels.Select(channel => channel.Name);
      }
    }

    public IEnumerable<string> Aliases
    {
      get
      {
        return this._port.Aliases.Select(alias => alias.Name);
      }
    }

    internal RoutingPort Port
    {
      get
      {
        return this._port;
      }
    }
  }
}
