/*
 * Finds and edits locations in an XML document by following update steps from a DocumentTree.
 * XmlNodeQuery wraps one context node, and Select and ApplyNode each resolve a child path,
 * optionally narrowed by an ElementLocator, then return a new query rooted at what they found, so
 * a caller walks down the tree one step at a time. ElementLocator parses an "xpredicate(...)"
 * string into either a plain XPath predicate or a key=value lookup. Key lookups go through
 * ElementIndex, which maps each matching element's key string to that element and is cached per
 * query, keyed by path and selector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;

namespace Routing
{
    internal class XmlNodeQuery
    {
        private XmlNode _root;
        /// <summary>
        /// Indexes built by key lookups, keyed "path[selector]" so that later lookups with the same
        /// path and selector but other key values reuse one index. The cache belongs to this query
        /// object only, and each new query from Select or ApplyNode starts with an empty one.
        /// </summary>
        private Dictionary<string, ElementIndex> locatorDictionary = new Dictionary<string, ElementIndex>();

        public XmlNodeQuery(XmlNode node)
        {
            // The context node is required, so when a path matches nothing, passing the null
            // result in here throws ArgumentNullException.
            if (node == null)
            {
                throw new ArgumentNullException();
            }

            this._root = node;
        }

        internal XmlNodeQuery Select(DocumentTree.SimpleNode rawDataPath)
        {
            if (rawDataPath.ElementPath != null)
            {
                if (rawDataPath.Locator != null)
                {
                    return new XmlNodeQuery(this.SelectSingle(rawDataPath.ElementPath, rawDataPath.Locator));
                }
                else
                {
                    return new XmlNodeQuery(this.SelectSingle(rawDataPath.ElementPath));
                }
            }

            // A step without an element path leaves the context unchanged.
            return this;
        }

        /// <summary>
        /// Applies one update step below this node. A Remove step takes out the located element
        /// and puts the step's own element, which it carries whole, in its place (or at the end
        /// when none was found); an Attributes step sets its attributes on the located element.
        /// The returned query is the context for the step's children.
        /// </summary>
        internal XmlNodeQuery ApplyNode(DocumentTree.OperationNode operation)
        {
            XmlElement target = operation.Locator != null
                ? this.SelectSingle(operation.ElementPath, operation.Locator)
                : this.SelectSingle(operation.ElementPath);

            if (operation.Operation.Remove)
            {
                XmlElement replacement = operation.CloneInto(this._root);
                if (target != null)
                {
                    target.ParentNode.ReplaceChild(replacement, target);
                }
                else
                {
                    this._root.AppendChild(replacement);
                }
                return new XmlNodeQuery(replacement);
            }

            if (operation.Operation.Attributes)
            {
                foreach (var attribute in operation.Attributes)
                {
                    target.SetAttribute(attribute.Item1, attribute.Item2);
                }
            }

            return new XmlNodeQuery(target);
        }

        private XmlElement SelectSingle(string elementPath)
        {
            // Returns the first match in document order; a match that is not an element, such as
            // an attribute or text node, becomes null.
            return this._root.SelectSingleNode(elementPath) as XmlElement;
        }

        private XmlElement SelectSingle(string elementPath, ElementLocator locator)
        {
            if (locator.IsKey)
            {
                // The whole set of elements under the path is indexed once, and the key value is
                // then looked up in that index.
                return this.GetLocatorDictionary(elementPath, locator.KeySelector).Find(locator.KeyValue);
            }

            // For path "item" and predicate "@id>3" this builds "item[@id>3]"; an integer
            // predicate such as "2" gives "item[2]", the second matching item.
            string extendedXPath = string.Format(CultureInfo.InvariantCulture, "{0}[{1}]", elementPath, locator.XPredicate);
            var node = this._root.SelectSingleNode(extendedXPath);
            return node as XmlElement;
        }

        private ElementIndex GetLocatorDictionary(string elementpath, string keyselector)
        {
            string key = string.Format(CultureInfo.InvariantCulture, "{0}[{1}]", elementpath, keyselector);
            ElementIndex dictionary;
            if (!this.locatorDictionary.TryGetValue(key, out dictionary))
            {
                // The cast requires the context node to be an element; any other node type throws
                // InvalidCastException here.
                dictionary = new ElementIndex(elementpath, keyselector, (XmlElement)this._root);
                this.locatorDictionary[key] = dictionary;
            }

            return dictionary;
        }

        public IEnumerable<XmlElement> SelectElements(DocumentTree.PathNode rawDataDirectory)
        {
            return this.SelectElements(rawDataDirectory.FullPath);
        }

        public IEnumerable<XmlElement> SelectElements(string path)
        {
            return this._root.SelectNodes(path).OfType<XmlElement>();
        }

        public override string ToString()
        {
            return string.Format("[{0}]", this._root.Name);
        }

        internal class ElementIndex
        {
            private string _elementname;
            private string _keyselector;
            private Dictionary<string, XmlElement> keyDictionary = new Dictionary<string, XmlElement>();

            public ElementIndex(string elementpath, string keyselector, XmlElement parent)
            {
                // The selector is evaluated relative to each matched element, and its result type
                // decides how the key text is obtained.
                XPathExpression keySelector = XPathExpression.Compile(keyselector);
                foreach (XmlElement xmlnode in parent.SelectNodes(elementpath).OfType<XmlElement>())
                {
                    var xnav = xmlnode.CreateNavigator();

                    string key;
                    switch (keySelector.ReturnType)
                    {
                        case XPathResultType.Number:
                            // Numeric results, such as from count(child), become the double's
                            // string form, so 3 gives "3".
                            key = xnav.Evaluate(keySelector).ToString();
                            break;
                        case XPathResultType.String:
                            key = ((string)xnav.Evaluate(keySelector)).Trim('\'');
                            break;
                        case XPathResultType.NodeSet:
                            // A node-set selector such as "@id" takes the value of its first node;
                            // First throws when an element has no such node.
                            key = xnav.Select(keySelector).OfType<XPathNavigator>().First().Value;
                            break;
                        default:
                            // Boolean selectors and any other result types are rejected.
                            throw new InvalidOperationException(keySelector.ReturnType.ToString());
                    }

                    // Every indexed element must yield a non-empty key, or building the index
                    // fails.
                    if (string.IsNullOrEmpty(key))
                    {
                        throw new InvalidOperationException("Key not found. ElementPath= " + elementpath + ", SelectNode= " + keyselector);
                    }

                    // Dictionary.Add throws on a duplicate key, so two elements with the same key
                    // make the whole index fail.
                    this.keyDictionary.Add(key, xmlnode);
                }
            }

            public string ElementName
            {
                get
                {
                    return this._elementname;
                }

                private set
                {
                    this._elementname = value;
                }
            }

            public string KeySelector
            {
                get
                {
                    return this._keyselector;
                }

                private set
                {
                    this._keyselector = value;
                }
            }

            public XmlElement Find(string key)
            {
                XmlElement value = null;
                // A key that is absent yields null, the same as a failed SelectSingle.
                var found = this.keyDictionary.TryGetValue(key, out value);
                return value;
            }
        }
    }

    internal class ElementLocator
    {
        private bool _iskey;
        private string _locator;
        private string _keyselector;
        private string _keyvalue;

        public ElementLocator(string locator)
        {
            var splited = locator.Split(new char[] { '(' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string name = splited[0];
            string content = splited[1].Substring(0, splited[1].Length - 1);
            if (name == "xpredicate")
            {
                this.XPredicate = content;
                // Starts as a plain predicate; only the key test below can switch it to a key
                // lookup.
                this.IsKey = false;
                int result;
                // Integer content is positional and always stays a plain predicate.
                if (!int.TryParse(content, out result))
                {
                    if (content.Contains("="))
                    {
                        var v = content.Split(new char[] { '=' });
                        // Only a single plain '=' (not part of !=, <= or >=) counts as a key lookup;
                        // a selector like a=b=c stays plain XPath.
                        if (v.Length == 2 && v[0].TrimEnd('!', '<', '>') == v[0])
                        {
                            // For "@id='a'" the parts are "@id" and "'a'", giving KeySelector
                            // "@id" and KeyValue "a" with spaces and quotes trimmed. This matches
                            // the string ElementIndex reads from each element's id attribute.
                            this.IsKey = true;
                            this.KeySelector = v[0].Trim();
                            this.KeyValue = v[1].Trim(' ', '\'');
                        }
                    }
                }
            }
            else
            {
                // Only the xpredicate form is understood; any other name throws with that name as
                // its message.
                throw new NotImplementedException(name);
            }
        }

        public bool IsKey
        {
            get
            {
                return this._iskey;
            }

            private set
            {
                this._iskey = value;
            }
        }

        public string XPredicate
        {
            get
            {
                return this._locator;
            }

            private set
            {
                this._locator = value;
            }
        }

        public string KeySelector
        {
            get
            {
                return this._keyselector;
            }

            private set
            {
                this._keyselector = value;
            }
        }

        public string KeyValue
        {
            get
            {
                return this._keyvalue;
            }

            private set
            {
                this._keyvalue = value;
            }
        }
    }
}
