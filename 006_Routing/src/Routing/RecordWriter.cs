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

		private const byte AsciiRecordSeparator = 30;

		private const byte AsciiUnitSeparator = 31;

		public RecordWriter(Stream a, Encoding b) : base(a, b) {
			Encoding = b;
		}

		private readonly DataFile descriptor;

		private readonly List<RecordBuilder> records = new List<RecordBuilder>();

		/// <summary>
		/// Collects data records described by the descriptive record a; WriteTo writes a and then
		/// the records.
		/// </summary>
		public RecordWriter(DataFile a) : this(new MemoryStream(), Encoding.UTF8) {
			descriptor = a;
		}

		public RecordBuilder AddRecord() {
			RecordBuilder b = new RecordBuilder();
			records.Add(b);
			return b;
		}

		/// <summary>
		/// Writes the descriptive record and every added record to the stream under a, which is
		/// left open.
		/// </summary>
		public void WriteTo(BinaryWriter a) {
			DocumentWriter b = new DocumentWriter(a.BaseStream, Encoding);
			b.WriteDocument(descriptor);
			foreach (RecordBuilder c in records) {
				b.WriteUpdate(c.ToPackage(descriptor, Encoding));
			}
			b.Flush();
		}

		internal class RecordBuilder {
			private readonly List<FieldBuilder> fields = new List<FieldBuilder>();

			public FieldBuilder AddField(string a) {
				FieldBuilder b = new FieldBuilder(a);
				fields.Add(b);
				return b;
			}

			/// <summary>
			/// Lays the fields out as DocumentWriter.WriteUpdate writes them: each field's values,
			/// with one field terminator after the last field, behind a directory that uses the
			/// descriptive record's entry map.
			/// </summary>
			internal Package ToPackage(DataFile a, Encoding b) {
				Version2 map = a.Header.EntryMap;
				Package package = new Package();
				package.Fields = new FieldDescriptorList(map.FieldTagSize, map.FieldLengthSize, map.FieldPositionSize, new byte[] { AsciiRecordSeparator });
				package.Entries = new EntryList2();
				int offset = 0;
				for (int i = 0; i < fields.Count; i++) {
					ValueRecord entry = fields[i].ToValueRecord();
					int size = fields[i].Measure((FieldDefinition)a.Records.FindByName(entry.Name), b) + (i == fields.Count - 1 ? 1 : 0);
					package.Fields.Add(new Record2 { Label = entry.Name, Size = size, Offset = offset });
					package.Entries.Add(entry);
					offset += size;
				}
				int baseAddress = 24 + fields.Count * (map.FieldTagSize + map.FieldLengthSize + map.FieldPositionSize) + 1;
				string leader = (baseAddress + offset).ToString("D5", CultureInfo.InvariantCulture) + " D     " + baseAddress.ToString("D5", CultureInfo.InvariantCulture) + "   " + map.FieldLengthSize + map.FieldPositionSize + "0" + map.FieldTagSize;
				package.Header = new RecordLeader(Encoding.ASCII.GetBytes(leader));
				return package;
			}
		}

		internal class FieldBuilder {
			private readonly string tag;

			private readonly TaggedValueList values = new TaggedValueList();

			public FieldBuilder(string a) {
				tag = a;
			}

			/// <summary>
			/// A null value is kept as an unset subfield.
			/// </summary>
			public FieldBuilder SetSubfield(string a, object b) {
				values.Add(new TaggedValue(a, b, b != null));
				return this;
			}

			internal ValueRecord ToValueRecord() {
				ValueRecord a = new ValueRecord(tag);
				a.Sections.Add(values);
				return a;
			}

			/// <summary>
			/// The number of bytes the subfield values take when written with definition a.
			/// </summary>
			internal int Measure(FieldDefinition a, Encoding b) {
				using (MemoryStream c = new MemoryStream()) {
					using (RecordWriter d = new RecordWriter(c, b)) {
						foreach (TaggedValue e in values) {
							d.WriteValue(e.IsValid ? e.GetValue() : null, a.entries.Single(f => f.Name == e.Tag));
						}
						d.Flush();
						return (int)c.Length;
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

		public override void Write(string value) {
			if (!string.IsNullOrEmpty(value)) {
				Write(Encoding.GetBytes(value));
			}
		}

		/// <summary>
		/// Renders the number as text in the writer's encoding using a format built from the
		/// resource string and the width b.
		/// </summary>
		public void WriteNumber(int a, int b) {
			string c = string.Format(ResourceStrings.GetString(103280), b);
			string d = a.ToString(c);
			Write(GetBytes(d));
		}

		public void WriteNumber(long a, int b) {
			string c = string.Format(ResourceStrings.GetString(103280), b);
			string d = a.ToString(c);
			Write(GetBytes(d));
		}

		private byte[] GetBytes(string a) {
			return Encoding.GetBytes(a);
		}

		public void WriteRecord(string a) {
			Write(GetBytes(a));
			WriteRecordSeparator();
		}

		public void WriteCount(int a) {
			WriteNumber(a, 5);
		}

		internal void WriteRecordSeparator() {
			Write(AsciiRecordSeparator);
		}

		internal void WriteUnitSeparator() {
			Write(AsciiUnitSeparator);
		}

		public void WriteHeader(RecordLeader a) {
			Write(a.InterchangeLevel);
			Write(a.FormatVersion);
			Write(a.InlineCodeExtension);
			Write(a.MultiRecordFlag);
			Write(a.ApplicationIndicator);
			WriteNumber(a.FieldControlWidth, 2);
			WriteNumber(a.BaseAddress, 5);
			Write(a.ExtendedCharset);
			WriteEntryMap(a.EntryMap);
		}

		public void WriteTableStart(int a, Version2 b) {
			Write(ResourceStrings.GetString(21530));
			Write(ResourceStrings.GetString(103289));
			Write(ResourceStrings.GetString(21530));
			Write(ResourceStrings.GetString(21530));
			Write(ResourceStrings.GetString(21530));
			Write(ResourceStrings.GetString(52866));
			WriteNumber(a, 5);
			Write(ResourceStrings.GetString(103292));
			WriteEntryMap(b);
		}

		private void WriteEntryMap(Version2 a) {
			WriteNumber(a.FieldLengthSize, 1);
			WriteNumber(a.FieldPositionSize, 1);
			WriteNumber(0, 1);
			WriteNumber(a.FieldTagSize, 1);
		}

		public void WriteJoined(IEnumerable<string> a) {
			Write(string.Join(ResourceStrings.GetString(59809), a));
		}

		public void WriteGrouped(IEnumerable<string> a) {
			List<string> b = new List<string>();
			List<string> c = new List<string>();
			// Runs of equal adjacent values are collapsed, so A,A,A,B becomes a count-and-value
			// entry for A (count 3) followed by plain B.
			foreach (string d in a) {
				if (c.Any()) {
					if (c.Last() != d) {
						if (c.Count > 1) {
							b.Add(string.Format(ResourceStrings.GetString(103299), c.Count, c.Last()));
						}
						else {
							b.Add(c.Last());
						}
						c.Clear();
					}
				}
				c.Add(d);
			}
			if (c.Any()) {
				if (c.Count > 1) {
					b.Add(string.Format(ResourceStrings.GetString(103299), c.Count, c.Last()));
				}
				else {
					b.Add(c.Last());
				}
			}
			// An empty sequence writes nothing, including the enclosing strings.
			if (b.Any()) {
				Write(ResourceStrings.GetString(99986));
				Write(string.Join(ResourceStrings.GetString(2283), b));
				Write(ResourceStrings.GetString(15645));
			}
		}

		public void WriteRows(Version2 a, IEnumerable<Record2> b) {
			foreach (Record2 c in b) {
				// Every tag must be exactly FieldTagSize characters, or the directory entries
				// would no longer line up.
				if (c.Label.Length != a.FieldTagSize) {
					throw new InvalidOperationException(ResourceStrings.GetString(103312));
				}
				Write(c.Label);
				// Size and offset are written with the entry map's widths, so those widths must
				// match the ones written in the leader.
				WriteNumber(c.Size, a.FieldLengthSize);
				WriteNumber(c.Offset, a.FieldPositionSize);
			}
		}

		public void WriteValue(object a, FieldDefinition2 b) {
			Operation c = b.DataType;
			int d = b.RepeatCount;
			switch (c) {
			case Operation.Idle:
				// With a positive repeat count the text is fixed-width and left-padded with
				// spaces; for example "AB" with count 5 gives three spaces then "AB". Text longer
				// than the count throws.
				if (d > 0) {
					string e = (string)a;
					int i = (e == null ? 0 : e.Length);
					int j = d - i;
					if (j < 0) {
						throw new InvalidOperationException(ResourceStrings.GetString(103387));
					}
					Write(new string(' ', j));
					if (e != null) {
						Write(e);
					}
				}
				else {
					Write((string)a);
					WriteUnitSeparator();
				}
				break;
			case Operation.Load:
				uint l = (uint)a;
				WriteNumber((long)l, d);
				break;
			case Operation.Parse:
				// A null number still writes its unit separator, so the value is left empty but
				// the position is kept.
				if (a != null) {
					double m = (double)a;
					Write(m.ToString(CultureInfo.InvariantCulture));
				}
				WriteUnitSeparator();
				break;
			case Operation.Close:
				WriteBinary(a, b.RepeatCount, b.Alignment, b.Precision);
				break;
			default:
				throw new NotSupportedException(c.ToString());
			}
		}

		private void WriteBinary(object a, int b, ZoneCode c, int d) {
			if (c == ZoneCode.Option1) {
				// Unsigned values take the first d bytes of BitConverter's output, which are the
				// low-order bytes on little-endian machines.
				if (d > 4) {
					throw new NotImplementedException(ResourceStrings.GetString(98091));
				}
				uint i = (uint)a;
				Write(BitConverter.GetBytes(i).Take(d).ToArray());
			}
			else if (c == ZoneCode.Option2) {
				if (d != 4) {
					throw new NotImplementedException(ResourceStrings.GetString(98022));
				}
				int oi = (int)a;
				Write(BitConverter.GetBytes(oi));
			}
			else {
				throw new NotImplementedException(ResourceStrings.GetString(98174));
			}
		}
	}
}
