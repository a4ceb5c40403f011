/*
 * Reads a file of consecutive records by memory-mapping it read-only and passing each offset to
 * RecordReader2.ReadRecord. The offset then moves forward by the container length that each record
 * declares. A zero byte where a record should start ends the scan, and every byte after that point
 * must also be zero. The resulting list can be rendered as text or handed to
 * RecordWriter2.WriteRecordFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace Routing
{
    class RecordFile2
    {
        public List<VolumeImage> Records;

        public RecordFile2(List<VolumeImage> records)
        {
            Records = records;
        }

        /// <summary>
        /// When readFirstItemOnly is true, the loop stops after the first parsed record. A missing
        /// file raises FileNotFoundException before anything is mapped.
        /// </summary>
        public static RecordFile2 Load(string file, bool readFirstItemOnly = false)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(string.Format(ResourceStrings.GetString(90017), file), file);
            }

            var obbebexBoxes = new List<VolumeImage>();

            // The loop compares offsets against this length, which is taken from the file on disk
            // before it is mapped.
            var length = new FileInfo(file).Length;
            using (var fs = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var mmFile = MemoryMappedFile.CreateFromFile(fs, null, 0, MemoryMappedFileAccess.Read, HandleInheritability.None, false))
            using (var accessor = mmFile.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read))
            {
                var position = 0L;
                while (position < length)
                {
                    // A null result means the byte at this offset is zero, which is treated as the
                    // start of trailing padding.
                    var obbebexBox = RecordReader2.ReadRecord(accessor, position);
                    if (obbebexBox == null)
                    {
                        VerifyFileEnded(position, length, accessor, file);
                        break;
                    }

                    obbebexBoxes.Add(obbebexBox);

                    if (readFirstItemOnly)
                    {
                        break;
                    }

                    // For example, records declaring 100 and 60 bytes start at offsets 0 and 100,
                    // and the scan ends at 160 for a 160-byte file.
                    position += obbebexBox.Frame.ContainerLength;
                }
            }

            return new RecordFile2(obbebexBoxes);
        }

        /// <summary>
        /// Any non-zero byte raises InvalidDataException. The reported position is one past that
        /// byte because the position is incremented before the check.
        /// </summary>
        private static void VerifyFileEnded(long position, long length, MemoryMappedViewAccessor accessor, string file)
        {
            while (position < length)
            {
                var value = accessor.ReadByte(position);
                position++;
                if (value != 0)
                {
                    throw new InvalidDataException(string.Format(ResourceStrings.GetString(82581), position, file));
                }
            }
        }

        public override string ToString()
        {
            return ToText(true);
        }

        /// <summary>
        /// Each record's description is followed by a blank line. ToString passes true for addTime.
        /// </summary>
        public string ToText(bool addTime)
        {
            var builder = new StringBuilder();

            foreach (var obbebexBox in Records)
            {
                builder.AppendLine(obbebexBox.Describe(addTime));
                builder.AppendLine();
            }

            return builder.ToString();
        }
    }
}
