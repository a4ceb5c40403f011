/*
 * Loads a second manifest resource the same way EmbeddedResource does, then reads length-prefixed
 * strings from it. ReadString decodes the same one-, two- or four-byte big-endian length as
 * EmbeddedResource.ReadBlob. It treats that length as a byte count of UTF-16 little-endian text.
 * The string is returned interned, so repeated reads of one offset yield the same reference.
 */
using System;
using System.IO;
using System.Reflection;

namespace Routing
{
    class StringResource
    {
        internal static readonly byte[] Data;
        static StringResource()
        {
            if (Data != null)
                return;
            string name = ResourceStrings.GetString(63824);
            byte[] nameBytes = Convert.FromBase64String(name);
            name = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
            Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
            var decoded = ResourceDecoder3.DecodeSafe(97, resource);
            Data = decoded;
        }
        internal static string ReadString(int offset)
        {
            Int32 length = 0;
            if ((Data[offset] & 128) == 0)
            {
                length = Data[offset];
                offset++;
            }
            else if ((Data[offset] & 64) == 0)
            {
                length = (Data[offset] & ~128) << 8;
                length |= (Data[offset + 1]);
                offset += 2;
            }
            else
            {
                length = ((Data[offset] & ~192) << 24);
                length |= ((Data[offset + 1]) << 16);
                length |= ((Data[offset + 2]) << 8);
                length |= (Data[offset + 3]);
                offset += 4;
            }
            string s;
            // A zero length returns string.Empty without decoding anything.
            if (length < 1)
                return string.Empty;
            // Encoding.Unicode is UTF-16 little-endian, so a length of 6 bytes decodes to three
            // characters.
            s = System.Text.Encoding.Unicode.GetString(Data, offset, length);
            // Interning lets these results compare by reference, as InternedString.Equals does.
            return string.Intern(s);
        }
    }
}
