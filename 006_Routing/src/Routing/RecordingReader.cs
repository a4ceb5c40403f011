using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace Routing
{
    /// <summary>
    /// Reads one recording at an offset of a mapped file, in the order ArchiveWriter writes its
    /// parts. Each section opens with its size and its type (1 info, 2 sample count, 3 grid,
    /// 4 timing, 5 channel, 6 annotations, 7 data); the optional ones are read when their type
    /// comes next. The recording ends with the terminator "7777".
    /// </summary>
    internal static class RecordingReader
    {
        private const uint Terminator = 0x37373737;

        /// <summary>
        /// Returns null at a zero byte, where the padding after the last recording starts.
        /// </summary>
        public static Recording Read(MemoryMappedViewAccessor accessor, long offset)
        {
            if (accessor.ReadByte(offset) == 0)
            {
                return null;
            }
            long position = offset;
            accessor.Read(position, out RecordHeader header);
            position += RecordHeader.Size;
            accessor.Read(position, out RecordInfo info);
            position += Marshal.SizeOf(typeof(RecordInfo));

            SampleCount? count = null;
            if (NextType(accessor, position) == 2)
            {
                accessor.Read(position, out SampleCount sampleCount);
                count = sampleCount;
                position += Marshal.SizeOf(typeof(SampleCount));
            }

            var body = new SignalData();
            accessor.Read(position, out body.Header);
            position += Marshal.SizeOf(typeof(SignalData.SectionPart));
            accessor.Read(position, out body.Size);
            position += Marshal.SizeOf(typeof(SignalData.GridPart));

            var timing = new TimingData();
            accessor.Read(position, out timing.Header);
            position += Marshal.SizeOf(typeof(TimingData.SectionPart));
            accessor.Read(position, out timing.Group);
            position += Marshal.SizeOf(typeof(TimingData.SamplingPart));

            var configuration = new ChannelConfig();
            accessor.Read(position, out configuration.Header);
            position += Marshal.SizeOf(typeof(ChannelConfig.SectionPart));
            if (configuration.Header.FilterMethod != 0)
            {
                throw new InvalidDataException(string.Format("PngFilterMethod has unknown value '{0}'.", configuration.Header.FilterMethod));
            }
            accessor.Read(position, out configuration.Extra);
            position += Marshal.SizeOf(typeof(ChannelConfig.FormatPart));

            Annotations annotations = null;
            if (NextType(accessor, position) == 6)
            {
                annotations = new Annotations();
                accessor.Read(position, out annotations.Header);
                annotations.Data = ReadData(accessor, ref position, Marshal.SizeOf(typeof(Annotations.SectionPart)), annotations.Header.Size);
            }

            Metadata metadata = null;
            if (NextType(accessor, position) == 7)
            {
                metadata = new Metadata();
                accessor.Read(position, out metadata.Header);
                metadata.Data = ReadData(accessor, ref position, Marshal.SizeOf(typeof(Metadata.SectionPart)), metadata.Header.Size);
            }

            if (accessor.ReadUInt32(position) != Terminator)
            {
                throw new InvalidDataException(string.Format("No end of recording at {0}.", position));
            }
            return new Recording(header, info, count, body, timing, configuration, annotations, metadata);
        }

        private static byte NextType(MemoryMappedViewAccessor accessor, long position)
        {
            return accessor.ReadByte(position + 4);
        }

        /// <summary>
        /// Reads the bytes that follow a section header of headerSize bytes; size covers both.
        /// </summary>
        private static byte[] ReadData(MemoryMappedViewAccessor accessor, ref long position, int headerSize, uint size)
        {
            var data = new byte[size - headerSize];
            accessor.ReadArray(position + headerSize, data, 0, data.Length);
            position += size;
            return data;
        }
    }
}
