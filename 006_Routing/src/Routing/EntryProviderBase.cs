using System.Collections.Generic;

namespace Routing
{
    /// <summary>
    /// Base of the record wrappers (Feature, ShapeRecord) that read one record of a
    /// ChainAnalyzer, found by its key.
    /// </summary>
    internal abstract class EntryProviderBase
    {
        private readonly ChainAnalyzer analyzer;
        private readonly ColumnKey key;

        protected EntryProviderBase(ChainAnalyzer analyzer, ColumnKey key)
        {
            this.analyzer = analyzer;
            this.key = key;
        }

        /// <summary>
        /// The repeating field groups of the record.
        /// </summary>
        protected abstract List<ValueRecord> Groups { get; }

        /// <summary>
        /// Groups read when the record has none of the first kind, or null.
        /// </summary>
        protected abstract List<ValueRecord> FallbackGroups { get; }

        public ChainAnalyzer Repository
        {
            get { return analyzer; }
        }

        public ColumnKey Key
        {
            get { return key; }
        }

        public Package Package
        {
            get { return analyzer.GetSection(key); }
        }

        protected Package Source
        {
            get { return Package; }
        }

        /// <summary>
        /// The record's identification field: the header field, or the footer field when the
        /// record has no header field.
        /// </summary>
        public ValueRecord Identification
        {
            get
            {
                return analyzer.HasHeaderField(Package)
                    ? Package.Entries.Find(ResourceStrings.GetString(98570))
                    : Package.Entries.Find(ResourceStrings.GetString(98579));
            }
        }
    }
}
