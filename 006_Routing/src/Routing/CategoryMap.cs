/*
 * Maps each itemID in the XML element to the names in its comma-separated components attribute,
 * and returns the names for an ID, or an empty list if the ID is unknown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    internal class CategoryMap
    {
        private Dictionary<string, List<string>> description_parts = new Dictionary<string, List<string>>();
        public CategoryMap() { }

        public CategoryMap(XElement element)
        {
            // Duplicate itemID values make ToDictionary throw, and the split keeps any spaces, so
            // "a, b" gives "a" and " b".
            description_parts = element.Elements("My3rdPartyComponentsMapping").ToDictionary(component => component.Attribute("itemID").Value, itemId => itemId.Attribute("components").Value.Split(',').ToList());
        }

        public List<string> GetValues(string itemId)
        {
            // The stored list itself is returned, so a caller that changes it changes the map.
            if (description_parts.TryGetValue(itemId, out List<string> androidComponents))
                return androidComponents;
            return new List<string>();
        }
    }
}
