/*
 * Computes a 32-bit FNV-1a hash of a string; null gives zero.
 */
namespace Routing
{
	internal sealed class Fnv1aHasher2
	{
		internal static uint ComputeHash(string text)
		{
			uint hash = default;
			if (text != null)
			{
				hash = 2166136261u;
				int index = 0;
				while (index < text.Length)
				{
					// Each UTF-16 char, not byte, is XORed; multiplication wraps modulo 2^32.
					hash = (text[index] ^ hash) * 16777619u;
					index++;
				}
			}
			return hash;
		}
	}
}
