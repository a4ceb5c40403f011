/*
 * Turns the catalogue file from the install folders into a sorted list of display rows. The
 * constructor reads the catalogue entries and filters them by the purchasable catalogue numbers,
 * if any are given. It orders them by catalogue number and maps each one through
 * CreatePublication. Each row's licence, download and purchase state depends on the permit store,
 * today's date and whether the publication file is on disk. Three flags blank out the licence,
 * purchase and download details.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Routing
{
    internal class PublicationList
    {
        public ObservableCollection<PublicationItem> Publications { get; private set; } = new ObservableCollection<PublicationItem>();

        private IEnumerable<string> _purchasableCatalogNumbers;

        private ContentPaths _installFolders;

        public PublicationList(ManifestIndex store, ContentPaths installFolders, DateTimeOffset today, IEnumerable<string> purchasableCatalogNumbers = null, bool showLicenseAndToken = true, bool showPurchaseAndCancel = true, bool showDownloadAndLastAccessed = true)
        {
            _installFolders = installFolders;

            // A null argument becomes an empty list, which below means no filtering.
            if (purchasableCatalogNumbers == null )
            {
                _purchasableCatalogNumbers = new List<string>();
            }
            else
            {
                _purchasableCatalogNumbers = purchasableCatalogNumbers;
            }
            var publicationEntries = new PublicationIndex(_installFolders.CatalogueFile).Entries;
            // An empty list keeps every entry, and a non-empty one keeps only listed numbers:
            // ["A2"] keeps A2 and drops A10.
            IEnumerable<PublicationEntry> filterResults = (_purchasableCatalogNumbers.Any()) ? publicationEntries.Where(e => (_purchasableCatalogNumbers.Contains(e.CatalogNumber))) : publicationEntries.Where(e => true);
            IOrderedEnumerable<PublicationEntry> sortedEntries = filterResults.OrderBy(keySelector: e => e.CatalogNumber, comparer: new NaturalStringComparer());
            Publications.Clear();
            // Select is lazy, so the file checks and permit lookups for each entry run here while
            // the collection is filled.
            Publications = new ObservableCollection<PublicationItem>(sortedEntries.Select(pubEntry => CreatePublication(pubEntry, store, today, showLicenseAndToken, showPurchaseAndCancel, showDownloadAndLastAccessed)));
        }

        private PublicationItem CreatePublication(PublicationEntry pubEntry, ManifestIndex store, DateTimeOffset today, bool showLicenseAndToken, bool showPurchaseAndCancel, bool showDownloadAndLastAccessed)
        {
            // A row counts as installed only when its publication file exists under the
            // publications path.
            bool installed = File.Exists(Path.Combine(_installFolders.PublicationsPath, pubEntry.PublicationFileName));
            Adept.Aenp.Permit lastPermit = store.ListPermits(pubEntry.CatalogNumber);
            // A null permit means unlicensed. A permit that expires exactly at today counts as
            // expired, because the comparison is strict.
            bool notExpired = lastPermit != null && lastPermit.ExpiryDate > today;
            // A valid permit shows its expiry date in the current culture. Otherwise the row shows
            // the price text when showLicenseAndToken is set, and an empty string when it is not.
            string license = (notExpired) ? lastPermit.ExpiryDate.ToString(CultureInfo.CurrentCulture) : (showLicenseAndToken) ? GetPublicationratingString(pubEntry) : "";
            bool isLicensed = (notExpired) ? true : false;
            // Cancelled publications can be neither downloaded nor bought. Purchase also needs
            // ForSale and no valid permit, and each action is hidden when its flag is off.
            var returnValue = new PublicationItem
            {
                Number = pubEntry.CatalogNumber,
                Publication = pubEntry.DatasetTitle,
                IsLicensed = isLicensed,
                License = license,
                CanDownload = showDownloadAndLastAccessed && !installed && !pubEntry.PublicationCancelled,
                CanPurchase = showPurchaseAndCancel && pubEntry.ForSale && !notExpired && !pubEntry.PublicationCancelled,
            };
            // This is filled whatever the flags are, e.g. 12 gives "12 months".
            returnValue.LicencePeriod = string.Format("{0} months", pubEntry.LicensingPeriodMonths);
            if (installed)
            {
                returnValue.Installed = "Already Installed";
            }
            else
            {
                // An uninstalled row shows the size or "Cancelled" when downloads are shown, and
                // "-" otherwise.
                returnValue.Installed = (showDownloadAndLastAccessed) ? GetPublicationProductSize(pubEntry) : @"-";
            }

            return returnValue;
        }

        private string GetPublicationratingString(PublicationEntry publicationEntry)
        {
            // RRP 120 with currency EUR gives "120 EUR"; an entry that is not for sale or is
            // cancelled gives "N/A".
            if (publicationEntry.ForSale && !publicationEntry.PublicationCancelled)
            {
                return publicationEntry.RRP + " " + publicationEntry.Currency;
            }
            else
            {
                return "N/A";
            }
        }

        private string GetPublicationProductSize(PublicationEntry publicationEntry)
        {
            // Checked first so a cancelled entry never shows a size.
            if (publicationEntry.PublicationCancelled)
            {
                return "Cancelled";
            }

            // Dividing by 1024 turns kilobytes to megabytes: 2,097,152
            // gives 2048.0.
            double sizeMB = publicationEntry.ProductDownloadSizeKB / 1024.0;
            // Gives a leading space, one decimal and the current culture's separator, e.g. 1536 KB
            // gives " 1.5MB".
            return " " + sizeMB.ToString("##0.0", CultureInfo.CurrentCulture) + @"MB";
        }
    }

    /// <summary>
    /// Holds one display row; the three flags default to false until CreatePublication sets them.
    /// </summary>
    public class PublicationItem
    {
        public string Number { get; set; }

        public string Publication { get; set; }

        public string License { get; set; }

        public bool IsLicensed { get; set; } = false;

        public string Installed { get; set; }

        public bool CanDownload { get; set; } = false;

        public bool CanPurchase { get; set; } = false;

        public string LicencePeriod { get; set; }
    }
}
