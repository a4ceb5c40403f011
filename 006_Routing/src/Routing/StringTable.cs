/*
 * Decodes an embedded resource into Data once, in the static constructor, the same way BinaryData
 * does. It then returns strings by byte offset. Each string is a UTF-16 run behind the length
 * prefix described in BinaryData.CopyBlock, and that prefix counts bytes. For example, prefix 0x06
 * at offset a is followed by three characters, and the next entry starts at a + 7. Results are
 * interned, so repeated reads return the pooled instance.
 */
using System;
using System.Text;
using System.Reflection;
using System.IO; 
namespace Routing
{
    internal class StringTable
    {
        internal static string ReadString(int a) 
        {
            int size = 0;
            if ((Data[a] & 0x80) == 0)
            {
                size = Data[a];
                a++;
            }
            else if ((Data[a] & 0x40) == 0)
            {
                size = (Data[a] & ~0x80) << 8;
                size |= Data[a + 1];
                a += 2;
            }
            else
            {
                size = (Data[a] & ~0xc0) << 24;
                size |= Data[a + 1] << 16;
                size |= Data[a + 2] << 8;
                size |= Data[a + 3];
                a += 4;
            }
            // A zero-length entry yields an empty string without calling the decoder.
            if (size < 1)
            {
                return string.Empty;
            }
            else
            {
               string s = Encoding.Unicode.GetString(Data, a, size);
                return string.Intern(s);
            }
        }

        static StringTable() 
        {
            if (Data == null)
            {
                string s = ResourceStrings.GetString(63442);
                var data = Convert.FromBase64String(s);
                s = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
                Stream ors = Assembly.GetExecutingAssembly().GetManifestResourceStream(s);
                Data = ResourceDecoder2.DecodeResource(97L, ors);
            }
        }
        internal static readonly byte[] Data;
    }
}
