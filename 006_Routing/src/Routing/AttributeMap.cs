/*
 * Holds a string-to-string map of attributes, filled from an XML element's attributes or through
 * SetValue, and read back as a string, bool or double with fixed results for missing or empty
 * values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Routing
{
using System.Xml.Linq;

    public class AttributeMap
    {
        /// <summary>
        /// Keys are each attribute's full name string, so an attribute in a namespace is keyed as
        /// "{namespace}local".
        /// </summary>
        internal readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

        public AttributeMap()
        {
        }

        public AttributeMap(XElement element)
        {
            // A null element leaves the map empty.
            if (element != null)
            {
                attributes = element.Attributes().ToDictionary(a => a.Name.ToString(), a => a.Value);
            }
        }

        public bool HasAttribute(string which)
        {
            return attributes.ContainsKey(which);
        }

        /// <summary>
        /// Returns null when the key is missing.
        /// </summary>
        public string GetString(string which)
        {
            string result;
            attributes.TryGetValue(which, out result);

            return result;
        }

        public bool GetBool(string which)
        {
            string val;
            if (!attributes.TryGetValue(which, out val))
            {
                return false;
            }

            if (string.IsNullOrEmpty(val))
            {
                return false;
            }

            // Parsing accepts "true" or "false" in any case; other text such as "1" throws
            // FormatException.
            return Convert.ToBoolean(val);
        }

        public double GetDouble(string which)
        {
            string val;
            if (!attributes.TryGetValue(which, out val))
            {
                return double.NaN;
            }

            if (string.IsNullOrEmpty(val))
            {
                return double.NaN;
            }

            // Invariant culture makes "1.5" parse as 1.5 under any locale; non-numeric text
            // throws.
            return Convert.ToDouble(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public void SetValue(string which, string Value)
        {
            attributes[which] = Value;
        }

        public AttributeMap Clone()
        {
            var cloned = new AttributeMap();
            // Entries go into the clone's own dictionary, so later SetValue calls on either map do
            // not change the other.
            foreach (var kvp in attributes)
            {
                cloned.SetValue(kvp.Key, kvp.Value);
            }

            return cloned;
        }
    }
}
