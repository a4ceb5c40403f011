/*
 * Packs a 2-D grid of doubles into a Payload of fixed-width unsigned integers plus a BitMask
 * marking which cells held a number. EncodeBlock calls PackValues, which first walks the grid
 * through ScanValues to get one flag per cell and collect the non-NaN values in the same order.
 * PackValues then scales, quantizes and writes those values most significant bit first.
 * EncodeBlock puts the binary exponent, offset, width, flags and the lengths of the packed bytes
 * into the header.
 */
using System;
using System.Linq;

namespace Routing
{
    internal class RasterCodec
    {
        public static Payload EncodeBlock(
            double[,] values,
            out BitMask mask,
            short decimalExponent,
            short binaryExponent,
            float offset,
            byte bitsPerValue,
            TileFlags flags)
        {
            int unusedBits;
            byte[] data = PackValues(values, decimalExponent, binaryExponent, offset, bitsPerValue, out mask, out unusedBits);
            Header header = default(Header);
            header.BinaryScale = binaryExponent;
            header.BitsPerValue = bitsPerValue;
            header.ReferenceValue = offset;
            header.Length = (uint)(Header.Size + data.Length);
            header.UnusedBits = (uint)unusedBits;
            header.Flags = flags;
            return new Payload(header, data);
        }

        /// <summary>
        /// A positive shift moves bits right and a negative one moves them left by its magnitude,
        /// so ShiftBits(8, -2) is 32 and ShiftBits(8, 2) is 2.
        /// </summary>
        internal static uint ShiftBits(uint value, short shift)
        {
            if (shift > 0)
            {
                return value >> shift;
            }
            if (shift < 0)
            {
                return value << -shift;
            }
            return value;
        }

        /// <summary>
        /// The mask covers every cell, while the packed data holds only the non-NaN cells, in the
        /// scan order of ScanValues.
        /// </summary>
        private static byte[] PackValues(double[,] values, short decimalExponent, short binaryExponent, float offset, int bitsPerValue, out BitMask mask, out int unusedBits)
        {
            System.Collections.Generic.List<double> present = new System.Collections.Generic.List<double>();
            ScanResult scan = ScanValues(values, present.Add);
            mask = new BitMask(scan.GetValidFlags());
            // With no numbers, one zero byte is returned and all 8 of its bits are marked unused.
            if (present.Count == 0)
            {
                unusedBits = 8;
                return new byte[1];
            }
            double stepSize = System.Math.Pow(2, binaryExponent);
            double decimalScale = System.Math.Pow(10, decimalExponent);
            // Each value becomes round((value * 10^D - offset) / 2^E). For example, 12.34 with D =
            // 2, offset 1000 and E = 1 gives 1234 - 1000 = 234, then 117. Math.Round rounds halves
            // to even by default.
            var scaled = present.Select(value => (value * decimalScale - offset)).ToList();
            int limit = 1 << bitsPerValue;
            var quantized = scaled
                .Select(value => (uint)System.Math.Round(value / stepSize)).ToList();
            int totalBits = scaled.Count * bitsPerValue;
            byte[] packed = new byte[(totalBits + 7) / 8];
            unusedBits = packed.Length * 8 - totalBits;
            // bitPosition is one less than the number of free bits left in the current byte, so 7
            // means the byte is empty.
            int bitPosition = 7;
            int byteIndex = 0;
            using (var enumerator = quantized.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    uint current = enumerator.Current;
                    int remaining = bitsPerValue;
                    // A quantized value that needs more than bitsPerValue bits throws instead of
                    // being cut short.
                    if (current >= limit)
                    {
                        throw new System.InvalidOperationException(string.Format(ResourceStrings.GetString(89349), current, bitsPerValue));
                    }
                    while (remaining > 0)
                    {
                        // Each pass takes the highest bits still unwritten that fit in the current
                        // byte, shifts the byte left and ORs them in. With a width of 3, values 5,
                        // 6 and 7 fill byte 0 with 10111011 and leave a single 1 in byte 1.
                        int count = Math.Min(bitPosition + 1, remaining);
                        int shift = remaining - count;
                        uint bits = (((1u << count) - 1) << shift);
                        byte chunk = (byte)((current & bits) >> shift);
                        packed[byteIndex] <<= count;
                        packed[byteIndex] |= chunk;
                        remaining -= count;
                        bitPosition -= count;
                        if (bitPosition < 0)
                        {
                            byteIndex++;
                            bitPosition += 8;
                        }
                    }
                }
            }

            // Moves the bits of the last value up, so the unused bits of the last byte are its
            // low bits.
            packed[packed.Length - 1] <<= unusedBits;
            return packed;
        }

        /// <summary>
        /// Cells are visited with the first index running fastest inside the second, and one flag
        /// is added per cell. A grid with no cells leaves allNaN true.
        /// </summary>
        private static ScanResult ScanValues(
            double[,] values,
            Action<double> onValue = null)
        {
            System.Collections.Generic.List<bool> validFlags = new System.Collections.Generic.List<bool>();
            bool allNaN = true;
            bool noNaN = true;
            for (int i = 0; i < values.GetLength(1); i++)
            {
                for (int j = 0; j < values.GetLength(0); j++)
                {
                    double value = values[j, i];
                    if (double.IsNaN(value))
                    {
                        validFlags.Add(false);
                        noNaN = false;
                    }
                    else
                    {
                        allNaN = false;
                        validFlags.Add(true);
                        onValue?.Invoke(value);
                    }
                }
            }

            if (allNaN)
            {
                return new ScanResult(validFlags, SampleKind.AllNaN);
            }

            if (noNaN)
            {
                return new ScanResult(validFlags, SampleKind.NoNaN);
            }

            return new ScanResult(validFlags, SampleKind.Mixed);
        }

        /// <summary>
        /// Tells whether a scan found no numbers, only numbers, or a mix of both.
        /// </summary>
        private enum SampleKind
        {
            Mixed,
            AllNaN,
            NoNaN
        }

        /// <summary>
        /// Holds the valid flags and the kind of a scan. GetValidFlags throws only if the list is
        /// null, and ScanValues always passes a list.
        /// </summary>
        private class ScanResult
        {
            private System.Collections.Generic.List<bool> validFlags;
            private readonly SampleKind kind;
            internal ScanResult(System.Collections.Generic.List<bool> flags, SampleKind sampleKind)
            {
                validFlags = flags;
                kind = sampleKind;
            }

            internal SampleKind Type => kind;

            internal System.Collections.Generic.IReadOnlyList<bool> GetValidFlags()
            {
                if (validFlags == null)
                {
                    throw new InvalidOperationException(ResourceStrings.GetString(464838));
                }

                return validFlags;
            }
        }
    }
}
