/*
 * Names a port in one of three ways: an existing RoutingPort, a name-or-code string, or a
 * latitude/longitude position. Each constructor sets only one of the three properties, and the
 * private setters keep all three fixed after construction.
 */
namespace Routing
{
	internal class PortReference
	{
		public PortReference(RoutingPort routingPort)
		{
			Port = routingPort;
		}

		public PortReference(string nameOrCode)
		{
			PortNameOrCode = nameOrCode;
		}

		public PortReference(double latitude, double longitude)
		{
			LocationPoint = new GeoPosition(latitude, longitude);
		}

		public string PortNameOrCode
		{
			get
			{
				return portNameOrCode;
			}
			private set
			{
				portNameOrCode = value;
			}
		}

		public RoutingPort Port
		{
			get
			{
				return port;
			}
			private set
			{
				port = value;
			}
		}

		public GeoPosition LocationPoint
		{
			get
			{
				return locationPoint;
			}
			private set
			{
				locationPoint = value;
			}
		}

		private string portNameOrCode;

		private RoutingPort port;

		private GeoPosition locationPoint;
	}
}
