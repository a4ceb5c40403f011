using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using Zalvedor.Ucsx.Download;

namespace Routing.Tests
{
    /// <summary>
    /// The chart download's decryption: a downloaded chart package (header, version, encrypted flag,
    /// deflated records) opened by PackageDecryptor with the cell's keys, its cell file installed
    /// encrypted with the cell key and read back by ArchiveExtractor.
    /// </summary>
    public class CellArchiveTests
    {
        private const string CellName = "GB100001.000";
        private const ulong PermitKey = 0x1122334455UL;
        /// <summary>
        /// The body is longer than one block, so the encrypted cell file spans more than a single
        /// block.
        /// </summary>
        private static readonly byte[] Cell = Encoding.ASCII.GetBytes("cell file body, longer than one block");
        /// <summary>
        /// The digest is written verbatim into the checksum file and compared back as text.
        /// </summary>
        private static readonly string Digest = new string('a', 40);

        private class Keys : IPackageValidator
        {
            public ulong Primary;

            public bool IsValid(string value) { return true; }

            /// <summary>
            /// The range runs from Primary to Primary + 1. WrongKeyIsRefused sets Primary to
            /// PermitKey + 2, so neither end equals PermitKey.
            /// </summary>
            public Tuple<ulong, ulong> GetRange(string value) { return Tuple.Create(Primary, Primary + 1); }
        }

        private static byte[] Deflate(byte[] data)
        {
            var output = new MemoryStream();
            // leaveOpen keeps output usable after disposal. The final compressed block is only
            // written when the DeflateStream is disposed, so ToArray must come after the using.
            using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
                deflate.Write(data, 0, data.Length);
            return output.ToArray();
        }

        // Records: the cell file's name ('f'), its body packed into a zip ('C', kind 1), its digest
        // ('s'); deflated behind two 0xFF bytes, padded and encrypted with the permit key.
        private static byte[] Package()
        {
            var records = new MemoryStream();
            var writer = new BinaryWriter(records);
            writer.Write((byte)'f');
            writer.Write(Encoding.ASCII.GetBytes(CellName));
            byte[] packed = Deflate(Cell);
            writer.Write((byte)'C');
            // The compressed length is written as a 4-byte uint ahead of the kind byte and the
            // data.
            writer.Write((uint)packed.Length);
            writer.Write((byte)1);
            writer.Write(packed);
            writer.Write((byte)'s');
            writer.Write(Encoding.ASCII.GetBytes(Digest));
            // The two 0xFF bytes precede the deflated records and are not compressed.
            byte[] body = new byte[] { 0xFF, 0xFF }.Concat(Deflate(records.ToArray())).ToArray();
            // The key bytes are the ulong's 8 bytes in machine byte order. The padded body must
            // fill whole cipher blocks before encryption.
            byte[] encrypted = new BlockCipher(BitConverter.GetBytes(PermitKey)).Encrypt(PaddingExtensions.AddPkcs7Padding(body));
            // Header order as the reader expects it: the ushort header, version 0, encrypted flag
            // 1, then the ciphertext.
            return BitConverter.GetBytes((ushort)21315).Concat(new byte[] { 0, 1 }).Concat(encrypted).ToArray();
        }

        private static InstalledPackage Resolve(PackageDecryptor decryptor, string folder)
        {
            // The series name has no extension; the file inside the package is GB100001.000.
            var version = new SeriesVersion { Cell = new DataSeries { Name = "GB100001" } };
            var download = new StreamPackageSource(new PackageItem(version, "ENC"), new MemoryStream(Package()));
            return decryptor.Resolve(download, folder);
        }

        [Fact]
        public void PackageIsInstalledEncryptedWithTheCellKey()
        {
            // A fresh folder per run, removed in finally even when an assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                InstalledPackage installed = Resolve(new PackageDecryptor(new Keys { Primary = PermitKey }), folder);

                Assert.Equal(folder, installed.RootPath);
                // The installed file is read back with the key derived from the permit key, not
                // with the permit key itself.
                string cellKey = new ShortKey(PermitKey).HexString;
                using (FileStream file = File.OpenRead(Path.Combine(folder, CellName)))
                    Assert.Equal(Cell, ((MemoryStream)ArchiveExtractor.ExtractPayload(cellKey, file)).ToArray());
                // The digest goes in a side file whose name HashEntry.EncodeChecksum derives from
                // the cell name.
                Assert.Equal(Digest, File.ReadAllText(Path.Combine(folder, HashEntry.EncodeChecksum(CellName))));
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WrongKeyIsRefused()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.Throws<CryptographicException>(() => Resolve(new PackageDecryptor(new Keys { Primary = PermitKey + 2 }), folder));
            // The decryption failure must come before any cell file is written.
            Assert.False(File.Exists(Path.Combine(folder, CellName)));
        }
    }
}
