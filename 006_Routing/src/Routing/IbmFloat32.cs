/*
 * Converts between numbers and 4-byte encodings stored as byte fields b0..b3, with b0 the most
 * significant byte. IbmFloat32 uses the IBM hexadecimal single-precision format: a sign bit, a
 * 7-bit base-16 exponent biased by 64, and a 24-bit fraction. IeeeFloat32 holds an IEEE 754
 * single, and SignMagnitudeInt16 keeps a 16-bit sign-and-magnitude integer. Each type encodes in
 * its constructor and decodes in a Decode method; the static To/From wrappers and ToString
 * delegate to these, with the float types formatting in invariant culture.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// b0 holds the sign bit and the biased exponent; b1 to b3 hold the fraction, from most to
    /// least significant byte.
    /// </summary>
    internal struct IbmFloat32
    {
        /// <exclude />
        private byte b0;

        /// <exclude />
        private byte b1;

        /// <exclude />
        private byte b2;

        /// <exclude />
        private byte b3;

        /// <exclude />
        public IbmFloat32(byte b0, byte b1, byte b2, byte b3)
        {
            this.b0 = b0;
            this.b1 = b1;
            this.b2 = b2;
            this.b3 = b3;
        }

        public IbmFloat32(double value)
        {
            // Starts from all-zero bytes, which is also the encoding of 0.0, so the early return
            // leaves a valid zero.
            this = default(IbmFloat32);
            if (value == 0.0)
            {
                return;
            }

            if (value < 0.0)
            {
                // Sets only the sign bit; the biased exponent is added onto it at the end.
                this.b0 = 128;
            }

            value = Math.Abs(value);

            // Picks the base-16 exponent so that value / 16^exponent falls in [1/16, 1): for 1.0,
            // log16 is 0 and the exponent is 1, giving a fraction of 1/16.
            int exponent = (int)Math.Floor(Math.Log(value, 16)) + 1;

            // Scaling the fraction by 2^24 turns it into a 24-bit integer, truncated by the int
            // cast; for 1.0 this is 1048576 (0x100000).
            byte[] value_bytes = BitConverter.GetBytes(
                (int)(value / System.Math.Pow(
                          16,
                          exponent) * 16_777_216));

            // Copies the low three bytes of that integer into b1..b3 in big-endian order whatever
            // the host byte order; the top byte is zero because the fraction is below 1.
            if (BitConverter.IsLittleEndian)
            {
                this.b3 = value_bytes[0];
                this.b2 = value_bytes[1];
                this.b1 = value_bytes[2];
            }
            else
            {
                this.b1 = value_bytes[1];
                this.b2 = value_bytes[2];
                this.b3 = value_bytes[3];
            }

            int biasedExponent = exponent + 64;
            // For 1.0 the exponent 1 becomes 65, so b0 is 0x41 (0xC1 for -1.0) and b1..b3 are
            // 0x10, 0x00, 0x00.
            this.b0 += (byte)biasedExponent;
        }

        public override string ToString()
        {
            return ToDouble(this)
                .ToString(
                    CultureInfo
                        .InvariantCulture);
        }

        public static double ToDouble(
            IbmFloat32 a)
        {
            return a.DecodeValue();
        }

        public static IbmFloat32 FromDouble(
            double a)
        {
            return new IbmFloat32(
                a);
        }

        /// <summary>
        /// The cast to float rounds the decoded double to single precision before it widens back to
        /// double.
        /// </summary>
        public double DecodeValue()
        {
            return (float)DecodeBytes(
                this.b0,
                this.b1,
                this.b2,
                this.b3);
        }

        public static double DecodeBytes(byte b0, byte b1, byte b2, byte b3)
        {
            bool negative = (b0 & 128) != 0;
            // The low seven bits are the exponent in excess-64 form.
            double exponent = b0 & 127;
            double mantissa = (uint)(b1 << 16 | b2 << 8 | b3);
            // Value is fraction / 2^24 times 16^(exponent - 64): bytes 0x41 0x10 0x00 0x00 give
            // 1048576 / 16777216 = 1/16, times 16 = 1.0.
            double value = Math.Pow(2, -24) * mantissa * Math.Pow(16, exponent - 64);
            if (negative)
            {
                value = -value;
            }

            return value;
        }
    }

    /// <summary>
    /// Holds the four bytes of an IEEE 754 single with b0 as the most significant byte (sign and
    /// high exponent bits), the same field order as IbmFloat32.
    /// </summary>
    internal struct IeeeFloat32
    {
        /// <exclude />
        private byte b0;

        /// <exclude />
        private byte b1;

        /// <exclude />
        private byte b2;

        /// <exclude />
        private byte b3;

        /// <exclude />
        public IeeeFloat32(float value)
        {
            byte[] floatBytes = BitConverter.GetBytes(value);

            // BitConverter uses host order; reversing on big-endian hosts makes index 3 the most
            // significant byte in both cases, so 1.0f stores as b0 0x3F, b1 0x80, b2 0, b3 0.
            if (!BitConverter.IsLittleEndian)
            {
                floatBytes = floatBytes.Reverse().ToArray();
            }

            this.b3 = floatBytes[0];
            this.b2 = floatBytes[1];
            this.b1 = floatBytes[2];
            this.b0 = floatBytes[3];
        }

        public override string ToString()
        {
            return ((double)ToDouble(
                        this))
                .ToString(
                    CultureInfo
                        .InvariantCulture);
        }

        public static double ToDouble(
            IeeeFloat32 a)
        {
            return a.DecodeValue();
        }

        public static IeeeFloat32 FromFloat(
            float a)
        {
            return new IeeeFloat32(
                a);
        }

        public double DecodeValue()
        {
            // Reassembles little-endian order, then flips it on big-endian hosts so ToSingle reads
            // the bytes in host order.
            byte[] bytes = {this.b3, this.b2, this.b1, this.b0};

            if (!BitConverter.IsLittleEndian)
            {
                bytes = bytes.Reverse().ToArray();
            }

            return BitConverter.ToSingle(
                bytes,
                0);
        }
    }

    /// <summary>
    /// Stores a 16-bit value as a magnitude plus the UInt16Pair.SignBit flag instead of in two's
    /// complement.
    /// </summary>
    internal struct SignMagnitudeInt16
    {
        private UInt16Pair cb;

        public SignMagnitudeInt16(short value)
        {
            if (value < 0)
            {
                // Negative inputs store their magnitude with the sign mask ORed in, so -5 becomes
                // 5 | SignBit.
                this.cb = UInt16Pair.FromUInt16((ushort)(-value |
                                                        UInt16Pair.ToUInt16(
                                                            UInt16Pair
                                                                .SignBit)));
            }
            else
            {
                this.cb = UInt16Pair.FromUInt16((ushort)value);
            }
        }

        public override string ToString()
        {
            return ToInt16(
                this).ToString();
        }

        public static short ToInt16(
            SignMagnitudeInt16 a)
        {
            return a.DecodeInt16();
        }

        public static SignMagnitudeInt16 FromInt16(
            short a)
        {
            return new SignMagnitudeInt16(
                a);
        }

        public short DecodeInt16()
        {
            // When the sign flag is clear, the stored bits are the value itself.
            if ((UInt16Pair.ToUInt16(this.cb) & UInt16Pair.ToUInt16(UInt16Pair
                     .SignBit)) == 0)
            {
                return (short)UInt16Pair.ToUInt16(this.cb);
            }

            // Clears the flag and negates the remaining magnitude, so 5 | SignBit decodes back to
            // -5.
            return (short)-(UInt16Pair.ToUInt16(this
                                .cb)
                            & ~
                            UInt16Pair.ToUInt16(UInt16Pair
                                .SignBit));
        }
    }
}
