/*
 * Reads byte arrays as bit streams, each byte from its high bit down, and regroups the bits into
 * bools, fixed-width unsigned integers, bytes cut from a strided row layout, or bytes gathered
 * under a key bitmap. The EnumerateBits overloads are the base stream that the integer, interleave
 * and transpose methods pull from through enumerators, while EnumerateUIntChunks reads bytes
 * directly. All methods are lazy iterators, so no input is read until the caller enumerates.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Routing
{
    internal class BitSequences
    {
        
        /// <summary>
        /// The mask walks from 0x80 down to 1, so each byte gives eight bits, most significant
        /// first.
        /// </summary>
        public static IEnumerable<bool> EnumerateBits(byte[] input)
        {
            foreach(byte value in input)
            {
                for(uint mask = 0x80; mask >= 1; mask >>= 1)
                {
                    yield return (value & mask) != 0;
                }
            }
        }
        
        /// <summary>
        /// startBit counts from the high bit of input[0]; for example, startBit 10 gives byteIndex
        /// 1 and bitIndex 2, so the first mask is 0x20 and six bits of input[1] are yielded before
        /// whole bytes resume at input[2].
        /// </summary>
        public static IEnumerable<bool> EnumerateBits(byte[] input, int startBit)
        {
            int byteIndex = startBit / 8;
            int bitIndex = startBit % 8;
            if (bitIndex > 0)
            {
                byte value = input[byteIndex];
                for(int mask = 1 << (7 - bitIndex); mask >= 1; mask >>= 1)
                {
                    yield return (value & mask) != 0;
                }
                byteIndex++;
            }
            for(int index = byteIndex, length = input.Length; index < length; index++)
            {
                byte value = input[index];
                for(uint mask = 0x80; mask >= 1; mask >>= 1)
                {
                    yield return (value & mask) != 0;
                }
            }
        }
        
        /// <summary>
        /// Packs each run of bitCount bits into a uint, first bit highest, and yields a value only
        /// when it is full, so trailing bits that don't fill a chunk are dropped; bitPosition is
        /// the next bit to read in the current byte, 7 being the high bit.
        /// </summary>
        public static IEnumerable<uint> EnumerateUIntChunks(byte[] input, int bitCount, int startBit = 0)
        {
            int byteIndex = startBit / 8;
            int bitPosition = 7 - (startBit % 8);
            int length = input.Length;
            int remaining = bitCount;
            uint value = 0;
            while (byteIndex < length)
            {
                // At a byte boundary with eight or more bits still needed, the whole byte is
                // appended and bitPosition stays 7.
                if (bitPosition == 7 && remaining >= 8)
                {
                    value <<= 8;
                    value |= input[byteIndex];
                    remaining -= 8;
                    byteIndex++;
                }
                else
                {
                    // Takes as many bits as are both needed and left in this byte: with bitCount
                    // 12 from bit 0, after one whole byte 4 bits remain, giving take 4, shift 4,
                    // mask 0xF0, bitPosition 3; the next chunk takes the low nibble with shift 0,
                    // and bitPosition -1 moves on to the next byte.
                    int take = Math.Min(Math.Min(remaining, 8), bitPosition + 1);
                    int shift = bitPosition + 1 - take;
                    uint mask = ((1u << take) - 1u) << shift;
                    mask &= 0xFF;
                    uint bits = (input[byteIndex] & mask) >> shift;
                    value <<= take;
                    value |= bits;
                    remaining -= take;
                    bitPosition -= take;
                }
                if (bitPosition < 0)
                {
                    byteIndex++;
                    bitPosition += 8;
                }
                if (remaining == 0)
                {
                    yield return value;
                    value = 0;
                    remaining = bitCount;
                }
            }
        }
        
        /// <summary>
        /// Gives the same values as EnumerateUIntChunks, but one bit at a time; running out of bits
        /// mid-chunk ends the sequence without yielding the partial value.
        /// </summary>
        public static IEnumerable<uint> EnumerateUIntFromBits(byte[] input, int bitCount, int startBit = 0)
        {
            IEnumerator<bool> bits = null;
            if (startBit == 0)
            {
                bits = EnumerateBits(input).GetEnumerator();
            }
            else
            {
                bits = EnumerateBits(input, startBit).GetEnumerator();
            }
            while (true)
            {
                uint value = 0;
                for(int index = 0; index < bitCount; index++)
                {
                    if (!bits.MoveNext()) yield break;
                    value <<= 1;
                    if (bits.Current) value++;
                }
                yield return value;
            }
        }
        
        /// <summary>
        /// Reads rows of width units of multiplier bits, the first at unit start and each next one
        /// offset units later, and packs the bits into bytes; multiplier 4, start 1, width 2,
        /// offset 5 takes bits 4 to 11, skips 12, then takes bits 24 to 31.
        /// </summary>
        public static IEnumerable<byte> EnumerateInterleavedBytes(byte[] input, int multiplier, int start, int width, int rows, int offset)
        {
            int startBits = start * multiplier;
            int offsetBits = offset * multiplier;
            int widthBits = width * multiplier;
            var bits = BitSequences.EnumerateBits(input, startBits).GetEnumerator();
            uint value = 0;
            uint mask = 0x80;
            // When offset is not larger than width, skip is zero or negative and no bits are
            // skipped between rows.
            int skip = offsetBits - widthBits;
            for(int row = 0; row < rows; row++)
            {
                for(int column = 0; column < widthBits; column++)
                {
                    if (!bits.MoveNext())
                        yield break;
                    if (bits.Current)
                    {
                        value += mask;
                    }
                    mask >>= 1;
                    if (mask == 0)
                    {
                        yield return (byte)value;
                        mask = 0x80;
                        value = 0;
                    }
                }
                for(int column = 0; column < skip; column++)
                {
                    bits.MoveNext();
                }
            }
            // A last byte with fewer than eight bits is still emitted, its unused low bits left 0.
            if (mask != 0x80)
            {
                yield return (byte)value;
            }
        }
        
        /// <summary>
        /// Key bits are read from bit start, not scaled by multiplier. Each set key bit inside a
        /// row window packs multiplier data bits, and a clear one reads no data. Running out of key
        /// bits ends the output.
        /// </summary>
        public static IEnumerable<byte> EnumerateByteTranspose(byte[] input, int multiplier, int start, int bitOffset, int width, int rows, int offset, byte[] key)
        {
            var keyBits = BitSequences.EnumerateBits(key, start).GetEnumerator();
            var dataBits = BitSequences.EnumerateBits(input, bitOffset * multiplier).GetEnumerator();
            
            int skip = offset - width;
            uint value = 0;
            uint mask = 0x80;
            
            for(int row = 0; row < rows; row++)
            {
                for(int column = 0; column < width; column++)
                {
                    if (!keyBits.MoveNext())
                        yield break;
                    if (keyBits.Current)
                    {
                        for(int index = 0; index < multiplier; index++)
                        {
                            dataBits.MoveNext();
                            if (dataBits.Current)
                            {
                                value += mask;
                            }

                            mask >>= 1;
                            if (mask == 0)
                            {
                                yield return (byte)value;
                                mask = 0x80;
                                value = 0;
                            }
                        }
                    }
                }
                // Key positions between rows still consume data for their set bits, which keeps
                // the data stream lined up with the key.
                for(int column = 0; column < skip; column++)
                {
                    BitSequences.SkipMaskedBits(dataBits, keyBits, multiplier);
                }
            }
            if (mask != 0x80)
            {
                yield return (byte)value;
            }
        }
        
        /// <summary>
        /// Advances the key by one bit and discards count data bits only if that bit is set.
        /// </summary>
        private static void SkipMaskedBits(IEnumerator<bool> dataBits, IEnumerator<bool> keyBits, int count)
        {
            keyBits.MoveNext();
            if (keyBits.Current)
            {
                for(int index = 0; index < count; index++)
                {
                    dataBits.MoveNext();
                }
            }
        }
    }
}
