/*
 * Immutable latitude/longitude pair; the internal constructor means only code in this assembly
 * builds values, which callers can then only read.
 */
namespace Routing
{
  public struct GeoPoint4
  {
    private readonly double _lat;
    private readonly double _lon;

    internal GeoPoint4(double lat, double lon)
    {
      this._lat = lat;
      this._lon = lon;
    }

    public double LatGeodetic
    {
      get
      {
        return this._lat;
      }
    }

    public double Longitude
    {
      get
      {
        return this._lon;
      }
    }
  }
}
