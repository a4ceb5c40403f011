/*
 * Reads one stored shape record (a sounding, line or area record, identified by a ColumnKey) and
 * turns its entry groups into points, segment lists, outlines, validation messages and a text
 * dump. The constructor fixes the two storage multiples once, and every point read in the class
 * passes them to Repository.PointFactory. GetSegments builds a new ShapeRecord for each referenced
 * segment, so outline building recurses into those child records through ToPoint. Most readers
 * check Key.RecordType first and throw an exception carrying ToString() when the record is of the
 * wrong kind. Serialize combines the entries, segments and raw point rows into a report whose
 * prefixes change with the verbose flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Routing
{
    internal class ShapeRecord : EntryProviderBase
    {
        /// <summary>
        /// Record type codes compared against Key.RecordType; only these three kinds are handled by
        /// the geometry readers below.
        /// </summary>
        private const uint SoundingRecordType = 110u;

        private const uint LineRecordType = 120u;

        private const uint AreaRecordType = 130u;

        /// <summary>
        /// Horizontal multiple handed to every CreatePoint and CreateSoundingPoint call; set only
        /// in the constructor.
        /// </summary>
        private uint _StorageMultiple;

        /// <summary>
        /// Depth multiple handed only to CreateSoundingPoint, alongside _StorageMultiple.
        /// </summary>
        private uint _ZStorageMultiple;

        internal ShapeRecord(
            ChainAnalyzer analyzer,
            ColumnKey key)
            : base(analyzer, key)
        {
            // The defaults stay in force unless the secondary package holds the setting entry
            // looked up below.
            _StorageMultiple = 10000000u;
            _ZStorageMultiple = 10u;

            var useNewArbitraryPoints =
                Repository.FileRecord.HasSecondaryPackage;
            // When the package or the setting entry is absent, the defaults are kept and no error
            // is raised.
            if (useNewArbitraryPoints)
            {
                var surveySetting = Repository.FileRecord.SecondaryPackage.Entries.Find(
                    ResourceStrings.GetString(150056));
                if (surveySetting != null)
                {
                    // Items 10 and 11 of the setting entry replace both multiples together, so
                    // points from one record never mix settings.
                    _StorageMultiple = surveySetting.GetItem(10).AsUnsigned();
                    _ZStorageMultiple = surveySetting.GetItem(11).AsUnsigned();
                }
            }
        }

        protected override List<ValueRecord> Groups
        {
            // The group name here differs from the segment and point group names used by the
            // readers below.
            get { return Source.Entries.FindAll(ResourceStrings.GetString(155355)); }
        }

        protected override List<ValueRecord> FallbackGroups
        {
            // Returns null rather than an empty list.
            get { return null; }
        }

        /// <summary>
        ///     reads the segment rows of a line or area record into reports with their own shape records
        /// </summary>
        public List<RecordReport> GetSegments()
        {
            var segments = new List<RecordReport>();

            // Other record types have no segment rows, so the result is an empty list rather than
            // an exception.
            if (Key.RecordType != LineRecordType
                && Key.RecordType != AreaRecordType)
            {
                return segments;
            }

            foreach (var group in Source.Entries.FindAll(ResourceStrings.GetString(155364)))
            {
                foreach (var section in group.Sections)
                {
                    // Column 0 of each row holds the key bytes of the referenced record; columns 1
                    // to 4 are codes for the report.
                    var segmentKey = new ColumnKey(section[0].AsBytes());

                    // The codes are cast straight to the enums with no range check, so an unknown
                    // code becomes an unnamed enum value. Each child ShapeRecord runs the
                    // constructor again and reads its own multiples.
                    segments.Add(
                        new RecordReport(
                            (ChannelMode)(int)section[1].AsUnsigned(),
                            (ResultStatus2)(int)section[2].AsUnsigned(),
                            (Direction2)(int)section[3].AsUnsigned(),
                            (SampleFlag)(int)section[4].AsUnsigned(),
                            new ShapeRecord(
                                Repository,
                                segmentKey)));
                }
            }

            return segments;
        }

        /// <summary>
        ///     returns the single position of the record, with depth if stored
        /// </summary>
        public GeoPoint3 ToPoint()
        {
            // Only area records are rejected; the outline of an area comes from GetOutlinePoints
            // instead.
            if (Key.RecordType == AreaRecordType)
            {
                throw new Exception(ResourceStrings.GetString(155373) + ToString());
            }

            // Find takes the first matching group, and item 1 is passed before item 0, the same
            // order every point read in this class uses.
            var pointGroup = Source.Entries.Find(ResourceStrings.GetString(155442));
            if (pointGroup != null)
            {
                return Repository.PointFactory.CreatePoint(
                    pointGroup.GetItem(1).AsInt(),
                    pointGroup.GetItem(0).AsInt(),
                    _StorageMultiple);
            }

            // Depth is read only when no plain point group exists, so a record with both returns
            // the point without depth.
            var pointZGroup = Source.Entries.Find(ResourceStrings.GetString(155451));
            if (pointZGroup != null)
            {
                return Repository.PointFactory.CreateSoundingPoint(
                    pointZGroup.GetItem(1).AsInt(),
                    pointZGroup.GetItem(0).AsInt(),
                    _StorageMultiple,
                    pointZGroup.GetItem(2).AsInt(),
                    _ZStorageMultiple);
            }

            // Reached when neither point group is present.
            throw new Exception(ResourceStrings.GetString(155460) + ToString());
        }

        /// <summary>
        ///     returns the positions with depth of a sounding record
        /// </summary>
        public List<SoundingPoint2> GetArcPoints()
        {
            // Unlike ToPoint, only sounding records are accepted here.
            if (Key.RecordType != SoundingRecordType)
            {
                throw new Exception(ResourceStrings.GetString(155513) + ToString());
            }

            var groups = Source.Entries.FindAll(ResourceStrings.GetString(155451));
            // A missing group throws, but groups that exist with zero sections return an empty
            // list.
            if (!groups.Any())
            {
                throw new Exception(ResourceStrings.GetString(155683) + ToString());
            }

            var points = new List<SoundingPoint2>();
            // One sounding point per section, in group order and then row order, so the list keeps
            // the stored sequence.
            foreach (var group in groups)
            {
                foreach (var section in group.Sections)
                {
                    points.Add(
                        Repository.PointFactory.CreateSoundingPoint(
                            section[1].AsInt(),
                            section[0].AsInt(),
                            _StorageMultiple,
                            section[2].AsInt(),
                            _ZStorageMultiple));
                }
            }

            return points;
        }

        private IEnumerable<GeoPoint3> GetCornerPoints()
        {
            // Used only by GetOutlinePoints, which has already checked the type, so this check
            // repeats that guard.
            if (Key.RecordType != AreaRecordType)
            {
                throw new Exception(ResourceStrings.GetString(155806) + ToString());
            }

            // Unlike GetArcPoints, no groups at all yields an empty sequence instead of an
            // exception.
            var groups = Source.Entries.FindAll(ResourceStrings.GetString(155442));

            // Each section is one corner with items 1 and 0 passed in the same order as ToPoint,
            // and no depth is read.
            var points = new List<GeoPoint3>();
            foreach (var group in groups)
            {
                foreach (var section in group.Sections)
                {
                    points.Add(
                        Repository.PointFactory.CreatePoint(
                            section[1].AsInt(),
                            section[0].AsInt(),
                            _StorageMultiple));
                }
            }

            return points;
        }

        /// <summary>
        ///     returns the outline of an area record: forward segments, own points, then the last other segment
        /// </summary>
        public List<GeoPoint3> GetOutlinePoints()
        {
            if (Key.RecordType != AreaRecordType)
            {
                throw new Exception(ResourceStrings.GetString(155927) + ToString());
            }

            // Order matters: every forward segment point in segment order, then the record's own
            // corners, then at most one closing point.
            var points = new List<GeoPoint3>();
            var segments = GetSegments();
            ShapeRecord lastShape = null;

            foreach (var segment in segments)
            {
                var shape = segment.Content;
                // Each forward segment adds its single point through the child's ToPoint, which
                // throws if that child is itself an area record or has no point group.
                if (segment.Direction == Direction2.Forward)
                {
                    points.Add(shape.ToPoint());
                }
                else
                {
                    // Only the last non-forward segment is kept; earlier ones are overwritten.
                    // With segments F1, B1, F2, B2 the outline is F1, F2, the corners, then B2.
                    lastShape = shape;
                }
            }

            points.AddRange(GetCornerPoints());

            // Without any non-forward segment the outline ends at the last corner.
            if (lastShape != null)
            {
                points.Add(lastShape.ToPoint());
            }

            return points;
        }

        public bool HasGeometry
        {
            get
            {
                // Any other record type reports no geometry before any entry is searched.
                if (Key.RecordType != AreaRecordType
                    && Key.RecordType != SoundingRecordType
                    && Key.RecordType != LineRecordType)
                {
                    return false;
                }

                // True as soon as any one of three named entries exists; these names differ from
                // the groups the point readers search.
                if (Source.Entries.Find(ResourceStrings.GetString(156034)) != null)
                {
                    return true;
                }

                if (Source.Entries.Find(ResourceStrings.GetString(156043)) != null)
                {
                    return true;
                }

                if (Source.Entries.Find(ResourceStrings.GetString(156052)) != null)
                {
                    return true;
                }

                return false;
            }
        }

        public IEnumerable<string> ValidationErrors
        {
            get
            {
                // Messages from every check are appended in a fixed order, so the same record
                // always yields the same list.
                var errors = new List<string>();

                // The single name checked here is also the group that gets the first field checks
                // below.
                errors.AddRange(Source.MissingNames(new[]
                {
                    ResourceStrings.GetString(98579)
                }));
                // The names given here are the five group names this class reads, so presumably
                // any other group in the record is reported.
                errors.AddRange(Source.ExcludeNames(new[]
                {
                    ResourceStrings.GetString(98579),
                    ResourceStrings.GetString(155355),
                    ResourceStrings.GetString(155364),
                    ResourceStrings.GetString(155442),
                    ResourceStrings.GetString(155451)
                }));

                // For each group, ValidateEntries and ListUnused receive the same field list, and
                // FindUnset gets a subset of it where one is given.
                errors.AddRange(Source.ValidateEntries(ResourceStrings.GetString(98579), new[]
                {
                    ResourceStrings.GetString(149948),
                    ResourceStrings.GetString(149957),
                    ResourceStrings.GetString(152034),
                    ResourceStrings.GetString(152043)
                }));
                errors.AddRange(Source.ListUnused(ResourceStrings.GetString(98579), new[]
                {
                    ResourceStrings.GetString(149948),
                    ResourceStrings.GetString(149957),
                    ResourceStrings.GetString(152034),
                    ResourceStrings.GetString(152043)
                }));
                errors.AddRange(Source.FindUnset(ResourceStrings.GetString(98579), new[]
                {
                    ResourceStrings.GetString(149948),
                    ResourceStrings.GetString(152043)
                }));

                // This is the group returned by the Groups property.
                errors.AddRange(Source.ValidateEntries(ResourceStrings.GetString(155355), new[]
                {
                    ResourceStrings.GetString(152079),
                    ResourceStrings.GetString(152088)
                }));
                errors.AddRange(Source.ListUnused(ResourceStrings.GetString(155355), new[]
                {
                    ResourceStrings.GetString(152079),
                    ResourceStrings.GetString(152088)
                }));

                // Segment rows: these field names line up with the five columns that GetSegments
                // reads.
                errors.AddRange(Source.ValidateEntries(ResourceStrings.GetString(155364), new[]
                {
                    ResourceStrings.GetString(152115),
                    ResourceStrings.GetString(152124),
                    ResourceStrings.GetString(152133),
                    ResourceStrings.GetString(156061),
                    ResourceStrings.GetString(152142)
                }));
                errors.AddRange(Source.ListUnused(ResourceStrings.GetString(155364), new[]
                {
                    ResourceStrings.GetString(152115),
                    ResourceStrings.GetString(152124),
                    ResourceStrings.GetString(152133),
                    ResourceStrings.GetString(156061),
                    ResourceStrings.GetString(152142)
                }));
                errors.AddRange(Source.FindUnset(ResourceStrings.GetString(155364), new[]
                {
                    ResourceStrings.GetString(156061)
                }));

                // Plain point rows: the two fields match columns 0 and 1 read by ToPoint and
                // GetCornerPoints.
                errors.AddRange(Source.ValidateEntries(ResourceStrings.GetString(155442), new[]
                {
                    ResourceStrings.GetString(156070),
                    ResourceStrings.GetString(156079)
                }));
                errors.AddRange(Source.ListUnused(ResourceStrings.GetString(155442), new[]
                {
                    ResourceStrings.GetString(156070),
                    ResourceStrings.GetString(156079)
                }));

                // Point rows with depth share the first two field names with the plain point rows
                // and add a third for column 2.
                errors.AddRange(Source.ValidateEntries(ResourceStrings.GetString(155451), new[]
                {
                    ResourceStrings.GetString(156070),
                    ResourceStrings.GetString(156079),
                    ResourceStrings.GetString(156088)
                }));
                errors.AddRange(Source.ListUnused(ResourceStrings.GetString(155451), new[]
                {
                    ResourceStrings.GetString(156070),
                    ResourceStrings.GetString(156079),
                    ResourceStrings.GetString(156088)
                }));

                return errors;
            }
        }

        /// <summary>
        /// Returns the builder rather than a string so callers can append more; verbose adds header
        /// and field reports and converted positions.
        /// </summary>
        public StringBuilder Serialize(bool verbose)
        {
            var output = new StringBuilder();

            // The header and field descriptions appear only in verbose mode, each followed by a
            // blank line.
            if (verbose)
            {
                output.AppendLine(Source.Header.Describe());
                output.AppendLine();
                output.AppendLine(Source.Header.DescribeVerbose());
                output.AppendLine();
                output.AppendLine(Source.Fields.ToReport());
                output.AppendLine();
            }

            // Each pair picks between two resource prefixes by the verbose flag; the line contents
            // that follow are the same in both modes apart from the added point conversions.
            var recordPrefix = verbose ? ResourceStrings.GetString(156110) : ResourceStrings.GetString(156097);
            var entryPrefix = verbose ? ResourceStrings.GetString(156190) : ResourceStrings.GetString(156177);
            var segmentPrefix = verbose ? ResourceStrings.GetString(156268) : ResourceStrings.GetString(156255);
            var pointPrefix = verbose ? ResourceStrings.GetString(156342) : ResourceStrings.GetString(156329);
            var pointZPrefix = verbose ? ResourceStrings.GetString(156402) : ResourceStrings.GetString(156389);

            // The record's first line gives its type label, formatted id, version and update
            // instruction.
            output.Append(
                recordPrefix
                + StatusCodes2.GetLabel(Key.RecordType)
                + ResourceStrings.GetString(21530)
                + Key.Id.ToString(ResourceStrings.GetString(152790))
                + ResourceStrings.GetString(156449)
                + RecordVersion
                + ResourceStrings.GetString(21530)
                + UpdateInstruction
                + Environment.NewLine);

            foreach (var entry in GetEntries())
            {
                // Entries whose Value is empty get a shorter line without the raw and formatted
                // values.
                if (entry.Value == "")
                {
                    output.Append(
                        entryPrefix
                        + entry.Code
                        + ResourceStrings.GetString(21617)
                        + entry.Name
                        + ResourceStrings.GetString(156468)
                        + entry.Acronym
                        + ResourceStrings.GetString(156505)
                        + Environment.NewLine);
                }
                else
                {
                    // FormatValue uses the invariant culture so the dump does not change with the
                    // machine's locale.
                    output.Append(
                        entryPrefix
                        + entry.Code
                        + ResourceStrings.GetString(21617)
                        + entry.Name
                        + ResourceStrings.GetString(148486)
                        + entry.Value
                        + ResourceStrings.GetString(32846)
                        + entry.Acronym
                        + ResourceStrings.GetString(148495)
                        + entry.FormatValue(CultureInfo.InvariantCulture)
                        + ResourceStrings.GetString(32851)
                        + Environment.NewLine);
                }
            }

            // GetSegments returns nothing for sounding records, so no segment lines appear for
            // them.
            foreach (var segment in GetSegments())
            {
                output.Append(
                    segmentPrefix
                    + StatusCodes2.GetLabel(segment.Content.Key.RecordType)
                    + ResourceStrings.GetString(21530)
                    + segment.Content.Key.Id.ToString(ResourceStrings.GetString(152790))
                    + ResourceStrings.GetString(21530)
                    + segment.Direction
                    + Environment.NewLine);
            }

            // Raw rows are written in stored order, column 0 then column 1, before any conversion.
            foreach (var group in Source.Entries.FindAll(ResourceStrings.GetString(155442)))
            {
                foreach (var section in group.Sections)
                {
                    output.Append(
                        pointPrefix
                        + section[0].AsInt()
                        + ResourceStrings.GetString(21530)
                        + section[1].AsInt());

                    // The converted point uses the same swapped argument order and multiple as
                    // GetCornerPoints, so the dump shows what the readers return.
                    if (verbose)
                    {
                        var point = Repository.PointFactory.CreatePoint(
                            section[1].AsInt(),
                            section[0].AsInt(),
                            _StorageMultiple);
                        output.Append(
                            ResourceStrings.GetString(21617)
                            + point.ToString()
                            + ResourceStrings.GetString(15645));
                    }

                    output.AppendLine();
                }
            }

            // Rows with depth are written after all plain point rows, whatever their order in the
            // record.
            foreach (var group in Source.Entries.FindAll(ResourceStrings.GetString(155451)))
            {
                foreach (var section in group.Sections)
                {
                    output.Append(
                        pointZPrefix
                        + section[0].AsInt()
                        + ResourceStrings.GetString(21530)
                        + section[1].AsInt()
                        + ResourceStrings.GetString(21530)
                        + section[2].AsInt());

                    // In verbose mode the converted sounding point follows the raw values, built
                    // exactly as GetArcPoints builds it.
                    if (verbose)
                    {
                        var point = Repository.PointFactory.CreateSoundingPoint(
                            section[1].AsInt(),
                            section[0].AsInt(),
                            _StorageMultiple,
                            section[2].AsInt(),
                            _ZStorageMultiple);
                        output.Append(
                            ResourceStrings.GetString(21617)
                            + point.ToString()
                            + ResourceStrings.GetString(15645));
                    }

                    output.AppendLine();
                }
            }

            return output;
        }
    }
}
