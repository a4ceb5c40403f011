using System;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    internal static class XmlExtensions
    {
        /// <summary>
        /// Gets the value of an element using the provided XName.  Returns null if the element isn't specified in the XDocument.
        /// </summary>
        /// <param name="element">The element being searched</param>
        /// <param name="name">The name of the element being searched for (e.g. UNITNAME, ENTITYID)</param>
        public static string ElementValue(this XElement element, XName name)
        {
            XElement foundElement = element.Element(name);
            // A missing element gives null, while one that is present but empty gives an empty
            // string, so callers can tell the two apart.
            return foundElement == null ? null : foundElement.Value;
        }

        /// <summary>
        /// Gets the value of an attribute using the provided XName. Returns null if the attribute isn't specified in the XDocument
        /// </summary>
        /// <param name="element">The element being searched</param>
        /// <param name="attributeName">The name of the element being searched</param>
        public static string AttributeValue(this XElement element, XName attributeName)
        {
            XAttribute foundAttribute = element.Attribute(attributeName);
            return foundAttribute == null ? null : foundAttribute.Value;
        }

        /// <summary>
        /// Copy an attribute and remove all its namespaces
        /// </summary>
        public static XAttribute CloneAttribute(this XAttribute attrib)
        {
            // Namespace declarations return null. XElement's constructor ignores null content, so
            // they simply vanish from the cloned element.
            if (!attrib.IsNamespaceDeclaration)
            {
                // Only the local name is kept, so two attributes that differ only by namespace
                // will clash and make the XElement constructor throw.
                return new XAttribute(attrib.Name.LocalName, attrib.Value);
            }

            return null;
        }

        /// <summary>
        /// Strips an elemement of namespaces from itself and all its children.
        /// </summary>
        public static XElement CloneElement(this XElement element)
        {
            // only interested in attributes and childnodes if there is any during the recursive call
            // remove all namespace attributes
            if (element.HasElements)
            {
                // Only direct child elements are copied in this branch; text or comments mixed in
                // beside the children are lost.
                XElement cleanedXml =
                    new XElement(
                        element.Name.LocalName,
                        element.Attributes().Select(x => x.CloneAttribute()),
                        element.Elements().Select(x => x.CloneElement()));
                return cleanedXml;
            }
            else
            {
                // A leaf keeps its text through Value, which drops any comments or processing
                // instructions inside it.
                XElement cleanedXml = new XElement(element.Name.LocalName);
                cleanedXml.Value = element.Value;
                foreach (XAttribute attribute in element.Attributes())
                {
                    XAttribute cloneAttrib = attribute.CloneAttribute();
                    if (cloneAttrib != null)
                        cleanedXml.Add(new XAttribute(cloneAttrib.Name.LocalName, cloneAttrib.Value));

                }
                return cleanedXml;
            }
        }

        /// <summary>
        /// Returns null for elements that are empty or have no text; otherwise copies the element, pruning its children the same way.
        /// </summary>
        public static XElement CloneNonEmpty(this XElement element)
        {
            // IsEmpty is true only for the self-closing form; "<a></a>" reaches the Value check
            // below instead.
            if (element.IsEmpty)
            {
                return null;
            }
            else
            {
                // Value concatenates all descendant text. An element whose children hold only
                // empty text is therefore dropped as a whole, including its attributes.
                if (string.IsNullOrEmpty(element.Value))
                {
                    return null;
                }
                else
                {
                    if (element.HasElements)
                    {
                        // Attributes are copied with their original names and namespaces, unlike
                        // CloneElement, except the default namespace declaration, which would clash
                        // with the local name. Null children returned from the recursion are ignored
                        // by the constructor, which is how the empty ones get pruned.
                        XElement cleanedXml =
                            new XElement(
                                element.Name.LocalName,
                                element.Attributes().Where(x => x.Name != "xmlns"),
                                element.Elements().Select(x => x.CloneNonEmpty()));
                        return cleanedXml;
                    }
                    else
                    {
                        XElement cleanedXml = new XElement(element.Name.LocalName);
                        cleanedXml.Value = element.Value;
                        foreach (XAttribute attribute in element.Attributes())
                        {
                            XAttribute cloneAttrib = attribute;
                            if (cloneAttrib.Name != "xmlns")
                                cleanedXml.Add(cloneAttrib);
                        }
                        return cleanedXml;
                    }
                }
            }
        }

        /// <summary>
        /// Gets an element by its name or returns a new, empty XElement with the name if it doesn't exist
        /// </summary>
        /// <param name="element">The element to get a child element from</param>
        /// <param name="name">The XName for the child element (e.g. DMSWebService.Row)</param>
        public static XElement GetOrCreateElement(this XElement element, XName name)
        {
            XElement foundElement = element.Element(name);
            // The new element is not attached to the parent; callers must Add it themselves if it
            // should persist.
            return foundElement ?? new XElement(name);
        }

        /// <summary>
        /// Recursively searches an element and renames all instances of 'targetName' to a single name.
        /// </summary>
        /// <param name="element">the element being searched</param>
        /// <param name="targetName">The xname being looked for to rename(e.g. '{www.someurl.com}FIELD')</param>
        /// <param name="replacementName">The xname to put in the tag location (e.g. 'FIELD' or '{http://www.somenetwork.com/FIELD}')</param>
        /// <returns>A new XElement that has been renamed in entirety</returns>
        public static XElement RenameElements(this XElement element, XName targetName, XName replacementName)
        {
            // Leaves are copied before the rename, so the caller's source tree is left as it was.
            if (!element.HasElements)
            {
                element = new XElement(element);
                if (element.Name == targetName)
                    element.Name = replacementName;

                return element;
            }

            // Only children that are elements are carried over; text beside child elements is
            // dropped.
            return new XElement(
                element.Name == targetName ? replacementName : element.Name,
                element.Attributes(),
                element.Elements().Select(x => x.RenameElements(targetName, replacementName)));
        }

        /// <summary>
        /// Overload Extension for convenience. Changes the Name element of an XElement to the given input.
        /// </summary>
        public static XElement WithName(this XElement element, XName replacementName)
        {
            // Mutates and returns the same instance rather than a copy.
            element.Name = replacementName;
            return element;
        }
    }
}
