/*
 * Represents one version record of a data series, parsed from XML by FromXml with the owning
 * series passed in as Cell. The version number comes from two integer elements, and the dates are
 * nullable and parsed with a fixed format string. Every matching descendant becomes a NamedSize
 * entry. ToString combines the owning series' text with the version number and with base or
 * withdrawal markers.
 */
namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;

    internal class SeriesVersion : IRateRecord
    {
        private MajorMinorVersion versionNumber;
        private bool isBase;
        private bool isWithdrawal;
        private List<NamedSize> entries;
        /// <summary>
        /// Back-reference to the owning series, set by FromXml; ToString prints it first.
        /// </summary>
        private IDataSeries cell;
        private DateTime? issueDate;
        private DateTime? applicationDate;

        public SeriesVersion()
        {
        }

        internal static SeriesVersion FromXml(IDataSeries series, XElement element)
        {
            SeriesVersion version = new SeriesVersion { Cell = series };
            // Both numbers are read with int.Parse and combined into one MajorMinorVersion, which
            // gives versions their ordering.
            version.VersionNumber = new MajorMinorVersion(
                GeneralExtensions2.GetElementValueAs<int>(element, ResourceStrings.GetString(375391), int.Parse),
                GeneralExtensions2.GetElementValueAs<int>(element, ResourceStrings.GetString(375406), int.Parse));
            version.IsBase = GeneralExtensions2.GetElementBool(element, ResourceStrings.GetString(375423));
            version.IsWithdrawal = GeneralExtensions2.GetElementBool(element, ResourceStrings.GetString(375436));
            // Dates go through GetElementValueOrNull into nullable fields; any text present is
            // parsed with ParseExact against one shared format string and the helper's culture, so
            // any other layout throws FormatException.
            version.IssueDate = GeneralExtensions2.GetElementValueOrNull<DateTime>(element, ResourceStrings.GetString(375461),
                (text, culture) => DateTime.ParseExact(text, ResourceStrings.GetString(372047), culture));
            version.ApplicationDate = GeneralExtensions2.GetElementValueOrNull<DateTime>(element, ResourceStrings.GetString(375480),
                (text, culture) => DateTime.ParseExact(text, ResourceStrings.GetString(372047), culture));
            // Descendants searches at every depth, not only among direct children, so nested entry
            // elements are collected too, in document order; each size is parsed as a long.
            version.entries = new List<NamedSize>(element.Descendants(ResourceStrings.GetString(375511)).Select(
                attachment => new NamedSize(
                    GeneralExtensions2.GetElementValue(attachment, ResourceStrings.GetString(11696)),
                    GeneralExtensions2.GetElementValueAs<long>(attachment, ResourceStrings.GetString(3871), long.Parse))));
            return version;
        }

        public MajorMinorVersion VersionNumber
        {
            get { return versionNumber; }
            private set { versionNumber = value; }
        }

        public bool IsBase
        {
            get { return isBase; }
            private set { isBase = value; }
        }

        public bool IsWithdrawal
        {
            get { return isWithdrawal; }
            private set { isWithdrawal = value; }
        }

        public IReadOnlyList<NamedSize> Entries
        {
            // AsReadOnly wraps the list without copying it, so callers see later contents but
            // cannot change them.
            get { return entries.AsReadOnly(); }
        }

        public IDataSeries Cell
        {
            get { return cell; }
            internal set { cell = value; }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Append(object) calls the series' ToString, which for DataSeries is its Name.
            builder.Append(Cell);
            builder.Append(ResourceStrings.GetString(375524));
            builder.Append(VersionNumber);
            if (IsBase)
            {
                builder.Append(ResourceStrings.GetString(375529));
            }
            if (IsWithdrawal)
            {
                builder.Append(ResourceStrings.GetString(375538));
            }
            return builder.ToString();
        }

        public DateTime? IssueDate
        {
            get { return issueDate; }
            private set { issueDate = value; }
        }

        public DateTime? ApplicationDate
        {
            get { return applicationDate; }
            private set { applicationDate = value; }
        }
    }
}
