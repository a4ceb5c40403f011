/*
 * Turns an embedded resource stream into bytes. It skips a short header and reads a flag byte,
 * then uses the flag bits to decrypt with DES, inflate with Deflate, do both, or do neither.
 * Decrypted and inflated data go into two static MemoryStreams that every call reuses, so Decode
 * serializes calls with a lock on syncRoot. DecodeSafe calls DecodeStream directly, without the
 * lock, if Decode throws HostProtectionException.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Reflection;
using System.Resources;
using System.IO.Compression;
using System.Diagnostics.CodeAnalysis;
using System.Security;

namespace Routing
{
    class ResourceDecoder3
    {
        /// <summary>
        /// Guards the two shared buffers below for calls made through Decode.
        /// </summary>
        private static readonly object syncRoot;
        private static readonly Int32 decryptCapacity;
        private static readonly Int32 inflateCapacity;
        /// <summary>
        /// Reused by every call; each step rewinds Position to 0 before writing.
        /// </summary>
        private static readonly MemoryStream decryptBuffer = null;
        private static readonly MemoryStream inflateBuffer = null;
        private static readonly byte tag;
        static ResourceDecoder3()
        {
            decryptBuffer = null;
            inflateBuffer = null;
            decryptCapacity = int.MaxValue;
            inflateCapacity = int.MinValue;
            decryptBuffer = new MemoryStream(0);
            inflateBuffer = new MemoryStream(0);
            syncRoot = new object();
        }
        /// <summary>
        /// Returns the text before the first comma of FullName, or the whole name if it has no
        /// comma.
        /// </summary>
        private static string GetAssemblyName(Assembly assembly)
        {
            var name = assembly.FullName;
            int index = name.IndexOf(',');
            if (index >= 0)
                name = name.Substring(0, index);
            return name;
        }
        /// <summary>
        /// Looks in FullName for either of two substrings from ResourceStrings, moves 15 characters
        /// past the start of the match, and parses the next 16 characters as hex. If neither
        /// substring is found, if the text there starts with 'n' or 'N', or if any step throws, it
        /// returns null.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                string fullName = assembly.FullName;
                int index = fullName.IndexOf(ResourceStrings.GetString(63299));
                if (index < 0)
                    index = fullName.IndexOf(ResourceStrings.GetString(63330));
                if (index < 0)
                    return null;
                index += 15;
                if (fullName[index] == 'n' || fullName[index] == 'N')
                    return null;
                string hex = fullName.Substring(index, 16);
                Int64 value = Int64.Parse(hex, System.Globalization.NumberStyles.HexNumber);
                var token = BitConverter.GetBytes(value);
                // BitConverter gives bytes in machine order, and on a little-endian machine
                // reversing them matches the hex text order: 0102030405060708 becomes bytes 01 02
                // … 08.
                Array.Reverse(token);
                return token;
            }
            catch
            {
                return null;
            }
        }
        internal static byte[] Decode(Stream stream)
        {
            lock (syncRoot)
            {
                return DecodeStream(97, stream);
            }
        }
        internal static byte[] DecodeSafe(long marker, Stream stream)
        {
            try
            {
                return Decode(stream);
            }
            catch (HostProtectionException)
            {
                return DecodeStream(97, stream);
            }
        }
        /// <summary>
        /// Expects three header bytes, then the flag byte. When decrypting, an 8-byte IV and an
        /// 8-byte key follow, and after that the payload runs to the end of the stream.
        /// </summary>
        internal static byte[] DecodeStream(long marker, Stream stream)
        {
            Stream source = stream;
            MemoryStream result = null;
            // Runs three times, discarding the three header bytes.
            for (Int32 index = 1; index < 4; index++)
            {
                int skipped = stream.ReadByte();
            }
            ushort flags = (ushort)(stream.ReadByte());
            // The flag byte is stored inverted. Example: a stored 0xF5 becomes 0xFF0A, which has
            // bits 2 and 8 set, so the data is decrypted and then inflated.
            flags = (ushort)(~flags);
            if ((flags & 2) != 0)
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                Int32 read;
                byte[]
                    iv = new byte[8];
                read = stream.Read(iv, 0, 8);
                des.IV = iv;
                byte[]
                    key = new byte[8];
                read = stream.Read(key, 0, 8);
                bool keyIsEmpty = true;
                foreach (byte keyByte in key)
                {
                    if (keyByte != 0)
                    {
                        keyIsEmpty = false;
                        break;
                    }
                }
                // A key whose bytes are all zero is replaced with the bytes from
                // GetPublicKeyToken; if that returns null, assigning des.Key throws.
                if (keyIsEmpty)
                {
                    Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                    var token = GetPublicKeyToken(assembly);
                    key = token;
                }
                des.Key = key;
                decryptBuffer.Position = 0;
                Int32 outputSize, lastRead;
                var decryptor = des.CreateDecryptor();
                Int32 inputSize = decryptor.InputBlockSize;
                outputSize = decryptor.OutputBlockSize;
                byte[]
                    output = new byte[decryptor.OutputBlockSize];
                byte[]
                    input = new byte[decryptor.InputBlockSize];
                // Whole blocks are transformed while more than one block's worth remains, so the
                // last block always goes to TransformFinalBlock. Example: position 17 and length
                // 41 give blocks at 17 and 25, then a final 8 bytes from 33.
                Int32 position = (Int32)(stream.Position);
                while (position + inputSize < stream.Length)
                {
                    Int32 blockRead = stream.Read(input, 0, inputSize);
                    Int32 written = decryptor.TransformBlock(input, 0, inputSize, output, 0);
                    decryptBuffer.Write(output, 0, written);
                    position += inputSize;
                }
                lastRead = stream.Read(input, 0, (Int32)(stream.Length - position));
                byte[]
                    finalBlock = decryptor.TransformFinalBlock(input, 0, (Int32)(stream.Length - position));
                decryptBuffer.Write(finalBlock, 0, finalBlock.Length);
                Stream
                    decrypted = decryptBuffer;
                // Inflation then reads the decrypted buffer from its start instead of the original
                // stream.
                source = decrypted;
                source.Position = 0;
                result = decryptBuffer;
            }
            if ((flags & 8) != 0)
            {
                inflateBuffer.Position = 0;
                // Source is either the decrypted buffer or the raw stream just past the flag byte.
                DeflateStream inflater = new DeflateStream(source, CompressionMode.Decompress);
                Int32 chunkSize = 1000;
                byte[]
                    chunk = new byte[chunkSize];
                Int32 count;
                do
                {
                    count = inflater.Read(chunk, 0, chunkSize);
                    if (count > 0)
                    {
                        inflateBuffer.Write(chunk, 0, count);
                    }
                }
                while (count >= chunkSize);
                result = inflateBuffer;
            }
            if (result != null)
            {
                // ToArray copies the whole buffer of the last step that ran.
                return result.ToArray();
            }
            else
            {
                // When neither flag is set, the bytes after the flag byte are returned unchanged,
                // which requires a stream that reports Length and Position.
                byte[]
                    remaining = new byte[stream.Length - stream.Position];
                {
                    int remainingRead = stream.Read(remaining, 0, remaining.Length);
                }
                return remaining;
            }
        }
    }
}
