using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Routing
{
	internal class DocumentWriter : RecordWriter {

		private DataFile dataFile;

		public DocumentWriter(Stream a, Encoding b) : base(a, b) {
		}

		public void WriteDocument(DataFile a) {
			// Only one full document may be written per writer; updates then look up their field
			// definitions in it.
			if (dataFile != null) {
				throw new InvalidOperationException(ResourceStrings.GetString(103434));
			}
			// The body is buffered first because its byte length must be known before it is
			// written.
			using (var scope = new BufferScope(this, Encoding.UTF8)) {
				var writer = scope.Writer;
				var header = a.Header;
				writer.WriteHeader(header);
				writer.WriteRows(header.EntryMap, a.Fields);
				writer.WriteRecordSeparator();
				WriteFieldDefinitions(writer, a);
				// Written straight to this writer ahead of the buffered body: the buffer length
				// plus 5 counts the five digits of this number, so the total is the record length.
				WriteNumber(scope.Length + 5, 5);
				scope.FlushAndClose();
			}
			dataFile = a;
		}

		private static void WriteFieldDefinitions(RecordWriter a, DataFile b) {
			foreach (Record2 c in b.Fields) {
				Record d = b.Records.FindByName(c.Label);
				a.WriteNumber((int)d.Kind, 1);
				a.WriteNumber((int)d.Flavor, 1);
				a.WriteNumber(0, 2);
				a.Write(d.OpenMarker);
				a.Write(d.CloseMarker);
				// SpaceFill is only written when the field control width is greater than 6.
				if (b.Header.FieldControlWidth > 6) {
					a.Write(d.SpaceFill);
				}
				if (d is TreeRecord) {
					var treeRecord = (TreeRecord)d;
					a.Write(treeRecord.RecordType);
					a.WriteUnitSeparator();
					a.Write(treeRecord.RecordContents);
				}
				else if (d is FieldDefinition) {
					var definition = (FieldDefinition)d;
					a.Write(definition.get_VariableName());
					a.WriteUnitSeparator();
					// For Quadrant.First definitions the names are left empty, but the separator
					// after them is still written.
					if (definition.Kind != Quadrant.First) {
						a.WriteJoined(definition.entries.Select(entry => entry.Name));
					}
					a.WriteUnitSeparator();
					a.WriteGrouped(definition.entries.Select(entry => entry.FormatControls));
				}
				else {
					throw new InvalidOperationException();
				}
				a.WriteRecordSeparator();
			}
		}

		public void WriteUpdate(Package a) {
			// An update needs an earlier WriteDocument, because its fields are described by that
			// document's definitions.
			if (dataFile == null) {
				throw new InvalidOperationException(ResourceStrings.GetString(103473));
			}
			using (var scope = new BufferScope(this, Encoding.UTF8)) {
				var writer = scope.Writer;
				writer.WriteNumber(a.Header.RecordLength, 5);
				writer.WriteTableStart(a.Header.BaseAddress, a.Header.EntryMap);
				writer.WriteRows(a.Header.EntryMap, a.Fields);
				writer.WriteRecordSeparator();
				// Fields and entries are paired by position and must carry matching labels; any
				// entries past the shorter list are dropped by Zip.
				foreach (var pair in a.Fields.Zip(a.Entries, (field, record) => Tuple.Create(field, record))) {
					var field = pair.Item1;
					var record = pair.Item2;
					if (field.Label != record.Name) {
						throw new InvalidOperationException();
					}
					WriteField(writer, record, dataFile.Records.FindByName(record.Name) as FieldDefinition);
				}
				writer.WriteRecordSeparator();
				scope.FlushAndClose();
			}
		}

		private static void WriteField(RecordWriter a, ValueRecord b, FieldDefinition c) {
			switch (c.Kind) {
			case Quadrant.First:
				WriteSimpleField(a, b, c);
				break;
			case Quadrant.Second:
				WriteRepeatingField(a, b, c);
				break;
			default:
				throw new NotImplementedException(c.Kind.ToString());
			}
		}

		private static void WriteRepeatingField(RecordWriter a, ValueRecord b, FieldDefinition c) {
			foreach (var section in b.Sections) {
				foreach (var taggedValue in section) {
					// Each tag must match exactly one subfield definition, or Single throws.
					var definition = c.entries.Single(entry => entry.Name == taggedValue.Tag);
					a.WriteValue(taggedValue.IsValid ? taggedValue.GetValue() : null, definition);
				}
			}
		}

		private static void WriteSimpleField(RecordWriter a, ValueRecord b, FieldDefinition c) {
			FieldDefinition2 definition = c.entries.Single();
			a.WriteValue(b.Value, definition);
			a.WriteRecordSeparator();
		}

		private class BufferScope : IDisposable {
			private RecordWriter parent;

			private RecordWriter writer;

			private System.IO.MemoryStream buffer;

			private Encoding encoding;

			public BufferScope(RecordWriter a, Encoding b) {
				parent = a;
				encoding = b;
				Initialize();
			}

			public void Initialize() {
				buffer = new MemoryStream();
				writer = new RecordWriter(buffer, encoding);
			}

			public RecordWriter Writer {
				get {
					return writer;
				}
			}

			/// <summary>
			/// Copies the buffered bytes to the parent once; later calls, including the one from
			/// Dispose, do nothing.
			/// </summary>
			public void FlushAndClose() {
				if (buffer != null) {
					if (buffer.Length > 0) {
						parent.Write(buffer.ToArray());
					}
					writer.Dispose();
					writer = null;
					buffer = null;
				}
			}

			public void Dispose() {
				FlushAndClose();
			}

			/// <summary>
			/// Only valid before FlushAndClose, which sets the buffer to null.
			/// </summary>
			public long Length {
				get {
					return buffer.Length;
				}
			}
		}
	}
}
