using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Routing.Tests
{
    /// <summary>
    /// Forecast grid records (weather optimisation) and the cell catalogue descriptor (cell
    /// import). Left out of the test build in Routing.Tests.csproj until VolumeImage and
    /// RecordReader join the build (they wait on DataFilters, GeoBox and Utility).
    /// </summary>
    public class RecordsChainTests
    {
        private static VolumeImage PackGrid(double[,] values)
        {
            // The source record gives the packing: decimal scale 1, 12 bits a value, reference 0.
            var info = new TimeSeriesHeader(false, 11, 1, 1, 6, new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), ErrorKind.Value1);
            var packing = default(Header);
            packing.BitsPerValue = 12;
            packing.Flags = new TileFlags(0);
            var grid = new ChunkData { ColumnCount = (uint)values.GetLength(0), RowCount = (uint)values.GetLength(1) };
            var shape = new Chunk(new ChunkHeader { Length = ChunkHeader.Size + ChunkData.Length }, grid);
            var source = new VolumeImage(info, shape, null, new Payload(packing, new byte[0]));
            return VolumeImage.Create(source, shape, values);
        }

        [Fact]
        public void ForecastGridPackedIntoARecordUnpacksToTheSameValues()
        {
            double[,] values = { { 1.5, 2.0 }, { double.NaN, 3.3 }, { 0.0, 4.1 } };

            var grid = PackGrid(values).ToGrid();

            Assert.Equal(3, grid.GetLength(0));
            Assert.Equal(2, grid.GetLength(1));
            Assert.True(double.IsNaN(grid[1, 0]));
            Assert.Equal(1.5, grid[0, 0], 5);
            Assert.Equal(3.3, grid[1, 1], 5);
            Assert.Equal(4.1, grid[2, 1], 5);
        }

        [Fact]
        public void ForecastFileWithAForeignRecordOrTrailingBytesIsRejected()
        {
            var stream = new MemoryStream();
            RecordWriter2.WriteRecordsToStream(new[] { PackGrid(new double[,] { { 1.0 } }) }, stream);
            var record = stream.ToArray();
            var path = Path.GetTempFileName();
            try
            {
                // A record that does not open with the record identifier.
                var foreign = (byte[])record.Clone();
                foreign[0] = (byte)'X';
                File.WriteAllBytes(path, foreign);
                Assert.Throws<InvalidDataException>(() => RecordFile2.Load(path));

                // Zero padding loads as no records; a non-zero byte after the padding does not.
                File.WriteAllBytes(path, new byte[16]);
                Assert.Empty(RecordFile2.Load(path).Records);
                File.WriteAllBytes(path, new byte[] { 0, 0, 0, 7 });
                Assert.Throws<InvalidDataException>(() => RecordFile2.Load(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        // A descriptive record (leader, directory, field control, record identifier and one
        // field "TEST" with subfields NAME and SIZE), as the cell catalogue reader takes it.
        private static readonly byte[] Descriptor = System.Text.Encoding.ASCII.GetBytes(
            "001643LE1 0900058   34040000019000000010480019TEST0390067\u001e" +
            "0000;&   \u001f0001TEST\u001e" +
            "0100;&   ISO/IEC 8211 Record Identifier\u001f\u001f(I(5))\u001e" +
            "1600;&   Test Field\u001fNAME!SIZE\u001f(A,I(4))\u001e");

        [Fact]
        public void CatalogueDescriptorNamesEachFieldAndItsSubfields()
        {
            // Writing the descriptor back formats its numbers with a hidden format string, so
            // only the read side is checked here.
            var descriptor = RecordContainer.ParseRecord(Descriptor);

            var field = (FieldDefinition)descriptor.Records.FindByName("TEST");
            Assert.Equal(new[] { "NAME", "SIZE" }, field.entries.Select(e => e.Name));
            Assert.Equal(3, descriptor.Fields.Count);
            Assert.Equal(4, descriptor.Header.EntryMap.SizeOfFieldTag);
        }

        [Fact]
        public void TruncatedCatalogueIsRejected()
        {
            var truncated = new MemoryStream(Descriptor, 0, 40);

            Assert.Throws<RecordException>(() => new RecordReader(truncated));
        }
    }
}
