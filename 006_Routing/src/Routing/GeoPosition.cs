/*
 * Holds one latitude and longitude pair as doubles, set once by the constructor and, with private
 * setters, fixed from outside; no range is checked.
 */
namespace Routing;

internal class GeoPosition
{
	private double latGeodetic;

	private double longitude;

	public double LatGeodetic
	{
		get
		{
			return latGeodetic;
		}
		private set
		{
			latGeodetic = value;
		}
	}

	public double Longitude
	{
		get
		{
			return longitude;
		}
		private set
		{
			longitude = value;
		}
	}

	public GeoPosition(double latGeodetic, double longitude)
	{
		LatGeodetic = latGeodetic;
		Longitude = longitude;
	}
}
