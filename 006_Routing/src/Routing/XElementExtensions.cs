/*
 * Adds a shorthand that reports whether an XML element carries a named attribute.
 */
using System.Xml.Linq;

namespace Routing
{
    internal static class XElementExtensions
    {
        internal static bool HasAttribute(this XElement element, string name)
        {
            return element.Attribute(name) != null;
        }
    }
}
