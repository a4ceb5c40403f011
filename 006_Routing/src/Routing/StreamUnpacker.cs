/*
 * Turns a packed stream into plain bytes: after a short header, a flag byte selects DES
 * decryption, Deflate decompression, both in that order, or neither. DecodeStream does the work,
 * writing into two static MemoryStreams that every call shares, which is why DecodeLocked
 * serialises calls on syncRoot. DecodeWithFallback runs the same decode without the lock if the
 * locked call raises HostProtectionException. When both steps run, the inflater reads from the
 * decrypted buffer.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Security.Cryptography;
using System.Reflection;
using System.Globalization;

namespace Routing
{  
  internal class StreamUnpacker
  {
    #region Private fields

    private static readonly object   syncRoot;
    private static readonly int      decryptCapacity;
    private static readonly int      inflateCapacity;
    private static readonly MemoryStream decryptBuffer;
    private static readonly MemoryStream inflateBuffer;

    #endregion Private fields

    #region Private methods

    static StreamUnpacker()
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
    /// Finds PublicKeyToken= (or its lower-case form) in the assembly's display name and skips its
    /// 15 characters. It returns null for a null token, and otherwise parses the next 16 hex digits
    /// into a long. On a little-endian machine, reversing BitConverter's bytes restores text order,
    /// so 0123456789abcdef gives 01 23 45 67 89 ab cd ef. Any parse or range failure yields null.
    /// </summary>
    private static byte[] GetPublicKeyToken(Assembly assembly)
    {
      try
      {
        string fullName = assembly.FullName;
        int tokenIndex = fullName.IndexOf("PublicKeyToken=");
        if (tokenIndex < 0)
        {
          tokenIndex = fullName.IndexOf("publickeytoken=");
        }
        if (tokenIndex < 0)
        {
          return null;
        }
        tokenIndex += 15;
        if (fullName[tokenIndex] == 'n' || fullName[tokenIndex] == 'N')
        {
          return null;
        }
        string tokenText = fullName.Substring(tokenIndex, 16);
        long tokenValue = long.Parse(tokenText, NumberStyles.HexNumber);
        byte[] bytes = System.BitConverter.GetBytes(tokenValue);
        Array.Reverse(bytes);
        return bytes;
      }
      catch
      {
      }
      return null;
    }

    #endregion Private methods

    #region Internal methods

    internal static byte[] DecodeLocked(Stream stream)
    {
      byte[] result;
      lock (syncRoot)
      {
        result = DecodeStream(97L, stream);
      }
      return result;
    }

    internal static byte[] DecodeWithFallback(long seed, Stream stream)
    {
      try
      {
        return DecodeLocked(stream);
      }
      catch (HostProtectionException)
      {
        return DecodeStream(97L, stream);
      }
    }

    internal static byte[] DecodeStream(long seed, Stream input)
    {
      Stream source = input;
      MemoryStream output = null;
      int index;
      // The first three bytes are skipped and the fourth is complemented as a 16-bit value, so bit
      // 2 selects decryption and bit 8 decompression. For example, a flag byte of 0xF5 becomes
      // 0xFF0A and turns on both, while end of stream (-1) becomes zero and turns on neither.
      for (index = 1; index < 4; index++)
      {
        int skipped = input.ReadByte();
      }
      ushort flags = (ushort)input.ReadByte();
      flags = (ushort)~flags;
      if ((flags & 2) != 0)
      {
        // The eight bytes after the flag byte are the IV and the next eight the key; a key of all
        // zero bytes is replaced by the executing assembly's public key token.
        DESCryptoServiceProvider desCryptoServiceProvider = new DESCryptoServiceProvider();
        byte[] iv = new byte[8];
        int ivRead = input.Read(iv, 0, 8);
        desCryptoServiceProvider.IV = iv;
        byte[] key = new byte[8];
        input.Read(key, 0, 8);
        bool keyIsEmpty = true;
        foreach (byte keyByte in key)
        {
          if (keyByte != 0)
          {
            keyIsEmpty = false;
            break;
          }
        }
        if (keyIsEmpty)
        {
          key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
        }
        desCryptoServiceProvider.Key = key;
        if (decryptBuffer == null)
        {
          if (decryptCapacity == int.MaxValue)
          {
            decryptBuffer.Capacity = (int)input.Length;
          }
          else
          {
            decryptBuffer.Capacity = decryptCapacity;
          }
        }
        decryptBuffer.Position = 0L;
        ICryptoTransform cryptoTransform = desCryptoServiceProvider.CreateDecryptor();
        int inputBlockSize = cryptoTransform.InputBlockSize;
        int outputBlockSize = cryptoTransform.OutputBlockSize;
        byte[] outputBlock = new byte[outputBlockSize];
        byte[] inputBlock = new byte[inputBlockSize];
        int position = (int)input.Position;
        // Whole blocks are transformed while more than one block remains, keeping the last block
        // for TransformFinalBlock, which handles padding. With 8-byte DES blocks and 24 bytes
        // after the key, two blocks go through TransformBlock and the final 8 bytes through
        // TransformFinalBlock.
        while (position + inputBlockSize < input.Length)
        {
          input.Read(inputBlock, 0, inputBlockSize);
          int count = cryptoTransform.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
          decryptBuffer.Write(outputBlock, 0, count);
          position += inputBlockSize;
        }
        int lastRead = input.Read(inputBlock, 0, (int)(input.Length - (long)position));
        byte[] finalBlock = cryptoTransform.TransformFinalBlock(inputBlock, 0, (int)(input.Length - (long)position));
        decryptBuffer.Write(finalBlock, 0, finalBlock.Length);
        source = decryptBuffer;
        source.Position = 0L;
        output = decryptBuffer;
      }
      if ((flags & 8) != 0)
      {
        if (inflateBuffer == null)
        {
          if (inflateCapacity == int.MinValue)
          {
            inflateBuffer.Capacity = (int)source.Length * 2;
          }
          else
          {
            inflateBuffer.Capacity = inflateCapacity;
          }
        }
        inflateBuffer.Position = 0L;
        // When decryption ran, the inflater reads from the decrypted buffer; otherwise it reads
        // from the input just past the header. It reads in 1000-byte chunks and stops after the
        // first read that returns fewer than 1000 bytes.
        DeflateStream deflateStream = new DeflateStream(source, CompressionMode.Decompress);
        int chunkSize = 1000;
        byte[] chunk = new byte[chunkSize];
        int bytesRead;
        do
        {
          bytesRead = deflateStream.Read(chunk, 0, chunkSize);
          if (bytesRead > 0)
          {
            inflateBuffer.Write(chunk, 0, bytesRead);
          }
        }
        while (bytesRead >= chunkSize);
        output = inflateBuffer;
      }
      if (output != null)
      {
        return output.ToArray();
      }
      // With neither flag set, the rest of the input after the flag byte is returned unchanged.
      byte[] remaining = new byte[input.Length - input.Position];
      input.Read(remaining, 0, remaining.Length);
      return remaining;
    }

    #endregion Internal methods
  }
}
