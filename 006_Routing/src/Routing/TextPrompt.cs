/*
 * Builds a text-input field definition from an XML element, filling name, label, suggestions and
 * line limits. A missing Name or Label becomes null, a missing Suggestions element gives an empty
 * list, and an absent MinLines or MaxLines defaults to 1. A line attribute that is present but not
 * an integer makes the int cast throw FormatException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    class TextPrompt : MissionField
    {
        public string Name { get; private set; }
        public string Label { get; private set; }
        public List<string> Suggestions { get; private set; }
        private readonly int _minLines;
        private readonly int _maxLines;

        public int MinLines
        {
            get
            {
                return _minLines;
            }
        }
        public int MaxLines
        {
            get
            {
                return _maxLines;
            }
        }

        public TextPrompt(XElement root)
        {
            Name = (string)root.Attribute("Name");
            Label = (string)root.Attribute("Label");
            XElement suggestionsElement = root.Element("Suggestions");
            if (suggestionsElement != null)
            {
                // Each Suggestion element's text content becomes one entry, in document order.
                Suggestions = suggestionsElement.Elements("Suggestion").Select(o => (string)o).ToList();
            }
            else
            {
                Suggestions = new List<string>();
            }

            XAttribute minLinesAttribute = root.Attribute("MinLines");
            XAttribute maxLinesAttribute = root.Attribute("MaxLines");
            _minLines = minLinesAttribute == null ? 1 : (int)minLinesAttribute;
            _maxLines = maxLinesAttribute == null ? 1 : (int)maxLinesAttribute;
        }
    }
}
