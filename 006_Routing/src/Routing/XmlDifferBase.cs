using System.Collections.Generic;
using System.Xml;

namespace Routing
{
    /// <summary>
    /// Compares a source document with a target document and lists the edits that turn one into
    /// the other.
    /// </summary>
    internal abstract class XmlDifferBase
    {
        protected XmlDifferBase(XmlDocument source, XmlDocument target)
        {
            Source = source;
            Target = target;
        }

        public XmlDocument Source { get; private set; }

        public XmlDocument Target { get; private set; }

        internal abstract IEnumerable<DiffEdit> GetEdits();
    }
}
