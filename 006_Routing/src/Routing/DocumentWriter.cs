/*
 * Writes one descriptive document and then any number of data updates to a single stream. Each one
 * is built in a memory buffer first and copied to the stream in one piece. WriteDocument must run
 * first and only once, because it stores the document. WriteUpdate then looks up each field's
 * definition in that document and throws if none was written. Update values go through WriteField,
 * which picks a simple or repeating layout from the definition's kind.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Routing
{
	internal class DocumentWriter : RecordWriter {

		/// <summary>
		/// Set by a completed WriteDocument. While non-null it blocks a second WriteDocument and
		/// supplies field definitions to WriteUpdate.
		/// </summary>
		private DataFile dataFile;

		public DocumentWriter(Stream stream, Encoding encoding) : base(stream, encoding) {
		}

		public void WriteDocument(DataFile document) {
			// A second call throws before anything is written.
			if (dataFile != null) {
				throw new InvalidOperationException(ResourceStrings.GetString(103434));
			}
			// Everything below goes to a memory buffer, so the total length is known before any
			// byte reaches the stream.
			using (var scope = new BufferScope(this, Encoding.UTF8)) {
				var writer = scope.Writer;
				var header = document.Header;
				writer.WriteHeader(header);
				writer.WriteRows(header.EntryMap, document.Fields);
				writer.WriteRecordSeparator();
				WriteFieldDefinitions(writer, document);
				// This is called on this writer, not the buffer, so the number reaches the stream
				// ahead of the buffered bytes flushed next. The 5 counts the number's own width: a
				// 120-byte buffer gives 125.
				WriteNumber(scope.Length + 5, 5);
				scope.FlushAndClose();
			}
			// This is assigned only after the buffer is flushed, so if anything above throws,
			// dataFile stays null and WriteUpdate still refuses to run.
			dataFile = document;
		}

		/// <summary>
		/// Writes one definition record per directory row, in document.Fields order: the kind and
		/// flavor digits, two zero digits and the markers, then either a tree record's type and
		/// contents or a definition's name, subfield names and grouped format controls. Each record
		/// ends in a record separator, and any other record type throws.
		/// </summary>
		private static void WriteFieldDefinitions(RecordWriter writer, DataFile document) {
			foreach (Record2 field in document.Fields) {
				Record record = document.Records.FindByName(field.Label);
				writer.WriteNumber((int)record.Kind, 1);
				writer.WriteNumber((int)record.Flavor, 1);
				writer.WriteNumber(0, 2);
				writer.Write(record.OpenMarker);
				writer.Write(record.CloseMarker);
				// SpaceFill is written only when the field control width is above 6.
				if (document.Header.FieldControlWidth > 6) {
					writer.Write(record.SpaceFill);
				}
				if (record is TreeRecord) {
					var treeRecord = (TreeRecord)record;
					writer.Write(treeRecord.RecordType);
					writer.WriteUnitSeparator();
					writer.Write(treeRecord.RecordContents);
				}
				else if (record is FieldDefinition) {
					var definition = (FieldDefinition)record;
					writer.Write(definition.get_VariableName());
					writer.WriteUnitSeparator();
					// First-kind definitions leave the names out, but the unit separator after
					// them is still written, so the later slot stays in place.
					if (definition.Kind != Quadrant.First) {
						writer.WriteJoined(definition.entries.Select(entry => entry.Name));
					}
					writer.WriteUnitSeparator();
					writer.WriteGrouped(definition.entries.Select(entry => entry.FormatControls));
				}
				else {
					throw new InvalidOperationException();
				}
				writer.WriteRecordSeparator();
			}
		}

		public void WriteUpdate(Package package) {
			// Requires an earlier WriteDocument.
			if (dataFile == null) {
				throw new InvalidOperationException(ResourceStrings.GetString(103473));
			}
			using (var scope = new BufferScope(this, Encoding.UTF8)) {
				var writer = scope.Writer;
				// ToPackage puts the total record length into this leader value.
				writer.WriteNumber(package.Header.RecordLength, 5);
				writer.WriteTableStart(package.Header.BaseAddress, package.Header.EntryMap);
				writer.WriteRows(package.Header.EntryMap, package.Fields);
				writer.WriteRecordSeparator();
				// Zip pairs directory rows with value records by position and stops at the shorter
				// list. Each pair must share its label, otherwise the update throws partway and
				// Dispose still copies out what was buffered.
				foreach (var pair in package.Fields.Zip(package.Entries, (field, record) => Tuple.Create(field, record))) {
					var field = pair.Item1;
					var record = pair.Item2;
					if (field.Label != record.Name) {
						throw new InvalidOperationException();
					}
					WriteField(writer, record, dataFile.Records.FindByName(record.Name) as FieldDefinition);
				}
				// Ends the record; ToPackage counts this byte in the last field's size.
				writer.WriteRecordSeparator();
				scope.FlushAndClose();
			}
		}

		/// <summary>
		/// First kind uses the simple layout and Second the repeating one; any other kind throws
		/// NotImplementedException.
		/// </summary>
		private static void WriteField(RecordWriter writer, ValueRecord record, FieldDefinition fieldDefinition) {
			switch (fieldDefinition.Kind) {
			case Quadrant.First:
				WriteSimpleField(writer, record, fieldDefinition);
				break;
			case Quadrant.Second:
				WriteRepeatingField(writer, record, fieldDefinition);
				break;
			default:
				throw new NotImplementedException(fieldDefinition.Kind.ToString());
			}
		}

		/// <summary>
		/// Writes every value of every section in order, with unset values passed as null. Each tag
		/// must match exactly one subfield definition, or Single throws. No separator is written
		/// here.
		/// </summary>
		private static void WriteRepeatingField(RecordWriter writer, ValueRecord record, FieldDefinition fieldDefinition) {
			foreach (var section in record.Sections) {
				foreach (var taggedValue in section) {
					var definition = fieldDefinition.entries.Single(entry => entry.Name == taggedValue.Tag);
					writer.WriteValue(taggedValue.IsValid ? taggedValue.GetValue() : null, definition);
				}
			}
		}

		/// <summary>
		/// The definition must hold exactly one subfield entry, and the value is followed by a
		/// record separator.
		/// </summary>
		private static void WriteSimpleField(RecordWriter writer, ValueRecord record, FieldDefinition fieldDefinition) {
			FieldDefinition2 definition = fieldDefinition.entries.Single();
			writer.WriteValue(record.Value, definition);
			writer.WriteRecordSeparator();
		}

		/// <summary>
		/// Collects writes in a MemoryStream and copies them to the parent as one write on
		/// FlushAndClose or Dispose, whichever comes first; later calls do nothing.
		/// </summary>
		private class BufferScope : IDisposable {
			private RecordWriter parent;

			private RecordWriter writer;

			private System.IO.MemoryStream buffer;

			private Encoding encoding;

			public BufferScope(RecordWriter parentWriter, Encoding textEncoding) {
				parent = parentWriter;
				encoding = textEncoding;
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

			public void FlushAndClose() {
				if (buffer != null) {
					// An empty buffer adds nothing to the parent.
					if (buffer.Length > 0) {
						parent.Write(buffer.ToArray());
					}
					// Disposing the inner writer also closes the memory stream, which is why this
					// comes after ToArray.
					writer.Dispose();
					writer = null;
					buffer = null;
				}
			}

			public void Dispose() {
				FlushAndClose();
			}

			/// <summary>
			/// Valid only before FlushAndClose, which sets the buffer to null.
			/// </summary>
			public long Length {
				get {
					return buffer.Length;
				}
			}
		}
	}
}
