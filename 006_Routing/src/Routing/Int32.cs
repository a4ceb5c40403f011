/*
 * Uses the same sign-and-magnitude scheme at 32 bits: bit 31 of the UInt32 field flags a negative
 * value, and bits 0 to 30 hold its absolute value. Inside namespace Routing, the names Int32 and
 * UInt32 refer to these structs, not the System types.
 */
using System;

namespace Routing
{
    internal struct Int32
    {
        private UInt32 bits;

        public Int32(int value)
        {
            if (value < 0)
            {
                // Example: -7 is stored as 0x80000007.
                bits = (UInt32) ((uint) (-value) | (uint) UInt32.SignBit);
                return;
            }
            bits = (UInt32) (uint) value;
        }

        public override string ToString()
        {
            return ((int) this).ToString();
        }

        public static implicit operator int(Int32 value)
        {
            return value.ToInt32();
        }

        public static implicit operator Int32(int value)
        {
            return new Int32(value);
        }

        public static Int32 FromInt32(int value)
        {
            return new Int32(value);
        }

        public static int ToInt32(Int32 value)
        {
            return value.ToInt32();
        }

        public int ToInt32()
        {
            if ((((uint) bits) & ((uint) UInt32.SignBit)) == 0)
            {
                return (int) ((uint) bits);
            }
            // In C#, negating a uint produces a long, so the magnitude is negated first and then
            // narrowed back to int.
            return (int) -(((uint) bits) & ~((uint) UInt32.SignBit));
        }
    }
}
