/*
 * Computes a 32-bit FNV-1a hash over the string's UTF-16 code units, returning 0 for null.
 */
namespace Routing
{
	internal sealed class FnvHasher2
	{
		internal static uint ComputeHash(string text)
		{
			uint hash = default;
			if (text != null)
			{
				hash = 2166136261u;
				for (int i = 0; i < text.Length; i++)
				{
					hash = ((uint)text[i] ^ hash) * 16777619u;
				}
			}
			return hash;
		}
	}
}
