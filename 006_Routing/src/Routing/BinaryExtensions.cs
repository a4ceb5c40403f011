/*
 * Extension helpers for binary streams: read a fixed-width ASCII field as an integer, write an
 * integer as UTF-8 text padded by a resource-defined format, and join items with a resource
 * separator.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Routing
{
	internal static class BinaryExtensions
	{
		public static int ReadAsciiInt(this BinaryReader reader, int length)
		{
			// Parsing throws on non-numeric bytes; a short read at stream end parses only what was
			// returned.
			return int.Parse(Encoding.ASCII.GetString(reader.ReadBytes(length)), System.Globalization.CultureInfo.InvariantCulture);
		}
		public static void WriteFormattedInt(this BinaryWriter writer, int value, int digits)
		{
			string format = string.Format(ResourceStrings.GetString(103280), digits);
			string text = value.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
			writer.Write(Encoding.UTF8.GetBytes(text));
		}
		public static string JoinToString<T>(this IEnumerable<T> items) => string.Join(ResourceStrings.GetString(2283), items);
	}
}
