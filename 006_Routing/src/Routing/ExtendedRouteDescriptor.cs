/*
 * Extends RouteDescriptor with a free-form Tag string, set by the constructor together with the
 * route points and the two names.
 */
using System.Runtime.InteropServices;

namespace Routing
{
    [ComVisible(false)]
    internal class ExtendedRouteDescriptor : RouteDescriptor
    {
        public string Tag;

        public ExtendedRouteDescriptor(GeoCoordinate[] routes, string primaryName, string secondaryName, string tag) : base(routes, primaryName, secondaryName)
        {
            this.Tag = tag;
        }
    }
}
