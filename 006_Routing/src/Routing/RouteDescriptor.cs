/*
 * Holds a route as an array of GeoCoordinate points with a primary and a secondary name, which the
 * constructor stores in public, mutable fields.
 */
using System.Runtime.InteropServices;

namespace Routing
{
    [ComVisible(false)]
    internal class RouteDescriptor
    {
        public RouteDescriptor(GeoCoordinate[] routes, string primaryName, string secondaryName)
        {
            this.Routes = routes;
            this.PrimaryName = primaryName;
            this.SecondaryName = secondaryName;
        }

        public GeoCoordinate[] Routes;

        public string PrimaryName;

        public string SecondaryName;
    }
}
