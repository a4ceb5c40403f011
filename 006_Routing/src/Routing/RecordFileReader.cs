/*
 * Reads a binary record file that starts with a fixed signature, turning its records into
 * waypoints exposed as a single route. ReadRecords checks the 24-byte ASCII signature, takes the
 * record count from the header, skips the rest of the header and then lazily calls ReadRecord once
 * per record. ReadSections wraps that sequence as one Route4 in one RouteSchedule, and
 * ParseRecords maps it through RouteMapper.
 */
namespace Routing
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    internal class RecordFileReader : IDocumentReader
    {
        private static readonly string HeaderSignature = ResourceStrings.GetString(104929);

        /// <summary>
        /// Only the lower-cased extension is compared; the signature is checked later, when the
        /// records are enumerated.
        /// </summary>
        public bool CanRead(string path)
        {
            if (PathExtensions.GetLowerExtension(path) != ResourceStrings.GetString(104920))
            {
                return false;
            }

            return true;
        }

        private static IEnumerable<WayPoint2> ReadRecords(Stream stream)
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                byte[] headerBytes = reader.ReadBytes(24);
                string header = System.Text.Encoding.ASCII.GetString(headerBytes);

                // Exact ordinal match on all 24 bytes; a shorter stream yields a shorter string
                // and fails too.
                if (header != RecordFileReader.HeaderSignature)
                {
                    throw new InvalidDataException(ResourceStrings.GetString(465694));
                }

                uint headerValue1 = reader.ReadUInt32();
                uint headerValue2 = reader.ReadUInt32();
                // The third of the four header integers is the record count that drives the loop
                // below.
                uint recordCount = reader.ReadUInt32();
                uint headerValue3 = reader.ReadUInt32();

                reader.ReadBytes(24);

                // Header total: 24 signature + 16 integers + 24 skipped + 180 in these blocks =
                // 244 bytes before the first record.
                byte[] block1 = reader.ReadBytes(64);
                byte[] block2 = reader.ReadBytes(32);
                byte[] block3 = reader.ReadBytes(32);
                byte[] block4 = reader.ReadBytes(32);
                byte[] block5 = reader.ReadBytes(20);

                // Reads exactly recordCount records with no end-of-stream check, so a truncated
                // file throws from BinaryReader instead of stopping early.
                for (uint index = 0; index < recordCount; ++index)
                {
                    yield return ReadRecord(reader);
                }
            }
        }

        private static WayPoint2 ReadRecord(BinaryReader reader)
        {
            long startPosition = reader.BaseStream.Position;

            RouteBuilder builder = new RouteBuilder();

            uint code = reader.ReadUInt32();
            uint recordValue = reader.ReadUInt32();

            uint recordValue2 = reader.ReadUInt32();

            // Each record is 12 + 124 + 16 + 152 = 304 bytes; no name is set on the builder, so
            // the waypoint carries only code, angles and leg type.
            reader.ReadBytes(124);

            double fromDegrees = reader.ReadDouble();
            double toDegrees = reader.ReadDouble();

            // The leg flag sits 56 bytes into the trailing 152-byte block, at offset 208 in the
            // record; 1 maps to LegKind 0, anything else to 1.
            byte legFlag = reader.ReadBytes(152)[56];

            builder.FromPoint = Angle4.Multiply(fromDegrees, Angle4.OneDegree);
            builder.ToPoint = Angle4.Multiply(toDegrees, Angle4.OneDegree);

            builder.Code = code.ToString();
            builder.LegType = (RouteLeg2.LegKind)(legFlag == 1 ? 0 : 1);

            long endPosition = reader.BaseStream.Position;
            return builder.Build(true);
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
