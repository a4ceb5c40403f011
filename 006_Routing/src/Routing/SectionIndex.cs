/*
 * Reads every remaining package from a RecordReader at construction and keeps them alongside the
 * reader's data descriptive record. On request it turns the stored packages into ResourceSettings
 * or CatalogEntry lists.
 */
using System.Collections.Generic;

namespace Routing
{
    class SectionIndex
    {
        readonly DataFile dataDescriptor;
        readonly List<Package> packages = new List<Package>();

        public SectionIndex( RecordReader reader )
        {
            dataDescriptor = reader.DataDescriptiveRecord;

            Package package;
            // Loading stops at the first null from ReadNextRecord, so every package up to that
            // point is held before either build method runs.
            while ((package = reader.ReadNextRecord()) != null)
            {
                packages.Add( package );
            }
        }

        public DataFile DataDescriptor
        {
            get { return dataDescriptor; }
        }

        /// <summary>
        /// Returns a new list on each call with one ResourceSettings per package in read order.
        /// </summary>
        public List<ResourceSettings> BuildSummaries()
        {
            List<ResourceSettings> records = new List<ResourceSettings>();

            foreach (Package record in packages)
            {
                records.Add(new ResourceSettings(record));
            }
            return records;
        }

        /// <summary>
        /// The packages read as catalogue directory records, in read order.
        /// </summary>
        public List<CatalogEntry> BuildCatalogEntries()
        {
            List<CatalogEntry> entries = new List<CatalogEntry>();

            foreach (Package record in packages)
            {
                entries.Add(new CatalogEntry(record));
            }
            return entries;
        }
    }

}
