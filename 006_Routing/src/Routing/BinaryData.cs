using System;
using System.Reflection;
using System.IO;
namespace Routing
{
    internal class BinaryData
    {
        internal readonly int Offset;
        /// <summary>
        /// All readers index the shared decoded block by byte offset; an offset within the last few
        /// bytes throws ArgumentException.
        /// </summary>
        internal static int ReadInt32(int a) { return BitConverter.ToInt32(Data, a); }
        internal static long ReadInt64(int a) { return BitConverter.ToInt64(Data, a); }
        internal static float ReadSingle(int a) { return BitConverter.ToSingle(Data, a); }
        internal static double ReadDouble(int a) { return BitConverter.ToDouble(Data, a); }
        /// <summary>
        /// Reads a length prefix at b: a clear high bit means one byte (0 to 127), 10 means two
        /// bytes with 14 bits, 11 means four bytes with 30 bits. Example: 0x81 0x02 gives 258.
        /// </summary>
        internal static void CopyBlock(Array a, int b)
        {
            int size = 0;
            if ((Data[b] & 0x80) == 0)
            {
                size = Data[b];
                b++;
            }
            else if ((Data[b] & 0x40) == 0)
            {
                size = (Data[b] & ~0x80) << 8;
                size |= Data[b + 1];
                b += 2;
            }
            else
            {
                size = (Data[b] & ~0xc0) << 24;
                size |= Data[b + 1] << 16;
                size |= Data[b + 2] << 8;
                size |= Data[b + 3];
                b += 4;
            }

            // A zero length copies nothing and leaves the target untouched.
            if (size >= 1)
            {
                Buffer.BlockCopy(Data, b, a, 0, size);
            }
        }

        static BinaryData() 
        {
            // The resource name itself is stored Base64-encoded in UTF-8 and decoded before
            // lookup.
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
