using System.Collections.Generic;
using System.Xml;

namespace Routing
{
    /// <summary>
    /// Attributes of the target that are new or hold another value.
    /// </summary>
    internal class AttributeChangeEdit : DiffEdit
    {
        public AttributeChangeEdit(DiffPath path, List<XmlAttribute> attributes)
            : base(path)
        {
            Attributes = attributes;
        }

        public IReadOnlyList<XmlAttribute> Attributes { get; private set; }
    }
}
