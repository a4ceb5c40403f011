using System.Xml;

namespace Routing
{
    /// <summary>
    /// A target element without a source counterpart, placed after its previous sibling (none
    /// when it comes first).
    /// </summary>
    internal class NodeMoveEdit : DiffEdit
    {
        public enum MoveKind
        {
            Unchanged,
            Moved,
        }

        public NodeMoveEdit(DiffPath path, XmlElement element, MoveKind kind, XmlNode previousSibling)
            : base(path)
        {
            Element = element;
            Kind = kind;
            PreviousSibling = previousSibling;
        }

        public XmlElement Element { get; private set; }

        public MoveKind Kind { get; private set; }

        public XmlNode PreviousSibling { get; private set; }
    }
}
