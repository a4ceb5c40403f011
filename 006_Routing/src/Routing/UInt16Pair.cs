/*
 * Stores a 16-bit unsigned value as two separate bytes, high and low, and converts implicitly to
 * and from ushort. UInt24 and UInt32 are built from it.
 */
namespace Routing
{
    internal struct UInt16Pair
    {
        private byte high;

        private byte low;

        public UInt16Pair(ushort value)
        {
            low = (byte) (value & 255);
            high = (byte) ((value >> 8) & 255);
        }

        /// <summary>
        /// Setting only the high byte to 128 gives 0x8000, the top bit of a 16-bit value.
        /// </summary>
        public static readonly UInt16Pair SignBit = new UInt16Pair { 
            high = 128
        };

        public override string ToString()
        {
            return this.ToUInt16().ToString();
        }

        public static implicit operator ushort(UInt16Pair value)
        {
            return value.ToUInt16();
        }

        public static implicit operator UInt16Pair(ushort value)
        {
            return new UInt16Pair(value);
        }

        public static UInt16Pair FromUInt16(ushort value)
        {
            return new UInt16Pair(value);
        }

        public static ushort ToUInt16(UInt16Pair value)
        {
            return value.ToUInt16();
        }

        public ushort ToUInt16()
        {
            // The high byte is widened before the shift, so it lands in bits 8 to 15. Example:
            // high 0x12 and low 0x34 give 0x1234.
            return (ushort) (((ushort) (high << 8)) | ((ushort) low));
        }
    }
}
