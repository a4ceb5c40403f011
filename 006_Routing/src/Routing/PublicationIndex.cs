/*
 * Loads a publication catalogue from XML and answers lookups by catalogue number. A missing file
 * gives an empty index with an empty FileIdentifier instead of an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    class PublicationIndex
    {
        string fileIdentifier;
        List<PublicationEntry> entries = new List<PublicationEntry>();

        public PublicationIndex( string updateXmlPath )
        {
            fileIdentifier = string.Empty;
            if( File.Exists( updateXmlPath ) )
            {
                XElement xElement = XElement.Load( updateXmlPath );
                fileIdentifier = xElement.Element( "AdmiraltyProductRepo" ).Element( "FileIdentifier" ).Value;
                var updates = xElement.Descendants( "ProductUpdate" );
                var datasets = xElement.Descendants( "Dataset" );

                // Pairs the nth ProductUpdate with the nth Dataset in document order. Extra
                // elements in the longer sequence are dropped, and a misaligned pair throws
                // FormatException from the PublicationEntry constructor when ToList runs.
                var zipped = updates.Zip( datasets, ( update, dataset ) => new PublicationEntry( update, dataset ) );
                entries = zipped.ToList();
            }
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<PublicationEntry> Entries { get { return entries; } }
        public string FileIdentifier { get { return fileIdentifier; } }

        public PublicationEntry GetEntryByCatalogNumber( string catalogueNumber )
        {
            var entry = Entries.FirstOrDefault( e => e.CatalogNumber.Equals( catalogueNumber, System.StringComparison.InvariantCultureIgnoreCase ) );
            // Unlike TryGetEntryByCatalogNumber, this treats an unknown number as an error. Both
            // return the first case-insensitive match.
            if( entry == null )
                throw new NullReferenceException( "Is not possible not to have this entry in the configuration file: " + catalogueNumber );

            return entry;
        }

        internal bool TryGetEntryByCatalogNumber( string catalogueNumber, out PublicationEntry datasetEntry )
        {
            datasetEntry = Entries.FirstOrDefault( e => e.CatalogNumber.Equals( catalogueNumber, System.StringComparison.InvariantCultureIgnoreCase ) );
            return datasetEntry != null;
        }
    }
}
