/*
 * Applies an XML update description to a source XML document. The update document is read once
 * with an XmlReader into a tree of path nodes. Plain elements become SimpleNode steps, and
 * elements that carry a Command attribute in the update namespace become OperationNode entries
 * holding a payload or an attribute list. Once the reader is exhausted, the tree is walked depth
 * first: each node narrows or changes an XmlNodeQuery context, and its children then work within
 * that context. The source document is changed in place during construction, so UpdatedDocument
 * already holds the result when a constructor returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Routing
{
    internal class DocumentTree
    {
        private XmlDocument m_sourceDoc;
        /// <summary>
        /// Unnamed root of the update tree: top-level elements of the update document are added as
        /// its children, and the walk in Apply starts here.
        /// </summary>
        private PathNode m_sourceRootNode = new SimpleNode(null);

        public DocumentTree(Stream sourceDoc, Stream updateDoc)
        {
            m_sourceDoc = new XmlDocument();
            m_sourceDoc.Load(sourceDoc);
            // Parsing ends by applying the update, so the loaded document is already modified when
            // this constructor returns.
            CreateUpdateDescriptionModelFromXml(XmlReader.Create(updateDoc));
        }

        public DocumentTree(XmlDocument m_sourceDoc, XmlDocument m_updateDoc)
        {
            // A deep clone leaves the caller's source document untouched; only the copy receives
            // the updates.
            this.m_sourceDoc = (XmlDocument)m_sourceDoc.CloneNode(true);
            CreateUpdateDescriptionModelFromXml(new XmlNodeReader(m_updateDoc));
        }

        /// <summary>
        /// Namespace of the Locator and Command marker attributes; attributes in it steer the
        /// update and are stripped before any payload reaches the source.
        /// </summary>
        private static string UpdateNamespace = @"http://lorvevel.net/adprogs";

        /// <summary>
        /// Both streams are fully read and the update applied inside this call, so the returned
        /// document is complete.
        /// </summary>
        public static XmlDocument Transform(Stream sourceDoc, Stream updateDoc)
        {
            var doc = new DocumentTree(sourceDoc, updateDoc);
            return doc.UpdatedDocument;
        }

        public static XmlDocument Transform(XmlDocument m_sourceDoc, XmlDocument m_updateDoc)
        {
            var doc = new DocumentTree(m_sourceDoc, m_updateDoc);
            return doc.UpdatedDocument;
        }

        /// <summary>
        /// Returns the source document with the update description applied
        /// </summary>
        public XmlDocument UpdatedDocument
        {
            get
            {
                // Returns the same instance that Apply modified, not a copy.
                return m_sourceDoc;
            }
        }

        private void Apply()
        {
            Apply(m_sourceRootNode, new XmlNodeQuery(m_sourceDoc));
        }

        /// <summary>
        /// A SimpleNode selects matching source nodes, and any other node is cast to OperationNode
        /// and applied. In both cases the returned query becomes the context for every child, so a
        /// child only acts within what its parent selected or produced.
        /// </summary>
        private void Apply(PathNode updateNode, XmlNodeQuery sourceNode)
        {
            XmlNodeQuery newContext;

            if (updateNode is SimpleNode)
            {
                newContext = sourceNode.Select(updateNode as SimpleNode);
            }
            else
            {
                newContext = sourceNode.ApplyNode(updateNode as OperationNode);
            }

            foreach (var child in updateNode.Children)
            {
                Apply(child, newContext);
            }
        }

        private void CreateUpdateDescriptionModelFromXml(XmlReader updateFile)
        {
            // currentNode tracks nesting: descending on an open element and returning to Parent on
            // its end keeps the tree shaped like the update document.
            PathNode currentNode = m_sourceRootNode;
            bool initialized = false;
            using (updateFile)
            {
                // Skips the prolog so the first Element seen is the document element, where the
                // namespace check happens.
                updateFile.MoveToContent();
                while (!updateFile.EOF)
                {
                    switch (updateFile.NodeType)
                    {
                        case XmlNodeType.Element:

                            bool isEmpty = updateFile.IsEmptyElement;
                            string path = updateFile.Name;

                            // Only the first element is checked. It must carry an xmlns:xsi
                            // declaration; otherwise parsing stops with InvalidDataException
                            // before any node is built.
                            if (!initialized)
                            {
                                // Check for valid update first
                                var declaredNamespace = updateFile.GetAttribute("xmlns:xsi");

                                if (declaredNamespace == null)
                                {
                                    throw new InvalidDataException("Update document does not declare XML Schema Instance namespace. Could not validate structure.");
                                }

                                // That was exception already -- this inits first time
                                initialized = true;
                            }

                            // Both attributes are looked up in the update namespace; an element
                            // with neither becomes a path step matched by name alone.
                            string locator = updateFile.GetAttribute("Locator", UpdateNamespace);
                            string command = updateFile.GetAttribute("Command", UpdateNamespace);

                            PathNode newNode;

                            // Without a command, the element is only a path step. Unless it is
                            // self-closing, it becomes the current node until its EndElement moves
                            // back to the parent.
                            if (string.IsNullOrEmpty(command))
                            {
                                if (string.IsNullOrEmpty(locator))
                                {
                                    newNode = new SimpleNode(path);
                                }
                                else
                                {
                                    newNode = new SimpleNode(path, locator);
                                }
                                currentNode.AddChild(newNode);
                                if (!isEmpty)
                                {
                                    currentNode = newNode;
                                }
                                updateFile.Read();
                            }
                            else
                            {
                                // Item1 tells whether ReadElement already consumed the whole
                                // element, in which case the node stays a leaf and currentNode is
                                // unchanged. Otherwise the reader sits on the element's last
                                // attribute, and the node becomes current so nested elements
                                // attach under it.
                                var commandInfo = OperationNode.ReadElement(command, locator, updateFile);
                                currentNode.AddChild(commandInfo.Item2);

                                // The reader is already positioned past the element
                                if (commandInfo.Item1)
                                {
                                    break;
                                }
                                else
                                {
                                    currentNode = commandInfo.Item2;
                                }

                                // A self-closing element produces no EndElement, so the step back
                                // to the parent happens here.
                                if (isEmpty)
                                {
                                    currentNode = currentNode.Parent;
                                    updateFile.Read();
                                }
                            }

                            break;

                        case XmlNodeType.EndElement:

                            // Each EndElement returns one level. Elements consumed by ReadElement
                            // produce no EndElement here, because the reader is already past them.
                            currentNode = currentNode.Parent;
                            updateFile.Read();
                            break;

                        default:
                            // Text, comments, whitespace and the attribute position left by
                            // ReadElement are each passed over with a single Read.
                            updateFile.Read();
                            break;
                    }

                }

                // Apply deeds done!
                Apply();
            }
        }        

        /// <summary>
        /// Base of the update tree: each node knows its parent and ordered children, plus the
        /// element name and optional locator that FullPath combines.
        /// </summary>
        internal abstract class PathNode
        {
            private PathNode m_parent;
            private string m_path;
            private ElementLocator m_locator;
            private List<PathNode> m_children = new List<PathNode>();

            protected PathNode()
            {

            }

            public void AddChild(PathNode newNode)
            {
                // Parent is assigned only here, so a node added to two parents reports the later
                // one.
                newNode.Parent = this;
                m_children.Add(newNode);
            }

            public PathNode Parent
            {
                get
                {
                    return m_parent;
                }
                private set
                {
                    m_parent = value;
                }
            }

            /// <summary>
            /// Read-only wrapper over the live list, so children added later are still visible
            /// through it.
            /// </summary>
            public IReadOnlyList<PathNode> Children => m_children.AsReadOnly();

            public string ElementPath 
            { 
                get
                {
                    return m_path;
                }
                protected set
                {
                    m_path = value;
                }
            }

            public ElementLocator Locator 
            { 
                get
                {
                    return m_locator;
                }
                protected set
                {
                    m_locator = value;
                }
            }

            public string FullPath
            {
                get
                {
                    var path = new StringBuilder();

                    path.Append(ElementPath);

                    if (Locator != null)
                    {
                        path.Append("[");
                        path.Append(Locator.XPredicate);
                        path.Append("]");
                    }

                    return path.ToString();
                }
            }
        }

        /// <summary>
        /// The path comes from the qualified element name, prefix included, whereas OperationNode
        /// takes the local name.
        /// </summary>
        internal class SimpleNode : PathNode
        {
            public SimpleNode(string path)
            {
                ElementPath = path;
            }

            public SimpleNode(string path, string locator)
            {
                ElementPath = path;
                Locator = new ElementLocator(locator);
            }

            public override string ToString()
            {
                return $"({FullPath})";
            }
        }

        /// <summary>
        /// Update element carrying a Command. Depending on the parsed StepOperation, it holds
        /// either a payload element or attribute name/value pairs.
        /// </summary>
        internal class OperationNode : PathNode
        {
            private StepOperation m_operation;
            private XmlElement m_payload;
            private List<Tuple<string, string>> m_attributes = new List<Tuple<string, string>>();

            public OperationNode()
            {
            }

            /// <summary>
            /// Returns whether the reader is already past the element, together with the node. With
            /// Remove, the whole element is read as payload (true). With Attributes, its attributes
            /// are collected and the reader is left on the last one (false), so child elements are
            /// parsed as nested nodes. Otherwise, the element and its content are skipped (true).
            /// </summary>
            internal static Tuple<bool, OperationNode> ReadElement(string command, string locator, XmlReader updateFile)
            {
                OperationNode node = new OperationNode()
                {
                    Operation = new StepOperation(command),
                    ElementPath = updateFile.LocalName
                };

                // Only null is tested here, so an empty Locator attribute still creates an
                // ElementLocator, unlike the plain-step branch, which checks for empty strings.
                if (locator != null)
                {
                    node.Locator = new ElementLocator(locator);
                }

                if (node.Operation.Remove)
                {
                    node.DeserializePayload(updateFile);
                    return Tuple.Create(true, node);
                }
                else
                {
                    if (node.Operation.Attributes)
                    {
                        if (updateFile.HasAttributes)
                        {
                            // Command, Locator and other update-namespace attributes are dropped.
                            // Namespace declarations have their own namespace URI, so they pass
                            // this filter.
                            while (updateFile.MoveToNextAttribute())
                            {
                                if (updateFile.NamespaceURI != UpdateNamespace)
                                {
                                    node.m_attributes.Add(Tuple.Create<string, string>(updateFile.Name, updateFile.Value));
                                }
                            }
                        }
                    }
                    else
                    {
                        updateFile.Skip();
                        return Tuple.Create(true, node);
                    }
                }

                return Tuple.Create<bool, OperationNode>(false, node);
            }

            public IEnumerable<Tuple<string, string>> Attributes => m_attributes;

            /// <summary>
            /// ReadNode consumes the current element with its whole subtree and leaves the reader
            /// on the following node; the temporary XmlDocument only serves as the node's owner.
            /// </summary>
            private void DeserializePayload(XmlReader xmlReader)
            {
                var doc = new XmlDocument();                
                var myXmlNode = doc.ReadNode(xmlReader);
                Payload = (XmlElement) myXmlNode;
            }

            public override string ToString()
            {
                return $"({FullPath} -> {Operation})";
            }

            public StepOperation Operation
            {
                get
                {
                    return m_operation;
                }
                private set
                {
                    m_operation = value;
                }
            }

            private XmlElement Payload
            {
                get
                {
                    return m_payload;
                }
                set
                {
                    m_payload = value;
                }
            }

            /// <summary>
            /// Returns a copy of the payload imported into the document of the given node
            /// </summary>
            public XmlElement CloneInto(XmlNode authorNode)
            {                
                XmlElement importedPayload;

                // An XmlDocument has no OwnerDocument, so it imports directly, while any other
                // node imports through its owner. The deep import copies the payload's entire
                // subtree.
                if (authorNode is XmlDocument)
                {
                    importedPayload = (XmlElement)((XmlDocument)authorNode).ImportNode(Payload, /* deep */ true);
                }
                else
                {
                    importedPayload = (XmlElement)authorNode.OwnerDocument.ImportNode(Payload, /* deep */ true);
                }

                // Remove attributes we defined as an update marker

                foreach (var markerAttribute in importedPayload.Attributes
                    .OfType<XmlAttribute>()
                    .Where(a => a.NamespaceURI == UpdateNamespace || a.NamespaceURI == System.Xml.Linq.XNamespace.Xmlns)
                    .ToList())
                {
                    // The matches were copied with ToList first, because removing attributes while
                    // enumerating the live collection would change it mid-loop. Update markers and
                    // namespace declarations are stripped, so only the payload's own attributes
                    // reach the source.
                    importedPayload.RemoveAttributeNode(markerAttribute);
                }

                return importedPayload;
            }
        }
    }
}
