/*
 * Reads one publication from a pair of XML elements. The update element supplies the title, file
 * name, hash, size, status and leased countries, and the dataset element supplies the sale status
 * and world price. The constructor copies each value into a readonly field and checks that both
 * elements name the same catalogue number, so a mispaired entry fails at construction. The
 * properties only return the stored fields.
 */
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    class PublicationEntry
    {
        private readonly string title;
        private readonly string publicationFileName;
        private readonly string publicationHash;
        private readonly string catalogNumber;
        private readonly int productDownloadSizeKB;
        private readonly bool publicationCancelled;
        private readonly bool forSale;
        private readonly int licensingPeriodMonths;
        private readonly string currency;
        private readonly string rrp;
        private readonly bool worldWide;

        public PublicationEntry( XElement updateEntry, XElement datasetEntry )
        {
            // Read first because the check against the dataset below goes through CatalogNumber,
            // which returns this field.
            catalogNumber = updateEntry.Element( "Description" ).Value;

            title = MakePrintable( updateEntry.Element( "Name" ).Value );
            publicationFileName = updateEntry.Element( "FilePath" ).Value;
            publicationHash = updateEntry.Element( "Hash" ).Value;
            // The explicit int conversion of XElement parses the element text and throws if that
            // text is not an integer.
            productDownloadSizeKB = ( int )updateEntry.Element( "FileSize" );
            var value = updateEntry.Element( "ProductAttributes" ).Element( "PublicationStatus" ).Value;
            publicationCancelled = value.Equals( "cancelled", System.StringComparison.InvariantCultureIgnoreCase );

            // Compared case-insensitively. A mismatch means the two elements describe different
            // publications, so construction stops with FormatException.
            if( !datasetEntry.Element( "Description" ).Value.Equals( CatalogNumber, System.StringComparison.InvariantCultureIgnoreCase ) )
                throw new System.FormatException( "Description field in licensing_config.xml input not equal to: " + CatalogNumber );
            // Value is the concatenated text of the whole element, so it equals "forsale" only
            // when ProductAttributes holds no other text.
            var statusValue = datasetEntry.Element( "ProductAttributes" ).Value;
            forSale = statusValue.Equals( "forsale", System.StringComparison.InvariantCultureIgnoreCase );

            var worldPriceInfo = datasetEntry.Element( "LicenseConfig" ).Element( "WorldPriceInfo" );
            currency = worldPriceInfo.Element( "Currency" ).Value;
            rrp = worldPriceInfo.Element( "RRP" ).Value;
            licensingPeriodMonths = ( int )worldPriceInfo.Element( "Duration" ).Element( "Months" );
            // True when ISO3166Countries has no child elements, meaning no leased countries are
            // listed.
            worldWide = !updateEntry.Element( "LeasedCountries" ).Element( "ISO3166Countries" ).Elements().Any();
        }

        string MakePrintable( string title )
        {
            // Removes the fixed chart-type prefix wherever it appears, then trims, so "Admiralty
            // Raster Navigational Chart (Raster Chart) Dover Strait" becomes "Dover Strait".
            return title.Replace( "Admiralty Raster Navigational Chart (Raster Chart) ", string.Empty ).Trim();
        }

        public string DatasetTitle { get { return title; } }
        public string PublicationFileName { get { return publicationFileName; } }
        public string PublicationHash { get { return publicationHash; } }
        public string CatalogNumber { get { return catalogNumber; } }
        public int ProductDownloadSizeKB { get { return productDownloadSizeKB; } }
        public bool PublicationCancelled { get { return publicationCancelled; } }
        public bool ForSale { get { return forSale; } }
        public int LicensingPeriodMonths { get { return licensingPeriodMonths; } }
        public string Currency { get { return currency; } }
        public string RRP { get { return rrp; } }
        public bool WorldWide { get { return worldWide; } }
    }
}
