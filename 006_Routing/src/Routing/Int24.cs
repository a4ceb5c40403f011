/*
 * Holds a signed 24-bit integer as sign and magnitude, not two's complement. Bit 23 marks a
 * negative value, and the lower 23 bits hold its absolute value, stored through UInt24.
 */
namespace Routing
{
    internal struct Int24
    {
        private UInt24 bits;

        public Int24(int value)
        {
            if (value < 0)
            {
                // Example: -5 becomes magnitude 5 ORed with 0x800000, which gives 0x800005.
                bits = (UInt24) (-value | (int) UInt24.SignBit);
                return;
            }
            bits = (UInt24) value;
        }

        public override string ToString()
        {
            return ((int) this).ToString();
        }

        public static implicit operator int(Int24 value)
        {
            return value.ToInt32();
        }

        public static implicit operator Int24(int value)
        {
            return new Int24(value);
        }

        public static Int24 FromInt32(int value)
        {
            return new Int24(value);
        }

        public static int ToInt32(Int24 value)
        {
            return value.ToInt32();
        }

        public int ToInt32()
        {
            if ((((int) bits) & ((int) UInt24.SignBit)) == 0)
            {
                return (int) bits;
            }
            // Clears the sign bit and negates what is left, so 0x800005 decodes back to -5.
            return -(((int) bits) & ~((int) UInt24.SignBit));
        }
    }
}
