/*
 * Keeps the analyzer's record bookkeeping in step as records are removed, deleted or have field
 * elements trimmed, and reads record keys, categories and type codes out of packages.
 * ProcessChange sends each change package to DeleteRecord or RemoveRecord, and each returns a
 * ReportEntry with the record key, a message and an update period. Both paths edit shared state:
 * recordByObject, PendingEntries, the status and geometry lists, namesByClass, nodesByCode and
 * Relations. InitializeCollections creates most of these, and Relations and Issues are used
 * without null checks. Input problems go to the Guard, and consistency problems are appended to
 * Issues as ValidationFinding objects.
 */
using Routing;
using System.Collections.Generic;
namespace Routing {
    internal partial class ChainAnalyzer {
        /// <summary>
        /// Returns the smallest PrimaryValueSelector value over the points. Enumerable.Min throws
        /// InvalidOperationException on an empty sequence, so callers need at least one point.
        /// </summary>
        private double GetMinimum(IEnumerable<GeoPoint3> points) {
            IEnumerable<GeoPoint3> source = points;
            System.Func<GeoPoint3, double> selector = ChainAnalyzer.CachedDelegates.PrimaryValueSelector;
            // The selector delegate is built once on first use and stored in a static field on
            // CachedDelegates, so later calls reuse the same instance.
            if (ChainAnalyzer.CachedDelegates.PrimaryValueSelector == null) {
                selector = (ChainAnalyzer.CachedDelegates.PrimaryValueSelector = new System.Func<GeoPoint3, double>(ChainAnalyzer.CachedDelegates.Instance.SelectPrimaryValue));
            }
            return System.Linq.Enumerable.Min<GeoPoint3>(source, selector);
        }
        /// <summary>
        /// Same lazy caching as GetMinimum, but it takes the maximum of a different selector,
        /// PrimaryMeasureSelector. An empty sequence throws.
        /// </summary>
        private double GetMaximum(IEnumerable<GeoPoint3> points) {
            return System.Linq.Enumerable.Max<GeoPoint3>(points, ChainAnalyzer.CachedDelegates.PrimaryMeasureSelector ?? (ChainAnalyzer.CachedDelegates.PrimaryMeasureSelector = new System.Func<GeoPoint3, double>(ChainAnalyzer.CachedDelegates.Instance.SelectPrimaryMeasure)));
        }
        /// <summary>
        /// Maximum of SecondaryValueSelector, with the delegate cached on first call. An empty
        /// sequence throws.
        /// </summary>
        private double GetMaxSample(IEnumerable<GeoPoint3> points) {
            IEnumerable<GeoPoint3> source = points;
            System.Func<GeoPoint3, double> selector = ChainAnalyzer.CachedDelegates.SecondaryValueSelector;
            if (ChainAnalyzer.CachedDelegates.SecondaryValueSelector == null) {
                selector = (ChainAnalyzer.CachedDelegates.SecondaryValueSelector = new System.Func<GeoPoint3, double>(ChainAnalyzer.CachedDelegates.Instance.SelectSecondaryValue));
            }
            return System.Linq.Enumerable.Max<GeoPoint3>(source, selector);
        }
        /// <summary>
        /// Minimum of SecondaryMeasureSelector, with the delegate cached on first call. An empty
        /// sequence throws.
        /// </summary>
        private double GetMinSample(IEnumerable<GeoPoint3> points) {
            IEnumerable<GeoPoint3> source = points;
            System.Func<GeoPoint3, double> selector = ChainAnalyzer.CachedDelegates.SecondaryMeasureSelector;
            if (ChainAnalyzer.CachedDelegates.SecondaryMeasureSelector == null) {
                selector = (ChainAnalyzer.CachedDelegates.SecondaryMeasureSelector = new System.Func<GeoPoint3, double>(ChainAnalyzer.CachedDelegates.Instance.SelectSecondaryMeasure));
            }
            return System.Linq.Enumerable.Min<GeoPoint3>(source, selector);
        }
        /// <summary>
        /// Recounts the four totals from scratch over PendingEntries. Each entry's type code is
        /// looked up through recordByObject, so every pending name must still be present there.
        /// </summary>
        private void CountRecordKinds() {
            this.featureTotal = 0;
            this.pageCount = 0;
            this.updateTotal = 0;
            this.recordCount = 0;
            foreach (ChainAnalyzer.PendingRecord pending in this.PendingEntries) {
                uint typeCode = this.GetRecordTypeCode(pending.Name);
                // Ranges are tested in this order and the first match wins. A code in none of the
                // four ranges is counted with featureTotal, the same as the core range.
                if (DiagnosticCode.IsCoreRange(typeCode)) {
                    this.featureTotal++;
                } else if (DiagnosticCode.IsReservedRange(typeCode)) {
                    this.updateTotal++;
                } else if (DiagnosticCode.IsExtendedRange(typeCode)) {
                    this.pageCount++;
                } else if (DiagnosticCode.IsLegacyRange(typeCode)) {
                    this.recordCount++;
                } else {
                    this.featureTotal++;
                }
            }
        }
        /// <summary>
        /// Removes a record from every index that holds its key and returns a report for it. The
        /// key comes from the stored resource that LookupResource finds, not straight from the
        /// change package.
        /// </summary>
        private ReportEntry RemoveRecord(Guard guard, Package package) {
            ChainAnalyzer.KeyMatcher matcher = new ChainAnalyzer.KeyMatcher();
            this.CheckSequence(guard, package, this.ToRecordId(package), true, false);
            string message = "";
            Package resource = this.LookupResource(guard, package);
            matcher.Key = this.ToRecordId(resource);
            // The feature's category, object class code and name are read before any index is
            // cleared, because the clean-up below needs them.
            Feature feature = new Feature(this, matcher.Key);
            this.ScanCodeUnit(feature);
            ChartPeriod updateRecordType = ChainAnalyzer.GetUpdateType(feature);
            Category2 category = feature.LongName;
            uint code = feature.ObjectClass.Code;
            string label = feature.ObjectClass.Name;
            this.recordByObject.Remove(matcher.Key);
            // Drops every pending entry whose name matches the key. The removal count is not used.
            int count = this.PendingEntries.RemoveAll(new System.Predicate<ChainAnalyzer.PendingRecord>(matcher.MatchesKey));
            // The key is taken out of all four status lists. If it appears in more than one, the
            // last matching check sets the message, so Info overrides Valid, Valid overrides
            // Warning and Warning overrides Error. If it is in none, the message stays empty.
            if (this.ErrorRecords.Contains(matcher.Key)) {
                message = string.Format(ResourceStrings.GetString(355448), matcher.Key, label);
                this.ErrorRecords.Remove(matcher.Key);
            }
            if (this.WarningRecords.Contains(matcher.Key)) {
                message = string.Format(ResourceStrings.GetString(355497), matcher.Key, label);
                this.WarningRecords.Remove(matcher.Key);
            }
            if (this.ValidRecords.Contains(matcher.Key)) {
                message = string.Format(ResourceStrings.GetString(355544), matcher.Key, label);
                this.ValidRecords.Remove(matcher.Key);
            }
            if (this.InfoRecords.Contains(matcher.Key)) {
                message = string.Format(ResourceStrings.GetString(355591), matcher.Key, label);
                this.InfoRecords.Remove(matcher.Key);
            }
            // The dictionary indexer throws KeyNotFoundException if the category has no entry. The
            // lists for that category are emptied and then removed, so namesByClass and
            // nodesByCode never keep an empty list.
            this.namesByClass[category].Remove(matcher.Key);
            if (this.namesByClass[category].Count == 0) {
                this.namesByClass.Remove(category);
            }
            if (this.nodesByCode.ContainsKey(code)) {
                this.nodesByCode[code].Remove(matcher.Key);
                if (this.nodesByCode[code].Count == 0) {
                    this.nodesByCode.Remove(code);
                }
            }
            if (this.Relations.ContainsKey(matcher.Key)) {
                this.Relations.Remove(matcher.Key);
            }
            return new ReportEntry
            {
                RecordName = matcher.Key,
                Message = message,
                UpdateRecordType = updateRecordType
            };
        }
        /// <summary>
        /// Maps an object class code to an update period, starting from Decade. The checks run one
        /// after another without else, so a later match overwrites an earlier one: core beats
        /// extended, and extended beats reserved.
        /// </summary>
        private static ChartPeriod GetUpdateType(Feature feature) {
            ChartPeriod result = ChartPeriod.Decade;
            if (DiagnosticCode.IsReservedRange(feature.ObjectClass.Code)) {
                result = ChartPeriod.Weekly;
            }
            if (DiagnosticCode.IsExtendedRange(feature.ObjectClass.Code)) {
                result = ChartPeriod.Daily;
            }
            if (DiagnosticCode.IsCoreRange(feature.ObjectClass.Code)) {
                result = ChartPeriod.Hourly;
            }
            return result;
        }
        /// <summary>
        /// Removes count elements starting at index from one field of the stored resource, through
        /// FieldRangeEditor, which also updates entry. An out-of-range index or count is reported
        /// to the guard and ends the call. Any other status that is not Success throws.
        /// </summary>
        private void ApplyRecordChange(Guard guard, ref ReportEntry entry, string fieldName, Package package, int index, int count) {
            ColumnKey name = this.ToRecordId(package);
            Package resource = this.LookupResource(guard, package);
            FieldRangeEditor editor = new FieldRangeEditor(resource, fieldName);
            FieldRangeEditor.RemoveStatus status = editor.RemoveElements(index, count, ref entry);
            switch (status) {
            case FieldRangeEditor.RemoveStatus.IndexOutOfRange:
                guard.Report(ResourceStrings.GetString(355652), name, ResourceStrings.GetString(355671));
                return;
            case FieldRangeEditor.RemoveStatus.CountOutOfRange:
                guard.Report(ResourceStrings.GetString(356073), name, ResourceStrings.GetString(356092));
                return;
            default:
                if (status != FieldRangeEditor.RemoveStatus.Success) {
                    throw new System.Exception(string.Format(ResourceStrings.GetString(153926), ResourceStrings.GetString(356458), status));
                }
                // After a successful removal from this particular field, a finding is added if the
                // record's Relations list holds no more entries than were removed. For example, 2
                // relations and count 2 add a finding, while 3 relations and count 2 do not. The
                // Relations indexer throws if the record has no entry.
                if (fieldName == ResourceStrings.GetString(151998) && this.Relations[this.ToRecordId(package)].Count <= count) {
                    DiagnosticCode iD = new DiagnosticCode(this.GetRecordTypeCode(name));
                    Category2 uniformGridNodeType = this.ToRecordKey(this.GetSection(name));
                    GeoPoint3 controllerUnitDip = null;
                    this.Issues.Add(new ValidationFinding(ResourceStrings.GetString(356505), ResourceStrings.GetString(356520), name, uniformGridNodeType, controllerUnitDip, iD));
                    return;
                }
                return;
            }
        }
        /// <summary>
        /// VerifyCode runs first. A package with more than two entries only adds a finding and
        /// processing goes on.
        /// </summary>
        private ReportEntry ProcessChange(Guard guard, Package package) {
            this.VerifyCode(package);
            if (package.Entries.Count > 2) {
                this.Issues.Add(new ValidationFinding(ResourceStrings.GetString(356619), this.ToRecordId(package) + ResourceStrings.GetString(356640)));
            }
            // The footer test comes before the header test, so a package that has both fields is
            // deleted rather than removed. A package with neither throws.
            if (this.HasFooterField(package)) {
                return this.DeleteRecord(guard, package);
            }
            if (this.HasHeaderField(package)) {
                return this.RemoveRecord(guard, package);
            }
            throw new System.Exception(ResourceStrings.GetString(150209));
        }
        /// <summary>
        /// Deletes a record. ReportIfFlagged runs first, while the key is still in every
        /// collection.
        /// </summary>
        private ReportEntry DeleteRecord(Guard guard, Package package) {
            this.CheckSequence(guard, package, this.ToRecordId(package), false, false);
            ColumnKey key = this.ToRecordId(this.LookupResource(guard, package));
            this.ReportIfFlagged(key);
            // Only the value lists are changed here, not the dictionary itself, so iterating
            // Relations stays valid. An owner whose list becomes empty because of this deletion
            // gets a finding. Its type code is read from recordByObject, so the owner must still
            // be stored there.
            foreach (KeyValuePair<ColumnKey, List<ColumnKey>> current in this.Relations) {
                if (current.Value.Contains(key)) {
                    current.Value.Remove(key);
                    if (!System.Linq.Enumerable.Any<ColumnKey>(current.Value)) {
                        DiagnosticCode iD = new DiagnosticCode(this.GetRecordTypeCode(current.Key));
                        Category2 uniformGridNodeType = this.ToRecordKey(this.GetSection(current.Key));
                        GeoPoint3 controllerUnitDip = null;
                        this.Issues.Add(new ValidationFinding(ResourceStrings.GetString(356505), ResourceStrings.GetString(356739), current.Key, uniformGridNodeType, controllerUnitDip, iD));
                    }
                }
            }
            this.recordByObject.Remove(key);
            this.ProcessedRecords.Remove(key);
            // Record types 110, 120 and 130 each pick one geometry list and one update period. Any
            // other type keeps Decade and leaves those lists untouched.
            ChartPeriod updateRecordType = ChartPeriod.Decade;
            if (key.RecordType == 110u) {
                this.PointRecords.Remove(key);
                updateRecordType = ChartPeriod.Yearly;
            }
            if (key.RecordType == 120u) {
                this.LineRecords.Remove(key);
                updateRecordType = ChartPeriod.Quarterly;
            }
            if (key.RecordType == 130u) {
                this.AreaRecords.Remove(key);
                updateRecordType = ChartPeriod.Monthly;
            }
            return new ReportEntry
            {
                RecordName = key,
                Message = ResourceStrings.GetString(356822) + key,
                UpdateRecordType = updateRecordType
            };
        }
        private int ComputeDependencyDepth(ref bool cycleFound, Dictionary<ColumnKey, bool> visited, Dictionary<Category2, int> indexByCategory, ColumnKey key) {
            bool seen;
            // A key already on the current path ends the walk with cycleFound set. Keys leave
            // visited once their walk finishes, so a dependency shared by two branches is not
            // taken for a cycle.
            if (visited.TryGetValue(key, out seen)) {
                cycleFound = true;
                return 0;
            }
            visited.Add(key, true);
            // A key with no dependencies has depth 0. Otherwise the depth is 1 plus the deepest
            // child that is found in indexByCategory. Dependencies missing from that map are
            // skipped but still earn the +1. For example, A depends on B and B has none: B gives 0
            // and A gives 1. If none of A's dependencies are indexed, A still gives 1.
            List<Category2> list = this.GetDependencies(key);
            if (list.Count == 0) {
                visited.Remove(key);
                return 0;
            }
            int depth = 0;
            foreach (Category2 current in list) {
                int index;
                if (indexByCategory.TryGetValue(current, out index)) {
                    ColumnKey dependencyName = this.PendingEntries[index].Name;
                    // A child that closes a cycle returns 0, so the depth found along a cyclic
                    // path does not count the repeated key.
                    int childDepth = this.ComputeDependencyDepth(ref cycleFound, visited, indexByCategory, dependencyName);
                    if (depth < childDepth) {
                        depth = childDepth;
                    }
                }
            }
            visited.Remove(key);
            return depth + 1;
        }
        /// <summary>
        /// Reads a field row from the stored package. The indexer throws KeyNotFoundException for
        /// an unknown key.
        /// </summary>
        private ValueRecord GetRecordRow(ColumnKey key, string fieldName) {
            return this.recordByObject[key].Entries.Find(fieldName);
        }
        /// <summary>
        /// Looks up two field names in a fixed order and returns the first row it finds. If neither
        /// is present, it throws, and so does every ToRecordId(Package) call.
        /// </summary>
        private ValueRecord GetNameRow(Package package) {
            ValueRecord record = package.Entries.Find(ResourceStrings.GetString(98570));
            if (record != null) {
                return record;
            }
            record = package.Entries.Find(ResourceStrings.GetString(98579));
            if (record != null) {
                return record;
            }
            throw new System.Exception(ResourceStrings.GetString(356837));
        }
        /// <summary>
        /// Gathers one Category2 for each section of each matching row, built from the section's
        /// first item as bytes. Duplicates and order are kept. An empty list means the record has
        /// no dependencies.
        /// </summary>
        private List<Category2> GetDependencies(ColumnKey key) {
            List<Category2> list = new List<Category2>();
            using (List<ValueRecord>.Enumerator enumerator = this.GetSection(key).Entries.FindAll(ResourceStrings.GetString(151989)).GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    ValueRecord current = enumerator.Current;
                    using (List<TaggedValueList>.Enumerator enumerator2 = current.Sections.GetEnumerator()) {
                        while (enumerator2.MoveNext()) {
                            TaggedValueList current2 = enumerator2.Current;
                            list.Add(new Category2(current2[0].AsBytes()));
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Builds the category from the first three unsigned items of one row. The row is used
        /// without a null check.
        /// </summary>
        private Category2 ToRecordKey(Package package) {
            ValueRecord record = package.Entries.Find(ResourceStrings.GetString(151980));
            return new Category2(record.GetItem(0).AsUnsigned(), record.GetItem(1).AsUnsigned(), record.GetItem(2).AsUnsigned());
        }
        /// <summary>
        /// A record key is made from item 0 as the value and item 1 as the location.
        /// </summary>
        private ColumnKey ToRecordId(ValueRecord record) {
            uint value = record.GetItem(0).AsUnsigned();
            uint location = record.GetItem(1).AsUnsigned();
            return new ColumnKey(value, location);
        }
        private ColumnKey ToRecordId(Package package) {
            return this.ToRecordId(this.GetNameRow(package));
        }
        /// <summary>
        /// Reads the type code from item 4 of the stored package's row, so the key must already be
        /// in recordByObject.
        /// </summary>
        private uint GetRecordTypeCode(ColumnKey key) {
            return this.recordByObject[key].Entries.Find(ResourceStrings.GetString(98570)).GetItem(4).AsUnsigned();
        }
        /// <summary>
        /// Reads the same item 4, but from the given package. It checks only the first name field,
        /// not GetNameRow's fallback, and returns null when that row is missing.
        /// </summary>
        private uint? GetOptionalTtl(Package package) {
            ValueRecord record = package.Entries.Find(ResourceStrings.GetString(98570));
            if (record != null) {
                return new uint?(record.GetItem(4).AsUnsigned());
            }
            return null;
        }
        /// <summary>
        /// A KeyNotFoundException from GetSection is reported to the guard together with the record
        /// key, and null is returned instead of throwing. FindResourceOrNull below does the same
        /// without reporting.
        /// </summary>
        private Package LookupResource(Guard guard, Package package) {
            Package result = null;
            try {
                result = this.GetSection(this.ToRecordId(package));
            } catch (System.Collections.Generic.KeyNotFoundException) {
                guard.Report(ResourceStrings.GetString(356952), this.ToRecordId(package), ResourceStrings.GetString(356971));
            }
            return result;
        }
        private Package FindResourceOrNull(Package package) {
            Package result;
            try {
                result = this.GetSection(this.ToRecordId(package));
            } catch (System.Collections.Generic.KeyNotFoundException) {
                result = null;
            }
            return result;
        }
        /// <summary>
        /// The unsigned value is cast through int to SpeedBand with no range check, so any value
        /// becomes an enum value even if no member is defined for it.
        /// </summary>
        private SpeedBand GetRecordKind(ValueRecord record) {
            return (SpeedBand)((int)record.GetItem(ResourceStrings.GetString(152043)).AsUnsigned());
        }
        /// <summary>
        /// Replaces each collection with a new empty one and drops any earlier contents. The
        /// methods above index into these without null checks, so they depend on this having run
        /// first.
        /// </summary>
        private void InitializeCollections() {
            this.recordByObject = new Dictionary<ColumnKey, Package>();
            this.PendingEntries = new List<ChainAnalyzer.PendingRecord>();
            this.ProcessedRecords = new List<ColumnKey>();
            this.PointRecords = new List<ColumnKey>();
            this.LineRecords = new List<ColumnKey>();
            this.AreaRecords = new List<ColumnKey>();
            this.ErrorRecords = new List<ColumnKey>();
            this.WarningRecords = new List<ColumnKey>();
            this.ValidRecords = new List<ColumnKey>();
            this.InfoRecords = new List<ColumnKey>();
            this.namesByClass = new Dictionary<Category2, List<ColumnKey>>();
            this.nodesByCode = new Dictionary<uint, List<ColumnKey>>();
        }
    }
}
