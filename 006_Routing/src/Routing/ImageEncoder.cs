/*
 * Turns a Recording into a VolumeImage. Encode builds a product header, a lat/lon grid chunk, a
 * bit mask only when the recording's annotations hold values, and a data payload, each from its
 * own fields of the recording. It then passes the assembled image to ShiftToDateLine, which may
 * rewrite the grid to start at -180° longitude and swap the halves of every row of values to
 * match. The helpers are static and share no state. CreateGridChunk throws when the timing
 * header's Mode is positive, which stops Encode before the mask and payload are built.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Routing
{
    internal class ImageEncoder
    {
        public static VolumeImage Encode(Recording recording)
        {
            TimeSeriesHeader header = CreateProductHeader(recording);
            Chunk chunk = CreateGridChunk(recording);
            // The mask stays null when the annotations hold no values. CreateProductHeader makes
            // the same test to choose its StatusFlags, so the header and the mask agree.
            BitMask mask = null;
            if (recording.annotations.HasValues)
            {
                mask = CreateBitMask(recording);
            }
            Payload payload = CreatePayload(recording);
            // The shift runs on the finished image because it needs both the grid description and
            // the decoded values from ToGrid.
            return ShiftToDateLine(new VolumeImage(header, chunk, mask, payload));
        }

        /// <summary>
        /// Returns either the same image or a new one built from the shifted grid and swapped
        /// values.
        /// </summary>
        private static VolumeImage ShiftToDateLine(VolumeImage image)
        {
            ChunkData grid = image.Shape.LatLonGrid;
            MilliSpan firstLongitude = grid.FirstLongitude;
            // 180000 thousandths of a degree is 180°, so a grid already starting at ±180° is
            // returned unchanged, and so is a regional grid, whose columns do not span 360°.
            if (Math.Abs(firstLongitude.FixedPoint) == 180000
                || grid.ColumnCount * grid.LongitudeIncrement.FixedPoint < 360000)
            {
                return image;
            }

            // The values are read out before the grid description is changed, so they still follow
            // the old column order.
            double[,] values = image.ToGrid();
            ChunkData shifted = image.Shape.LatLonGrid;
            shifted.FirstLongitude = new MilliSpan(-180000);

            firstLongitude = shifted.FirstLongitude;

            // The last longitude is recomputed from the new start. For example, 360 columns at
            // 1000 give -180000 + 359 * 1000 = 179000.
            shifted.LastLongitude =
                new MilliSpan(
                    firstLongitude.FixedPoint
                        + ((int)shifted.ColumnCount - 1)
                        * shifted.LongitudeIncrement.FixedPoint);

            // Each row's first half of columns is swapped with its second half. With 4 columns, a
            // row a,b,c,d becomes c,d,a,b. With an odd count, half rounds down and the last column
            // stays in place.
            int half = (int)shifted.ColumnCount / 2;
            for (int row = 0; row < (int)shifted.RowCount; row++)
            {
                int m = 0;
                int n = half;
                while (m < half)
                {
                    double swap = values[n, row];
                    values[n, row] = values[m, row];
                    values[m, row] = swap;
                    m++;
                    n++;
                }
            }

            // The original chunk header is kept, and only the grid data is replaced.
            Chunk chunk = new Chunk(image.Shape.Header, shifted);
            return VolumeImage.Create(image, chunk, values);
        }

        private static TimeSeriesHeader CreateProductHeader(Recording recording)
        {
            // The key combines the header version with the sampling start time and interval, and
            // its code is written as the sensor number.
            VersionKey parameterKey = new VersionKey(recording.header.Version, recording.timing.Sampling.StartTime, recording.timing.Sampling.Interval);
            TimeSeriesHeader header = new TimeSeriesHeader();
            header.set_Length(28); // 头段常规长度
            header.set_HeaderVersion(2);
            header.set_ErrorCode((byte)recording.info.Station);
            header.set_SourceType(recording.timing.Sampling.GeneratingProcess);
            header.set_SourceSubtype(0);
            // 192 and 128 differ only in bit 0x40, which is set exactly when Encode also builds a
            // bit mask.
            header.set_StatusFlags(recording.annotations.HasValues
                    ? (byte)192
                    : (byte)128);
            header.set_SensorNumber(parameterKey.ToCode());
            header.set_ChannelNumber(1);
            header.set_Reserved(0);
            header.set_IntervalUnit(recording.timing.Sampling
                    .TimeUnit);
            // In an unchecked context the byte cast keeps only the low 8 bits of Count, so a count
            // of 300 is stored as 44.
            header.set_IntervalCount(
                    (byte)recording.timing.Sampling.Count);
            header.set_Second(0);
            header.set_Hundredths(0);
            header.set_Spare(0);
            header.set_StartTime(recording.info.StartTime);
            header.set_Offset(recording.configuration.Format
                    .MaxValue);
            return header;
        }

        private static Chunk CreateGridChunk(Recording recording)
        {
            // Each coordinate below goes through ToQuantity and then MilliSpan.FromSeconds, or
            // CompactMilliSpan.FromSeconds for the two increments.
            ChunkData grid = new ChunkData();
            SignalData.GridPart source = recording.body.Dimensions;
            grid.ColumnCount = (ushort)source.Width;
            source = recording.body.Dimensions;
            grid.RowCount = (ushort)source.Height;
            source = recording.body.Dimensions;
            MicroSpan coordinate = source.UnitsX;
            // The source fields map as they stand: UnitsX to FirstLatitude, UnitsY to
            // FirstLongitude, MaximumValue to LastLatitude and MeanValue to LastLongitude.
            grid.FirstLatitude =
                MilliSpan.FromSeconds(coordinate.ToQuantity());
            source = recording.body.Dimensions;
            coordinate = source.UnitsY;
            grid.FirstLongitude =
                MilliSpan.FromSeconds(coordinate.ToQuantity());
            source = recording.body.Dimensions;
            coordinate = source.MaximumValue;
            grid.LastLatitude =
                MilliSpan.FromSeconds(coordinate.ToQuantity());
            source = recording.body.Dimensions;
            coordinate = source.MeanValue;
            grid.LastLongitude =
                MilliSpan.FromSeconds(coordinate.ToQuantity());
            source = recording.body.Dimensions;
            coordinate = source.StepX;
            grid.LongitudeIncrement =
                CompactMilliSpan.FromSeconds(coordinate.ToQuantity());
            source = recording.body.Dimensions;
            coordinate = source.StepY;
            grid.LatitudeIncrement =
                CompactMilliSpan.FromSeconds(coordinate.ToQuantity());
            source = recording.body.Dimensions;
            grid.ScanningMode = source.Origin;
            ChunkData result = grid;
            source = recording.body.Dimensions;
            // If either bit 0x10 or bit 0x20 of MinimumValue is set, bit 0x80 of the resolution
            // flags is set. Bit 0x08 of MinimumValue is then copied straight across.
            if ((source.MinimumValue & 48) > 0)
            {
                result.ResolutionFlags =
                    (byte)(result.ResolutionFlags
                           | 128);
            }

            byte flags = result.ResolutionFlags;
            source = recording.body.Dimensions;
            result.ResolutionFlags =
                (byte)(flags | (byte)(source.MinimumValue & 8));
            // Any positive Mode is rejected after the grid is filled but before a chunk is
            // returned.
            if (recording.timing.Header
                .Mode > 0)
            {
                throw new InvalidDataException(ResourceStrings.GetString(89256));
            }

            // The chunk length is the fixed grid data length plus the chunk header size.
            ChunkHeader chunkHeader = new ChunkHeader
            {
                Length = ChunkData.Length + ChunkHeader.Size,
                VerticalCount = 0,
                VerticalLocation = 0xff,
                RepresentationType = 0
            };
            return new Chunk(chunkHeader, result);
        }

        private static BitMask CreateBitMask(Recording recording)
        {
            SignalData.GridPart source = recording.body.Dimensions;
            uint width = source.Width;
            source = recording.body.Dimensions;
            uint height = source.Height;
            source = recording.body.Dimensions;
            byte scanMode = source.Origin;
            // Padding rounds one bit per cell up to a whole byte. For example, a 10 by 10 grid is
            // 100 bits, 100 % 8 = 4, so 4 bits are unused.
            uint padding = GetPaddingBits(1, width, height);
            SectionHeader sectionHeader = default(SectionHeader);
            // The section length counts the raw annotation bytes plus this header.
            sectionHeader.Length = (uint)recording.annotations.Data
                .Length
                                                      + SectionHeader.Size;
            sectionHeader.UnusedBits = (byte)padding;
            sectionHeader.Flags = 0;
            return new BitMask(sectionHeader, recording.annotations.Data, (ushort)width, (ushort)height, scanMode);
        }

        /// <summary>
        /// An array of odd length is returned as is. An even-length array, including an empty one,
        /// is copied into a new array one byte longer, whose last byte is zero.
        /// </summary>
        private static byte[] PadToOddLength(byte[] data)
        {
            if ((data.Length & 1) == 1)
            {
                return data;
            }

            byte[] padded = new byte[data.Length + 1];
            data.CopyTo(padded, 0);
            return padded;
        }

        private static Payload CreatePayload(Recording recording)
        {
            uint bitsPerValue = recording.configuration.Format.SampleSize;
            uint pointCount = recording.configuration.Header.Index;
            byte[] data = PadToOddLength(recording.metadata.Data);
            // The unused bit count is the padded byte length in bits minus the bits the points
            // need. For example, 5 bytes holding 3 points of 12 bits give 40 - 36 = 4.
            long unusedBits = data.Length * 8L - pointCount * bitsPerValue;
            Header header = default(Header);
            header.Length =
                (uint)(data.Length + Header.Size);
            header.Flags = new TileFlags(TileFlags.SouthEdgeState.Absent, TileFlags.WestEdgeState.Absent, TileFlags.EastEdgeState.Absent, false);
            header.UnusedBits = (uint)unusedBits;
            // The header takes BinaryScale from Format.MinValue and ReferenceValue from
            // Format.Scale, as written.
            header.BinaryScale = recording.configuration.Format.MinValue;
            header.ReferenceValue = recording.configuration.Format.Scale;
            header.BitsPerValue = (byte)bitsPerValue;
            return new Payload(header, data);
        }

        /// <summary>
        /// Returns how many bits are needed to reach the next byte boundary, or 0 when the total is
        /// already a whole number of bytes.
        /// </summary>
        private static uint GetPaddingBits(uint bitsPerPoint, uint width, uint height)
        {
            uint remainder = width * height * bitsPerPoint % 8;
            if (remainder != 0)
            {
                return 8 - remainder;
            }

            return 0;
        }
    }
}
