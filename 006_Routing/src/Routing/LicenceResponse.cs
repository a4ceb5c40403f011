/*
 * Parses a licence response document into an overall status, an expiry date and one
 * LicenceAreaStatus per area element found under a list element.
 */
using OBBEBEX.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Routing
{
    public class LicenceResponse
    {
        private PrirorioLicenceStatus status;
        private DateTime expiryDate;
        private List<LicenceAreaStatus> licenceAreaStatuses;

        public LicenceResponse(String xml)
        {
            // XElement.Parse throws XmlException on malformed text.
            var root = XElement.Parse(xml);
            this.Status = root.Element(ResourceStrings.GetString(0x2BB8)).ToEnum<PrirorioLicenceStatus>();
            this.ExpiryDate = root.Element(ResourceStrings.GetString(0xA700)).ToDateTimeOrDefault();
            // The list element is required: if it is missing, Element returns null and the
            // Elements call throws NullReferenceException. An empty list element yields an empty
            // list. ToList builds every area now, so one bad area element makes the whole
            // constructor fail.
            this.LicenceAreaStatuses = root.Element(ResourceStrings.GetString(0xA715)).Elements(ResourceStrings.GetString(0xA72E)).Select(area => new LicenceAreaStatus(area)).ToList();
        }

        public PrirorioLicenceStatus Status
        {
            get
            {
                return this.status;
            }
            private set
            {
                this.status = value;
            }
        }

        public DateTime ExpiryDate
        {
            get
            {
                return this.expiryDate;
            }
            private set
            {
                this.expiryDate = value;
            }
        }

        /// <summary>
        /// The List itself is returned, so callers share it and can add or remove entries.
        /// </summary>
        public List<LicenceAreaStatus> LicenceAreaStatuses
        {
            get
            {
                return this.licenceAreaStatuses;
            }
            private set
            {
                this.licenceAreaStatuses = value;
            }
        }
    }
}
