/*
 * Loads an XML catalog file, accepts it only if its version attribute is 1 or 2, and turns each
 * matching child element into a CellRecord stored in Charts. The constructor does all of the
 * parsing, so Charts is filled once an instance exists, and any bad input throws instead.
 */
namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    internal class ChartCatalog
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartCatalog"/> class.
        /// </summary>
        /// <param name="path">The path.</param>
        public ChartCatalog(String path)
        {
            // If the root element has a different name, Element returns null and reading the
            // attribute on the next line throws.
            XElement root = XDocument.Load(path).Element(ResourceStrings.GetString(373457));
            // The explicit int cast throws if the attribute is missing or its text is not an
            // integer.
            int version = (int)root.Attribute(ResourceStrings.GetString(69983));
            // Only versions 1 and 2 pass; 0 or 3, for example, throws with the file path appended
            // to the message.
            if ((version < 1) || (version > 2))
                throw new FormatException(ResourceStrings.GetString(373472) + path);
            var chartElements = root.Elements(ResourceStrings.GetString(373537));
            Charts = new List<CellRecord>();
            foreach (XElement element in chartElements)
            {
                // Scale, Edition and Update use non-nullable int casts, so a missing attribute
                // throws, while a missing Withdrawn attribute becomes false.
                var chart = new CellRecord
                {
                    CellName = (string)element.Attribute(ResourceStrings.GetString(164)),
                    Description = (string)element.Attribute(ResourceStrings.GetString(373548)),
                    Scale = (int)element.Attribute(ResourceStrings.GetString(373557)),
                    Edition = (int)element.Attribute(ResourceStrings.GetString(373566)),
                    Update = (int)element.Attribute(ResourceStrings.GetString(373575)),
                    Issued = ParseNullableDate(element.Attribute(ResourceStrings.GetString(373584))),
                    BaseIssued = ParseNullableDate(element.Attribute(ResourceStrings.GetString(373617))),
                    Withdrawn = (bool?)element.Attribute(ResourceStrings.GetString(373638)) ?? false
                };
                Charts.Add(item: chart);
            }
        }

        #region Private Methods

        /// <summary>
        /// Parses the nullable date.
        /// </summary>
        /// <param name="attrib">The attrib.</param>
        /// <returns>System.Nullable&lt;DateTimeOffset&gt;.</returns>
        private DateTimeOffset? ParseNullableDate(XAttribute attrib)
        {
            // A missing attribute, or one whose value is empty or whitespace, gives null rather
            // than an exception.
            if (attrib == null || string.IsNullOrWhiteSpace(attrib.Value))
            {
                return null;
            }

            // Non-blank text goes through the XAttribute DateTimeOffset conversion, which throws
            // on text it cannot parse.
            return (DateTimeOffset)attrib;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the charts.
        /// </summary>
        /// <value>The charts.</value>
        public List<CellRecord> Charts { get; private set; }
        #endregion
    }
}
