using System.Collections.Generic;
using System.Linq;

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
        /// The second kind of repeating field groups, read after the first, or null when the
        /// record has no second kind.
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

        /// <summary>
        /// Whether the analyzer holds a record under this key.
        /// </summary>
        public bool Exists
        {
            get { return analyzer.ContainsSection(key); }
        }

        public bool HasObjectClass
        {
            get { return Identification != null; }
        }

        public uint RecordVersion
        {
            get { return Identification.GetItem(ResourceStrings.GetString(152034)).AsUnsigned(); }
        }

        /// <summary>
        /// Read the way ChainAnalyzer.GetRecordKind reads it.
        /// </summary>
        public SpeedBand UpdateInstruction
        {
            get { return (SpeedBand)((int)Identification.GetItem(ResourceStrings.GetString(152043)).AsUnsigned()); }
        }

        /// <summary>
        /// The code and value rows of the record's groups, the first kind before the second, in
        /// stored order.
        /// </summary>
        public IEnumerable<DicomTag> GetEntries()
        {
            List<ValueRecord> groups = Groups;
            if (FallbackGroups != null)
            {
                groups = groups.Concat(FallbackGroups).ToList();
            }
            foreach (ValueRecord group in groups)
            {
                foreach (TaggedValueList row in group.Sections)
                {
                    yield return new DicomTag(row[0].AsUnsigned(), row[1].AsString());
                }
            }
        }

        /// <summary>
        /// The first entry with the code; false, with a null entry, when there is none.
        /// </summary>
        public bool TryGetEntry(uint code, out DicomTag entry)
        {
            entry = GetEntries().FirstOrDefault(candidate => candidate.Code == code);
            return entry != null;
        }
    }
}
