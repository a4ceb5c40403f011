/*
 * Holds one provider's permit entry as values that are only set while the object is built. It is
 * filled either by the four-argument constructor or by FromXml, which uses the empty constructor
 * and then sets each property from an XML element.
 */
using System;
using System.Xml.Linq;

namespace Routing
{
    class ProviderPermit : IPackageInfo
    {
        #region Properties
        /// <summary>
        /// Backs Name, which FromXml fills from the TEMPLATE attribute.
        /// </summary>
        private string _template;
        private Guid _provider;
        private string _userPermit;
        private string _permitTxt;
        #endregion

        public ProviderPermit()
        {
        }

        public ProviderPermit(Guid provider, string name, string userPermit, string permitTxt)
        {
            Provider = provider;
            Name = name;
            UserPermit = userPermit;
            PermitTxt = permitTxt;
        }

        #region Public Properties
        /// <summary>
        /// PROVIDER tag name
        /// </summary>
        public string Name
        {
            get { return _template; }
            private set { _template = value; }
        }
        /// <summary>
        /// PROVIDER tag GUID
        /// </summary>
        public Guid Provider
        {
            get { return _provider; }
            private set { _provider = value; }
        }
        /// <summary>
        /// USER-PERMIT attribute value
        /// </summary>
        public string UserPermit
        {
            get { return _userPermit; }
            private set { _userPermit = value; }
        }
        /// <summary>
        /// uses '-' instead of spaces
        /// </summary>
        public string PermitTxt
        {
            get { return _permitTxt; }
            private set { _permitTxt = value; }
        }
        #endregion

        public static IPackageInfo FromXml(XElement xml)
        {
            ProviderPermit es = new ProviderPermit();
            // A missing TEMPLATE or USER-PERMIT attribute leaves that property null rather than
            // throwing.
            es.Name = (xml.Attribute("TEMPLATE"))?.Value;
            // Guid.Parse throws when the GUID attribute is absent (null input) or not a valid
            // GUID, so this attribute is required.
            es.Provider = Guid.Parse((xml.Attribute("GUID"))?.Value);
            es.UserPermit = (xml.Attribute("USER-PERMIT"))?.Value;
            // Value joins all text inside the element, and each space becomes a hyphen, so "A B"
            // becomes "A-B".
            es.PermitTxt = xml.Value.Replace(" ", "-");
            return es;
        }
    }
}
