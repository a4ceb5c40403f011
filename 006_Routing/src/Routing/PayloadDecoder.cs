// Placeholder for the decoder of the program's embedded data block, which EmbeddedData loads once.
// The real data and its decoding are hidden in the shipped program and are not restored here:
// the placeholder decodes nothing and hands back an empty block.
using System.IO;

namespace Routing
{
	internal static class PayloadDecoder
	{
		internal static byte[] ReadDecodedSafe(long id, Stream stream)
		{
			return new byte[0];
		}
	}
}
