/*
 * Builds one licence record from an XML element whose child element names come from
 * ResourceStrings lookups. The string constructor parses text and hands the element to the
 * XElement constructor. That constructor fills the required fields and then the optional "updated
 * to" and licence-flag blocks. The two formatting members turn the stored week and year into
 * display text.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Xml.Linq;
using OBBEBEX.Enums;

namespace Routing
{
    [DebuggerDisplay("{Type} - {Label}")]
    public class LicenceEntry
    {
        #region Constructors

        /// <summary>
        /// Handle, Type, Label and Description are required: a missing child gives a null reference
        /// or parse error, which is rethrown wrapped in a single schema exception. When the
        /// optional blocks are absent, the week, year and date keep their defaults and IsLicenced
        /// stays false.
        /// </summary>
        public LicenceEntry(XElement licence)
        {
            try
            {
                Handle = int.Parse(licence.Element(ResourceStrings.GetString(3759)).Value);
                Type = XmlExtensions2.ToEnum<LicenceAreaType>(licence.Element(ResourceStrings.GetString(3999)));
                Label = licence.Element(ResourceStrings.GetString(4008)).Value;
                Description = licence.Element(ResourceStrings.GetString(4019)).Value;
                XElement updatedTo = licence.Element(ResourceStrings.GetString(4042));
                if (null != updatedTo)
                {
                    UpdatedToWeek = int.Parse(updatedTo.Element(ResourceStrings.GetString(3789)).Value);
                    UpdatedToYear = int.Parse(updatedTo.Element(ResourceStrings.GetString(3802)).Value);
                    // The invariant culture keeps date parsing the same whatever the machine's
                    // regional settings.
                    UpdatedToDate = DateTime.Parse(updatedTo.Element(ResourceStrings.GetString(4061)).Value, CultureInfo.InvariantCulture);
                }
                XElement isLicenced = licence.Element(ResourceStrings.GetString(4070));
                if (null != isLicenced)
                {
                    IsLicenced = XmlExtensions2.IsAffirmative(isLicenced);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Updatable licensed does not comply with application schema", ex);
            }
           
        }

        /// <summary>
        /// XElement.Parse runs in the constructor initializer, before the try block, so malformed
        /// XML throws its own exception rather than the schema one.
        /// </summary>
        public LicenceEntry(string licence) : this(XElement.Parse(licence))
        {
        }

        #endregion

        #region Public
        public int Handle { get; set; }

        public LicenceAreaType Type { get; set; }

        public string Label { get; set; }

        public string Description { get; set; }

        public int UpdatedToWeek { get; set; }

        public int UpdatedToYear { get; set; }

        public DateTime UpdatedToDate { get; set; }

        public override string ToString()
        {
            // The year is printed in full: week 12 of 2023 gives "Label (Updated 52:12 2023)".
            return string.Format("{0} (Updated 52:{1} {2:d2})", Label, UpdatedToWeek, UpdatedToYear);
        }

        public string UpdatedToDescription
        {
            get
            {
                // Only the last two year digits are shown: week 12 of 2023 gives "Updated to 52:12
                // 23". An unlicensed entry yields an empty string.
                return IsLicenced ? $"Updated to 52:{UpdatedToWeek} {UpdatedToYear % 100:d2}" : string.Empty;
            }
        }

        #endregion

        public bool IsLicenced { get; set; }
    }
}
