/*
 * Loads one byte table from an embedded manifest resource in the static constructor and serves
 * reads from it at caller-given byte offsets. The resource name comes from ResourceStrings as
 * Base64 text whose UTF-8 bytes form the name, and its stream is passed through
 * ResourceDecoder2.DecodeResource. The runtime runs the static constructor before the first use of
 * any static member, so every read sees the loaded Data. ResourceLoader2 reads its counts, indices
 * and enum values from here at offsets 0, 4, 8 and up.
 */
using System;
using System.Reflection;
using System.IO;
namespace Routing
{
    internal class BinaryData
    {
        internal readonly int Offset;
        /// <summary>
        /// Offsets are byte positions and BitConverter uses the machine's byte order, so adjacent
        /// ints sit four apart; an offset fewer than four bytes from the end of Data throws.
        /// </summary>
        internal static int ReadInt32(int offset) { return BitConverter.ToInt32(Data, offset); }
        internal static long ReadInt64(int offset) { return BitConverter.ToInt64(Data, offset); }
        internal static float ReadSingle(int offset) { return BitConverter.ToSingle(Data, offset); }
        internal static double ReadDouble(int offset) { return BitConverter.ToDouble(Data, offset); }
        /// <summary>
        /// Reads a length prefix at offset: a clear high bit means one byte (0 to 127), 10 means two
        /// bytes with 14 bits, 11 means four bytes with 30 bits. Example: 0x81 0x02 gives 258.
        /// </summary>
        internal static void CopyBlock(Array target, int offset)
        {
            int size = 0;
            if ((Data[offset] & 0x80) == 0)
            {
                size = Data[offset];
                offset++;
            }
            else if ((Data[offset] & 0x40) == 0)
            {
                size = (Data[offset] & ~0x80) << 8;
                size |= Data[offset + 1];
                offset += 2;
            }
            else
            {
                size = (Data[offset] & ~0xc0) << 24;
                size |= Data[offset + 1] << 16;
                size |= Data[offset + 2] << 8;
                size |= Data[offset + 3];
                offset += 4;
            }

            // Buffer.BlockCopy counts bytes, not elements, so target must be a primitive array
            // holding at least size bytes; a prefix of 0 copies nothing.
            if (size >= 1)
            {
                Buffer.BlockCopy(Data, offset, target, 0, size);
            }
        }

        static BinaryData() 
        {
            if (Data == null)
            {
                string s = ResourceStrings.GetString(63361);
                var data = Convert.FromBase64String(s);
                s = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
                Stream ors = Assembly.GetExecutingAssembly().GetManifestResourceStream(s);
                Data = ResourceDecoder2.DecodeResource(a: 0x61L, b: ors);
            }
        }
        internal static readonly byte[] Data;
    }
}
