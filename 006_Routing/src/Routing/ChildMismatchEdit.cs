using System.Xml;

namespace Routing
{
    /// <summary>
    /// The children differ too much to list edit by edit; the whole target element stands in.
    /// </summary>
    internal class ChildMismatchEdit : DiffEdit
    {
        public ChildMismatchEdit(DiffPath path, XmlElement target)
            : base(path)
        {
            Target = target;
        }

        public XmlElement Target { get; private set; }
    }
}
