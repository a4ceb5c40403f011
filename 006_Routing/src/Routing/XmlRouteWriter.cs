using System.Globalization;
using System.Xml.Linq;

namespace Routing
{
    /// <summary>
    /// Writes a route as the XML that FeedReader reads back: a root element holding one waypoint
    /// element per waypoint, with its id, name, latitude and longitude in degrees, and a leg type
    /// attribute that marks great circle legs.
    /// </summary>
    internal class XmlRouteWriter : ILogWriter
    {
        public void Write(Route5 route, string path)
        {
            var root = new XElement(ResourceStrings.GetString(110471));
            foreach (var w in route.Waypoints)
            {
                var element = new XElement(ResourceStrings.GetString(105540),
                    new XAttribute(ResourceStrings.GetString(22473), w.Id),
                    new XAttribute(ResourceStrings.GetString(105035), w.Name ?? string.Empty),
                    new XAttribute(ResourceStrings.GetString(34722), w.Lat.ToString(CultureInfo.InvariantCulture)),
                    new XAttribute(ResourceStrings.GetString(34729), w.Lon.ToString(CultureInfo.InvariantCulture)));
                // Only the great circle value is recognised; a leg without it reads back as rhumb.
                if (w.Leg != null && w.Leg.GreatCircle)
                {
                    element.Add(new XAttribute(ResourceStrings.GetString(104878), ResourceStrings.GetString(22139)));
                }
                root.Add(element);
            }
            new XDocument(root).Save(path);
        }
    }
}
