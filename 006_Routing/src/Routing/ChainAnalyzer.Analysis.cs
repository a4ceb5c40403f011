/*
 * Analyze checks one record reader and its chain of sections, then returns the entries that
 * ProcessAll builds. A purpose number that does not match ProductUpdateNumber throws. An edition
 * mismatch or a header problem is only recorded in Issues. The reader is added to sources before
 * its sections are read and checked. The helpers below look up dictionaries and lists held by the
 * class, add or remove rows in a ValueRecord's sections, and use three shared flags
 * (abortRequested, isComplete, isValid) to track which code ranges have already been seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Routing
{
    partial class ChainAnalyzer
    {
        #region Fields
        // The fields are declared in ChainAnalyzer.cs.
        #endregion
        #region Public Methods

        public List<ReportEntry> Analyze(
            RecordReader supportedFormats,
            Config allowedErrors = Config.Default)
        {
            var result = new List<ReportEntry>();
            // Every report made during this call goes through this guard, which is built from the
            // allowedErrors level.
            Guard config = new Guard(allowedErrors);


            // The flag is reset at the start of each call, so a value from an earlier Analyze run
            // does not carry into this one.
            hasUpdates = false;
            RecordFieldReader accessData = new RecordFieldReader(supportedFormats);

            // Only the first validation error is reported. FirstOrDefault gives null when the list
            // is empty, and IsNullOrEmpty then skips the report.
            var firstFileName = accessData.ValidationErrors.FirstOrDefault();
            if (!string.IsNullOrEmpty(firstFileName))
            {
                config.Report(ResourceStrings.GetString(351530), firstFileName);
            }
            // A wrong purpose number stops analysis with an exception before the reader is added
            // to sources or any findings are changed.
            if (accessData.ExchangePurpose != ProductUpdateNumber)
            {
                throw new Exception(ResourceStrings.GetString(351549) + accessData.ExchangePurpose + ResourceStrings.GetString(14363) + ProductUpdateNumber);
            }

            // When the record is cancelled the method returns null rather than an empty list, so
            // callers must check for null.
            if (TryCancelRecord(config, accessData, supportedFormats))
            {
                return null;
            }

            // Findings with the record reader's check number are dropped before this package is checked, so they
            // do not carry over into its results.
            Issues = Issues.Where(item => item.CheckNumber != ResourceStrings.GetString(98223)).ToList();



            // The header is checked after the old findings are filtered out, so findings it adds
            // here are kept.
            CheckRecordHeader(accessData);

            // An edition mismatch is recorded as a finding and analysis goes on.
            if (accessData.EditionNumber != ProductEdition)
            {
                Issues.Add(new ValidationFinding(ResourceStrings.GetString(351648), ResourceStrings.GetString(351667) + accessData.EditionNumber));
            }

            sources.Add(accessData);

            // The sections are materialised once because several passes below walk the same list.
            List<Package> dataTables = ReadSectionChain(supportedFormats).ToList();

            
            CheckDuplicateNames(dataTables, accessData.UpdateNumber);
            CompareAgainstBaseline(dataTables, accessData.UpdateNumber);

            // Byte counts add onto whatever the reader already holds. For example, packages of 100
            // and 250 bytes raise it by 350.
            foreach (var dataTable in dataTables)
            {
                accessData.BytesRead += dataTable.BytesRead;
            }

            // For each section with alternate issues, its Relations entry is replaced, not merged,
            // with the keys of those issues' contents.
            foreach (var dataset in recordByObject.Where(x => ReadAlternateIssues(x.Value).Any()))
            {
                var groups = ReadAlternateIssues(dataset.Value).Select(x => x.Content).ToList();
                if (groups.Any())
                {
                    if (Relations.ContainsKey(dataset.Key))
                    {
                        Relations[dataset.Key] = groups.Select(x => x.Key).ToList();
                    }
                    else
                    {
                        Relations.Add(dataset.Key, groups.Select(x => x.Key).ToList());
                    }
                }
            }

            // The update number becomes the current offset before ProcessAll and the later passes
            // run.
            currentOffset = accessData.UpdateNumber;


            result = ProcessAll(config, dataTables);

            // The order matters: record kinds are counted, then the counts are checked against
            // result, and only then are records sorted, bounds compared and object records cached.
            CountRecordKinds();
            ValidateRecordCounts(accessData, result);
            SortRecords();
            CompareBounds();

            CacheObjectRecords(accessData.UpdateNumber);


            // The reader's own check results go to CheckResults, not to Issues.
            foreach (var message in supportedFormats.CheckResults)
            {
                CheckResults.Add(new ValidationFinding(message.CheckNumber, message.Message));
            }

            return result;
        }

        #endregion

        #region Internal and Private Methods

        /// <summary>
        /// A null factory is replaced by a new GeometryFactory, so PointFactory is not null right
        /// after this call. The property setter itself does no such check.
        /// </summary>
        internal void SetPointFactory(GeometryFactory factory)
        {
            PointFactory = factory;
            if (PointFactory == null)
            {
                PointFactory = new GeometryFactory();
            }
        }

        internal GeometryFactory PointFactory { get { return pointFactory; } set { pointFactory = value; } }

        /// <summary>
        /// An unknown entry raises KeyNotFoundException with the entry appended to the message.
        /// ContainsSection can test for it first.
        /// </summary>
        internal Package GetSection(ColumnKey entry)
        {
            if (!recordByObject.ContainsKey(entry))
            {
                throw new KeyNotFoundException(ResourceStrings.GetString(351730) + entry);
            }
            return recordByObject[entry];
        }

        /// <summary>
        /// The test only checks whether a field with that name is present, without looking at its
        /// value.
        /// </summary>
        internal bool HasHeaderField(Package dataTable)
        {
            return dataTable.Entries.Find(ResourceStrings.GetString(98570)) != null;
        }

        /// <summary>
        /// ReadEntryCode reads this same field and assumes it is present.
        /// </summary>
        internal bool HasFooterField(Package dataTable)
        {
            return dataTable.Entries.Find(ResourceStrings.GetString(98579)) != null;
        }

        /// <summary>
        /// An unknown code gives an empty sequence instead of throwing.
        /// </summary>
        internal IEnumerable<ColumnKey> GetNodesByCode(uint code)
        {
            if (!nodesByCode.ContainsKey(code))
            {
                return Enumerable.Empty<ColumnKey>();
            }
            return nodesByCode[code];
        }

        /// <summary>
        /// Each code is expanded through GetRecordsOfType and the results are joined in the order
        /// of codes. A repeated code gives its records twice.
        /// </summary>
        internal IEnumerable<ColumnKey> GetNodesByCodes(IEnumerable<uint> codes)
        {
            return codes.SelectMany(a => GetRecordsOfType(a));
        }

        /// <summary>
        /// Extracts all UCD entries in the specified table.
        /// </summary>
        /// <param name="table">The table to extract the UCD entries from.</param>
        /// <returns>All UCD entries in <paramref name="table"/>.</returns>
        internal IEnumerable<ColumnKey> GetFilteredNodes(SortOrder3 table)
        {
            // A record reader is created for every pending entry to read its Group, so the cost
            // grows with the number of pending entries.
            return PendingEntries.Where(c => CreateRecordReader(c.Name).Group == table).Select(c => c.Name);
        }

        internal IEnumerable<ColumnKey> GetLinkedNodes()
        {
            return PendingEntries.Select(a => a.Name);
        }

        /// <summary>
        /// Extracts all UCD entries in the specified tables.
        /// </summary>
        /// <param name="type">The tables to extract the UCD entries from.</param>
        /// <returns>All UCD entries in <paramref name="type"/>.</returns>
        internal IEnumerable<ColumnKey> GetNodesByRole(SampleStatus type)
        {
            // Each of the four statuses maps to its own record list. Any other value throws.
            switch (type)
            {
                case SampleStatus.High:
                    return ValidRecords;
                case SampleStatus.Medium:
                    return WarningRecords;
                case SampleStatus.Low:
                    return ErrorRecords;
                case SampleStatus.Unknown:
                    return InfoRecords;
                default:
                    throw new Exception(ResourceStrings.GetString(351815));
            }
        }

        /// <summary>
        /// Extracts all UCD entries for the specified underlying data table.
        /// </summary>
        /// <param name="logType">The data table to extract the UCD entries from.</param>
        /// <returns>All UCD entries in <paramref name="logType"/>.</returns>
        internal IEnumerable<ColumnKey> GetNodesByCategory(Category2 logType)
        {
            // A category that has not been registered gives an empty sequence rather than an
            // exception.
            if (!namesByClass.ContainsKey(logType))
            {
                return Enumerable.Empty<ColumnKey>();
            }
            return namesByClass[logType];
        }

        internal IEnumerable<ColumnKey> GetAllNodes()
        {
            return ProcessedRecords;
        }

        /// <summary>
        /// Extracts all UCD entries in the specified table.
        /// </summary>
        /// <param name="address">The table address.</param>
        /// <returns>All UCD entries in the table at <paramref name="address"/>.</returns>
        internal IEnumerable<ColumnKey> GetNodesForPhase(uint address)
        {
            // Only these three addresses are accepted. Any other address throws, with the address
            // appended to the message.
            switch (address)
            {
                case 110:
                    return PointRecords;
                case 120:
                    return LineRecords;
                case 130:
                    return AreaRecords;
            }
            throw new Exception(ResourceStrings.GetString(351900) + address);
        }

        internal bool ContainsSection(ColumnKey entry)
        {
            return recordByObject.ContainsKey(entry);
        }

        static uint ReadEntryCode(Package package)
        {
            // The first item of the field is read as an unsigned code. If the field is missing,
            // Find's result is dereferenced and the call fails.
            return package.Entries.Find(ResourceStrings.GetString(98579)).GetItem(0).AsUnsigned();
        }

        /// <summary>
        /// values[0] holds the code and values[1] the name. A row whose first column has the same
        /// code is replaced in place, which keeps its position, and the message gives the new entry
        /// and the old value. For example, with rows coded [5, 7], code 7 replaces index 1, while
        /// code 9 is appended at index 2.
        /// </summary>
        static string UpsertRow(ValueRecord pointDefinition, TaggedValueList values)
        {
            uint newCode = values[0].AsUnsigned();
            string newName = values[1].AsString();
            DicomTag newEntry = new DicomTag(newCode, newName);
            for (int i = 0; i < pointDefinition.Sections.Count; i++)
            {
                if (pointDefinition.Sections[i][0].AsUnsigned() == newCode)
                {
                    string oldName = pointDefinition.Sections[i][1].AsString();
                    DicomTag oldEntry = new DicomTag(newCode, oldName);
                    pointDefinition.Sections.RemoveAt(i);
                    pointDefinition.Sections.Insert(i, values);
                    return string.Format(
                        ResourceStrings.GetString(351959),
                        newEntry.ToDisplayString(System.Globalization.CultureInfo.CurrentUICulture),
                        oldEntry.Value,
                        oldEntry.FormatValue(System.Globalization.CultureInfo.CurrentUICulture));
                }
            } // for each entry
            pointDefinition.Sections.Add(values);
            return ResourceStrings.GetString(352058) + newEntry.ToString();
        }

        /// <summary>
        /// Only the first row with oldCode is removed. If no row matches, the missing code is
        /// reported through the guard instead of throwing.
        /// </summary>
        static void RemoveRowOrReport(Guard config, ValueRecord pointDefinition, uint oldCode, ColumnKey entry)
        {
            bool found = false;
            for (int i = 0; i < pointDefinition.Sections.Count; i++)
            {
                if (pointDefinition.Sections[i][0].AsUnsigned() == oldCode)
                {
                    pointDefinition.Sections.RemoveAt(i);
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                config.Report(
                    ResourceStrings.GetString(352087),
                    entry,
                    ResourceStrings.GetString(352106));
            }
        }

        void ReportIfFlagged(ColumnKey entry)
        {
            // A finding is raised if any range flag is already set, that is, once feature scanning
            // has started.
            if (abortRequested || isComplete || isValid)
            {
                Issues.Add(new ValidationFinding(
                    ResourceStrings.GetString(352252),
                    ResourceStrings.GetString(352271) + entry + ResourceStrings.GetString(352286)));
            }
        }

        /// <summary>
        /// The checks are separate ifs, not else-ifs, so a code in more than one range sets every
        /// matching flag. The flags are only ever set here, never cleared. Features are expected in
        /// the order reserved, core, extended. For example, an extended feature sets isValid, and a
        /// reserved feature after it then adds a finding.
        /// </summary>
        void ScanCodeUnit(Feature feature)
        {
            if (DiagnosticCode.IsReservedRange(feature.ObjectClass.Code))
            {
                abortRequested = true;
                if (isComplete || isValid)
                {
                    Issues.Add(new ValidationFinding(
                        ResourceStrings.GetString(352252),
                        ResourceStrings.GetString(352315) + feature + ResourceStrings.GetString(352342),
                        feature));
                }
            }
            // A core feature is reported only when an extended one was seen before it. A reserved
            // feature seen earlier does not matter here.
            if (DiagnosticCode.IsCoreRange(feature.ObjectClass.Code))
            {
                isComplete = true;
                if (isValid)
                {
                    Issues.Add(new ValidationFinding(
                        ResourceStrings.GetString(352252),
                        ResourceStrings.GetString(352407) + feature + ResourceStrings.GetString(352432),
                        feature));
                }
            }
            if (DiagnosticCode.IsExtendedRange(feature.ObjectClass.Code))
            {
                isValid = true;
            }
        }

        #endregion
    }
}
