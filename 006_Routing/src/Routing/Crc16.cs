using System.Collections.Generic;
namespace Routing
{
	internal static class Crc16
	{
		public static ushort ComputeCrc16(List<byte> data)
		{
			// Starts at 0xFFFF and processes each byte least-significant bit first with the
			// reflected polynomial 33800 (0x8408).
			ushort val = ushort.MaxValue;
			bool flag = data.Count == 0;
			ushort result;
			if (flag)
			{
				// An empty list returns ~0xFFFF, i.e. 0, without the byte swap.
				result = (ushort)~val;
			}
			else
			{
				using (List<byte>.Enumerator enumerator = data.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						byte b = enumerator.Current;
						ushort num = (ushort)(255 & (int)b);
						for (int i = 0; i < 8; i++)
						{
							bool flag2 = ((int)val & 1 ^ (int)num & 1) > 0;
							if (flag2)
							{
								val = (ushort)((int)(val >> 1) ^ 33800);
							}
							else
							{
								val >>= 1;
							}
							num >>= 1;
						}
					}
				}
				val = (ushort)~val;
				ushort num2 = val;
				// Ones-complement, then swap bytes: the upper byte is truncated by the ushort
				// cast, e.g. 0x1234 becomes 0x3412.
				result = (ushort)((int)val << 8 | (int)(num2 >> 8 & byte.MaxValue));
			}
			return result;
		}
	}
}
