/*
 * Computes a 16-bit checksum over a byte list. Each byte is fed least significant bit first into a
 * shifting register that starts at 0xFFFF and is XORed with the constant 33800 whenever the
 * register's low bit differs from the data bit.
 */
using System.Collections.Generic;
namespace Routing
{
	internal static class Crc16
	{
		public static ushort ComputeCrc16(List<byte> data)
		{
			ushort val = ushort.MaxValue;
			ushort result;
			if (data.Count == 0)
			{
				// An empty list skips the loop and returns the complement of 0xFFFF, which is 0.
				result = (ushort)~val;
			}
			else
			{
				using (List<byte>.Enumerator enumerator = data.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						byte b = enumerator.Current;
						ushort bits = (ushort)(255 & (int)b);
						for (int i = 0; i < 8; i++)
						{
							if (((int)val & 1 ^ (int)bits & 1) > 0)
							{
								val = (ushort)((int)(val >> 1) ^ 33800);
							}
							else
							{
								val >>= 1;
							}
							bits >>= 1;
						}
					}
				}
				val = (ushort)~val;
				// The complemented register has its two bytes swapped, so 0x1234 is returned as
				// 0x3412.
				result = (ushort)((int)val << 8 | (int)(val >> 8 & byte.MaxValue));
			}
			return result;
		}
	}
}
