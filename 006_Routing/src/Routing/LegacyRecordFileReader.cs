/*
 * Parses a fixed-layout binary record file into waypoints and wraps them as one route. ReadRecords
 * lazily yields one WayPoint2 per record, ReadSections wraps that sequence in a Route4 inside a
 * single RouteSchedule, and ParseRecords maps that schedule through RouteMapper. Because
 * ReadRecords is an iterator, header validation and all reading happen only when the sequence is
 * enumerated, and the BinaryReader, with the stream it owns, is disposed when enumeration
 * completes or the enumerator is disposed.
 */
namespace Routing
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    internal class LegacyRecordFileReader : IDocumentReader
    {
        /// <summary>
        /// Accepts a path when its lower-cased extension equals either of two resource-defined
        /// extensions; the file contents are not inspected here.
        /// </summary>
        public bool CanRead(string path)
        {
            string extension = PathExtensions.GetLowerExtension(path);

            return extension == ResourceStrings.GetString(103891) || extension == ResourceStrings.GetString(103900);
        }

        public IEnumerable<WayPoint2> ReadRecords(Stream stream)
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // Header layout: an ignored 4-byte value, a 4-byte record count, then 120 skipped
                // bytes.
                reader.ReadUInt32();

                uint remaining = reader.ReadUInt32();

                reader.ReadBytes(120);

                long headerEnd = reader.BaseStream.Position;
                // The header spans 4 + 4 + 120 = 128 bytes, so this throws InvalidDataException if
                // the stream did not start at position 0 or the 120-byte read came back short.
                EnsureValid(headerEnd == 128);

                // Stops after the declared count or at end of stream, whichever comes first, so a
                // count larger than the data yields fewer records rather than failing between
                // records.
                while (remaining > 0 && reader.BaseStream.Position != reader.BaseStream.Length)
                {
                    uint code = reader.ReadUInt32();

                    uint recordValue = reader.ReadUInt32();

                    // Fixed 32-byte UTF-8 name field; the Replace removes every occurrence of a
                    // resource-defined string from it.
                    string rawName = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(32));
                    string trimmedName = rawName.Replace(ResourceStrings.GetString(363849), string.Empty);
                    string name = trimmedName;

                    double fromValue = reader.ReadDouble();
                    double fromDegrees = fromValue;

                    double toValue = reader.ReadDouble();
                    double toDegrees = toValue;

                    // Each record is 208 bytes: 8 for the two integers, 32 for the name, 16 for
                    // the two angles, then 152 bytes of blocks of which only the first byte of
                    // flags is used.
                    byte[] block1 = reader.ReadBytes(24);
                    byte[] block2 = reader.ReadBytes(8);
                    reader.ReadBytes(8);
                    byte[] block3 = reader.ReadBytes(16);
                    byte[] flags = reader.ReadBytes(16);
                    byte legFlag = flags[0];

                    reader.ReadBytes(32);
                    reader.ReadBytes(32);
                    byte[] block4 = reader.ReadBytes(16);

                    // A leg flag of 1 maps to LegKind 0 and any other value to 1; both doubles are
                    // taken as degrees and scaled by Angle4.OneDegree.
                    yield return RouteBuilder.Create(
                        code.ToString(),
                        name,
                        null,
                        Angle4.Multiply(fromDegrees, Angle4.OneDegree),
                        Angle4.Multiply(toDegrees, Angle4.OneDegree),
                        (RouteLeg2.LegKind)(legFlag == 1 ? 0 : 1),
                        null,
                        null,
                        null);

                    --remaining;
                }
            }
        }

        private static void EnsureValid(bool condition)
        {
            if (!condition)
            {
                throw new InvalidDataException(ResourceStrings.GetString(104978));
            }
        }

        internal List<RouteSchedule> ReadSections(Stream stream)
        {
            Route4 route = new Route4(ReadRecords(stream));

            return new List<RouteSchedule>
                {
                    new RouteSchedule(route, null),
                };
        }

        public List<Route5> ParseRecords(Stream stream)
        {
            return this.ReadSections(stream).Select(schedule => RouteMapper.MapRoute(schedule)).ToList();
        }
    }
}
