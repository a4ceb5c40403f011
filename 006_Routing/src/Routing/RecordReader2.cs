/*
 * Parses one record at a given offset of a mapped view in a fixed order: an Extent identifier
 * block, a 28-byte TimeSeriesHeader, a Chunk header when the box header is acknowledged, a BitMask
 * section when it is suppressed, and then a Payload. Each part is read as a struct directly from
 * the view, and the offset advances by that part's size. The 4-byte trailer is located from the
 * record's declared ContainerLength rather than from where parsing stopped, and it must equal a
 * fixed constant. A zero first byte returns null, which RecordFile2 treats as padding, and format
 * violations raise InvalidDataException.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace Routing
{
    class RecordReader2
    {
        /// <summary>
        /// The same value is written as the trailer by RecordWriter2.
        /// </summary>
        private const uint SafeTrackIdentifier = 926365495;
        private const int SafeTrackIdentifierSize = 4;
        /// <summary>
        /// Bytes of ChunkHeader that come before the chunk data.
        /// </summary>
        private const int ChunkHeaderSize = 6;
        /// <summary>
        /// Bytes of SectionHeader, which are included in that section's Length field.
        /// </summary>
        private const int SectionHeaderSize = 6;

        public static VolumeImage ReadRecord(MemoryMappedViewAccessor accessor, long position)
        {
            if (accessor.ReadByte(position) == 0)
            {
                return null;
            }

            var start = position;

            var containerIdentifer = ReadContainerIdentifer(position, accessor);
            position += Extent.Size;

            var boxHeader = ReadBoxHeader(position, accessor);
            position += boxHeader.Size;

            // This stays null when the box header is not acknowledged and is passed to VolumeImage
            // as null.
            Chunk containerHeader = null;
            if (boxHeader.IsAcknowledged())
            {
                containerHeader = ReadContainerHeader(position, accessor);
                position += containerHeader.Size;
            }

            BitMask dataContainer = null;
            if (boxHeader.IsSuppressed())
            {
                dataContainer = ReadDataContainer(position, containerHeader, accessor);
                position += dataContainer.Header.Length;
            }

            var parityData = ReadParityData(position, boxHeader, accessor);

            var obbebexBox = new VolumeImage(containerIdentifer, boxHeader, containerHeader, dataContainer, parityData);
            // For a record at offset 1000 declaring 200 bytes, the trailer is read from bytes 1196
            // to 1199.
            var checkPosition = start + containerIdentifer.ContainerLength - SafeTrackIdentifierSize;
            accessor.Read(checkPosition, out uint identifier);
            if (identifier != SafeTrackIdentifier)
            {
                throw new InvalidDataException(string.Format(ResourceStrings.GetString(89430), checkPosition));
            }

            return obbebexBox;
        }

        private static Payload ReadParityData(long position, TimeSeriesHeader boxHeader, MemoryMappedViewAccessor accessor)
        {
            // The Header struct is read directly. GetDataCount gives the payload length, and the
            // payload bytes begin GetHeaderSize bytes after the header's start.
            accessor.Read(position, out Header parityData);
            var dataCount = parityData.GetDataCount();
            var data = new byte[dataCount];
            var dataPosition = position + parityData.GetHeaderSize();
            var readCount = accessor.ReadArray(dataPosition, data, 0, dataCount);

            return new Payload(parityData, data);
        }

        private static TimeSeriesHeader ReadBoxHeader(long position, MemoryMappedViewAccessor accessor)
        {
            accessor.Read(position, out TimeSeriesHeader boxHeader);
            // Only a header size of 28 is accepted, and the caller also uses this size to advance
            // the offset.
            if (boxHeader.Size != 28)
            {
                throw new InvalidDataException(string.Format(ResourceStrings.GetString(89529), boxHeader.Size, position));
            }

            return boxHeader;
        }

        private static BitMask ReadDataContainer(long position, Chunk containerHeader, MemoryMappedViewAccessor accessor)
        {
            accessor.Read(position, out SectionHeader dataHeader);
            if (dataHeader.Flags == 0)
            {
                // Length includes the 6-byte section header, so a Length of 70 yields 64 data
                // bytes. Width, height and resolution come from the container header. A section
                // with non-zero Flags is rejected.
                var count = (int)dataHeader.Length - SectionHeaderSize;
                var bytes = new byte[count];
                var readCount = accessor.ReadArray(position + SectionHeaderSize, bytes, 0, count);
                return new BitMask(dataHeader, bytes, (int)containerHeader.GetWidth(), (int)containerHeader.GetHeight(), containerHeader.GetResolution());
            }

            throw new InvalidDataException(ResourceStrings.GetString(89756));
        }

        private static Chunk ReadContainerHeader(long position, MemoryMappedViewAccessor accessor)
        {
            accessor.Read(position, out ChunkHeader chunkHeader);
            var code = (SeaStateCode)chunkHeader.Type;
            // Type 0 is followed by ChunkData and High by ExtendedChunkData, both read right after
            // the 6-byte chunk header. Any other type raises InvalidDataException.
            if (code == 0)
            {
                accessor.Read(position + ChunkHeaderSize, out ChunkData data);
                return new Chunk(chunkHeader, data);
            }

            if (code == SeaStateCode.High)
            {
                accessor.Read(position + ChunkHeaderSize, out ExtendedChunkData data);
                return new Chunk(chunkHeader, data);
            }

            throw new InvalidDataException(string.Format(ResourceStrings.GetString(89671), chunkHeader.Type));
        }

        private static Extent ReadContainerIdentifer(long position, MemoryMappedViewAccessor accessor)
        {
            accessor.Read(position, out Extent containerIdentifer);
            // The identifier text must equal a resource string. Unknown values of 2 or more are
            // rejected, with a separate message for exactly 2.
            if (containerIdentifer.GetIdentifier() != ResourceStrings.GetString(88123))
            {
                throw new InvalidDataException(ResourceStrings.GetString(88132));
            }

            if (containerIdentifer.Unknown == 2)
            {
                throw new InvalidDataException(ResourceStrings.GetString(89831));
            }

            if (containerIdentifer.Unknown > 2)
            {
                throw new InvalidDataException(string.Format(ResourceStrings.GetString(89930), containerIdentifer.Unknown));
            }

            return containerIdentifer;
        }
    }
}
