/*
 * Turns one XML element describing a licence area into a read-only object. The constructor reads
 * five child elements and converts each with an extension helper, and private setters keep the
 * values fixed afterwards.
 */
using OBBEBEX.Enums;
using System;
using System.Text;
using System.Xml.Linq;

namespace Routing
{
    public class LicenceAreaStatus
    {
        private int handle;
        private LicenceAreaType type;
        private String label;
        private String description;
        private Boolean licensed;

        /// <summary>
        /// Instances are built only through this constructor; the properties have no public
        /// setters.
        /// </summary>
        public LicenceAreaStatus(XElement element)
        {
            // Element returns null when a child is missing, so what happens in that case depends
            // on the conversion helpers; the child names come from resource strings, not literals.
            this.Handle = element.Element(ResourceStrings.GetString(0x0EAF)).ToRequiredInt();
            this.Type = element.Element(ResourceStrings.GetString(0xF9F)).ToEnum<LicenceAreaType>();
            this.Label = element.Element(ResourceStrings.GetString(0xFA8)).ToRequiredString();
            this.Description = element.Element(ResourceStrings.GetString(0xFB3)).ToRequiredString();
            this.Licensed = element.Element(ResourceStrings.GetString(0xFE6)).IsAffirmative();
        }

        public int Handle
        {
            get
            {
                return this.handle;
            }
            private set
            {
                this.handle = value;
            }
        }

        public LicenceAreaType Type
        {
            get
            {
                return this.type;
            }
            private set
            {
                this.type = value;
            }
        }

        public String Label
        {
            get
            {
                return this.label;
            }
            private set
            {
                this.label = value;
            }
        }

        public String Description
        {
            get
            {
                return this.description;
            }
            private set
            {
                this.description = value;
            }
        }

        public Boolean Licensed
        {
            get
            {
                return this.licensed;
            }
            private set
            {
                this.licensed = value;
            }
        }

    }
}
