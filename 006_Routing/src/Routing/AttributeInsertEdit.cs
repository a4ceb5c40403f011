using System.Collections.Generic;
using System.Xml;

namespace Routing
{
    /// <summary>
    /// Attributes of the source that the target does not have.
    /// </summary>
    internal class AttributeInsertEdit : DiffEdit
    {
        public AttributeInsertEdit(DiffPath path, XmlAttribute[] attributes)
            : base(path)
        {
            Attributes = attributes;
        }

        public IReadOnlyList<XmlAttribute> Attributes { get; private set; }
    }
}
