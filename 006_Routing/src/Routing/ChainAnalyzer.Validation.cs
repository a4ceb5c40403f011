/*
 * Validates update records for ChainAnalyzer and reorders the work they leave behind.
 * ValidateRecord chooses a path from the record's fields. Footer records go through
 * ValidateSimpleRecord and ValidateRecordPairs, which can copy a linked field into the parent
 * record returned by LookupResource. Header records are read through a Feature and passed to
 * ParseElement. TryCancelRecord and CheckRecordHeader test the numbers carried by a
 * RecordFieldReader. SortRecords reorders ProcessedRecords by entry code and PendingEntries by
 * resolved depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace Routing
{
    internal partial class ChainAnalyzer
    {
        /// <summary>
        /// Returns a ReportEntry only when validation produced at least one inner message, and null
        /// otherwise. A record that matches neither the footer test nor the header test throws
        /// instead of returning.
        /// </summary>
        private ReportEntry
        ValidateRecord(Guard guard, Package obbebexRecord)
        {
            // VerifyCode runs before any branch, so it applies even to records later rejected for
            // having too few entries.
            VerifyCode(obbebexRecord);

            ColumnKey recordName = ToRecordId(obbebexRecord);
            // This message is the default. The header branch overwrites it only when Primitive
            // matches one of the four handled cases.
            ReportEntry validation = new ReportEntry
            {
                RecordName = recordName,
                Message = (ResourceStrings.GetString(361014)) + recordName
            };
            // Decade stays as the update type unless a branch below replaces it.
            ChartPeriod obbebexRecordType = ChartPeriod.Decade;
            // A record with two entries or fewer is logged in Issues and yields null. For example,
            // a record with exactly 2 entries never reaches the field checks.
            if (obbebexRecord.Entries.Count <= 2)
            {
                Issues.Add(
                    new ValidationFinding(
                        (ResourceStrings.GetString(352723)),
                        (recordName + (ResourceStrings.GetString(361029)))));
                return null;
            }
            else if (HasFooterField(obbebexRecord))
            {
                ReportIfFlagged(recordName);
                IEnumerable<string> fieldsWithQuestionableValues = obbebexRecord
                    .FindDuplicates(new[] {
                        ResourceStrings.GetString(98579),
                        ResourceStrings.GetString(361134),
                        ResourceStrings.GetString(361143)
                    });
                // The field names returned by FindDuplicates are joined into one message, and only
                // one report is raised however many duplicates there are.
                if (fieldsWithQuestionableValues.Any())
                {
                    guard.Report(
                        ResourceStrings.GetString(351530),
                        recordName,
                        recordName + (ResourceStrings.GetString(14363)) + string.Join((ResourceStrings.GetString(5823)), fieldsWithQuestionableValues.ToArray()));
                }

                // These checks compare against distinct values, so at most one of them applies.
                // Any other RecordType keeps Decade.
                if (recordName.RecordType == 110)
                {
                    obbebexRecordType = ChartPeriod.Yearly;
                }
                if (recordName.RecordType == 120)
                {
                    obbebexRecordType = ChartPeriod.Quarterly;
                }
                if (recordName.RecordType == 130)
                {
                    obbebexRecordType = ChartPeriod.Monthly;
                }

                // ValidateSimpleRecord always leaves InnerMessages non-empty, so this branch
                // returns the entry unless something throws.
                ValidateSimpleRecord(guard, obbebexRecord, ref validation, recordName);
            }
            else if (HasHeaderField(obbebexRecord))
            {
                var shipRecord = CreateNamedReader(recordName);
                ScanCodeUnit(shipRecord);

                var recordNavalName = shipRecord
                    .ObjectClass
                    .Name;

                SampleStatus primitive = shipRecord.
                                    Primitive;
                // A Primitive outside these four cases keeps the default message.
                switch (primitive)
                {
                    case SampleStatus.High:
                        validation.Message = string.Format(ResourceStrings.GetString(361152), recordName, recordNavalName);
                        break;
                    case SampleStatus.Medium:
                        validation.Message = string.Format(ResourceStrings.GetString(361199), recordName, recordNavalName);
                        break;
                    case SampleStatus.Low:
                        validation.Message = string.Format(ResourceStrings.GetString(361246), recordName, recordNavalName);
                        break;
                    case SampleStatus.Unknown:
                        validation.Message = string.Format(ResourceStrings.GetString(361295), recordName, recordNavalName);
                        break;
                }

                obbebexRecordType = GetUpdateType(shipRecord);

                IEnumerable<string> fieldsWithQuestionableValues = obbebexRecord
                    .FindDuplicates(new[] {
                        ResourceStrings.GetString(98570),
                        ResourceStrings.GetString(151980),
                        ResourceStrings.GetString(358471),
                        ResourceStrings.GetString(358507)
                    });
                if (fieldsWithQuestionableValues.Any())
                {
                    guard.Report(
                        (ResourceStrings.GetString(351530)),
                        recordName + (ResourceStrings.GetString(14363))
                            + string.Join((ResourceStrings.GetString(5823)), fieldsWithQuestionableValues.ToArray()));
                }
                // ParseElement decides whether InnerMessages is filled, and with it whether this
                // branch returns an entry or null.
                ParseElement(guard, obbebexRecord, ref validation, recordName);
            }
            else
            {
                throw new Exception(ResourceStrings.GetString(150209));
            }
            validation.UpdateRecordType = obbebexRecordType;
            if (validation.InnerMessages != null)
            {
                if (validation.InnerMessages.Any())
                {
                    return validation;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks run in this order: CheckSequence, then child messages, then geometry dispatch,
        /// then linked-field pairs. If all of them leave no message, a single fallback message is
        /// added, so the entry always counts as having content.
        /// </summary>
        private void ValidateSimpleRecord(Guard guard,
            Package obbebexRecord,
            ref ReportEntry validation,
            ColumnKey recordName)
        {
            // The false and true arguments are passed straight through to CheckSequence.
            CheckSequence(guard, obbebexRecord, recordName, false, true);
            // InnerMessages is replaced here, so any list set earlier on this entry is discarded.
            validation.InnerMessages = new List<string>();
            validation.InnerMessages.AddRange(GetInnerMessages(guard, obbebexRecord));

            DispatchGeometryType(guard, ref validation, obbebexRecord, (ResourceStrings.GetString(155364)), (ResourceStrings.GetString(361134)), (ResourceStrings.GetString(361356)), (ResourceStrings.GetString(361365)), (ResourceStrings.GetString(361374)));
            // ValidateRecordPairs can reset InnerMessages through ProcessLinkedRecord. That is why
            // the emptiness check comes after it.
            ValidateRecordPairs(guard, obbebexRecord, ref validation);

            if (validation.InnerMessages == null
                || !validation.InnerMessages.Any())
            {
                validation.InnerMessages = new List<string>();
                validation.InnerMessages.Add(ResourceStrings.GetString(358664));
            }
        }

        private List<string>
        GetInnerMessages(Guard guard, Package obbebexRecord)
        {
            return ValidateChildren(guard, obbebexRecord,
                ResourceStrings.GetString(155355));
        }

        /// <summary>
        /// Works on one linked field name. If the record holds the field looked up as legsLength,
        /// the messages are reset and geometry is dispatched, with no further action. Otherwise the
        /// record's copy of fieldName is merged into the parent record.
        /// </summary>
        private void ProcessLinkedRecord(Guard guard,
            Package obbebexRecord,
            string fieldName,
            ref ReportEntry validation)
        {

            ValueRecord legsLength = obbebexRecord.Entries
                .Find(
                    ResourceStrings.GetString(361143)
                    );

            ValueRecord linkedField = obbebexRecord.Entries
                .Find(
                    fieldName
                    );

            // This case takes priority and returns early, so the parent record is never touched
            // when the field is present.
            if (legsLength != null)
            {
                validation.InnerMessages = new List<string>();
                DispatchGeometryType(guard, ref validation, obbebexRecord, fieldName,
                    ResourceStrings.GetString(361143),
                    ResourceStrings.GetString(361383),
                    ResourceStrings.GetString(361392),
                    ResourceStrings.GetString(361401)
                    );
                return;
            }

            // If only the parent holds fieldName, the record has nothing to contribute and the
            // method does nothing.
            if (linkedField != null)
            {
                Package parentRecord = LookupResource(guard, obbebexRecord);
                ValueRecord existingField = parentRecord.Entries.Find(fieldName);
                // The parent record is changed in place: the field is added when the parent lacks
                // it.
                if (existingField == null)
                {
                    parentRecord.Entries.Add(linkedField);
                    validation.InnerMessages.Add(ResourceStrings.GetString(361410));
                    // ReadCoordinates is materialised with ToList, so Coordinates holds a snapshot
                    // taken at this point.
                    validation.Coordinates = ReadCoordinates(obbebexRecord).ToList();
                    return;
                }
                // An existing parent field with no sections is treated as empty and is swapped for
                // the record's field. A parent field that already has sections causes the throw
                // below.
                if (existingField.Sections.Count == 0)
                {
                    parentRecord.Entries.Remove(existingField);
                    parentRecord.Entries.Add(linkedField);
                    validation.InnerMessages.Add(ResourceStrings.GetString(361410));
                    validation.Coordinates = ReadCoordinates(obbebexRecord).ToList();
                    return;
                }
                throw new Exception(ResourceStrings.GetString(361441));
            }
        }

        /// <summary>
        /// The two fields checked first abort with NotImplementedException before the parent is
        /// looked up. The other two fields are each processed when present in either the record or
        /// its parent, always in the same order. The second call can therefore replace messages
        /// left by the first.
        /// </summary>
        private void ValidateRecordPairs(Guard guard,
            Package obbebexRecord,
            ref ReportEntry validation)
        {
            if (obbebexRecord.Entries.Find(ResourceStrings.GetString(156034)) != null)
            {
                throw new NotImplementedException(ResourceStrings.GetString(361759));
            }
            if (obbebexRecord.Entries.Find(ResourceStrings.GetString(156043)) != null)
            {
                throw new NotImplementedException(ResourceStrings.GetString(361828));
            }
            var parentCircuitDefinition = LookupResource(guard, obbebexRecord);
            if (obbebexRecord.Entries.Find(ResourceStrings.GetString(155442)) != null
                || parentCircuitDefinition.Entries.Find(ResourceStrings.GetString(155442)) != null
                )
            {
                ProcessLinkedRecord(
                    guard, obbebexRecord, ResourceStrings.GetString(155442), ref validation);
            }
            if (obbebexRecord.Entries.Find(ResourceStrings.GetString(155451)) != null
                || parentCircuitDefinition.Entries.Find(ResourceStrings.GetString(155451)) != null
                )
            {
                ProcessLinkedRecord(
                    guard, obbebexRecord, ResourceStrings.GetString(155451), ref validation);
            }
        }

        /// <summary>
        /// An edition number of 0 marks a cancellation. IsCancelled is set and true is returned
        /// even when reports are raised. For any other edition nothing is changed and false is
        /// returned.
        /// </summary>
        private bool TryCancelRecord(Guard guard, RecordFieldReader cancellationContext, RecordReader writer)
        {
            if (cancellationContext.EditionNumber == (0))
            {
                IsCancelled = true;
                // Each of the three checks reports the same pair of strings independently, so one
                // record can raise up to three identical reports.
                if (cancellationContext.
                    Record.
                    Entries.Count > 2)
                {
                    guard.Report(ResourceStrings.GetString(361897), ResourceStrings.GetString(361916));
                }
                if (cancellationContext.
                    Record.
                    Entries.
                    Any(f => FieldNames.RecordIdentifiers.
                        Any( c => f.Name.Equals(c))))
                {
                    guard.Report(ResourceStrings.GetString(361897), ResourceStrings.GetString(361916));
                }
                // ReadSectionChain reads the writer to its end, so after this check no records
                // remain to be read from it.
                if (
                    ReadSectionChain(writer).Any()
                    )
                {
                    guard.Report(ResourceStrings.GetString(361897), ResourceStrings.GetString(361916));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects records until ReadNextRecord returns null. If the first call returns null, the
        /// list is empty.
        /// </summary>
        private IList<Package> ReadSectionChain(
            RecordReader writer)
        {
            List<Package> memoryBuffer = new
                List<Package>();
            for (Package record = writer.ReadNextRecord();
                record != null;
                record = writer.ReadNextRecord())
            {
                memoryBuffer.Add(record);
            }
            return memoryBuffer;
        }

        /// <summary>
        /// Groups PendingEntries by the depth that ResolveDepth reports and rebuilds the list in
        /// ascending depth. Entries keep their original relative order within a depth. For example,
        /// A(depth 1), B(0), C(1) becomes B, A, C.
        /// </summary>
        private void SortEntries()
        {
            Dictionary<Category2, int> key = new Dictionary<Category2, int>();
            for (int i = 0; i < PendingEntries.Count; i++)
            {
                Category2 longName = ToRecordKey(GetSection(PendingEntries[i].Name));
                // When two entries map to the same key, the later index overwrites the earlier
                // one.
                key[longName] = i;
            }
            Dictionary<int, List<PendingRecord>> priorityList = new Dictionary<int, List<ChainAnalyzer.PendingRecord>>();
            for (int i = 0; i < PendingEntries.Count; i++)
            {
                ColumnKey recordName = PendingEntries[i].Name;
                int priority = ResolveDepth(key, recordName);
                // Creates the bucket the first time a depth value is seen.
                if (!priorityList.TryGetValue(priority, out _))
                {
                    priorityList[priority] = new List<PendingRecord>();
                }
                priorityList[priority].Add(PendingEntries[i]);
            }
            PendingEntries = new List<PendingRecord>();
            foreach (int priority in priorityList.Keys.OrderBy(x => x))
            {
                PendingEntries.AddRange(priorityList[priority]);
            }
        }

        /// <summary>
        /// ProcessedRecords is reordered before PendingEntries is sorted.
        /// </summary>
        private void SortRecords()
        {
            OrderByRecordType();
            SortEntries();
        }

        /// <summary>
        /// Splits ProcessedRecords into four lists by entry code and concatenates them in a fixed
        /// order, keeping the original order within each list. Code 110 goes first when the record
        /// holds the checked field, and second otherwise. Code 120 comes third and code 130 fourth.
        /// </summary>
        private void OrderByRecordType()
        {
            List<ColumnKey> insertList = new List<ColumnKey>();
            List<ColumnKey> updateList = new List<ColumnKey>();
            List<ColumnKey> statusList = new List<ColumnKey>();
            List<ColumnKey> deleteList = new List<ColumnKey>();
            for (int i = 0; i < ProcessedRecords.Count; i++)
            {
                ColumnKey recordName = ProcessedRecords[i];
                Package record = GetSection(recordName);
                switch (ReadEntryCode(record))
                {
                    case 110:
                        if (record.Entries.Find(ResourceStrings.GetString(155451)) != null)
                        {
                            insertList.Add(recordName);
                        }
                        else
                        {
                            updateList.Add(recordName);
                        }
                        break;
                    case 120:
                        statusList.Add(recordName);
                        break;
                    case 130:
                        deleteList.Add(recordName);
                        break;
                    default:
                        // Any other entry code throws, leaving ProcessedRecords unchanged because
                        // the lists are only local so far.
                        throw new Exception(ResourceStrings.GetString(361975));
                }
            }
            ProcessedRecords = new List<ColumnKey>();
            ProcessedRecords.AddRange(insertList);
            ProcessedRecords.AddRange(updateList);
            ProcessedRecords.AddRange(statusList);
            ProcessedRecords.AddRange(deleteList);
        }

        /// <summary>
        /// Each check throws on failure, and they run in order: update number, then edition, then
        /// exchange purpose.
        /// </summary>
        private void CheckRecordHeader(RecordFieldReader cancellationContext)
        {
            // The update number must be exactly one higher than the current one. For example,
            // current 4 accepts only 5, rejecting both a repeat and a gap.
            if (cancellationContext.
                                         UpdateNumber != UpdateNumber + (1))
            {
                throw new Exception(ResourceStrings.GetString(362020));
            }
            if (cancellationContext.EditionNumber != ProductEdition)
            {
                throw new Exception(ResourceStrings.GetString(362206));
            }
            if (cancellationContext.ExchangePurpose != Orientation.Vertical)
            {
                throw new Exception(ResourceStrings.GetString(362372));
            }
        }

        private IEnumerable<ColumnKey> GetRecordsOfType(uint recordType)
        {
            return GetNodesByCode(recordType);
        }

        private Feature CreateRecordReader(ColumnKey recordName)
        {
            return new Feature(this, recordName);
        }

        private Feature CreateEntryReader(ColumnKey recordName)
        {
            return new Feature(this, recordName);
        }

        /// <summary>
        /// Each of these four readers builds the geometry afresh on every call.
        /// </summary>
        private double ReadPrimaryValue(Feature record)
        {
            return GetMinimum(record.BuildGeometry());
        }

        private double ReadSecondaryValue(Feature record)
        {
            return GetMaximum(record.BuildGeometry());
        }

        private double ReadTertiaryValue(Feature record)
        {
            return GetMaxSample(record.BuildGeometry());
        }

        private double ReadQuaternaryValue(Feature record)
        {
            return GetMinSample(record.BuildGeometry());
        }

        private Feature CreateNamedReader(ColumnKey recordName)
        {
            return new Feature(this, recordName);
        }

        /// <summary>
        /// Both properties have private setters, so a PendingRecord cannot be changed after
        /// construction.
        /// </summary>
        private class PendingRecord
        {
            internal PendingRecord(ColumnKey name, Category2 longName)
            {
                Name = name;
                LongName = longName;
            }

            internal ColumnKey Name { get; private set; }
            internal Category2 LongName { get; private set; }
        }

        private struct ObjectRecord
        {
            internal ObjectRecord(Category2 longName, DiagnosticCode objectClass, int updateNumber, SampleStatus primitive)
            {
                LongName = longName;
                ObjectClass = objectClass;
                UpdateNumber = updateNumber;
                Primitive = primitive;
            }

            internal Category2 LongName { get; private set; }
            internal DiagnosticCode ObjectClass { get; private set; }
            internal int UpdateNumber { get; private set; }
            internal SampleStatus Primitive { get; private set; }
        }

        private partial struct PointTypeHolder
        {
            private PointKind pointType;

            /// <summary>
            /// Chaining to this() zero-initialises every field of the struct before the properties
            /// are assigned.
            /// </summary>
            internal PointTypeHolder(int updateNumber, PointKind pointType) : this()
            {
                UpdateNumber = updateNumber;
                PointType = pointType;
            }

            internal int UpdateNumber { get; private set; }
        }
    }
}
