/*
 * Turns packed unsigned samples into doubles through a linear scale. An optional mask places the
 * decoded values only at true positions and puts NaN at false ones. The unmasked Decode builds one
 * LinearScale, then reads 4-bit samples as two nibbles per byte and hands every other width to
 * BitSequences chunking. Both overloads are lazy, so decoding and mask checks happen only while
 * the result is enumerated.
 */
using System;
using System.Collections.Generic;

namespace Routing
{
    /// <summary>
    /// Decodes packed samples as (raw * 2 ^ binaryExponent + bias) / 10 ^ decimalExponent.
    /// Masked decoding yields NaN for every line whose mask entry is false.
    /// </summary>
    class SampleDecoder
    {
        /// <summary>
        /// Powers are precomputed as floats. For example, exponents 1 and 1 with bias 5 map raw 3
        /// to (3*2+5)/10 = 1.1.
        /// </summary>
        private class LinearScale
        {
            private readonly float bias;
            private readonly float binaryFactor;
            private readonly float decimalDivisor;

            public LinearScale(short binaryExponent, short decimalExponent, float bias)
            {
                this.bias = bias;
                double binaryPower = Math.Pow(2.0, (double)binaryExponent);
                binaryFactor = (float)binaryPower;
                double decimalPower = Math.Pow(10.0, (double)decimalExponent);
                decimalDivisor = (float)decimalPower;
            }

            public float Scale(uint raw)
            {
                return ((float)raw * binaryFactor + bias) / decimalDivisor;
            }
        }

        public static IEnumerable<double> Decode(byte[] data, int bitsPerSample, short binaryExponent, short decimalExponent, float bias, IEnumerable<bool> mask = null)
        {
            if (mask == null)
            {
                foreach (double value in Decode(data, bitsPerSample, binaryExponent, decimalExponent, bias))
                {
                    yield return value;
                }
                yield break;
            }

            // False mask entries emit NaN, and each true entry takes the next value: mask F,T,F,T
            // over values 1,2 yields NaN,1,NaN,2.
            IEnumerator<bool> maskEnumerator = mask.GetEnumerator();
            foreach (double decoded in Decode(data, bitsPerSample, binaryExponent, decimalExponent, bias))
            {
                float value = (float)decoded;
                while (true)
                {
                    // If the mask ends first, the remaining decoded values are dropped.
                    if (!maskEnumerator.MoveNext())
                    {
                        yield break;
                    }
                    if (maskEnumerator.Current)
                    {
                        break;
                    }
                    yield return double.NaN;
                }
                yield return value;
            }

            // Trailing mask entries must be false; a true one expects more values than the data
            // held, so enumeration throws.
            while (maskEnumerator.MoveNext())
            {
                if (maskEnumerator.Current)
                {
                    throw new InvalidOperationException(ResourceStrings.GetString(464791));
                }
                yield return double.NaN;
            }
        }

        public static IEnumerable<double> Decode(byte[] data, int bitsPerSample, short binaryExponent, short decimalExponent, float bias)
        {
            LinearScale scale = new LinearScale(binaryExponent, decimalExponent, bias);
            // Width 4 takes the nibble path; every other width goes to the bit chunker from bit 0.
            if (bitsPerSample == 4)
            {
                return DecodeNibbles(data, scale);
            }
            return DecodeValues(data, bitsPerSample, scale);
        }

        private static IEnumerable<double> DecodeValues(byte[] data, int bitsPerSample, LinearScale scale)
        {
            foreach (uint raw in BitSequences.EnumerateUIntChunks(data, bitsPerSample, 0))
            {
                yield return scale.Scale(raw);
            }
        }

        /// <summary>
        /// Each byte yields two samples, high nibble first, so 0xAB gives raw 10 then 11.
        /// </summary>
        private static IEnumerable<double> DecodeNibbles(byte[] data, LinearScale scale)
        {
            foreach (byte value in data)
            {
                yield return scale.Scale(HighNibble(value));
                yield return scale.Scale(LowNibble(value));
            }
        }

        private static uint HighNibble(byte value)
        {
            return (uint)((value & 0xF0) >> 4);
        }

        private static uint LowNibble(byte value)
        {
            return (byte)(value & 0xFu);
        }
    }
}
