/*
 * Writes a sequence of recordings to one binary store and defines a small version key that maps to
 * single-byte codes. WriteEntries first sums every record's header length to size the store, then
 * writes each record's sections in a fixed order, closes it with a four-byte marker and checks
 * that the bytes written equal the header's declared length. VersionKey is a value type with
 * field-by-field equality, a text form and a lookup from kind, major and minor numbers to one
 * byte, which throws for any combination it does not list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Routing
{
    internal class ArchiveWriter
    {
        /// <summary>
        /// Appended after every record; its four bytes count toward the length that CheckLength
        /// compares against header.Length.
        /// </summary>
        private static byte[] Terminator = new byte[] { 55, 55, 55, 55 };

        /// <summary>
        /// The records sequence is enumerated twice, once to sum lengths and once to write, so it
        /// must yield the same items both times.
        /// </summary>
        public static void WriteEntries(IEnumerable<Recording> records, string path)
        {
            // The cast makes the sum use 64-bit arithmetic; for example, records with lengths 100
            // and 40 give a store sized 140.
            long totalLength = records.Sum(record => (long)record.header.Length);
            using (var store = BinaryStoreBase.Create(path, totalLength))
            {
                foreach (var record in records)
                {
                    // Captured before any section is written so CheckLength can measure exactly
                    // this record's bytes.
                    var start = store.Position;
                    // The sections are laid down in this fixed order, so reordering these calls
                    // changes the layout of every record in the output.
                    WriteHeader(store, record);
                    WriteInfo(store, record);
                    WriteCount(store, record);
                    WriteBody(store, record);
                    WriteTiming(store, record);
                    WriteConfiguration(store, record);
                    WriteAnnotations(store, record);
                    WriteMetadata(store, record);
                    WriteTerminator(store);
                    // A mismatch throws here, stopping before later records, while the using block
                    // still disposes the store.
                    CheckLength(store.Position, record, start);
                }
            }
        }

        public static void WriteEntries(RecordFile file, string path)
        {
            WriteEntries(file.Records, path);
        }

        private static void WriteHeader(BinaryStoreBase store, Recording record)
        {
            store.Write(ref record.header);
        }

        private static void WriteInfo(BinaryStoreBase store, Recording record)
        {
            store.Write(ref record.info);
        }

        private static void WriteCount(BinaryStoreBase store, Recording record)
        {
            // A null count becomes the default value, so a missing count and a count of zero both
            // skip this section and add no bytes.
            var count = record.count.GetValueOrDefault();
            if (count.Count > 0)
            {
                store.Write(ref count);
            }
        }

        private static void WriteBody(BinaryStoreBase store, Recording record)
        {
            var body = record.body;
            // Only the body's Header and Size values are written here.
            store.Write(body.Header);
            store.Write(body.Size);
        }

        private static void WriteTiming(BinaryStoreBase store, Recording record)
        {
            store.Write(ref record.timing.Header);
            store.Write(ref record.timing.Group);
        }

        private static void WriteConfiguration(BinaryStoreBase store, Recording record)
        {
            store.Write(ref record.configuration.Header);
            // Extra is written only when FilterMethod is 0; any other value throws after the
            // header bytes are already in the store.
            if (record.configuration.Header.FilterMethod == 0)
            {
                store.Write(ref record.configuration.Extra);
                return;
            }
            throw new InvalidDataException(string.Format("PngFilterMethod has unknown value '{0}'.", record.configuration.Header.FilterMethod));
        }

        private static void WriteAnnotations(BinaryStoreBase store, Recording record)
        {
            var annotations = record.annotations;
            // A null annotations object adds no bytes, so the record's header.Length must not
            // include them.
            if (annotations != null)
            {
                store.Write(annotations.Header);
                store.Write(annotations.Data);
            }
        }

        private static void WriteMetadata(BinaryStoreBase store, Recording record)
        {
            var metadata = record.metadata;
            // As with annotations, a null metadata object contributes nothing to the record's
            // length.
            if (metadata != null)
            {
                store.Write(metadata.Header);
                store.Write(metadata.Data);
            }
        }

        private static void WriteTerminator(BinaryStoreBase store)
        {
            store.Write(Terminator);
        }

        private static void CheckLength(long position, Recording record, long start)
        {
            // For example, a record starting at 200 with Length 64 must end with the position at
            // exactly 264.
            if (start + record.header.Length != position)
            {
                throw new Exception(string.Format("Chunk {0} has an incorrect length: {1} bytes expected, {2} bytes overestimated!", record.header.Length, start - position));
            }
        }
    }

    /// <summary>
    /// Identifies a result kind together with major and minor numbers; equality needs all three
    /// fields to match.
    /// </summary>
    internal struct VersionKey : IEquatable<VersionKey>
    {
        public ResultCode Kind;
        public int Major;
        public int Minor;

        public VersionKey(ResultCode kind, int major, int minor)
        {
            Kind = kind;
            Major = major;
            Minor = minor;
        }

        /// <summary>
        /// Kind is compared first; if it differs, the numbers are never checked.
        /// </summary>
        public bool Equals(VersionKey other)
        {
            if (Kind == other.Kind)
            {
                return Major == other.Major && Minor == other.Minor;
            }
            return false;
        }

        public static bool IsEqual(VersionKey left, VersionKey right)
        {
            return left.Equals(right);
        }

        public static bool IsNotEqual(VersionKey left, VersionKey right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            // Produces the kind's integer value, then major and minor, so major 2 and minor 1
            // appear as "/2,1" after the kind number.
            return string.Format("{0}/{1},{2}", (int)Kind, Major, Minor);
        }

        public override bool Equals(object obj)
        {
            // A null object or any other type yields false.
            if (obj is VersionKey)
            {
                return Equals((VersionKey) obj);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Walks nested switches on Kind, then Major, then Minor; each unlisted value breaks out to
        /// the throw at the end. For example, Code0 with 2,3 returns 34, while Code0 with 2,4
        /// reaches the throw.
        /// </summary>
        public byte ToCode()
        {
            switch (Kind)
            {
            case ResultCode.Code0:
                switch (Major)
                {
                case 0:
                    switch (Minor)
                    {
                    case 0:
                        return 11;
                    }
                    break;
                case 1:
                    switch (Minor)
                    {
                    case 8:
                        return 61;
                    }
                    break;
                case 2:
                    switch (Minor)
                    {
                    case 0:
                        return 31;
                    case 1:
                        return 32;
                    case 2:
                        return 33;
                    case 3:
                        return 34;
                    }
                    break;
                case 3:
                    switch (Minor)
                    {
                    case 1:
                        return 2;
                    case 5:
                        return 7;
                    }
                    break;
                }
                break;
            // Same nested lookup for the second kind; for example, major 1, minor 2 returns 49,
            // and major 2 accepts only minor 0.
            case ResultCode.Code10:
                switch (Major)
                {
                case 0:
                    switch (Minor)
                    {
                    case 3:
                        return 229;
                    case 4:
                        return 235;
                    case 5:
                        return 234;
                    case 6:
                        return 236;
                    case 7:
                        return 238;
                    case 8:
                        return 237;
                    case 9:
                        return 239;
                    case 10:
                        return 107;
                    case 11:
                        return 108;
                    case 12:
                        return 109;
                    case 13:
                        return 110;
                    }
                    break;
                case 1:
                    switch (Minor)
                    {
                    case 0:
                        return 47;
                    case 1:
                        return 48;
                    case 2:
                        return 49;
                    case 3:
                        return 50;
                    }
                    break;
                case 2:
                    switch (Minor)
                    {
                    case 0:
                        return 220;
                    }
                        break;
                }
                break;
            }
            // Reached by every combination not matched above, and the message includes the key's
            // text form.
            throw new NotSupportedException("PngImage does not support color type " + ToString() + ".");
        }
    }
}
