/*
 * Runs the validation checks of a partial analyzer class, and each check appends what it finds to
 * the shared Issues list. One check compares the counts declared in a header with the records
 * actually counted. Others flag identifiers that appear under two record kinds, and compare each
 * update's packages with the earliest registration kept in the persistent objectRecords and
 * typeRecords dictionaries. Further checks compare a package's optional code with its feature's
 * object class, and work out the extent of nodes with code 302 to compare it with a baseline.
 * ApplyCodeFlag must have seen a code-302 package before CacheObjectRecords stores any routes for
 * an update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal partial class ChainAnalyzer
    {
        /// <summary>
        /// Compares the record counts declared in the header with the records actually present.
        /// </summary>
        /// <param name="header">The header field reader.</param>
        /// <param name="records">The records of the set.</param>
        private void ValidateRecordCounts(RecordFieldReader header, List<ReportEntry> records)
        {
            // Rebuilds Issues as a new list that keeps only the findings for which
            // HasOtherCheckNumber returns true; this method's findings are then appended after
            // them.
            Issues = Issues.Where(HasOtherCheckNumber).ToList();

            // Any nonzero declared value here is reported, and the message shows it beside
            // ReplacementCount rather than beside a count taken from the records.
            if (header.CartographicRecordCount != 0u)
            {
                Issues.Add(new ValidationFinding(ResourceStrings.GetString(353533), ResourceStrings.GetString(354045) + header.CartographicRecordCount + ResourceStrings.GetString(353621) + ReplacementCount));
            }
            // Each kind is counted in its own pass over the records, so six passes in all. For
            // example, a MetaRecordCount of 3 with two records matching IsUpdateKind1 adds one
            // finding that joins 3 and 2 with the shared separator string.
            var kind1Count = records.Count(IsUpdateKind1);
            if (header.MetaRecordCount != kind1Count)
            {
                Issues.Add(new ValidationFinding(ResourceStrings.GetString(353533), ResourceStrings.GetString(354128) + header.MetaRecordCount + ResourceStrings.GetString(353621) + kind1Count));
            }
            var kind2Count = records.Count(IsUpdateKind2);
            if (header.GeoRecordCount != kind2Count)
            {
                Issues.Add(new ValidationFinding(ResourceStrings.GetString(353533), ResourceStrings.GetString(354207) + header.GeoRecordCount + ResourceStrings.GetString(353621) + kind2Count));
            }
            var kind3Count = records.Count(IsUpdateKind3);
            if (header.CollectionRecordCount != kind3Count)
            {
                Issues.Add(new ValidationFinding(ResourceStrings.GetString(353533), ResourceStrings.GetString(354272) + header.CollectionRecordCount + ResourceStrings.GetString(353621) + kind3Count));
            }
            var kind4Count = records.Count(IsUpdateKind4);
            if (header.IsolatedNodeCount != kind4Count)
            {
                Issues.Add(new ValidationFinding(ResourceStrings.GetString(353533), ResourceStrings.GetString(354339) + header.IsolatedNodeCount + ResourceStrings.GetString(353621) + kind4Count));
            }
            // As with the cartographic count, any nonzero FaceCount is reported, and the message
            // pairs it with UpdateFileCount.
            if (header.FaceCount != 0u)
            {
                Issues.Add(new ValidationFinding(ResourceStrings.GetString(353533), ResourceStrings.GetString(354406) + header.FaceCount + ResourceStrings.GetString(353621) + UpdateFileCount));
            }
            var kind5Count = records.Count(IsUpdateKind5);
            if (header.ConnectedNodeCount != kind5Count)
            {
                Issues.Add(new ValidationFinding(ResourceStrings.GetString(353533), ResourceStrings.GetString(354473) + header.ConnectedNodeCount + ResourceStrings.GetString(353621) + kind5Count));
            }
            var kind6Count = records.Count(IsUpdateKind6);
            if (header.EdgeCount != kind6Count)
            {
                Issues.Add(new ValidationFinding(ResourceStrings.GetString(353533), ResourceStrings.GetString(354558) + header.EdgeCount + ResourceStrings.GetString(353621) + kind6Count));
            }

            // An empty record list adds a finding of its own with a different category, formatted
            // with the update number; any count mismatches found above are still kept.
            if (!records.Any())
            {
                Issues.Add(new ValidationFinding(ResourceStrings.GetString(354641), string.Format(ResourceStrings.GetString(354656), header.UpdateNumber)));
            }
        }

        /// <summary>
        /// Reports identifiers that occur with both record kinds.
        /// </summary>
        /// <param name="packages">The packages to check.</param>
        /// <param name="updateNumber">The update number.</param>
        private void CheckDuplicateNames(List<Package> packages, int updateNumber)
        {
            // Both sets are local, so duplicates are only found among the packages of one call.
            // Option1 ids go into secondKindIds and Option2 ids into firstKindIds, and an id is a
            // duplicate when the other kind's set already holds it. Example: id 7 as Option2 and
            // then as Option1 is reported at the second package, and every later package with id 7
            // is reported again.
            var firstKindIds = new SortedSet<string>();
            var secondKindIds = new SortedSet<string>();
            foreach (var package in packages)
            {
                var nameRow = GetNameRow(package);
                var kind = GetRecordKind(nameRow);
                var id = ToRecordId(package);
                var idText = id.ToString();
                var isDuplicate = false;
                // Other kinds, such as Option3, touch neither set and are never reported.
                switch (kind)
                {
                    case SpeedBand.Option1:
                        // SortedSet.Add already ignores an existing value, so the Contains check
                        // does not change the contents.
                        if (!secondKindIds.Contains(idText))
                            secondKindIds.Add(idText);

                        isDuplicate = firstKindIds.Contains(idText);
                        break;

                    case SpeedBand.Option2:
                        if (!firstKindIds.Contains(idText))
                            firstKindIds.Add(idText);

                        isDuplicate = secondKindIds.Contains(idText);
                        break;
                }
                if (isDuplicate)
                {
                    var error = string.Format(ResourceStrings.GetString(354715), updateNumber, idText);

                    // With a header field, the finding carries the id, plus a diagnostic code only
                    // when FindResourceOrNull finds a resource; longName and point are passed as
                    // null.
                    if (HasHeaderField(package))
                    {
                        var code = FindResourceOrNull(package) != null ?
                            new DiagnosticCode(GetRecordTypeCode(id)) : null;

                        Category2 longName = null;
                        GeoPoint3 point = null;

                        Issues.Add(new ValidationFinding(ResourceStrings.GetString(354867), error,
                            id, longName, point, code));
                    }
                    else
                    {
                        Issues.Add(new ValidationFinding(ResourceStrings.GetString(354867), error, id));
                    }
                }
            }
        }

        /// <summary>
        /// Sets hasUpdates once any package with a header field carries optional code 302. Nothing
        /// in this file clears it, so CacheObjectRecords keeps caching from then on.
        /// </summary>
        private void ApplyCodeFlag(Package package)
        {
            if (!HasHeaderField(package))
                return;

            var code = GetOptionalTtl(package);

            if (!code.HasValue)
                return;

            var diagnosticCode = new DiagnosticCode(code.Value);

            if (diagnosticCode == null)
            {
                return;
            }

            if (diagnosticCode.Code == 302u)
            {
                this.hasUpdates = true;
            }
        }

        /// <summary>
        /// Compares the records of an update with those seen in earlier updates.
        /// </summary>
        /// <param name="packages">The packages of the update.</param>
        /// <param name="updateNumber">The update number.</param>
        private void CompareAgainstBaseline(List<Package> packages, int updateNumber)
        {
            // The dictionaries persist across calls. Option2 packages register the update where an
            // id was first seen, and Option1 packages are compared against that registration.
            // Header-field packages use objectRecords and its primitive kind, and the others use
            // typeRecords and its point kind. Because of this, an Option1 package that comes
            // before the Option2 package with the same id is not compared.
            foreach (var package in packages)
            {
                var nameRow = GetNameRow(package);
                var kind = GetRecordKind(nameRow);
                var id = ToRecordId(package);
                var hasHeader = HasHeaderField(package);

                switch (kind)
                {
                    case SpeedBand.Option1:
                        if (hasHeader)
                        {
                            // An Option1 id with no registration is passed over without a finding.
                            if (this.objectRecords.ContainsKey(id))
                            {
                                var record = this.objectRecords[id];
                                var primitive = record.Primitive;
                                // Example: an id registered in update 1 with one primitive, seen
                                // in update 3 as Option1 with another, yields a message formatted
                                // with the id, 3 and 1.
                                if (GetPrimitiveKind(package) != primitive)
                                {
                                    var errMsg = string.Format(ResourceStrings.GetString(354882), id.ToString(), updateNumber, record.UpdateNumber);
                                    var objectClass = record.ObjectClass;
                                    GeoPoint3 point = null;
                                    Issues.Add(new ValidationFinding(ResourceStrings.GetString(355003), errMsg, id, record.LongName, point, objectClass));
                                }
                            }
                        }
                        else if (this.typeRecords.ContainsKey(id))
                        {
                            var holder = this.typeRecords[id];
                            var previousKind = holder.PointType;
                            var currentKind = GetPointKind(package);
                            if (currentKind != previousKind)
                            {
                                var earlierUpdate = holder.UpdateNumber;
                                var errMsg = string.Format(ResourceStrings.GetString(354882), id.ToString(), updateNumber, earlierUpdate);
                                Issues.Add(new ValidationFinding(ResourceStrings.GetString(355003), errMsg, id));
                            }
                        }
                        break;
                    case SpeedBand.Option2:
                        // The resource may be null; then longName and objectClass stay null,
                        // GetPrimitiveKind gives Unknown and GetPointKind gives Second.
                        var resource = FindResourceOrNull(package);
                        if (hasHeader)
                        {
                            // Only the first registration is stored, so later Option2 packages
                            // never overwrite it and comparisons always refer to the earliest
                            // update recorded.
                            if (!this.objectRecords.ContainsKey(id))
                            {
                                var longName = resource != null ? ToRecordKey(resource) : null;
                                var objectClass = resource != null ? new DiagnosticCode(GetRecordTypeCode(id)) : null;
                                var primitive = GetPrimitiveKind(resource);
                                this.objectRecords.Add(id, new ObjectRecord(longName, objectClass, updateNumber, primitive));
                            }
                        }
                        else if (!this.typeRecords.ContainsKey(id))
                        {
                            var pointKind = GetPointKind(resource);
                            this.typeRecords.Add(id, new PointTypeHolder(updateNumber, pointKind));
                        }
                        break;
                    case SpeedBand.Option3:
                        break;
                }
            }
        }

        private SampleStatus GetPrimitiveKind(Package package)
        {
            if (package == null)
                return SampleStatus.Unknown;

            // Reads item index 2 of the named row; the unboxing cast to int requires the stored
            // value to be a boxed int. A null package or a missing row gives Unknown.
            var row = package.Entries.Find(ResourceStrings.GetString(98570));

            if (row == null)
                return SampleStatus.Unknown;

            return (SampleStatus)(int)row.GetItem(2).GetValue();
        }

        private static PointKind GetPointKind(Package package)
        {
            if (package == null)
                return PointKind.Second;

            // The first named entry is checked first, so a package holding both entries gives
            // None; a package with neither, or a null package, gives Second.
            if (package.Entries.Find(ResourceStrings.GetString(155442)) != null)
                return PointKind.None;

            if (package.Entries.Find(ResourceStrings.GetString(155451)) != null)
                return PointKind.First;

            return PointKind.Second;
        }

        private void VerifyCode(Package package)
        {
            var id = ToRecordId(package);
            var code = GetOptionalTtl(package);

            // Packages without an optional code are skipped before any Feature is built.
            if (!code.HasValue)
                return;

            var feature = new Feature(this, id);
            // A KeyNotFoundException raised while reading the feature's object class is swallowed,
            // so no finding is added for that package.
            try
            {
                if (!feature.HasObjectClass)
                {
                    // The message is formatted with the id, the code and currentOffset, which show
                    // where the package was read.
                    var errMsg = string.Format(ResourceStrings.GetString(355018), id, code, currentOffset);
                    Issues.Add(new ValidationFinding(ResourceStrings.GetString(355186), errMsg));
                }
                else if (feature.ObjectClass.Code != code)
                {
                    Issues.Add(new ValidationFinding(ResourceStrings.GetString(355201),
                        ResourceStrings.GetString(355216) + code + ResourceStrings.GetString(353621) + feature.ObjectClass.Code + ResourceStrings.GetString(355311) + currentOffset,
                        feature));
                }
            }
            catch (KeyNotFoundException)
            {
            }
        }

        /// <summary>
        /// Computes the extent of the coverage features, or null when there are none.
        /// </summary>
        private Bounds ComputeBounds()
        {
            try
            {
                // Exceptions anywhere in this block yield null, which CompareBounds treats the
                // same as having no features.
                var features = GetNodesByCode(302u).Select(key => CreateEntryReader(key)).ToList();

                if (!features.Any())
                    return null;

                // Example: two features with primary values 1 and 4 and secondary values 2 and 5
                // give MinX 1 and MinY 2; MaxY comes from the tertiary values and MaxX from the
                // quaternary values.
                return new Bounds
                {
                    MinX = features.Min(f => ReadPrimaryValue(f)),
                    MinY = features.Min(f => ReadSecondaryValue(f)),
                    MaxY = features.Max(f => ReadTertiaryValue(f)),
                    MaxX = features.Max(f => ReadQuaternaryValue(f))
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        private IReadOnlyList<PointRoute> CollectObjectRecords()
        {
            var routes = new List<PointRoute>();
            try
            {
                // A feature's route is kept only when its entry 18 exists, is not null and its
                // value equals the resource string. On an exception, the routes gathered so far
                // are returned.
                foreach (var feature in GetNodesByCode(302u).Select(key => CreateNamedReader(key)).ToList())
                {
                    DicomTag entry;
                    if (feature.TryGetEntry(18u, out entry))
                    {
                        if (entry != null && entry.Value == ResourceStrings.GetString(22139))
                        {
                            routes.Add(feature.BuildGeometry());
                        }
                    }
                }
                return routes;
            }
            catch (Exception)
            {
                return routes;
            }
        }

        private void CacheObjectRecords(int updateNumber)
        {
            if (!hasUpdates)
                return;

            // Dictionary.Add throws if the same update number is cached twice.
            areasByKey.Add(updateNumber, CollectObjectRecords());
        }

        /// <summary>
        /// Compares the current coverage extent with the baseline.
        /// </summary>
        private void CompareBounds()
        {
            var current = ComputeBounds();

            // No finding is made when either extent is missing.
            if (current == null || baseline == null)
                return;

            // A single finding is added however many edges differ. Example: a baseline MinX of
            // 10.0 against 10.0000005 differs by 5e-7 and passes, while 10.000002 fails.
            if (!AlmostEqual(baseline.MinX, current.MinX)
                || !AlmostEqual(baseline.MinY, current.MinY)
                || !AlmostEqual(baseline.MaxX, current.MaxX)
                || !AlmostEqual(baseline.MaxY, current.MaxY))
            {
                Issues.Add(new ValidationFinding(ResourceStrings.GetString(355356), ResourceStrings.GetString(355377)));
            }
        }

        private bool AlmostEqual(double a, double b)
        {
            // The tolerance is absolute, not relative to the size of the values; a NaN on either
            // side makes the comparison false, so the values count as different.
            return Math.Abs(a - b) < 1e-06;
        }
    }
}
