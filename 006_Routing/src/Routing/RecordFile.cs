/*
 * Loads a file of back-to-back recordings by memory-mapping it read-only and reading one Recording
 * at a time from a running byte offset. When the reader returns null, every remaining byte must be
 * zero, which CheckPadding enforces. Failures are rethrown with the path attached, and non-data
 * errors also carry the offset and the count of recordings already read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace Routing
{
    /// <summary>
    /// File made of consecutive recordings; anything after the last recording must be zero padding.
    /// </summary>
    class RecordFile
    {
        public List<Recording> Records;
        public RecordFile(List<Recording> records)
        {
            Records = records;
        }

        /// <summary>
        /// With firstOnly set, reading stops after the first recording, so trailing data is never
        /// checked.
        /// </summary>
        public static RecordFile Load(string path, bool firstOnly = false)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(ResourceStrings.GetString(82321) + path);
            }
            List<Recording> records = new List<Recording>();
            long length = new FileInfo(path).Length;
            using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (MemoryMappedFile mappedFile = MemoryMappedFile.CreateFromFile(stream, Guid.NewGuid().ToString(), 0L, MemoryMappedFileAccess.Read, HandleInheritability.None, false))
                {
                    using (MemoryMappedViewAccessor accessor = mappedFile.CreateViewAccessor(0L, 0L, MemoryMappedFileAccess.Read))
                    {
                        long offset = 0L;
                        while (offset < length)
                        {
                            try
                            {
                                Recording recording = RecordingReader.Read(accessor, offset);
                                if (recording == null)
                                {
                                    // A null result marks the end of the recordings, and the rest
                                    // of the file must be zero padding.
                                    CheckPadding(offset, length, accessor, path);
                                    break;
                                }
                                records.Add(recording);
                                if (firstOnly)
                                {
                                    break;
                                }
                                // The header's Length serves as the recording's total size, moving
                                // the offset to the next recording.
                                offset += recording.header.Length;
                            }
                            catch (InvalidDataException invalidDataException)
                            {
                                // Data errors, including a nonzero padding byte, keep their type
                                // and gain the path as a prefix.
                                throw new InvalidDataException(path + ResourceStrings.GetString(82368), invalidDataException);
                            }
                            catch (Exception exception)
                            {
                                // Any other failure records where it happened: the offset and how
                                // many recordings were already read.
                                throw new Exception(string.Format(ResourceStrings.GetString(82441), path, offset, records.Count), exception);
                            }
                        }

                        return new RecordFile(records);
                    }
                }
            }
        }

        /// <summary>
        /// Offset is incremented before the check, so the reported position is one past the bad
        /// byte: a nonzero byte at 10 reports 11.
        /// </summary>
        private static void CheckPadding(long offset, long length, MemoryMappedViewAccessor accessor, string path)
        {
            while (offset < length)
            {
                byte value = accessor.ReadByte(offset);
                offset++;
                if (value != 0)
                {
                    throw new InvalidDataException(string.Format(ResourceStrings.GetString(82581), offset, path));
                }
            }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            for (int index = 0; index < Records.Count; index++)
            {
                Recording recording = Records[index];
                builder.AppendLine(recording.ToString());
                builder.AppendLine();
            }
            return builder.ToString();
        }
    }
}
