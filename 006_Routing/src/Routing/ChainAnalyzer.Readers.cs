/*
 * Reads records from a Package's entries, each found by a name taken from ResourceStrings, and
 * turns their rows into points, issue reports, element groups and number/string tag lists for
 * ChainAnalyzer. Most readers share one pattern: find every entry with a given name, walk each
 * section row, and map fixed column positions to constructor arguments. Two methods check values
 * against analyzer state. CheckSequence compares a sequence item with the one in the resource that
 * LookupResource returns, and on the primary side writes the local item back into that resource.
 * ValidateHeader compares header counts with counters the analyzer holds, and both record
 * mismatches in Issues instead of throwing.
 */
namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal partial class ChainAnalyzer
    {
        /// <summary>
        /// Builds a point from whichever of two entries the package holds, trying the plain point
        /// entry before the sounding entry, so the first one found wins. Item 1 goes in as the
        /// first coordinate argument and item 0 as the second. Both branches also read item 10 of
        /// an entry in FileRecord.SecondaryPackage, and the sounding branch adds its own item 2 and
        /// that entry's item 11.
        /// </summary>
        private GeoPoint3 BuildShape(Package package)
        {
            var pointRecord = package.Entries.Find(ResourceStrings.GetString(155442));
            if (pointRecord != null)
            {
                return PointFactory.CreatePoint(
                    pointRecord.GetItem(1).AsInt(),
                    pointRecord.GetItem(0).AsInt(),
                    FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(10).AsUnsigned()
                );
            }

            var soundingRecord = package.Entries.Find(ResourceStrings.GetString(155451));
            if (soundingRecord != null)
            {
                return PointFactory.CreateSoundingPoint(
                    soundingRecord.GetItem(1).AsInt(),
                    soundingRecord.GetItem(0).AsInt(),
                    FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(10).AsUnsigned(),
                    soundingRecord.GetItem(2).AsInt(),
                    FileRecord.SecondaryPackage.Entries.Find(ResourceStrings.GetString(150056)).GetItem(11).AsUnsigned()
                );
            }

            // Reached only when the package has neither entry, so callers get an exception rather
            // than a null shape.
            throw new Exception(ResourceStrings.GetString(353284));
        }

        /// <summary>
        /// Collects one RecordReport for each row of every matching entry, and returns an empty
        /// list when there are none. Columns 1 to 4 are read as unsigned, narrowed to int and cast
        /// to their enums, so an out-of-range number becomes an undefined enum value rather than an
        /// error.
        /// </summary>
        private List<RecordReport> ReadIssues(Package package)
        {
            var reports = new List<RecordReport>();

            foreach (var record in package.Entries.FindAll(ResourceStrings.GetString(155364)))
            {
                foreach (var row in record.Sections)
                {
                    // Column 0 holds raw bytes that identify the row. The ShapeRecord keeps this
                    // analyzer together with that key.
                    var key = new ColumnKey(row[0].AsBytes());

                    reports.Add(new RecordReport(
                        (ChannelMode)(int)row[1].AsUnsigned(),
                        (ResultStatus2)(int)row[2].AsUnsigned(),
                        (Direction2)(int)row[3].AsUnsigned(),
                        (SampleFlag)(int)row[4].AsUnsigned(),
                        new ShapeRecord(this, key)));
                }
            }

            return reports;
        }

        /// <summary>
        /// Matches ReadIssues except that these rows have no direction column. Column 3 is
        /// therefore the sample flag, and the four-argument RecordReport constructor is used.
        /// </summary>
        private List<RecordReport> ReadAlternateIssues(Package package)
        {
            var reports = new List<RecordReport>();

            foreach (var record in package.Entries.FindAll(ResourceStrings.GetString(151998)))
            {
                foreach (var row in record.Sections)
                {
                    var key = new ColumnKey(row[0].AsBytes());

                    reports.Add(new RecordReport(
                        (ChannelMode)(int)row[1].AsUnsigned(),
                        (ResultStatus2)(int)row[2].AsUnsigned(),
                        (SampleFlag)(int)row[3].AsUnsigned(),
                        new ShapeRecord(this, key)));
                }
            }

            return reports;
        }

        /// <summary>
        /// Builds one group for each row whose category resolves to at least one node. A row whose
        /// category has no nodes is skipped, so no group is ever empty.
        /// </summary>
        private IEnumerable<ElementGroup> ReadElementGroups(Package package)
        {
            var groups = new List<ElementGroup>();

            foreach (var record in package.Entries.FindAll(ResourceStrings.GetString(151989)))
            {
                foreach (var row in record.Sections)
                {
                    var category = new Category2(row[0].AsBytes());

                    // Materialised once so that Any and Select below don't enumerate
                    // GetNodesByCategory twice. The Select itself stays deferred, so
                    // CreateRecordReader runs only when the group's sequence is enumerated.
                    var keys = GetNodesByCategory(category).ToList();

                    if (keys.Any())
                        groups.Add(new ElementGroup((Priority2)(int)row[1].AsUnsigned(),
                            row[2].AsString(),
                            keys.Select(CreateRecordReader)));
                }
            }

            return groups;
        }

        /// <summary>
        /// Pairs column 0, read as unsigned, with column 1, read as a string, for every row of
        /// every matching entry.
        /// </summary>
        private static List<DicomTag> ReadNameValues(Package package)
        {
            var values = new List<DicomTag>();

            foreach (var record in package.Entries.FindAll(ResourceStrings.GetString(155355)))
            {
                foreach (var row in record.Sections)
                {
                    values.Add(new DicomTag(
                        row[0].AsUnsigned(),
                        row[1].AsString()));
                }
            }

            return values;
        }

        /// <summary>
        /// Appends all rows of the first entry name before any row of the second, and keeps
        /// duplicates across the two.
        /// </summary>
        private static List<DicomTag> ReadNameValuesFromBothSheets(Package package)
        {
            var values = new List<DicomTag>();

            foreach (var record in package.Entries.FindAll(ResourceStrings.GetString(151962)))
            {
                foreach (var row in record.Sections)
                {
                    values.Add(new DicomTag(
                        row[0].AsUnsigned(),
                        row[1].AsString()));
                }
            }

            foreach (var record in package.Entries.FindAll(ResourceStrings.GetString(151971)))
            {
                foreach (var row in record.Sections)
                {
                    values.Add(new DicomTag(
                        row[0].AsUnsigned(),
                        row[1].AsString()));
                }
            }

            return values;
        }

        /// <summary>
        /// Reads the same two-column layout from a single record that the caller has already
        /// located.
        /// </summary>
        private static List<DicomTag> ReadRowNameValues(ValueRecord record)
        {
            var values = new List<DicomTag>();

            foreach (var row in record.Sections)
            {
                values.Add(new DicomTag(
                    row[0].AsUnsigned(),
                    row[1].AsString()));
            }

            return values;
        }

        /// <summary>
        /// Starts each call with a fresh visited map and cycle flag, so traversal state never leaks
        /// between keys. Whether a cycle was found is discarded here.
        /// </summary>
        private int ResolveDepth(Dictionary<Category2, int> depths, ColumnKey key)
        {
            var cycleFound = false;

            return ComputeDependencyDepth(ref cycleFound, new Dictionary<ColumnKey, bool>(), depths, key);
        }

        /// <summary>
        /// The same sheet name is looked up both locally and in the reference resource, so both
        /// records must exist.
        /// </summary>
        private void CheckSequence(Guard guard, Package package, ColumnKey key, bool useFirstSheet, bool isPrimary)
        {
            var sheetName = useFirstSheet ? ResourceStrings.GetString(98570) : ResourceStrings.GetString(98579);
            var localRecord = package.Entries.Find(sheetName);
            var referenceRecord = LookupResource(guard, package).Entries.Find(sheetName);

            var localItem = localRecord.GetItem(ResourceStrings.GetString(152034));
            var referenceValue = referenceRecord.GetItem(ResourceStrings.GetString(152034)).AsUnsigned();
            var localValue = localItem.AsUnsigned();

            // The local value must be exactly one past the reference. For example, a reference of
            // 41 accepts 42, while 43 or 41 add a finding that names the side, both values and the
            // key.
            if (localValue != referenceValue + 1)
            {
                var side = isPrimary ? ResourceStrings.GetString(51295) : ResourceStrings.GetString(353331);

                Issues.Add(new ValidationFinding(
                    ResourceStrings.GetString(353344),
                    string.Format(ResourceStrings.GetString(353363), side, localValue, key, referenceValue)
                ));
            }

            // The primary side overwrites the reference item even when the check above failed. A
            // later check against the same reference then expects this local value plus one.
            if (isPrimary)
            {
                var row = referenceRecord.Sections[0];
                for (var i = 0; i < row.Count; i++)
                {
                    // Only the first item with the matching tag in the first section is replaced.
                    // If no item matches, the reference is left unchanged.
                    if (row[i].Tag != ResourceStrings.GetString(152034)) continue;

                    // Removing and then inserting at the same index keeps the item's position in
                    // the row.
                    row.RemoveAt(i);
                    row.Insert(i, localItem);
                    return;
                }
            }
        }

        /// <summary>
        /// Runs eight independent comparisons of header counts against analyzer counters, so every
        /// mismatch is reported, not just the first. Each message concatenates a label, the
        /// header's value, a separator text and the analyzer's count. The pairs are as written, for
        /// example MetaRecordCount against DeletedRecordCount.
        /// </summary>
        private void ValidateHeader()
        {
            var actualParameter1 = header.MetaRecordCount;
            if (actualParameter1 != DeletedRecordCount)
            {
                Issues.Add(new ValidationFinding(
                    ResourceStrings.GetString(353533),
                    ResourceStrings.GetString(353552) +
                    header.MetaRecordCount +
                    ResourceStrings.GetString(353621) +
                    DeletedRecordCount));
            }

            var actualParameter2 = header.CartographicRecordCount;
            if (actualParameter2 != recordCount)
            {
                Issues.Add(new ValidationFinding(
                    ResourceStrings.GetString(353533),
                    ResourceStrings.GetString(353630) +
                    header.CartographicRecordCount +
                    ResourceStrings.GetString(353621) +
                    recordCount));
            }

            var actualParameter3 = header.GeoRecordCount;
            if (actualParameter3 != ReplacementCommentToExistingCount)
            {
                Issues.Add(new ValidationFinding(
                    ResourceStrings.GetString(353533),
                    ResourceStrings.GetString(353695) +
                    header.GeoRecordCount +
                    ResourceStrings.GetString(353621) +
                    ReplacementCommentToExistingCount));
            }

            var actualParameter4 = header.CollectionRecordCount;
            if (actualParameter4 != NewRecordCount)
            {
                Issues.Add(new ValidationFinding(
                    ResourceStrings.GetString(353533),
                    ResourceStrings.GetString(353746) +
                    header.CollectionRecordCount +
                    ResourceStrings.GetString(353621) +
                    NewRecordCount));
            }

            var actualParameter5 = header.IsolatedNodeCount;
            if (actualParameter5 != ReplacementCommentToDeleteCount)
            {
                Issues.Add(new ValidationFinding(
                    ResourceStrings.GetString(353533),
                    ResourceStrings.GetString(353799) +
                    header.IsolatedNodeCount +
                    ResourceStrings.GetString(353621) +
                    ReplacementCommentToDeleteCount));
            }

            var actualParameter6 = header.ConnectedNodeCount;
            if (actualParameter6 != CommentToExistingCount)
            {
                Issues.Add(new ValidationFinding(
                    ResourceStrings.GetString(353533),
                    ResourceStrings.GetString(353852) +
                    header.ConnectedNodeCount +
                    ResourceStrings.GetString(353621) +
                    CommentToExistingCount));
            }

            var actualParameter7 = header.EdgeCount;
            if (actualParameter7 != CommentToDeleteCount)
            {
                Issues.Add(new ValidationFinding(
                    ResourceStrings.GetString(353533),
                    ResourceStrings.GetString(353905) +
                    header.EdgeCount +
                    ResourceStrings.GetString(353621) +
                    CommentToDeleteCount));
            }

            var actualParameter8 = header.FaceCount;
            // The last pairing checks FaceCount against UpdateFileCount, and a mismatch adds a
            // finding under the same category as the seven before it.
            if (actualParameter8 != UpdateFileCount)
            {
                Issues.Add(new ValidationFinding(
                    ResourceStrings.GetString(353533),
                    ResourceStrings.GetString(353976) +
                    header.FaceCount +
                    ResourceStrings.GetString(353621) +
                    UpdateFileCount));
            }
        }
    }
}
