using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Routing
{
    /// <summary>
    /// Reads the binary layout: a header of 8 signature bytes and four 32-bit fields, then
    /// fixed-size records of 53 bytes each until the end of the stream.
    /// </summary>
    internal class BinaryTrackReader : IDocumentReader
    {
        /// <summary>
        /// Test to see if the parser knows how to parse a file.
        /// </summary>
        /// <param name="path">name of the file.</param>
        /// <returns>true == YES, false == no.</returns>
        public Boolean CanRead(String path)
        {
            return (PathExtensions.GetLowerExtension(path) == ResourceStrings.GetString(103851));
        }



        /// <summary>
        /// Parse in the file stream.
        /// </summary>
        /// <param name="aDataStream">the data stream containing the data.</param>
        /// <returns>the parsed list.</returns>
        public List<Route5> ParseRecords(Stream aDataStream)
        {
            List<RouteSchedule> results = ReadTracks(aDataStream);
            return results.Select(RouteMapper.MapRoute).ToList();
        }



        /// <summary>
        /// Parse in the data.
        /// </summary>
        /// <param name="aDataStream">the stream to parse.</param>
        /// <returns>the end result.</returns>
        internal List<RouteSchedule> ReadTracks(Stream aDataStream)
        {
            List<WayPoint2> messages = new List<WayPoint2>();

            using (BinaryReader binaryReader = new BinaryReader(aDataStream))
            {
                // Read header
                WayPoint2 header = ReadHeader(binaryReader);

                // Read Data Messages
                //
                RouteBuilder msg = new RouteBuilder(header);

                // Loop stops only when the position equals the length exactly; a record cut short
                // at the end makes a read throw EndOfStreamException.
                while (binaryReader.BaseStream.Position != binaryReader.BaseStream.Length)
                {
                    // Message code, then a count that must be 4, then one skipped byte
                    msg.Code = binaryReader.ReadUInt16().ToString();
                    Ensure(binaryReader.ReadUInt16() == 4);
                    binaryReader.ReadByte();

                    // The name is a fixed 10-byte ASCII field; trailing zero bytes are padding and
                    // are trimmed, so a shorter name comes back without them.
                    msg.Name = Encoding.ASCII.GetString(binaryReader.ReadBytes(10)).TrimEnd('\0');
                    Byte[] ignored_bytes = binaryReader.ReadBytes(12);

                    // End points are stored as single-precision radians and widened to double
                    // before scaling.
                    msg.FromPoint = Angle4.Multiply((double)binaryReader.ReadSingle(), Angle4.OneRadian);
                    msg.ToPoint = Angle4.Multiply((double)binaryReader.ReadSingle(), Angle4.OneRadian);

                    // Read default cross-track distance and leg code
                    UInt32 gps_date = binaryReader.ReadUInt32();
                    UInt32 gps_time = binaryReader.ReadUInt32();
                    Ensure(binaryReader.ReadUInt32() == 0); // reserved

                    // Apply the default cross-track distance in meters
                    if (gps_date != 0)
                    {
                        // A stored value of zero means no default, so the builder keeps whatever
                        // cross-track distance it already held.
                        msg.ApplyDefaultXte(Length2.Multiply((double)gps_date, Length2.Meter));
                    }

                    // Record leg codes other than 0, 2 or 1000 fall back to the leg type taken
                    // from the header, not to geodesic.
                    msg.LegType = ConvertLegType(gps_time, header.LegType);

                    // The same builder is reused for every record, so any field a record does not
                    // set carries over from the previous record.
                    messages.Add(msg.Build(true));
                }
            }

            // All records form a single route, so the result list always holds exactly one
            // schedule.
            Route4 iterator = new Route4(messages);
            return new List<RouteSchedule> { new RouteSchedule(iterator, null) };
        }



        /// <summary>
        /// Convert leg type
        /// 
        /// Codes 0 and 2 give a geodesic leg, code 1000 a rhumb line leg;
        /// any other code keeps the given leg type.
        /// </summary>
        /// <param name="aLegTime">the leg code from the message</param>
        /// <param name="aHeaderLegType">the leg type to fall back to</param>
        /// <returns>leg type</returns>
        private static RouteLeg2.LegKind ConvertLegType(UInt32 aLegTime, RouteLeg2.LegKind aHeaderLegType = RouteLeg2.LegKind.Geodesic) 
        {
            switch (aLegTime)
            {
                case 0:
                case 2:
                case 1000:
                    // Codes 0 and 2 both map to geodesic; only 1000 maps to rhumb.
                    return (aLegTime == 1000 ? RouteLeg2.LegKind.Rhumb : RouteLeg2.LegKind.Geodesic);

                default:
                    //
                    // any other code keeps the given leg type
                    //

                    return aHeaderLegType;
            }
        }



        /// <summary>
        /// Assert that the value is true, or throw an exception.
        /// </summary>
        /// <param name="aTest">the test</param>
        private static void Ensure(bool aTest)
        {
            if (!aTest)
            {
                throw new InvalidDataException(ResourceStrings.GetString(105057));
            }
        }



        /// <summary>
        /// Read the file header and return the default waypoint it describes.
        /// </summary>
        /// <param name="aReader">The BinaryReader.</param>
        /// <returns>the header waypoint.</returns>
        private static WayPoint2 ReadHeader(BinaryReader aReader)
        {
            String vFieldNameString = ResourceStrings.GetString(105116);

            // Read in Signature
            Byte[] signatureBytes = aReader.ReadBytes(8);
            String signatureString = Encoding.ASCII.GetString(signatureBytes);

            // The signature must match all 8 bytes exactly; a short stream gives fewer bytes and
            // fails this check too.
            if (signatureString != vFieldNameString)
            {
                throw new InvalidDataException(ResourceStrings.GetString(105133));
            }

            // two header fields that are not used
            aReader.ReadUInt32();
            aReader.ReadUInt32();

            UInt32 legCode = aReader.ReadUInt32();
            Ensure(aReader.ReadUInt32() == 0);

            // The header waypoint has empty code and name and an invalid coordinate; it only
            // carries the default leg type into the builder.
            return new WayPoint2("", "", Coordinate3.Invalid(), ConvertLegType(legCode, RouteLeg2.LegKind.Geodesic));
        }
    }
}
