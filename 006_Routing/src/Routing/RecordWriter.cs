/*
 * Extends BinaryWriter for text-oriented output: strings become raw encoded bytes, numbers become
 * formatted text of a given width, and records and units end in the ASCII 30 and 31 control bytes.
 * With the DataFile constructor it also acts as a builder. Callers add records and fields, and
 * WriteTo turns each record into a Package through ToPackage, then hands the descriptor and the
 * packages to a DocumentWriter. ToPackage sizes each field by writing its values to a scratch
 * stream with the same WriteValue that DocumentWriter uses later, so directory sizes and offsets
 * match the bytes written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;

namespace Routing
{
	internal class RecordWriter : BinaryWriter {

		private Encoding encoding;

		/// <summary>
		/// Written as single bytes: 30 ends records and 31 ends units.
		/// </summary>
		private const byte AsciiRecordSeparator = 30;

		private const byte AsciiUnitSeparator = 31;

		public RecordWriter(Stream stream, Encoding encoding) : base(stream, encoding) {
			Encoding = encoding;
		}

		/// <summary>
		/// Set only by the DataFile constructor. WriteTo writes it first, and ToPackage takes the
		/// entry map and definitions from it.
		/// </summary>
		private readonly DataFile descriptor;

		/// <summary>
		/// Kept in AddRecord order, which is the order WriteTo writes them.
		/// </summary>
		private readonly List<RecordBuilder> records = new List<RecordBuilder>();

		/// <summary>
		/// Collects data records described by descriptiveRecord; WriteTo writes it and then
		/// the records.
		/// </summary>
		public RecordWriter(DataFile descriptiveRecord) : this(new MemoryStream(), Encoding.UTF8) {
			descriptor = descriptiveRecord;
		}

		public RecordBuilder AddRecord() {
			RecordBuilder record = new RecordBuilder();
			records.Add(record);
			return record;
		}

		/// <summary>
		/// Writes the descriptive record and every added record to the stream under writer, which is
		/// left open.
		/// </summary>
		public void WriteTo(BinaryWriter writer) {
			// The DocumentWriter is only flushed, never disposed, so the caller's stream stays
			// open.
			DocumentWriter documentWriter = new DocumentWriter(writer.BaseStream, Encoding);
			documentWriter.WriteDocument(descriptor);
			foreach (RecordBuilder record in records) {
				documentWriter.WriteUpdate(record.ToPackage(descriptor, Encoding));
			}
			documentWriter.Flush();
		}

		internal class RecordBuilder {
			private readonly List<FieldBuilder> fields = new List<FieldBuilder>();

			public FieldBuilder AddField(string fieldTag) {
				FieldBuilder field = new FieldBuilder(fieldTag);
				fields.Add(field);
				return field;
			}

			/// <summary>
			/// Lays the fields out as DocumentWriter.WriteUpdate writes them: each field's values,
			/// with one field terminator after the last field, behind a directory that uses the
			/// descriptive record's entry map.
			/// </summary>
			internal Package ToPackage(DataFile descriptiveRecord, Encoding encoding) {
				Version2 map = descriptiveRecord.Header.EntryMap;
				Package package = new Package();
				package.Fields = new FieldDescriptorList(map.FieldTagSize, map.FieldLengthSize, map.FieldPositionSize, new byte[] { AsciiRecordSeparator });
				package.Entries = new EntryList2();
				int offset = 0;
				for (int i = 0; i < fields.Count; i++) {
					ValueRecord entry = fields[i].ToValueRecord();
					// Size is the measured value bytes, plus 1 on the last field for the record
					// separator WriteUpdate writes after all fields. For example, measured 10 and
					// 5 give sizes 10 and 6, offsets 0 and 10, and a total of 16.
					int size = fields[i].Measure((FieldDefinition)descriptiveRecord.Records.FindByName(entry.Name), encoding) + (i == fields.Count - 1 ? 1 : 0);
					package.Fields.Add(new Record2 { Label = entry.Name, Size = size, Offset = offset });
					package.Entries.Add(entry);
					offset += size;
				}
				// 24 equals the length of the leader string built below when each map size is one
				// digit. One directory entry is added per field, plus one byte for the separator
				// after the directory. With tag 4, length 3, position 4 and two fields: 24 + 2*11
				// + 1 = 47.
				int baseAddress = 24 + fields.Count * (map.FieldTagSize + map.FieldLengthSize + map.FieldPositionSize) + 1;
				// The left side is already a string, so the sizes are appended as digits rather
				// than added, in WriteEntryMap's order. With the numbers above this gives "00063 D
				// 00047   3404".
				string leader = (baseAddress + offset).ToString("D5", CultureInfo.InvariantCulture) + " D     " + baseAddress.ToString("D5", CultureInfo.InvariantCulture) + "   " + map.FieldLengthSize + map.FieldPositionSize + "0" + map.FieldTagSize;
				package.Header = new RecordLeader(Encoding.ASCII.GetBytes(leader));
				return package;
			}
		}

		internal class FieldBuilder {
			private readonly string tag;

			private readonly TaggedValueList values = new TaggedValueList();

			public FieldBuilder(string fieldTag) {
				tag = fieldTag;
			}

			/// <summary>
			/// A null value is kept as an unset subfield.
			/// </summary>
			public FieldBuilder SetSubfield(string subfieldTag, object value) {
				// Values are kept in call order. A null is stored with IsValid false, so
				// WriteValue later receives null.
				values.Add(new TaggedValue(subfieldTag, value, value != null));
				return this;
			}

			internal ValueRecord ToValueRecord() {
				ValueRecord record = new ValueRecord(tag);
				// The record holds a single section containing this builder's values.
				record.Sections.Add(values);
				return record;
			}

			/// <summary>
			/// The number of bytes the subfield values take when written with the given definition.
			/// </summary>
			internal int Measure(FieldDefinition definition, Encoding encoding) {
				using (MemoryStream stream = new MemoryStream()) {
					using (RecordWriter writer = new RecordWriter(stream, encoding)) {
						foreach (TaggedValue value in values) {
							// Uses the same definition lookup and WriteValue call as
							// WriteRepeatingField, so the measured length matches what is written.
							// A tag that is missing or duplicated in the definition makes Single
							// throw.
							writer.WriteValue(value.IsValid ? value.GetValue() : null, definition.entries.Single(entry => entry.Name == value.Tag));
						}
						writer.Flush();
						return (int)stream.Length;
					}
				}
			}
		}

		public Encoding Encoding {
			get {
				return encoding;
			}
			private set {
				encoding = value;
			}
		}

		/// <summary>
		/// Replaces BinaryWriter's length-prefixed string output with raw encoded bytes; null or
		/// empty writes nothing.
		/// </summary>
		public override void Write(string value) {
			if (!string.IsNullOrEmpty(value)) {
				Write(Encoding.GetBytes(value));
			}
		}

		/// <summary>
		/// Renders the number as text in the writer's encoding using a format built from the
		/// resource string and the width.
		/// </summary>
		public void WriteNumber(int value, int width) {
			// The width is filled into the resource-string format, and ToString without a provider
			// uses the current culture.
			string format = string.Format(ResourceStrings.GetString(103280), width);
			string text = value.ToString(format);
			Write(GetBytes(text));
		}

		public void WriteNumber(long value, int width) {
			string format = string.Format(ResourceStrings.GetString(103280), width);
			string text = value.ToString(format);
			Write(GetBytes(text));
		}

		private byte[] GetBytes(string text) {
			return Encoding.GetBytes(text);
		}

		public void WriteRecord(string text) {
			Write(GetBytes(text));
			WriteRecordSeparator();
		}

		public void WriteCount(int count) {
			WriteNumber(count, 5);
		}

		internal void WriteRecordSeparator() {
			Write(AsciiRecordSeparator);
		}

		internal void WriteUnitSeparator() {
			Write(AsciiUnitSeparator);
		}

		/// <summary>
		/// Writes the leader fields in order, then the entry map. The total length is not part of
		/// this; WriteDocument writes it separately.
		/// </summary>
		public void WriteHeader(RecordLeader leader) {
			Write(leader.InterchangeLevel);
			Write(leader.FormatVersion);
			Write(leader.InlineCodeExtension);
			Write(leader.MultiRecordFlag);
			Write(leader.ApplicationIndicator);
			WriteNumber(leader.FieldControlWidth, 2);
			WriteNumber(leader.BaseAddress, 5);
			Write(leader.ExtendedCharset);
			WriteEntryMap(leader.EntryMap);
		}

		/// <summary>
		/// Follows the record length in an update: resource-string fields, the base address at
		/// width 5, further resource text, then the entry map.
		/// </summary>
		public void WriteTableStart(int baseAddress, Version2 entryMap) {
			Write(ResourceStrings.GetString(21530));
			Write(ResourceStrings.GetString(103289));
			Write(ResourceStrings.GetString(21530));
			Write(ResourceStrings.GetString(21530));
			Write(ResourceStrings.GetString(21530));
			Write(ResourceStrings.GetString(52866));
			WriteNumber(baseAddress, 5);
			Write(ResourceStrings.GetString(103292));
			WriteEntryMap(entryMap);
		}

		/// <summary>
		/// Four single digits: length size, position size, a zero, then tag size, matching the
		/// order of ToPackage's leader string.
		/// </summary>
		private void WriteEntryMap(Version2 entryMap) {
			WriteNumber(entryMap.FieldLengthSize, 1);
			WriteNumber(entryMap.FieldPositionSize, 1);
			WriteNumber(0, 1);
			WriteNumber(entryMap.FieldTagSize, 1);
		}

		public void WriteJoined(IEnumerable<string> values) {
			Write(string.Join(ResourceStrings.GetString(59809), values));
		}

		/// <summary>
		/// Collapses consecutive equal values: a run longer than one is formatted with its count
		/// and value, and a single value is kept as is. For example, A, A, B gives the formatted
		/// (2, A), then B. Nothing is written for an empty input; otherwise the entries are joined
		/// and wrapped in resource strings.
		/// </summary>
		public void WriteGrouped(IEnumerable<string> values) {
			List<string> entries = new List<string>();
			List<string> run = new List<string>();
			foreach (string value in values) {
				if (run.Any()) {
					if (run.Last() != value) {
						if (run.Count > 1) {
							entries.Add(string.Format(ResourceStrings.GetString(103299), run.Count, run.Last()));
						}
						else {
							entries.Add(run.Last());
						}
						run.Clear();
					}
				}
				run.Add(value);
			}
			if (run.Any()) {
				if (run.Count > 1) {
					entries.Add(string.Format(ResourceStrings.GetString(103299), run.Count, run.Last()));
				}
				else {
					entries.Add(run.Last());
				}
			}
			if (entries.Any()) {
				Write(ResourceStrings.GetString(99986));
				Write(string.Join(ResourceStrings.GetString(2283), entries));
				Write(ResourceStrings.GetString(15645));
			}
		}

		public void WriteRows(Version2 entryMap, IEnumerable<Record2> rows) {
			foreach (Record2 row in rows) {
				// Each row's label must be exactly the tag size, otherwise this throws. Size and
				// offset use the map's length and position widths.
				if (row.Label.Length != entryMap.FieldTagSize) {
					throw new InvalidOperationException(ResourceStrings.GetString(103312));
				}
				Write(row.Label);
				WriteNumber(row.Size, entryMap.FieldLengthSize);
				WriteNumber(row.Offset, entryMap.FieldPositionSize);
			}
		}

		public void WriteValue(object value, FieldDefinition2 definition) {
			Operation dataType = definition.DataType;
			int repeatCount = definition.RepeatCount;
			switch (dataType) {
			case Operation.Idle:
				// Fixed width: the text is left-padded with spaces to repeatCount characters, so 5
				// and "ab" give "   ab", and null gives all spaces. Longer text throws. Length
				// counts characters, not encoded bytes.
				if (repeatCount > 0) {
					string text = (string)value;
					int length = (text == null ? 0 : text.Length);
					int padding = repeatCount - length;
					if (padding < 0) {
						throw new InvalidOperationException(ResourceStrings.GetString(103387));
					}
					Write(new string(' ', padding));
					if (text != null) {
						Write(text);
					}
				}
				else {
					// Variable width: the text is followed by a unit separator, and null text
					// writes only the separator.
					Write((string)value);
					WriteUnitSeparator();
				}
				break;
			case Operation.Load:
				// The value must be a boxed uint; repeatCount serves as the number's width.
				uint unsignedValue = (uint)value;
				WriteNumber((long)unsignedValue, repeatCount);
				break;
			case Operation.Parse:
				// Null writes only the separator; otherwise the value is written as
				// invariant-culture text.
				if (value != null) {
					double doubleValue = (double)value;
					Write(doubleValue.ToString(CultureInfo.InvariantCulture));
				}
				WriteUnitSeparator();
				break;
			case Operation.Close:
				WriteBinary(value, definition.RepeatCount, definition.Alignment, definition.Precision);
				break;
			default:
				throw new NotSupportedException(dataType.ToString());
			}
		}

		/// <summary>
		/// Option1 takes a boxed uint and writes the first byteCount bytes from BitConverter in
		/// platform byte order, so 258 with 2 on a little-endian machine gives 02 01; more than 4
		/// bytes throws. Option2 takes a boxed int and needs exactly 4 bytes, and any other format
		/// throws.
		/// </summary>
		private void WriteBinary(object value, int repeatCount, ZoneCode format, int byteCount) {
			if (format == ZoneCode.Option1) {
				if (byteCount > 4) {
					throw new NotImplementedException(ResourceStrings.GetString(98091));
				}
				uint unsignedValue = (uint)value;
				Write(BitConverter.GetBytes(unsignedValue).Take(byteCount).ToArray());
			}
			else if (format == ZoneCode.Option2) {
				if (byteCount != 4) {
					throw new NotImplementedException(ResourceStrings.GetString(98022));
				}
				int signedValue = (int)value;
				Write(BitConverter.GetBytes(signedValue));
			}
			else {
				throw new NotImplementedException(ResourceStrings.GetString(98174));
			}
		}
	}
}
