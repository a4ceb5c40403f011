/*
 * Picks a text encoding for a numeric kind: 2 gives UTF-16, and any other value gives an encoding
 * looked up by a name from the resource strings.
 */
namespace Routing
{
    #pragma warning disable
    using System;
    using System.Text;

    #pragma warning restore

    internal class Encodings
    {
        internal static Encoding NamedEncoding
        {
            get
            {
                // Looks the name up on every read, and Encoding.GetEncoding throws if the name is
                // unknown.
                return Encoding.GetEncoding(ResourceStrings.GetString(98538));
            }
        }

        internal static Encoding Utf16Encoding // utf-16
        {
            get
            {
                // Encoding.Unicode is little-endian UTF-16.
                return Encoding.Unicode;
            }
        }

        internal static Encoding GetDefaultEncoding()
        {

            return GetEncodingByKind(1);
        }

        internal static Encoding GetEncodingByKind(Int32 kind)
        {
            // Only 2 picks UTF-16; 0, 1, negative values and all other values fall through to
            // NamedEncoding.
            return (kind == 2) ? Utf16Encoding : NamedEncoding;
        }


    }
}
