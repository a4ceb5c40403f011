/*
 * Turns record packages into report entries and records each key in the analyzer's shared
 * collections. ProcessAll resets the analyzer's flags and sends every package through a closure,
 * keeping only the entries that pass HasValue. DispatchRecord picks a handler by record kind, and
 * ProcessRecord sends a package to BuildTypedResult if it has a footer field, or to
 * BuildStatusResult if it has a header field. Both builders register the key through
 * RegisterRecord and then add it to category sets and lookup maps. The detailed flag decides
 * whether shapes, coordinates and feature lists are read into the entry or left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal partial class ChainAnalyzer
    {
        /// <summary>
        /// Builds the report entry for a record that carries a status header.
        /// </summary>
        private ReportEntry BuildStatusResult(Guard guard, Package package, bool detailed)
        {
            // Stays empty when the status matches none of the four cases, because the switch below
            // has no default.
            string message = "";
            ValueRecord row = package.Entries.Find(ResourceStrings.GetString(98570));
            ColumnKey recordId = ToRecordId(row);
            Category2 recordKey = ToRecordKey(package);
            // A duplicate key is reported through the guard rather than thrown, so the record is
            // still queued and processed below.
            RegisterRecord(guard, package, recordId);
            PendingEntries.Add(new PendingRecord(recordId, recordKey));

            Feature feature = new Feature(this, recordId);
            ScanCodeUnit(feature);
            // Read only after ScanCodeUnit has run on the feature.
            string description = feature.ObjectClass.Name;
            SampleStatus status = feature.Primitive;

            // Each listed status puts the id into exactly one of the four sets and formats the
            // message with the id and class name; any other value leaves the id in none of them.
            switch (status)
            {
                case SampleStatus.High:
                    ValidRecords.Add(recordId);
                    message = string.Format(ResourceStrings.GetString(352483), recordId, description);
                    break;
                case SampleStatus.Medium:
                    WarningRecords.Add(recordId);
                    message = string.Format(ResourceStrings.GetString(352524), recordId, description);
                    break;
                case SampleStatus.Low:
                    ErrorRecords.Add(recordId);
                    message = string.Format(ResourceStrings.GetString(352565), recordId, description);
                    break;
                case SampleStatus.Unknown:
                    InfoRecords.Add(recordId);
                    message = string.Format(ResourceStrings.GetString(352608), recordId, description);
                    break;
            }

            if (detailed)
            {
                // Compares against this analyzer's own ProducingAgency code; a mismatch only adds
                // a finding and does not stop the entry from being built.
                if (feature.LongName.ProducingAgency.Code != ProducingAgency.Code)
                {
                    Issues.Add(new ValidationFinding(ResourceStrings.GetString(351648), ResourceStrings.GetString(352663) + feature.LongName.ProducingAgency));
                }
            }

            // Groups record ids by LongName; the first id for a name creates its list, and later
            // ids are appended.
            if (namesByClass.ContainsKey(feature.LongName))
                namesByClass[feature.LongName].Add(recordId);
            else
                namesByClass.Add(feature.LongName, new List<ColumnKey> { recordId });

            // Same grouping, keyed by the object class code instead.
            if (nodesByCode.ContainsKey(feature.ObjectClass.Code))
                nodesByCode[feature.ObjectClass.Code].Add(recordId);
            else
                nodesByCode.Add(feature.ObjectClass.Code, new List<ColumnKey> { recordId });

            // Without detailed mode these stay empty lists, not null, in the returned entry.
            List<ShapeRecord> vectors = new List<ShapeRecord>();
            List<Feature> features = new List<Feature>();
            if (detailed)
            {
                vectors = ReadAlternateIssues(package).Select(CachedDelegates.Instance.SelectContent).ToList();
                foreach (IEnumerable<Feature> group in ReadElementGroups(package).Select(CachedDelegates.Instance.SelectFeatures))
                {
                    features.AddRange(group);
                }
            }

            string keyText = recordKey.ToLongString();
            string title = ResourceStrings.GetString(352710) + keyText;
            IEnumerable<string> values = ReadNameValuesFromBothSheets(package).Select(CachedDelegates.Instance.FormatLocalized);
            // The title line always comes first, followed by the localized name values.
            IEnumerable<string> innerMessages = new[] { title }.Concat(values);
            ChartPeriod updateType = GetUpdateType(feature);

            return new ReportEntry
            {
                RecordName = recordId,
                Message = message,
                InnerMessages = innerMessages.ToList(),
                Vectors = vectors,
                Features = features,
                UpdateRecordType = updateType
            };
        }

        /// <summary>
        /// Processes a record by its header or footer field and reports duplicated fields.
        /// </summary>
        private ReportEntry ProcessRecord(Guard guard, Package package, bool detailed = false)
        {
            if (detailed)
            {
                // In detailed mode a package with two or fewer entries gets a finding and a null
                // result instead of an entry.
                if (package.Entries.Count <= 2)
                {
                    Issues.Add(new ValidationFinding(ResourceStrings.GetString(352723), ToRecordId(package) + ResourceStrings.GetString(352744)));
                    return null;
                }
            }

            // The footer check runs first, so a package with both a footer and a header field is
            // built as a typed record. Duplicated fields are only reported and do not block the
            // result.
            if (HasFooterField(package))
            {
                IEnumerable<string> duplicates = package.FindDuplicates(new[] { ResourceStrings.GetString(98579) });
                if (duplicates.Any())
                {
                    guard.Report(ResourceStrings.GetString(351530), ToRecordId(package), ToRecordId(package) + ResourceStrings.GetString(14363) + string.Join(ResourceStrings.GetString(5823), duplicates.ToArray()));
                }
                return BuildTypedResult(guard, package, detailed);
            }

            if (HasHeaderField(package))
            {
                // For header records, duplicates are checked across two field names rather than
                // one.
                IEnumerable<string> duplicates = package.FindDuplicates(new[] { ResourceStrings.GetString(98570), ResourceStrings.GetString(151980) });
                if (duplicates.Any())
                {
                    guard.Report(ResourceStrings.GetString(351530), ToRecordId(package), ToRecordId(package) + ResourceStrings.GetString(14363) + string.Join(ResourceStrings.GetString(5823), duplicates.ToArray()));
                }
                return BuildStatusResult(guard, package, detailed);
            }

            // A package with neither field cannot be classified, so processing stops with an
            // exception.
            throw new Exception(ResourceStrings.GetString(150209));
        }

        /// <summary>
        /// Remembers which package a record key came from.
        /// </summary>
        private void RegisterRecord(Guard guard, Package package, ColumnKey key)
        {
            // Only an ArgumentException whose message equals the given resource string is turned
            // into a guard report; any other ArgumentException is rethrown unchanged.
            try
            {
                recordByObject.Add(key, package);
            }
            catch (ArgumentException ex)
            {
                if (ex.Message == ResourceStrings.GetString(352829))
                {
                    guard.Report(ResourceStrings.GetString(352928), key, ResourceStrings.GetString(352947));
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds the report entry for a point, line or area record.
        /// </summary>
        private ReportEntry BuildTypedResult(Guard guard, Package package, bool detailed)
        {
            // The key comes from the footer row, unlike status records, which take theirs from the
            // header row.
            ValueRecord row = package.Entries.Find(ResourceStrings.GetString(98579));
            ColumnKey key = ToRecordId(row);
            RegisterRecord(guard, package, key);
            ProcessedRecords.Add(key);
            // Every typed key is registered and counted as processed before its record type is
            // checked, so unknown types are still tracked here.
            ReportIfFlagged(key);

            // Type 110 keys go into PointRecords. A full entry is returned only in detailed mode;
            // otherwise execution falls through to the null at the end.
            if (key.RecordType == 110u)
            {
                PointRecords.Add(key);
                if (detailed)
                {
                    List<GeoPoint3> points = new List<GeoPoint3> { BuildShape(package) };
                    // Named coordinates are appended only when the first shape is a
                    // SoundingPoint2, and ReadNamedCoordinates throws if the package has none.
                    if (points.FirstOrDefault() is SoundingPoint2)
                    {
                        points.AddRange(ReadNamedCoordinates(package));
                    }
                    return new ReportEntry
                    {
                        RecordName = key,
                        Message = ResourceStrings.GetString(353012) + key,
                        Coordinates = points,
                        InnerMessages = ReadNameValues(package).Select(CachedDelegates.Instance.ToText).ToList(),
                        UpdateRecordType = ChartPeriod.Yearly
                    };
                }
            }

            // Type 120 keys go into LineRecords and, when detailed, carry a single built shape as
            // their coordinates.
            if (key.RecordType == 120u)
            {
                LineRecords.Add(key);
                if (detailed)
                {
                    return new ReportEntry
                    {
                        RecordName = key,
                        Message = ResourceStrings.GetString(353012) + key,
                        Coordinates = new List<GeoPoint3> { BuildShape(package) },
                        InnerMessages = ReadNameValues(package).Select(CachedDelegates.Instance.ToText).ToList(),
                        UpdateRecordType = ChartPeriod.Quarterly
                    };
                }
            }

            // Type 130 keys go into AreaRecords.
            if (key.RecordType == 130u)
            {
                AreaRecords.Add(key);
                if (detailed)
                {
                    // The code below indexes issues[0] and issues[1], so fewer than two issues
                    // makes List indexing throw ArgumentOutOfRangeException.
                    List<RecordReport> issues = ReadIssues(package);
                    List<string> messages = new List<string>();
                    messages.AddRange(ReadNameValues(package).Select(CachedDelegates.Instance.ToText));
                    messages.Add(ResourceStrings.GetString(353021) + issues[0].Content);
                    messages.Add(ResourceStrings.GetString(353044) + issues[1].Content);
                    return new ReportEntry
                    {
                        RecordName = key,
                        Message = ResourceStrings.GetString(353012) + key,
                        Coordinates = ReadCoordinates(package).ToList(),
                        InnerMessages = messages,
                        PrimaryName = issues[0].Content.Key,
                        SecondaryName = issues[1].Content.Key,
                        UpdateRecordType = ChartPeriod.Monthly
                    };
                }
            }

            // Reached for any other record type, or for the three known types when detailed is
            // false.
            return null;
        }

        /// <summary>
        /// Removes the row when its value marks a deletion, otherwise inserts or updates it.
        /// </summary>
        private string ResolveVectorKey(Guard guard, ValueRecord row, TaggedValueList values, ColumnKey key, out bool removed)
        {
            // The first value is read as an unsigned code and the second as text; the out flag is
            // set to false before the check, so every path assigns it.
            uint code = values[0].AsUnsigned();
            string text = values[1].AsString();
            removed = false;
            // A delete marker removes the row, or reports the failure, and returns a message
            // naming the tag; any other text is inserted or updated through UpsertRow, whose
            // result is returned.
            if (IsDeleteCharacter(text))
            {
                removed = true;
                RemoveRowOrReport(guard, row, code, key);
                DicomTag tag = new DicomTag(code, text);
                return ResourceStrings.GetString(353063) + tag.ToString();
            }
            return UpsertRow(row, values);
        }

        /// <summary>
        /// Sends a package to the handler that matches its record kind.
        /// </summary>
        private ReportEntry DispatchRecord(Guard guard, Package package)
        {
            ValueRecord row = GetNameRow(package);
            SpeedBand kind = GetRecordKind(row);
            // The code flag is applied after the kind is read from the name row and before any
            // handler runs.
            ApplyCodeFlag(package);
            switch (kind)
            {
                case SpeedBand.Option1:
                    // Records of this kind always go through ProcessRecord in detailed mode.
                    return ProcessRecord(guard, package, true);
                case SpeedBand.Option2:
                    return ProcessChange(guard, package);
                case SpeedBand.Option3:
                    return ValidateRecord(guard, package);
                default:
                    // Any kind other than the three handled options is treated as fatal.
                    throw new Exception(ResourceStrings.GetString(353098));
            }
        }

        /// <summary>
        /// Processes all packages and returns the entries that hold a value.
        /// </summary>
        private List<ReportEntry> ProcessAll(Guard guard, IEnumerable<Package> packages)
        {
            ProcessingClosure closure = new ProcessingClosure();
            closure.Owner = this;
            closure.Source = guard;
            // These flags are reset before enumeration starts. Because ToList forces the lazy
            // Select inside this method, every FindRecord call sees the reset state.
            abortRequested = false;
            isComplete = false;
            isValid = false;
            IEnumerable<ReportEntry> entries = packages.Select(closure.FindRecord);
            // Entries that fail HasValue, such as the null results from the builders, are dropped
            // from the returned list.
            return entries.Where(CachedDelegates.Instance.HasValue).ToList();
        }

        /// <summary>
        /// Reads the coordinates of a package as points.
        /// </summary>
        private IEnumerable<GeoPoint3> ReadCoordinates(Package package)
        {
            // Each section of each matching row becomes one point, so a package with no matching
            // rows yields an empty list rather than an error.
            List<ValueRecord> rows = package.Entries.FindAll(ResourceStrings.GetString(155442));
            List<GeoPoint3> points = new List<GeoPoint3>();
            foreach (ValueRecord row in rows)
            {
                foreach (TaggedValueList section in row.Sections)
                {
                    // The section's second value is passed before its first, and the third
                    // argument is item 10 of a row looked up again in the secondary package for
                    // every section.
                    points.Add(PointFactory.CreatePoint(section[1].AsInt(), section[0].AsInt(), FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(10).AsUnsigned()));
                }
            }
            return points;
        }

        /// <summary>
        /// Reads the named coordinates of a package as sounding points.
        /// </summary>
        public List<SoundingPoint2> ReadNamedCoordinates(Package package)
        {
            List<ValueRecord> rows = package.Entries.FindAll(ResourceStrings.GetString(155451));
            // Unlike ReadCoordinates, an empty match throws instead of returning an empty list.
            if (!rows.Any())
            {
                throw new Exception(ResourceStrings.GetString(353167));
            }

            List<SoundingPoint2> points = new List<SoundingPoint2>();
            foreach (ValueRecord row in rows)
            {
                foreach (TaggedValueList section in row.Sections)
                {
                    // Takes the same two swapped values and item 10 as ReadCoordinates, plus
                    // section[2] and item 11 of the same secondary-package row.
                    points.Add(PointFactory.CreateSoundingPoint(
                        section[1].AsInt(),
                        section[0].AsInt(),
                        FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(10).AsUnsigned(),
                        section[2].AsInt(),
                        FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(11).AsUnsigned()));
                }
            }
            return points;
        }
    }
}
