using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Adept.Aenp;

namespace Routing
{
    /// <summary>
    /// The content of the e-publication permits certificate: the publications of the installed
    /// catalogue that this machine holds a permit for, each with its expiry, and the held ones
    /// whose permit has run out, listed as limitations.
    /// </summary>
    internal class PermitReport2
    {
        private readonly string vesselName;
        private readonly string vesselCode;
        private readonly DateTime created;

        public PermitReport2(ContentPaths folders, ManifestIndex permits, ProductProfile distributor, string vesselName, string vesselCode)
        {
            Distributor = distributor;
            this.vesselName = vesselName;
            this.vesselCode = vesselCode;
            created = DateTime.UtcNow;
            List<BookExpiry> held = new List<BookExpiry>();
            List<BookExpiry> expired = new List<BookExpiry>();
            // Publications without a permit on this machine are left out of both lists.
            foreach (PublicationEntry entry in new PublicationIndex(folders.CatalogueFile).Entries)
            {
                Permit permit = permits == null ? null : permits.RetrievePermit(entry.CatalogNumber);
                if (permit == null)
                {
                    continue;
                }
                BookExpiry book = new BookExpiry(entry.CatalogNumber, entry.DatasetTitle, permit.ExpiryDate);
                if (permit.ExpiryDate > created)
                {
                    held.Add(book);
                }
                else
                {
                    expired.Add(book);
                }
            }
            BooksAndExpiry = held;
            LimitationList = expired;
        }

        public ProductProfile Distributor { get; }

        public IList<BookExpiry> BooksAndExpiry { get; }

        public IList<BookExpiry> LimitationList { get; }

        /// <summary>
        /// Formatted text: the application, the vessel and the date of the certificate.
        /// </summary>
        public string BuildSummary()
        {
            string vessel = string.Join(" ", new[] { vesselName, vesselCode }.Where(s => !string.IsNullOrWhiteSpace(s)));
            return "<b>" + Distributor.ApplicationName + "</b><br/>"
                + (vessel.Length > 0 ? vessel + "<br/>" : string.Empty)
                + created.ToString("d MMMM yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formatted text: one line per publication whose permit has expired.
        /// </summary>
        public string FormatLimitations()
        {
            return "<b>Expired permits</b><br/>" + string.Join("<br/>", LimitationList.Select(b =>
                b.Code + " " + b.Label + " (" + b.EffectiveDate.ToString("d MMMM yyyy", CultureInfo.InvariantCulture) + ")"));
        }
    }

    /// <summary>
    /// One publication of the certificate and the expiry of its permit.
    /// </summary>
    internal class BookExpiry
    {
        public BookExpiry(string code, string label, DateTime effectiveDate)
        {
            Code = code;
            Label = label;
            EffectiveDate = effectiveDate;
        }

        public string Code { get; }

        public string Label { get; }

        public DateTime EffectiveDate { get; }
    }
}
