using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Routing.Tests
{
    /// <summary>
    /// The header records of a chart cell (cell import): the descriptive record and the
    /// identification and secondary records, read through RecordReader into DescriptiveRecord and
    /// RecordBase. Field and subfield names are the hidden-string placeholders the readers look up;
    /// the secondary field's placeholder is a character longer than the tags here, so the record
    /// after the identification is a feature record.
    /// </summary>
    public class CellHeaderTests
    {
        private const string Identification = "s98588";
        private const string Feature = "FEATUR";

        // One record: leader, directory (6-character tags) and the fields, each ending in 30.
        private static byte[] Record(bool descriptive, params (string Tag, string Body)[] fields)
        {
            var directory = new StringBuilder();
            int position = 0;
            foreach (var field in fields)
            {
                directory.Append(field.Tag).Append((field.Body.Length + 1).ToString("D3")).Append(position.ToString("D4"));
                position += field.Body.Length + 1;
            }
            directory.Append('\u001e');
            int baseAddress = 24 + directory.Length;
            string leader = (baseAddress + position).ToString("D5")
                + (descriptive ? "3LE1 09" : " D     ")
                + baseAddress.ToString("D5") + "   3406";
            return Encoding.ASCII.GetBytes(leader + directory + string.Concat(fields.Select(f => f.Body + "\u001e")));
        }

        // Identification: edition, update number and issue date; feature: one number. The text
        // subfields are fixed-width: variable-width text is decoded with a hidden encoding name.
        private static readonly byte[] Descriptor = Record(true,
            (Identification, "1600;&   DSID\u001fs351224!s351233!s150137\u001f(A(1),A(1),A(8))"),
            (Feature, "1600;&   FRID\u001fRCID\u001f(I(2))"));

        private static Stream Cell(params byte[][] records)
        {
            return new MemoryStream(records.SelectMany(r => r).ToArray());
        }

        [Fact]
        public void CellHeaderWrittenAsRecordsReadsBackEditionUpdateAndIssueDate()
        {
            var cell = Cell(Descriptor,
                Record(false, (Identification, "3020240315")),
                Record(false, (Feature, "42")));

            var header = new DescriptiveRecord(new RecordReader(cell));

            Assert.Equal(3, header.EditionNumber);
            Assert.Equal(0, header.UpdateNumber);
            Assert.Equal(new DateTime(2024, 3, 15), header.IssueDate);
            Assert.False(header.HasSecondaryPackage);
            Assert.Empty(header.DuplicateMessages);
        }

        [Fact]
        public void CellWithoutIdentificationOrWithATruncatedRecordIsRejected()
        {
            // The first record lacks the identification field: it is handed back (and read again
            // for the secondary field, which it lacks too), and the header getters refuse to read
            // instead of returning nothing.
            var reader = new RecordReader(Cell(Descriptor, Record(false, (Feature, "42")), Record(false, (Feature, "43"))));
            var header = new DescriptiveRecord(reader);
            Assert.Throws<Exception>(() => header.EditionNumber);
            Assert.Equal(42u, reader.ReadNextRecord().Entries.Find(Feature).GetItem("RCID").AsUnsigned());

            // An identification record cut short loses its field terminator.
            var record = Record(false, (Identification, "3020240315"));
            var truncated = Cell(Descriptor, record.Take(record.Length - 3).ToArray());
            Assert.Throws<RecordException>(() => new DescriptiveRecord(new RecordReader(truncated)));
        }
    }
}
