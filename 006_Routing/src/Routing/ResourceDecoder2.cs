/*
 * Turns an embedded resource stream into a byte array: it skips a short header, reads a flags
 * byte, then optionally DES-decrypts and optionally inflates. DecodeResource first tries the
 * locked path and falls back to an unlocked decode on HostProtectionException. Both paths write
 * into the same two static MemoryStreams, which are rewound rather than recreated. This sharing is
 * why DecodeSynchronized takes the lock before decoding.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.IO;
using System.IO.Compression;
using System.Globalization;
namespace Routing
{
    internal class ResourceDecoder2
    {
        static ResourceDecoder2()
        {
            decryptBuffer = null;
            inflateBuffer = null;
            decryptCapacity = int.MaxValue;
            inflateCapacity = int.MinValue;
            decryptBuffer = new MemoryStream(0);
            inflateBuffer = new MemoryStream(0);
            syncRoot = new object();
        }
        private static readonly object syncRoot;
        private static readonly int decryptCapacity;
        private static readonly int inflateCapacity;
        private static readonly MemoryStream decryptBuffer;
        private static readonly MemoryStream inflateBuffer;

        /// <summary>
        /// Reads 16 hex digits starting 15 characters past the first marker found in the assembly's
        /// full name. On a little-endian machine, the reversal puts the most significant byte
        /// first: "0123456789abcdef" becomes 01 23 45 67 89 AB CD EF. The result is null when
        /// neither marker is found, when an 'n' or 'N' stands at that position, or when anything
        /// throws, such as a short name or non-hex text.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly a)
        {
            try
            {
                string s = a.FullName;
                int k = s.IndexOf(ResourceStrings.GetString(63299));
                if (k < 0)
                {
                    k = s.IndexOf(ResourceStrings.GetString(63330));
                }
                if (k < 0)
                {
                    return null;
                }
                k += 15;
                if (s[k] == 'n' || s[k] == 'N')
                {
                    return null;
                }
                string s2 = s.Substring(k, 16);
                long l = Int64.Parse(s2,
                    NumberStyles.HexNumber);
                byte[] b = BitConverter.GetBytes(l);
                Array.Reverse(b);
                return b;
            }
            catch
            {
            }
            return null;
        }
        internal static byte[] DecodeSynchronized(Stream a)
        {
            lock (syncRoot)
            {
                return DecodeStream(97L, a);
            }
        }
        internal static byte[] DecodeResource(long a, Stream b)
        {
            try
            {
                return DecodeSynchronized(b);
            }
            catch (System.Security.HostProtectionException)
            {
                // Reached only when taking the lock is refused by the host, so this decode runs
                // without serialization.
                return DecodeStream(97L, b);
            }
        }
        internal static byte[] DecodeStream(long a, Stream b)
        {
            Stream c = b;
            MemoryStream d = null;
            // Discards three header bytes; the fourth byte read is the flags byte.
            for (int i = 1; i < 4; i++)
            {
                int h = b.ReadByte();
            }
            ushort f = (ushort) b.ReadByte();
            // The flags are stored inverted. A stored 0xF5 becomes 0xFF0A, which sets both bit 2
            // (encrypted) and bit 8 (compressed). At end of stream, ReadByte's -1 casts to 0xFFFF
            // and inverts to 0, so neither step runs.
            f = (ushort) ~f;
            if ((f & 2) != 0)
            {
                DESCryptoServiceProvider e = new DESCryptoServiceProvider();
                // The stored layout after the flags is an 8-byte IV and then an 8-byte DES key.
                byte[] aj = new byte[8];
                int sz = b.Read(aj, 0, 8);
                e.IV = aj;
                byte[] lf = new byte[8];
                int pos = b.Read(lf, 0, 8);
                bool zeroes = true;
                foreach (byte j in lf)
                {
                    if (j != 0)
                    {
                        zeroes = false;
                        break;
                    }
                }
                // An all-zero stored key is replaced by one taken from the assembly name; a null
                // from GetPublicKeyToken makes the Key assignment throw.
                if (zeroes)
                {
                    lf = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }
                e.Key = lf;
                if (decryptBuffer == null)
                {
                    if (decryptCapacity == int.MaxValue)
                    {
                        decryptBuffer.Capacity = (int) b.Length;
                    }
                    else
                    {
                        decryptBuffer.Capacity = decryptCapacity;
                    }
                }
                decryptBuffer.Position = 0;
                ICryptoTransform transform = e.CreateDecryptor();
                int inputSize = transform.InputBlockSize;
                byte[] outputBlock = new byte[transform.OutputBlockSize];
                byte[] inputBlock = new byte[transform.InputBlockSize];
                int offset = (int) b.Position;
                // Whole blocks are decrypted while more than one block's worth remains, leaving
                // the last 1 to 8 bytes for TransformFinalBlock, which removes padding. With a
                // 41-byte stream and offset 17, blocks at 17 and 25 go through the loop and the
                // final 8 bytes at 33 go to TransformFinalBlock.
                while (offset + inputSize < b.Length)
                {
                    b.Read(inputBlock, 0, inputSize);
                    // The decryptor may hold back a block for padding removal, so written can be
                    // smaller than inputSize and only written bytes are kept.
                    int written = transform.TransformBlock(inputBlock, 0, inputSize, outputBlock, 0);
                    decryptBuffer.Write(outputBlock, 0, written);
                    offset += inputSize;
                }
                b.Read(inputBlock, 0, (int) (b.Length - offset));
                byte[] finalBlock = transform.TransformFinalBlock(inputBlock, 0, (int) (b.Length - offset));
                decryptBuffer.Write(finalBlock, 0, finalBlock.Length);
                // The decrypted buffer becomes the input for the inflate step and the result if no
                // compression follows.
                c = decryptBuffer;
                c.Position = 0;
                d = decryptBuffer;
            }
            if ((f & 8) != 0)
            {
                if (inflateBuffer == null)
                {
                    if (inflateCapacity == int.MinValue)
                    {
                        inflateBuffer.Capacity = (int) c.Length*2;
                    }
                    else
                    {
                        inflateBuffer.Capacity = inflateCapacity;
                    }
                }
                inflateBuffer.Position = 0;
                DeflateStream l = new DeflateStream(c, CompressionMode.Decompress);
                const int c8 = 1000;
                byte[] c9 = new byte[c8];
                int b1;
                do
                {
                    b1 = l.Read(c9, 0, c8);
                    if (b1 > 0)
                    {
                        inflateBuffer.Write(c9, 0, b1);
                    }
                } while (b1 >= c8);
                d = inflateBuffer;
            }
            // With neither flag set, the rest of b after the four header bytes is returned as is.
            if (d != null)
            {
                return d.ToArray();
            }
            else
            {
                byte[] cp = new byte[b.Length - b.Position];
                int bytesRead = b.Read(cp, 0, cp.Length);
                return cp;
            }
        }
    }
}
