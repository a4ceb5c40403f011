/*
 * Serializes records in the layout RecordReader2 parses: frame, box header, container header,
 * optional bitmask section, optional payload and then the 4-byte trailer constant. After each
 * record, the writer's position is checked against the record's start plus Frame.ContainerLength,
 * so each declared length must equal the bytes actually written. Output to a path creates a store
 * sized to the sum of all declared lengths, while output to a stream creates the store from that
 * stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Routing
{
    class RecordWriter2
    {
        private const uint SafeTrackIdentifier = 926365495;

        private static void WriteRecords(IEnumerable<VolumeImage> boxes, BinaryStoreBase writer)
        {
            var stopwatch = Stopwatch.StartNew();

            // The store is disposed when writing ends, including when an exception is thrown. Both
            // public entry points create a fresh store for this call.
            using (writer)
            {
                foreach (var box in boxes)
                {
                    var start = writer.Position;

                    WriteContainerIdentifer(writer, box);
                    WriteBoxHeader(writer, box);
                    WriteContainerHeader(writer, box);
                    WriteDataContainer(writer, box);
                    WriteParityData(writer, box);
                    WriteSafeTrackIdentifier(writer);

                    VerifyPosition(writer.Position, box, start);
                }
            }

            stopwatch.Stop();
        }

        public static void WriteRecordsToPath(IEnumerable<VolumeImage> boxes, string file)
        {
            // For example, records declaring 200 and 150 bytes give a 350-byte store. The sequence
            // is enumerated once here and again while writing.
            var length = boxes.Sum(b => b.Frame.ContainerLength);
            WriteRecords(boxes, BinaryStoreBase.Create(file, length));
        }

        public static void WriteRecordsToStream(IEnumerable<VolumeImage> boxes, Stream stream)
        {
            WriteRecords(boxes, BinaryStoreBase.Create(stream));
        }

        public static void WriteRecordFile(RecordFile2 reader, string file)
        {
            WriteRecordsToPath(reader.Records, file);
        }

        private static void WriteContainerIdentifer(BinaryStoreBase writer, VolumeImage box)
        {
            writer.Write(ref box.Frame);
        }

        private static void WriteBoxHeader(BinaryStoreBase writer, VolumeImage box)
        {
            writer.Write(ref box.Info);
        }

        private static void WriteContainerHeader(BinaryStoreBase writer, VolumeImage box)
        {
            // Header and data are copied to locals because Write takes them by ref. Type 0 writes
            // ChunkData and type 5 writes ExtendedChunkData, and any other type throws.
            var containerHeader = box.Shape;
            var header = containerHeader.Header;
            writer.Write(ref header);
            if (header.Type == 0)
            {
                var data = containerHeader.Data;
                writer.Write(ref data);
                return;
            }

            if (header.Type == 5)
            {
                var extendedData = containerHeader.ExtendedData;
                writer.Write(ref extendedData);
                return;
            }

            throw new InvalidDataException(string.Format(ResourceStrings.GetString(90070), header.Type));
        }

        private static void WriteDataContainer(BinaryStoreBase writer, VolumeImage box)
        {
            var dataContainer = box.Mask;
            // A record without a mask writes no section, and the same holds for a missing payload
            // below.
            if (dataContainer != null)
            {
                var header = dataContainer.Header;
                writer.Write(ref header);
                writer.Write(dataContainer.Bytes);
            }
        }

        private static void WriteParityData(BinaryStoreBase writer, VolumeImage box)
        {
            var parityData = box.Data;
            if (parityData != null)
            {
                var header = parityData.Header;
                writer.Write(ref header);
                writer.Write(parityData.Bytes);
            }
        }

        private static void WriteSafeTrackIdentifier(BinaryStoreBase writer)
        {
            writer.Write(SafeTrackIdentifier);
        }

        private static void VerifyPosition(long position, VolumeImage box, long start)
        {
            // The message carries the declared length and end minus position. For example, a
            // declared 200 with 196 bytes written reports 4.
            var end = start + box.Frame.ContainerLength;
            if (position != end)
            {
                throw new Exception(string.Format(ResourceStrings.GetString(90222), box.Frame.ContainerLength, end - position));
            }
        }
    }
}
