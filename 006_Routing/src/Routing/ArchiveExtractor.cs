/*
 * Decrypts a whole input stream with a BlockCipher keyed by the given string, reads the result as
 * a ZIP archive, and returns the first entry's uncompressed bytes as a new in-memory stream,
 * positioned at the start.
 */
namespace Routing
{
    using System.IO;
    using System.Collections.Generic;
    using System.IO.Compression;

    class ArchiveExtractor
    {
        public static Stream ExtractPayload(string a, Stream b)
        {
            var c = new BlockCipher(a);

            // get bytes of ZIP
            var d = new BinaryReader(b);
            // Reads exactly Length bytes, so the stream must report a length that fits in an int.
            var e = d.ReadBytes((int)b.Length);

            //unzip
            var g = new ZipArchive(new MemoryStream(c.Decrypt(e)));

            // Only the first entry is used; an archive with no entries throws here.
            var h = g.GetEntry(g.Entries[0].Name).Open();

            // get bytes of uncompressed file
            var i = new List<byte>();
            for (var k = h.ReadByte(); k != -1; k = h.ReadByte())
            {
                i.Add((byte)k);
            }

            return new MemoryStream(i.ToArray());
        }
    }
}
