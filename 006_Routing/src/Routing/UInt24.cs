/*
 * Stores an unsigned 24-bit value as one high byte above a UInt16Pair. Conversions from int or
 * uint keep only the low 24 bits, so 0x1234567 becomes 0x234567.
 */
namespace Routing
{
	internal struct UInt24
	{
		private byte high;

		private UInt16Pair low;

		public UInt24(int value)
		{
			low = (UInt16Pair)(ushort)(value & 65535);
			high = (byte)((value >> 16) & 255);
		}

		/// <summary>
		/// Equals 0x800000, the bit that Int24 uses to flag a negative value.
		/// </summary>
		public static readonly UInt24 SignBit = new UInt24 { high = 128 };

		public override string ToString()
		{
			return ((int)this).ToString();
		}

		public static implicit operator uint(UInt24 value)
		{
			return (uint)value.ToInt32();
		}

		public static implicit operator int(UInt24 value)
		{
			return value.ToInt32();
		}

		public static implicit operator UInt24(int value)
		{
			return new UInt24(value);
		}

		public static implicit operator UInt24(uint value)
		{
			return new UInt24((int)value);
		}

		public static UInt24 FromInt32(int value)
		{
			return new UInt24(value);
		}

		public static UInt24 FromUInt32(uint value)
		{
			return value;
		}

		public static uint ToInt32(UInt24 value)
		{
			return value;
		}

		public int ToInt32()
		{
			// The result is never negative, because the shifted high byte reaches bit 23 at most.
			return (high << 16) | (ushort)low;
		}
	}
}
