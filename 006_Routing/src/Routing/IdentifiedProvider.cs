/*
 * Holds a provider identity: a Guid plus a name, a description and an encrypted flag, built from
 * XML by FromXml or directly from a Guid or its text. It overrides neither Equals nor GetHashCode,
 * so two instances with the same Guid stay distinct.
 */
namespace Routing
{
    using System;
    using System.Xml.Linq;

    internal class IdentifiedProvider : IPackageInfo2
    {
        private Guid guid;
        private string name;
        private string description;
        private bool encrypted;

        internal IdentifiedProvider(string guid)
        {
            // Guid.Parse throws FormatException on text that is not a valid Guid.
            Guid = Guid.Parse(guid);
        }

        internal IdentifiedProvider(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid
        {
            get { return guid; }
            private set { guid = value; }
        }

        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        public string Description
        {
            get { return description; }
            private set { description = value; }
        }

        public bool Encrypted
        {
            get { return encrypted; }
            private set { encrypted = value; }
        }

        public override string ToString()
        {
            return Guid.ToString();
        }

        internal static IPackageInfo2 FromXml(XElement element)
        {
            // The parse lambda ignores the culture the helper supplies, since Guid text has no
            // culture-specific form; this object initializer can reach the private setters because
            // it sits inside the class.
            return new IdentifiedProvider(GeneralExtensions2.GetElementValueAs<Guid>(element, ResourceStrings.GetString(22473), (text, culture) => Guid.Parse(text)))
            {
                Name = GeneralExtensions2.GetElementValue(element, ResourceStrings.GetString(11696)),
                Encrypted = GeneralExtensions2.GetElementBool(element, ResourceStrings.GetString(375547)),
                Description = GeneralExtensions2.GetElementValue(element, ResourceStrings.GetString(4019))
            };
        }
    }
}
