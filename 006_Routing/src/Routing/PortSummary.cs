/*
 * Pairs a PortRecord with the Port2 chosen as its nearest port, exposing the record's name, code,
 * time zone and channel names plus a location computed up front.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
  internal class PortSummary
  {
    private readonly PortRecord _port;
    private readonly GeoPoint4 _location;
    /// <summary>
    /// Null when the collection that built this summary found no matching stop.
    /// </summary>
    private readonly Port2 _nearestPort;

    internal PortSummary(PortRecord port, Port2 nearestPort)
    {
      this._port = port;
      this._nearestPort = nearestPort;
      // Coordinates are explicitly converted to double and copied once.
      this._location = new GeoPoint4((double) this._port.LatGeodetic, (double) this._port.Lon);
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

    public Port2 NearestPort
    {
      get
      {
        return this._nearestPort;
      }
    }

    public IEnumerable<string> Channels
    {
      get
      {
        // Deferred, so each enumeration reads the record's channels anew.
        return this._port.Channels.Select(channel => channel.Name);
      }
    }
  }
}
