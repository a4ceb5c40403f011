/*
 * Parses comma-separated text from a stream into records of string fields, reading the whole
 * stream once, during construction. The constructor runs the ReadRecords iterator to its end, so
 * Records is a fixed list afterwards and the stream has already been closed. ReadRecords scans one
 * character at a time. It tracks a quoted flag, a buffer for the current field and a list for the
 * current record. Each completed record is copied into a CsvRecord whose field list cannot be
 * changed through its public members.
 */
namespace Routing
{
    internal class CsvFileReader
    {
        private readonly System.Collections.Generic.List<CsvFileReader.CsvRecord>
                  records;

        public CsvFileReader(System.IO.Stream stream)
        {
            // ToList forces the lazy iterator to run now. Because the iterator's using block
            // disposes the StreamReader, the stream passed in is closed by the time this
            // constructor returns.
            records =
                System.Linq.Enumerable.ToList(
                    ReadRecords(stream, FieldSeparatorChars, LineSeparatorChars));
        }

        /// <summary>
        /// Static initializers run before any instance constructor, so these arrays are ready for
        /// the constructor above even though they are declared after it.
        /// </summary>
        private static readonly char[] FieldSeparatorChars = new char[] {','};

        /// <summary>
        /// Both CR and LF end a record. In CRLF input the LF finds nothing collected and is
        /// skipped, so no empty record appears between lines.
        /// </summary>
        private static readonly char[] LineSeparatorChars = new char[] {'\r', '\n'};

        public System.Collections.Generic.IReadOnlyList<CsvFileReader.CsvRecord>
        Records
        {
            get
            {
                return records;
            }
        }

        private static System.Collections.Generic.IEnumerable<CsvFileReader.CsvRecord>
        ReadRecords(System.IO.Stream stream, char[] fieldSeparators, char[] lineSeparators)
        {
            using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
            {
                System.Text.StringBuilder field = new System.Text.StringBuilder();
                System.Collections.Generic.List<string> fields = new System.Collections.Generic.List<string>();
                // The quoted flag is not reset at line separators, so a quoted field may contain
                // CR, LF or commas and span several lines.
                bool quoted = false;

                while (! reader.EndOfStream)
                {
                    char c = (char)reader.Read();

                    // Quote marks are never stored; each one only flips the state. For example,
                    // a"b"c reads as the single field abc.
                    if (c == '"')
                    {
                        quoted = ! quoted;
                        continue;
                    }

                    if (quoted)
                    {
                        // Inside quotes a backslash is dropped and the next character is kept
                        // literally, even when it is a quote or a comma.
                        if (c == '\\')
                        {
                            field.Append((char)reader.Read());
                            continue;
                        }

                        field.Append(c);
                        continue;
                    }

                    // A comma closes the current field here only when outside quotes, and an empty
                    // field is still recorded.
                    if (System.Linq.Enumerable.Contains(fieldSeparators, c))
                    {
                        fields.Add(field.ToString());
                        field.Clear();
                        continue;
                    }

                    if (System.Linq.Enumerable.Contains(lineSeparators, c))
                    {
                        // Blank lines produce no record. For the line a, (a followed by a comma)
                        // the comma stores a and this newline adds an empty field, giving two
                        // fields.
                        if (System.Linq.Enumerable.Any(fields) || field.Length > 0)
                        {
                            fields.Add(field.ToString());
                            field.Clear();
                            yield return new CsvFileReader.CsvRecord(fields);
                        }

                        // Starts a fresh list for the next record, presized to the previous
                        // record's field count.
                        fields = new System.Collections.Generic.List<string>(fields.Count);
                        continue;
                    }

                    field.Append(c);
                }

                // Emits the last record when the input does not end with a line separator.
                if (System.Linq.Enumerable.Any(fields) || field.Length > 0)
                {
                    fields.Add(field.ToString());
                    yield return new CsvFileReader.CsvRecord(fields);
                }
            }
        }

        public class CsvRecord
        {
            private System.Collections.Generic.IReadOnlyList<string>
                      fields;

            /// <summary>
            /// Copies the values, so later changes to the caller's list do not reach this record.
            /// </summary>
            internal CsvRecord(System.Collections.Generic.IEnumerable<string> values)
            {
                Fields = System.Linq.Enumerable.ToList(values).AsReadOnly();
            }

            public System.Collections.Generic.IReadOnlyList<string>
            Fields
            {
                get
                {
                    return fields;
                }

                private set
                {
                    fields = value;
                }
            }
        }
    }
}
