/*
 * Loads one manifest resource into a static byte array once, when the class is first used, and
 * serves typed reads from it at given byte offsets. The resource name comes from ResourceStrings
 * and is Base64-decoded into UTF-8 text. The stream is then passed through
 * ResourceDecoder3.DecodeSafe to get the bytes. The number readers use BitConverter, so they
 * follow the machine's byte order, while ReadBlob copies a length-prefixed run of bytes into a
 * caller's array.
 */
using System;
using System.IO;
using System.Reflection;

namespace Routing
{
    class EmbeddedResource
    {
        internal static readonly byte[] Data;
        internal readonly int Tag;
        static EmbeddedResource()
        {
            if (Data != null)
                return;
            string name = ResourceStrings.GetString(63767);
            byte[] nameBytes = Convert.FromBase64String(name);
            name = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
            Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
            var decoded = ResourceDecoder3.DecodeSafe(97, resource);
            Data = decoded;
        }
        internal static int ReadInt32(int offset)
        {
            // Needs four bytes from offset onward; an offset too near the end makes BitConverter
            // throw.
            return BitConverter.ToInt32(Data, offset);
        }
        internal static long ReadInt64(int offset)
        {
            return BitConverter.ToInt64(Data, offset);
        }
        internal static float ReadSingle(int offset)
        {
            return BitConverter.ToSingle(Data, offset);
        }
        internal static double ReadDouble(int offset)
        {
            return BitConverter.ToDouble(Data, offset);
        }
        /// <summary>
        /// The length prefix is big-endian. A clear top bit means one byte holding 0–127. Top bits
        /// 10 mean two bytes with 14 value bits. Top bits 11 mean four bytes with 30 value bits.
        /// Example: bytes 0x81 0x02 give (1 &lt;&lt; 8) | 2 = 258, and the copy starts two bytes
        /// later.
        /// </summary>
        internal static void ReadBlob(Array target, int offset)
        {
            int length = 0;
            if ((Data[offset] & 128) == 0)
            {
                length = Data[offset];
                offset += 1;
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
            // A zero length copies nothing and leaves the target unchanged.
            if (length < 1)
                return;
            // Buffer.BlockCopy counts bytes, so length is a byte count whatever the target's
            // element type is.
            Buffer.BlockCopy(Data, offset, target, 0, length);
        }
    }
}
