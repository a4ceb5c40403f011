/*
 * Exposes one ChainAnalyzer as read-only properties and feature queries. Each getter either
 * forwards to the analyzer or looks up a named entry in the analyzer's file or current record and
 * reads one item from it. Nothing is cached, so every access repeats the lookup and reflects what
 * the analyzer holds at that moment. Query methods map the analyzer's ColumnKey sequences to new
 * Feature or ShapeRecord wrappers, lazily except where noted. GradeLevel, TimeSlot and Tier are
 * all derived from KindCode, which is itself re-read from the file record on each use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing {
    internal class DelegatingView {
        /// <summary>
        /// Set once in the constructor and never reassigned. Besides the Analyzer property, it is
        /// reachable from derived types and from the rest of the assembly.
        /// </summary>
        protected internal readonly ChainAnalyzer inner;

        /// <summary>
        /// There is no null check, so a null analyzer surfaces only as a NullReferenceException on
        /// the first member access.
        /// </summary>
        public DelegatingView(ChainAnalyzer analyzer) {
            inner = analyzer;
        }

        public uint Number {
            get { return inner.MaintenanceNumber; }
        }

        public uint Edition {
            get { return (uint)inner.CurrentRecord.EditionNumber; }
        }

        public DescriptiveRecord Description {
            get { return inner.FileRecord; }
        }

        public string Name {
            get { return inner.ProductCode; }
        }

        public uint IdentifierValue {
            // Getters of this shape find the same named entry in SecondaryPackage on every call
            // and convert one item of it. A missing entry or item is not handled here.
            get { return inner.FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(ResourceStrings.GetString(150065)).AsUnsigned(); }
        }

        public uint CategoryCode {
            // This getter and SubCategoryCode pass a plain number to GetItem where their
            // neighbours pass a resource-string key.
            get { return inner.FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(10).AsUnsigned(); }
        }

        public BinaryState State {
            // A new BinaryState is built from the raw unsigned item on each access.
            get { return new BinaryState(inner.FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(ResourceStrings.GetString(150074)).AsUnsigned()); }
        }

        public ColumnKey FirstKey {
            get { return inner.DataObject; }
        }

        public ColumnKey LastKey {
            get { return inner.Dsid; }
        }

        public string Title {
            get { return inner.ProductName; }
        }

        public CheckStatus PrimaryCheck {
            get { return new CheckStatus(inner.FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(ResourceStrings.GetString(150083)).AsUnsigned()); }
        }

        public int Count {
            get { return inner.ProductEdition; }
        }

        public Orientation Orientation {
            get { return inner.ProductUpdateNumber; }
        }

        public CheckStatus SecondaryCheck {
            get { return new CheckStatus(inner.FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(ResourceStrings.GetString(150092)).AsUnsigned()); }
        }

        public uint UpdateCode {
            get { return inner.FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(ResourceStrings.GetString(150101)).AsUnsigned(); }
        }

        public RenderOptions RenderOptions {
            get { return inner.ProductType; }
        }

        public bool IsCancelled {
            get { return inner.IsCancelled; }
        }

        public System.Nullable<DateTime> IssueDate {
            get { return inner.CreateDateTime; }
        }

        public string SourceText {
            // The entry name matches the one Label and the Kind properties read, but this getter
            // reads it from CurrentRecord instead of FileRecord.
            get { return inner.CurrentRecord.Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(150110)).AsString(); }
        }

        public RecordFieldReader LastReader {
            // Takes the last element of MaintenanceHistory, or the type's default value when the
            // history is empty.
            get { return inner.MaintenanceHistory.LastOrDefault(); }
        }

        public uint Revision {
            // Comes from CurrentRecord.UpdateNumber, while Scale forwards the analyzer's own
            // UpdateNumber, so the two can come from different sources.
            get { return (uint)inner.CurrentRecord.UpdateNumber; }
        }

        public CheckStatus TertiaryCheck {
            get { return new CheckStatus(inner.FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(ResourceStrings.GetString(150119)).AsUnsigned()); }
        }

        public Agency Agency {
            get { return inner.ProducingAgency; }
        }

        public string Comment {
            get { return inner.CsdVersion; }
        }
        
        public int Extent1 {
            get { return inner.UpdateFileCount; }
        }

        public int Extent2 {
            get { return inner.NewRecordCount; }
        }

        public int Extent3 {
            get { return inner.CommentToExistingCount; }
        }

        public int Extent4 {
            get { return inner.CommentToDeleteCount; }
        }

        public int Extent5 {
            get { return inner.ReplacementCount; }
        }

        public int Extent6 {
            get { return inner.ReplacementCommentToExistingCount; }
        }

        public int Extent7 {
            get { return inner.ReplacementCommentToDeleteCount; }
        }

        public int Extent8 {
            get { return inner.DeletedRecordCount; }
        }

        public SlotInfo PrimarySlot
        {
            get { return new SlotInfo(inner.FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(ResourceStrings.GetString(150128)).AsUnsigned()); }
        }

        public uint SubCategoryCode {
            // Reads from the same entry as CategoryCode, using the numeric item key 11 instead of
            // 10.
            get { return inner.FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(11).AsUnsigned(); }
        }

        public System.Nullable<DateTime> UpdateDate
        {
            get { return inner.UpdateDate; }
        }

        public string Label {
            get { return inner.FileRecord.Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(150137)).AsString(); }
        }
        
        public int Scale {
            get { return inner.UpdateNumber; }
        }

        public IList<ValidationFinding> Findings
        {
            get { return inner.CheckResults; }
        }

        public IReadOnlyList<PointRoute> CoverageAreas
        {
            get { return inner.Base_M_COVRCATCOV1_Areas; }
        }

        public IReadOnlyDictionary<int, IReadOnlyList<PointRoute>> CoverageAreasByLevel
        {
            get { return inner.PointAreasByKey; }
        }

        public SlotInfo SecondarySlot {
            get { return new SlotInfo(inner.FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(ResourceStrings.GetString(150146)).AsUnsigned()); }
        }

        public double ScaleFactor {
            get { return inner.FileRecord.Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(150155)).AsDouble(); }
        }

        public uint KindCode {
            get { return inner.FileRecord.Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(150164)).AsUnsigned(); }
        }

        public string KindName {
            get { return inner.FileRecord.Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(150173)).AsString(); }
        }

        public string KindVariant {
            get { return inner.FileRecord.Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(150182)).AsString(); }
        }

        public ChannelKind ChannelKind {
            // The unsigned item is cast to int and then to the enum, with no check that the number
            // names a defined ChannelKind member.
            get { return (ChannelKind)(int)inner.FileRecord.Record.Entries.Find(ResourceStrings.GetString(150191)).GetItem(ResourceStrings.GetString(150200)).AsUnsigned(); }
        }

        public string Identifier {
            get { return inner.FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(ResourceStrings.GetString(150011)).AsString(); }
        }

        public GradeLevel GradeLevel
        {
            // Computed on each read, and it throws for KindCode values that ComputeGradeLevel does
            // not handle.
            get { return ComputeGradeLevel(); }
        }

        public TimeSlot TimeSlot
        {
            // Returns Slot0 for any KindCode outside 51–57, but it can throw when KindCode is 57.
            get { return ComputeTimeSlot(); }
        }

        public System.Nullable<int> Tier {
            get { return ComputeTier(); }
        }

        public ChainAnalyzer Analyzer {
            get { return inner; }
        }
        
        public void Dispatch(GeometryFactory factory) {
            // Only hands the factory to the analyzer; this view keeps no reference to it.
            inner.SetPointFactory(factory);
        }

        public IEnumerable<Feature> GetEntries()
        {
            // Lazy: the analyzer's linked nodes are enumerated, and Features created, only when
            // the result is iterated.
            return GetEntries(inner.GetLinkedNodes());
        }

        public IEnumerable<Feature> GetEntries(uint code) {
            return GetEntries(inner.GetNodesByCode(code));
        }

        public IEnumerable<Feature> GetEntries(IEnumerable<uint> codes) {
            return GetEntries(inner.GetNodesByCodes(codes));
        }
        
        public IEnumerable<Feature> GetEntries(uint nodeCode, uint entryCode, string value) {
            // Keeps a feature when any of its entries matches both entryCode and value exactly. The
            // string comparison is ordinal and case-sensitive. The result is lazy and re-evaluated
            // on every enumeration.
            return GetEntries(nodeCode).Where(feature => feature.GetEntries().FirstOrDefault(code => (code.Code == entryCode) && (code.Value == value)) != null);
        }

        public IEnumerable<Feature> GetEntries(uint nodeCode, SampleStatus primitive) {
            // Keeps the features of the given node code whose Primitive equals the argument
            // exactly.
            return GetEntries(nodeCode).Where(feature => (feature.Primitive == primitive));
        }
        
        public IEnumerable<Feature> GetEntries(uint entryCode, string value) {
            // Same test as the overload above, but it scans all linked features instead of only
            // those with the given node code. Here entryCode is the entry code, not a node code.
            return GetEntries().Where(feature => feature.GetEntries().FirstOrDefault(code => (code.Code == entryCode) && (code.Value == value)) != null);
        }

        public IEnumerable<Feature> GetEntries(SortOrder3 a) {
            return GetEntries(inner.GetFilteredNodes(a));
        }
        
        public IEnumerable<Feature> GetEntries(SampleStatus role) {
            return GetEntries(inner.GetNodesByRole(role));
        }

        public IEnumerable<Feature> GetEntries(Category2 category)
        {
            return GetEntries(inner.GetNodesByCategory(category));
        }

        public IEnumerable<Feature> GetPrefixedEntries() {
            // Unlike the other queries, ToArray materializes the result. The features are created
            // once, at call time, and the returned array is a fixed snapshot.
            return GetEntries().Where(a => a.Primitive == SampleStatus.High || a.Primitive == SampleStatus.Medium || a.Primitive == SampleStatus.Low).ToArray();
        }

        public IEnumerable<Feature> GetAllEntries() {
            // Concatenates the nodes for each code in DiagnosticCode.ReservedCodes, in that order.
            // No Distinct is applied, so a key returned for two codes yields two features.
            return GetEntries(DiagnosticCode.ReservedCodes.SelectMany(a => GetCodeNodes(a)));
        }

        public ShapeRecord CreateRecord(ColumnKey key)
        {
            return new ShapeRecord(inner, key);
        }

        public Feature CreateEntry(ColumnKey key)
        {
            return new Feature(inner, key);
        }

        public EntryProviderBase CreateEntryFor(ColumnKey key) {
            // The header check comes first, so a section that has both a header and a footer field
            // yields a Feature, not a ShapeRecord.
            var section = inner.GetSection(key);
            if (inner.HasHeaderField(section)) {
                return CreateEntry(key);
            }
            if (inner.HasFooterField(section)) {
                return CreateRecord(key);
            }

            // Reached when the section has neither field, so every key passed in must belong to a
            // section with one of them.
            throw new Exception(ResourceStrings.GetString(150209));
        }

        public IEnumerable<ShapeRecord> GetRecords(uint phase) {
            // Lazy like GetEntries; a ShapeRecord is created per key on each enumeration.
            return GetRecords(inner.GetNodesForPhase(phase));
        }

        public IEnumerable<ShapeRecord> GetRecords() {
            return GetRecords(inner.GetAllNodes());
        }

        public System.Tuple<ColumnKey, DiagnosticCode, int> LookupTuple(Category2 category) {
            // Returns null for a category that has no entry, instead of throwing as the dictionary
            // indexer would.
            Dictionary<Category2, System.Tuple<ColumnKey, DiagnosticCode, int>> lookup = inner.UpiLookup;
            if (lookup.ContainsKey(category)) {
                return lookup[category];
            }

            return null;
        }

        private IEnumerable<Feature> GetEntries(IEnumerable<ColumnKey> keys)
        {
            // Uses CreateEntry as a method group, so every enumeration builds fresh Feature
            // objects. Two passes over the same result therefore give distinct instances.
            return keys.Select(CreateEntry);
        }

        private IEnumerable<ShapeRecord> GetRecords(IEnumerable<ColumnKey> keys) {
            return keys.Select(CreateRecord);
        }

        private GradeLevel ComputeGradeLevel() {
            // KindCode is re-read for each test. For example, 1 gives Option0, 80 gives Option1,
            // and 54 falls in 51–57 and gives Option2. A value such as 50 or 58 reaches the throw.
            if (KindCode == 1) {
                return GradeLevel.Option0;
            }
            
            if (KindCode == 80) {
                return GradeLevel.Option1;
            }

            if ((KindCode >= 51) && (KindCode <= 57)) {
                return GradeLevel.Option2;
            }

            throw new Exception(ResourceStrings.GetString(150254));
        }

        private TimeSlot ComputeTimeSlot() {
            // The slot order does not follow the codes: for example, 53 gives Slot3 and 54 gives
            // Slot1. Any code other than 51–57, including 1 and 80, gives Slot0.
            switch(KindCode) {
                case 51:
                    return TimeSlot.Slot4;

                case 52:
                    return TimeSlot.Slot5;

                case 53:
                    return TimeSlot.Slot3;

                case 54:
                    return TimeSlot.Slot1;

                case 55:
                    return TimeSlot.Slot2;

                case 56:
                    return TimeSlot.Slot6;

                case 57: {
                    // The variant is upper-cased with the invariant culture, then compared with ==
                    // (ordinal). A match therefore needs the resource string to be upper case too.
                    // A null KindVariant throws here.
                    var variant = KindVariant.ToUpperInvariant();
                    if (variant == ResourceStrings.GetString(150345)) {
                        return TimeSlot.Slot7;
                    }
                    if (variant == ResourceStrings.GetString(150352)) {
                        return TimeSlot.Slot8;
                    }
                    if (a == ResourceStrings.GetString(150359)) {
                        return TimeSlot.Slot9;
                    }
                    if (a == ResourceStrings.GetString(150366)) {
                        return TimeSlot.Slot1;
                    }
                    if (variant == ResourceStrings.GetString(150373)) {
                        return TimeSlot.Slot10;
                    }
                    if (variant == ResourceStrings.GetString(150380)) {
                        return TimeSlot.Slot11;
                    }
                    if (variant == ResourceStrings.GetString(150387)) {
                        // Some variants share a slot with a fixed code: this one matches code 53's
                        // Slot3, and a later one matches code 56's Slot6.
                        return TimeSlot.Slot3;
                    }
                    if (variant == ResourceStrings.GetString(150394)) {
                        return TimeSlot.Slot12;
                    }
                    if (variant == ResourceStrings.GetString(150401)) {
                        return TimeSlot.Slot13;
                    }
                    if (variant == ResourceStrings.GetString(150408)) {
                        return TimeSlot.Slot14;
                    }
                    if (variant == ResourceStrings.GetString(150415)) {
                        return TimeSlot.Slot15;
                    }
                    if (variant == ResourceStrings.GetString(150422)) {
                        return TimeSlot.Slot16;
                    }
                    if (variant == ResourceStrings.GetString(150429)) {
                        return TimeSlot.Slot17;
                    }
                    if (variant == ResourceStrings.GetString(150436)) {
                        return TimeSlot.Slot18;
                    }
                    if (variant == ResourceStrings.GetString(150443)) {
                        return TimeSlot.Slot19;
                    }
                    if (variant == ResourceStrings.GetString(150450)) {
                        return TimeSlot.Slot6;
                    }
                    if (variant == ResourceStrings.GetString(150457)) {
                        return TimeSlot.Slot20;
                    }
                    if (variant == ResourceStrings.GetString(150464)) {
                        return TimeSlot.Slot21;
                    }
                    // A code-57 file whose variant matches none of the tests above ends here, so
                    // TimeSlot throws instead of returning a default.
                    throw new Exception(ResourceStrings.GetString(150471));
                }
                
                default:
                    return TimeSlot.Slot0;
            }
        }
        
        private System.Nullable<int> ComputeTier() {
            // Follows the same ranges as ComputeGradeLevel: 51–56 give 2 and 57 gives 3. Unlike
            // GradeLevel, the codes 1 and 80 and any others give null instead of throwing.
            switch(KindCode) {
                case 51:
                case 52:
                case 53:
                case 54:
                case 55:
                case 56:
                    return 2;

                case 57:
                    return 3;

                default:
                    return null;
            }
        }

        private IEnumerable<ColumnKey> GetCodeNodes(uint code) {
            // Used only as the per-code selector in GetAllEntries.
            return inner.GetNodesByCode(code);
        }
    }
}
