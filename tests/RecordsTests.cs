/*
 * Round-trip tests for the forecast product section, the update manifest and the XML helpers. A
 * section is written through BinaryStoreBase into a memory stream, then copied into an anonymous
 * memory-mapped file and read back with the view accessor, so the written bytes must match the
 * struct's mapped layout. The manifest is checked through SaveTo, LoadFromStream and package
 * file-name parsing. The XML helpers are checked to return copies and leave their source as it
 * was.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Xml.Linq;
using Xunit;

namespace Routing.Tests
{
    public class RecordsTests
    {
        /// <summary>
        /// Both the write and the read start at offset 0, so the struct's field layout must line up
        /// with the byte order the store writes.
        /// </summary>
        private static T ReadBack<T>(byte[] bytes) where T : struct
        {
            // The forecast reader maps the file and reads each section with the view accessor.
            using (var file = MemoryMappedFile.CreateNew(null, bytes.Length))
            using (var accessor = file.CreateViewAccessor())
            {
                accessor.WriteArray(0, bytes, 0, bytes.Length);
                accessor.Read(0, out T value);
                return value;
            }
        }

        private static byte[] Write<T>(T value) where T : struct
        {
            var stream = new MemoryStream();
            using (var store = BinaryStoreBase.Create(stream))
            {
                store.Write(ref value);
            }
            // ToArray still works on a MemoryStream after it is disposed, so it does not matter
            // whether disposing the store closes the stream.
            return stream.ToArray();
        }

        [Fact]
        public void ForecastProductSectionWrittenAndMappedBackKeepsTimeScaleAndSpan()
        {
            var start = new DateTime(2000, 3, 5, 6, 30, 0, DateTimeKind.Utc);
            // The 11 and the -2 come back below as Parameter and DecimalScale, and the 6 comes
            // back as a six-hour interval.
            var written = new TimeSeriesHeader(false, 11, -2, 1, 6, start, ErrorKind.Value1);

            var bytes = Write(written);
            var read = ReadBack<TimeSeriesHeader>(bytes);

            // 28 bytes, the size RecordReader2 insists on; 2000 is stored as century 20, year 100.
            Assert.Equal(28, bytes.Length);
            Assert.Equal(28u, read.Size);
            Assert.Equal(20, read.get_Century());
            Assert.Equal(start, read.ReferenceTime);
            Assert.Equal(-2, read.DecimalScale);
            Assert.Equal(11, read.Parameter);
            Assert.Equal(TimeSpan.FromHours(6), read.ComputeInterval());
        }

        [Fact]
        public void ForecastProductSectionWithUnknownTimeUnitIsRejected()
        {
            var header = new TimeSeriesHeader(false, 11, 0, 1, 6, new DateTime(2024, 1, 1), ErrorKind.Value1);
            // Unit 99 is accepted when set and survives the write and the mapping, so the failure
            // shows only when ComputeInterval is called.
            header.set_IntervalUnit(99);

            var read = ReadBack<TimeSeriesHeader>(Write(header));

            Assert.Throws<NotSupportedException>(() => read.ComputeInterval());
        }

        [Fact]
        public void UpdateManifestSavedAndLoadedKeepsItsValues()
        {
            var manifest = new UpdateManifest2 { Sequence = 12, WeekNumber = "2024-07", ExpectedToFullyUpdate = false, AVCS = "1234", IMO = "9876543", DvdWeekNumber = "2024-05", MaxAttachmentSizeKB = 512 };
            var stream = new MemoryStream();
            manifest.SaveTo(stream);
            // SaveTo leaves the position after the written bytes; without rewinding, the load
            // would start at the end of the stream.
            stream.Position = 0;

            var read = UpdateManifest2.LoadFromStream(stream);

            Assert.Equal(12, read.Sequence);
            Assert.Equal("2024-07", read.WeekNumber);
            Assert.False(read.ExpectedToFullyUpdate);
            Assert.Equal("9876543", read.IMO);
            Assert.Equal("2024-05", read.DvdWeekNumber);
            Assert.Equal(512, read.MaxAttachmentSizeKB);
        }

        [Fact]
        public void UpdateManifestWithoutSequenceIsRejectedAndPackageNamesGiveIt()
        {
            // The root has no Sequence element, so the load fails even though
            // ExpectedToFullyUpdate is present.
            var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<version><ExpectedToFullyUpdate>true</ExpectedToFullyUpdate></version>"));
            Assert.Throws<InvalidDataException>(() => UpdateManifest2.LoadFromStream(stream));

            // In this name the 12 after the third underscore is the sequence, and "2024_07"
            // becomes the week "2024-07".
            var named = UpdateManifest2.ParseFileName("OBBEBEX_1234_x_12_2024_07.zip");
            Assert.Equal(12, named.Sequence);
            Assert.Equal("2024-07", named.WeekNumber);
            // A name with another prefix gives Sequence -1 rather than throwing.
            Assert.Equal(-1, UpdateManifest2.ParseFileName("other_1234_x_12_2024_07.zip").Sequence);
        }

        // The XML copies leave the source untouched and can be written out.
        [Fact]
        public void XmlCopiesLeaveTheSourceAndCanBeWritten()
        {
            XNamespace x = "urn:x";
            var source = XElement.Parse("<a xmlns='urn:x' id='1'><b>1</b><c/></a>");

            // The renamed element is found only in the returned copy; the next line shows the
            // source still holds b.
            Assert.NotNull(source.RenameElements(x + "b", "field").Element("field"));
            Assert.NotNull(source.Element(x + "b"));

            // The copy drops the empty c and the namespace declaration but keeps the id attribute
            // and b's text.
            Assert.Equal("<a id=\"1\"><b>1</b></a>", source.CloneNonEmpty().ToString(SaveOptions.DisableFormatting));
            Assert.Equal("<b>1</b>", XElement.Parse("<b xmlns='urn:x'>1</b>").CloneNonEmpty().ToString());
        }
    }
}
