/*
 * Turns a bit-packed directory description into a byte-oriented directory. Save reads a leader and
 * a list of tagged entries from a BitReader and writes them to a BinaryWriter. The static
 * constructor parses comma-separated layout definitions once into FieldSpec lists, keyed by mode
 * and record kind. ReadDirectory then chooses either a layout-driven read (ReadEntries) or a
 * free-form read of named entries, and each result replaces CurrentDirectory, which later calls
 * may keep or partly update. The mode, currentKind and the two field widths persist across Save
 * calls, so calls must follow the stream's order; Save itself advances currentKind only while it
 * is None, Tag or Length.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
namespace Routing
{
    internal class DirectoryWriter
    {
        /// <summary>
        /// NextKind walks these kinds by their integer values, so the numbering is significant;
        /// IsSkippable treats every value above Length as skippable.
        /// </summary>
        private enum RecordKind : int
        {
            None = 0,
            Tag = 1,
            Length = 2,
            Flags = 3,
            Offset = 4,
            Size = 5,
            Count = 6,
            Value = 7,
            Checksum = 8,
            Reserved = 9,
            Padding = 10,
            Terminator = 11,
        }
        /// <summary>
        /// Keyed by mode and kind. A missing key (None, Terminator, or Length under Second) makes
        /// GetFieldSpecs return an empty list, which sends ReadDirectory to the free-form read.
        /// </summary>
        private static Dictionary<Tuple<ByteOption, DirectoryWriter.RecordKind>, IReadOnlyList<DirectoryWriter.FieldSpec>> fieldLayouts;
        /// <summary>
        /// Decodes the occurrence count of Repeated fields in ReadEntries.
        /// </summary>
        private static HuffmanCode repeatCountCode;
        static DirectoryWriter()
        {
            fieldLayouts = new Dictionary<Tuple<ByteOption, DirectoryWriter.RecordKind>, IReadOnlyList<DirectoryWriter.FieldSpec>>();
            repeatCountCode = new HuffmanCode((IList<int>)new int[]
			{
				0,
				0,
				2,
				3,
				5
			});
            // Layouts for ByteOption.First; each value is a comma-separated list that FieldSpec
            // parses one item at a time.
            Dictionary<DirectoryWriter.RecordKind, string> dictionary = new Dictionary<DirectoryWriter.RecordKind, string>
			{
				{
					DirectoryWriter.RecordKind.Tag,
					ResourceStrings.GetString(368689)
				},
				{
					DirectoryWriter.RecordKind.Length,
					ResourceStrings.GetString(368720)
				},
				{
					DirectoryWriter.RecordKind.Flags,
					ResourceStrings.GetString(368739)
				},
				{
					DirectoryWriter.RecordKind.Offset,
					ResourceStrings.GetString(368780)
				},
				{
					DirectoryWriter.RecordKind.Size,
					ResourceStrings.GetString(368825)
				},
				{
					DirectoryWriter.RecordKind.Count,
					ResourceStrings.GetString(368880)
				},
				{
					DirectoryWriter.RecordKind.Value,
					ResourceStrings.GetString(368927)
				},
				{
					DirectoryWriter.RecordKind.Checksum,
					ResourceStrings.GetString(368986)
				},
				{
					DirectoryWriter.RecordKind.Reserved,
					ResourceStrings.GetString(369051)
				},
				{
					DirectoryWriter.RecordKind.Padding,
					ResourceStrings.GetString(369128)
				}
			};
            // Layouts for ByteOption.Second have no Length entry, matching NextKind, which in that
            // mode steps from Tag straight to Flags.
            Dictionary<DirectoryWriter.RecordKind, string> dictionary2 = new Dictionary<DirectoryWriter.RecordKind, string>
			{
				{
					DirectoryWriter.RecordKind.Tag,
					ResourceStrings.GetString(368689)
				},
				{
					DirectoryWriter.RecordKind.Flags,
					ResourceStrings.GetString(369241)
				},
				{
					DirectoryWriter.RecordKind.Offset,
					ResourceStrings.GetString(369294)
				},
				{
					DirectoryWriter.RecordKind.Size,
					ResourceStrings.GetString(369351)
				},
				{
					DirectoryWriter.RecordKind.Count,
					ResourceStrings.GetString(369418)
				},
				{
					DirectoryWriter.RecordKind.Value,
					ResourceStrings.GetString(369475)
				},
				{
					DirectoryWriter.RecordKind.Checksum,
					ResourceStrings.GetString(369556)
				},
				{
					DirectoryWriter.RecordKind.Reserved,
					ResourceStrings.GetString(369556)
				},
				{
					DirectoryWriter.RecordKind.Padding,
					ResourceStrings.GetString(369645)
				}
			};
            ByteOption[] modes = new ByteOption[]
			{
				ByteOption.First,
				ByteOption.Second
			};
            for (int i = 0; i < modes.Length; i++)
            {
                ByteOption option = modes[i];
                Dictionary<DirectoryWriter.RecordKind, string> layouts;
                if (option != ByteOption.First)
                {
                    layouts = dictionary2;
                }
                else
                {
                    layouts = dictionary;
                }
                using (Dictionary<DirectoryWriter.RecordKind, string>.Enumerator enumerator = layouts.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        KeyValuePair<DirectoryWriter.RecordKind, string> current = enumerator.Current;
                        Tuple<ByteOption, DirectoryWriter.RecordKind> item = Tuple.Create<ByteOption, DirectoryWriter.RecordKind>(option, current.Key);
                        // Dictionary.Add throws on a repeated key; keys stay unique because each
                        // mode adds the distinct kinds of its own dictionary once.
                        fieldLayouts.Add(item, (from csvDefinition in current.Value.Split(new char[]
						{
							','
						})
                                                select new DirectoryWriter.FieldSpec(csvDefinition)).ToList<DirectoryWriter.FieldSpec>());
                    }
                }
            }
        }
        private ByteOption mode = ByteOption.First;
        private List<ArchiveEntryInfo> currentDirectory;
        /// <summary>
        /// Returns the parsed layout for the current mode and the given kind, or an empty list when
        /// that pair has no layout.
        /// </summary>
        private IReadOnlyList<DirectoryWriter.FieldSpec> GetFieldSpecs(DirectoryWriter.RecordKind kind)
        {
            Tuple<ByteOption, DirectoryWriter.RecordKind> item = Tuple.Create<ByteOption, DirectoryWriter.RecordKind>(this.mode, kind);
            IReadOnlyList<DirectoryWriter.FieldSpec> result;
            if (DirectoryWriter.fieldLayouts.ContainsKey(item))
            {
                result = DirectoryWriter.fieldLayouts[item];
            }
            else
            {
                result = Enumerable.Empty<DirectoryWriter.FieldSpec>().ToList<DirectoryWriter.FieldSpec>();
            }
            return result;
        }
        private DirectoryWriter.RecordKind currentKind = DirectoryWriter.RecordKind.None;
        /// <summary>
        /// None, Tag and Length (values 0 to 2) are not skippable: ReadDirectory reads them without
        /// flag bits, and Save advances past them by itself.
        /// </summary>
        private bool IsSkippable(DirectoryWriter.RecordKind kind)
        {
            return (int)kind > 2;
        }
        /// <summary>
        /// Example: in Second mode, Tag (1) plus step 2 gives Flags (3); in First mode Tag gives
        /// Length (2).
        /// </summary>
        private DirectoryWriter.RecordKind NextKind(DirectoryWriter.RecordKind kind)
        {
            int step = 1;
            if (this.mode == ByteOption.Second)
            {
                if (kind == DirectoryWriter.RecordKind.Tag)
                {
                    step = 2;
                }
            }
            return (DirectoryWriter.RecordKind)((int)kind + step);
        }
        /// <summary>
        /// Digit widths that WriteEntry passes for each entry's length and position; they keep
        /// their values across Save calls unless a leader supplies new ones.
        /// </summary>
        private int lengthFieldSize = 6;
        private int positionFieldSize = 6;
        private void AdvanceKind()
        {
            this.currentKind = this.NextKind(this.currentKind);
        }
        internal void SetMode(ByteOption option)
        {
            this.mode = option;
            if (this.mode == ByteOption.Second)
            {
                // Switching to Second while at Length moves straight to Flags. Checking that mode's
                // layout would find no Length entry there.
                if (this.currentKind == DirectoryWriter.RecordKind.Length)
                {
                    this.currentKind = DirectoryWriter.RecordKind.Flags;
                }
            }
        }
        public List<ArchiveEntryInfo> CurrentDirectory
        {
            get
            {
                return this.currentDirectory;
            }
            private set
            {
                this.currentDirectory = value;
            }
        }
        public DirectoryWriter()
        {
            this.CurrentDirectory = new List<ArchiveEntryInfo>();
        }
        /// <summary>
        /// A leading 0 bit introduces two 3-bit fields, each plus one, so widths range from 1 to 8;
        /// a 1 bit keeps the current widths. Example: bits 0, 011, 101 give widths 4 and 6, written
        /// as the ASCII digits '4' and '6' (value plus 48).
        /// </summary>
        private void WriteLeader(BitReader reader, System.IO.BinaryWriter writer)
        {
            if (!reader.ReadBit())
            {
                this.lengthFieldSize = reader.ReadIntBits(3) + 1;
                this.positionFieldSize = reader.ReadIntBits(3) + 1;
            }
            writer.Write((byte)(this.lengthFieldSize + 48));
            writer.Write((byte)(this.positionFieldSize + 48));
            // BinaryWriter.Write(char) encodes through the writer's encoding, so these two
            // characters complete a four-character leader.
            writer.Write('0');
            writer.Write('4');
        }
        /// <summary>
        /// Fills CurrentDirectory for the current kind, either from its layout or, when the kind
        /// has none, through the free-form read.
        /// </summary>
        private void ReadDirectory(BitReader reader)
        {
            List<DirectoryWriter.FieldSpec> list = this.GetFieldSpecs(this.currentKind).ToList<DirectoryWriter.FieldSpec>();
            if (list.Any<DirectoryWriter.FieldSpec>())
            {
                if (this.IsSkippable(this.currentKind))
                {
                    // A 0 bit means this kind is absent: move to the next kind and try again, so a
                    // run of 0 bits can skip several kinds before any entries are read.
                    if (!reader.ReadBit())
                    {
                        this.AdvanceKind();
                        this.ReadDirectory(reader);
                        return;
                    }
                    // After a 1 bit, a second 1 bit keeps the previous CurrentDirectory unchanged;
                    // a 0 bit reads a fresh one from the layout.
                    if (reader.ReadBit())
                    {
                        return;
                    }
                }
                this.ReadFixedDirectory(reader, list);
                return;
            }
            // Reached when no layout exists for this mode and kind, including after skipped kinds
            // run past the last layout.
            this.ReadFreeDirectory(reader);
        }
        private void ReadFixedDirectory(BitReader reader, List<DirectoryWriter.FieldSpec> specs)
        {
            this.ReadEntries(reader, specs);
        }
        /// <summary>
        /// Reads every field of a layout in order and builds a new directory of tag and length
        /// pairs, where Index holds the field's length.
        /// </summary>
        private void ReadEntries(BitReader reader, IEnumerable<DirectoryWriter.FieldSpec> specs)
        {
            List<ArchiveEntryInfo> list = new List<ArchiveEntryInfo>();
            List<DirectoryWriter.FieldSpec> specList = Enumerable.ToList<DirectoryWriter.FieldSpec>(specs);
            // Guards against an empty layout; ReadDirectory only calls this path when the list has
            // items.
            if (!Enumerable.Any<DirectoryWriter.FieldSpec>(specList))
            {
                throw new InvalidOperationException();
            }
            foreach (DirectoryWriter.FieldSpec current in specList)
            {
                DirectoryWriter.FieldSpec fieldSpec = current;
                int count = 1;
                DirectoryWriter.FieldSpec.Cardinality multiplicity = fieldSpec.Multiplicity;
                // Required keeps count 1, Optional reads one presence bit (0 or 1 occurrences),
                // and Repeated reads a Huffman-coded count.
                switch (multiplicity)
                {
                    case DirectoryWriter.FieldSpec.Cardinality.Optional:
                        {
                            count = (reader.ReadBit() ? 1 : 0);
                            break;
                        }
                    case DirectoryWriter.FieldSpec.Cardinality.Repeated:
                        {
                            count = this.ReadRepeatCount(reader);
                            break;
                        }
                }
                List<int> lengths = new List<int>(count);
                for (int i = 0; i < count; i++)
                {
                    // A size fixed in the definition consumes no bits; otherwise a length is
                    // decoded for each occurrence.
                    if (fieldSpec.KnownSize.HasValue)
                    {
                        lengths.Add(fieldSpec.KnownSize.Value);
                    }
                    else
                    {
                        lengths.Add(this.ReadFieldLength(reader, fieldSpec.FieldTag, this.lengthFieldSize));
                    }
                }
                using (List<int>.Enumerator enumerator = lengths.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        int length = enumerator.Current;
                        // Zero-length occurrences are left out of the directory, although any bits
                        // for their lengths were already read.
                        if (length > 0)
                        {
                            list.Add(new ArchiveEntryInfo
                            {
                                EntryName = fieldSpec.FieldTag,
                                Index = length
                            });
                        }
                    }
                }
            }
            // The new list replaces the previous directory as a whole.
            this.CurrentDirectory = list;
        }
        private int ReadRepeatCount(BitReader reader)
        {
            return repeatCountCode.Decode(reader);
        }
        /// <summary>
        /// Handles kinds without a layout: a 1 bit reads a brand-new list of named entries, while a
        /// 0 bit works on the existing directory.
        /// </summary>
        private void ReadFreeDirectory(BitReader reader)
        {
            if (!reader.ReadBit())
            {
                // Bits 00 re-read only the lengths of the existing entries after the first,
                // keeping their names and order; bits 01 leave the directory as it is.
                if (!reader.ReadBit())
                {
                    foreach (ArchiveEntryInfo current in this.CurrentDirectory.Skip(1))
                    {
                        ArchiveEntryInfo entry = current;
                        entry.Index = this.ReadFieldLength(reader, entry.EntryName, this.lengthFieldSize);
                    }
                }
                return;
            }
            List<ArchiveEntryInfo> list = new List<ArchiveEntryInfo>();
            // Except while the kind is still None, the new list starts with a fixed entry of
            // length 3.
            if (this.currentKind != DirectoryWriter.RecordKind.None)
            {
                list.Add(new ArchiveEntryInfo
                {
                    EntryName = ResourceStrings.GetString(98770),
                    Size = 0,
                    Index = 3
                });
            }
            bool hasMore;
            // At least one named entry is read; after each one a continuation bit of 1 means
            // another entry follows.
            do
            {
                list.Add(this.ReadNamedEntry(reader, this.lengthFieldSize));
                hasMore = reader.ReadBit();
            }
            while (hasMore);
            this.CurrentDirectory = list;
        }
        /// <summary>
        /// Writes the entry name as bytes, then its length and its position, each with the width
        /// taken from the leader.
        /// </summary>
        private void WriteEntry(System.IO.BinaryWriter writer, ArchiveEntryInfo entry)
        {
            writer.Write(Encodings.GetEncodingByKind(1).GetBytes(entry.EntryName));
            BinaryExtensions.WriteFormattedInt(writer, entry.Index, this.lengthFieldSize);
            BinaryExtensions.WriteFormattedInt(writer, entry.Size, this.positionFieldSize);
        }
        /// <summary>
        /// Decodes a tag from the word table, then its length, which depends on that tag.
        /// </summary>
        private ArchiveEntryInfo ReadNamedEntry(BitReader reader, int lengthSize)
        {
            string tag = WordWeights.WordTable.Decode(reader);
            int length = this.ReadFieldLength(reader, tag, lengthSize);
            return new ArchiveEntryInfo
            {
                Index = length,
                EntryName = tag
            };
        }
        /// <summary>
        /// While the kind is None every length comes from the standard code. Otherwise a tag listed
        /// in ScoreTable gets its fixed value without reading bits, a tag with a positive code
        /// length gets a scaled length, and every other tag falls back to the standard code.
        /// </summary>
        private int ReadFieldLength(BitReader reader, string tag, int lengthSize)
        {
            if (this.currentKind != DirectoryWriter.RecordKind.None)
            {
                if (ScoreTable.ScoreByName.ContainsKey(tag))
                {
                    return ScoreTable.ScoreByName[tag];
                }
                if (SymbolTables.GetCodeLength(tag) > 0)
                {
                    return this.ReadScaledLength(reader, SymbolTables.GetCodeLength(tag), lengthSize);
                }
            }
            return SymbolTables.StandardCode.Decode(reader);
        }
        /// <summary>
        /// Example: a decoded value of 4 with factor 3 gives 4 * 3 + 1 = 13.
        /// </summary>
        private int ReadScaledLength(BitReader reader, int factor, int lengthSize)
        {
            return SymbolTables.StandardCode.Decode(reader) * factor + 1;
        }
        /// <summary>
        /// Entry point for one record: writes the leader, decodes the directory, then writes every
        /// entry with its running position and a closing byte.
        /// </summary>
        public void Save(BitReader reader, System.IO.BinaryWriter writer)
        {
            this.WriteLeader(reader, writer);
            this.ReadDirectory(reader);
            // Each entry's Size is the sum of the lengths before it. Example: lengths 5, 12 and 3
            // give positions 0, 5 and 17.
            int position = 0;
            List<ArchiveEntryInfo> entries = this.CurrentDirectory;
            foreach (ArchiveEntryInfo current in entries)
            {
                current.Size = position;
                this.WriteEntry(writer, current);
                position += current.Index;
            }
            // Byte 30 closes the written directory.
            writer.Write((byte)30);
            // Skippable kinds stay current after a Save; they change only when ReadDirectory reads
            // a 0 flag bit.
            if (!this.IsSkippable(this.currentKind))
            {
                this.AdvanceKind();
            }
        }
        /// <summary>
        /// One parsed item of a layout definition: a four-character tag, how often the field
        /// occurs, and an optional fixed size.
        /// </summary>
        internal class FieldSpec
        {
            internal enum Cardinality : int
            {
                Required = 0,
                Optional = 1,
                Repeated = 2
            }
            private int? knownSize;
            private DirectoryWriter.FieldSpec.Cardinality multiplicity;
            private string fieldTag;
            /// <summary>
            /// The first four characters form the tag, and a definition of exactly four characters
            /// is Required with no size. In a longer definition one suffix marks Repeated and
            /// another marks Optional. If the rest starts with a given prefix, it is trimmed of
            /// '=', '*' and '?' at both ends and parsed as an invariant-culture integer, which
            /// throws if anything else remains. Definitions shorter than four characters make
            /// Substring throw.
            /// </summary>
            internal FieldSpec(string definition)
            {
                this.FieldTag = definition.Substring(0, 4);
                this.Multiplicity = DirectoryWriter.FieldSpec.Cardinality.Required;
                if (definition.Length == 4)
                {
                    return;
                }
                string text = definition.Substring(4);
                if (text.EndsWith(ResourceStrings.GetString(3407)))
                {
                    this.Multiplicity = DirectoryWriter.FieldSpec.Cardinality.Repeated;
                }
                else
                {
                    if (text.EndsWith(ResourceStrings.GetString(35462)))
                    {
                        this.Multiplicity = DirectoryWriter.FieldSpec.Cardinality.Optional;
                    }
                }
                if (text.StartsWith(ResourceStrings.GetString(358995)))
                {
                    string sizeText = text.Trim(new char[]
					{
						'=',
						'*',
						'?'
					});
                    this.KnownSize = new int?(int.Parse(sizeText, CultureInfo.InvariantCulture));
                }
            }
            /// <summary>
            /// Produces the multiplicity name, a separator and the tag, followed by the size when
            /// one is known.
            /// </summary>
            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append(this.Multiplicity);
                stringBuilder.Append(ResourceStrings.GetString(21530));
                stringBuilder.Append(this.FieldTag);
                if (this.KnownSize.HasValue)
                {
                    stringBuilder.Append(ResourceStrings.GetString(148495));
                    stringBuilder.Append(this.KnownSize.Value);
                }
                return stringBuilder.ToString();
            }
            internal int? KnownSize
            {
                get
                {
                    return this.knownSize;
                }
                private set
                {
                    this.knownSize = value;
                }
            }
            internal DirectoryWriter.FieldSpec.Cardinality Multiplicity
            {
                get
                {
                    return this.multiplicity;
                }
                private set
                {
                    this.multiplicity = value;
                }
            }
            internal string FieldTag
            {
                get
                {
                    return this.fieldTag;
                }
                private set
                {
                    this.fieldTag = value;
                }
            }
        }
    }
}
