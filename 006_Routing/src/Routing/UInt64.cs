/*
 * Stores a 64-bit unsigned value as two UInt32 halves, each split further into byte pairs, and
 * converts implicitly to and from ulong.
 */
using System;

namespace Routing
{
    internal struct UInt64
    {
        private UInt32 high;

        private UInt32 low;

        public UInt64(ulong value)
        {
            low = (UInt32) (uint) (value & 4294967295ul);
            high = (UInt32) (uint) ((value >> 32) & 4294967295ul);
        }

        public override string ToString()
        {
            return ((ulong) this).ToString();
        }

        public static implicit operator ulong(UInt64 value)
        {
            return value.ToUInt64();
        }

        public static implicit operator UInt64(ulong value)
        {
            return new UInt64(value);
        }

        public ulong ToUInt64()
        {
            // Shifts the high half into bits 32 to 63 and ORs in the low half. Example: high 1 and
            // low 2 give 0x100000002.
            return ((ulong) (uint) high) << 32 | ((ulong) (uint) low);
        }
    }
}
