/*
 * Stores a 32-bit unsigned value as two UInt16Pair halves and converts implicitly to and from
 * uint. Int32 and UInt64 are built on it.
 */
using System;

namespace Routing
{
    internal struct UInt32
    {
        private UInt16Pair high;

        private UInt16Pair low;

        public UInt32(uint value)
        {
            low = (UInt16Pair) (ushort) (value & 65535u);
            high = (UInt16Pair) (ushort) ((value >> 16) & 65535u);
        }

        /// <summary>
        /// Only the high pair's top bit is set, which gives 0x80000000, the flag Int32 tests for.
        /// </summary>
        public static readonly UInt32 SignBit = new UInt32 { 
            high = UInt16Pair.SignBit
        };

        public override string ToString()
        {
            return ((uint) this).ToString();
        }

        public static implicit operator uint(UInt32 value)
        {
            return value.ToUInt32();
        }

        public static implicit operator UInt32(uint value)
        {
            return new UInt32(value);
        }

        public uint ToUInt32()
        {
            return (uint) ((((uint) (ushort) high) << 16) | ((uint) (ushort) low));
        }
    }
}
