namespace Routing
{
  using System;
  using System.Security.Cryptography;

  /// <summary>
  /// PKCS #7 padding to the 8-byte block of BlockCipher.
  /// </summary>
  internal static class PaddingExtensions
  {
    private const int BlockSize = 8;

    /// <summary>
    /// Appends 1 to 8 bytes, each holding the count appended, so the length is a whole number of
    /// blocks.
    /// </summary>
    internal static byte[] AddPkcs7Padding(this byte[] data)
    {
      int count = BlockSize - (data.Length % BlockSize);
      byte[] padded = new byte[data.Length + count];
      Array.Copy(data, padded, data.Length);
      for (int index = data.Length; index < padded.Length; index++)
        padded[index] = (byte)count;
      return padded;
    }

    /// <summary>
    /// Drops the padding that AddPkcs7Padding appends; data whose last bytes are no such padding
    /// raise CryptographicException.
    /// </summary>
    internal static byte[] RemovePkcs7Padding(this byte[] data)
    {
      if (data.Length == 0 || data.Length % BlockSize != 0)
        throw new CryptographicException("Padding is invalid and cannot be removed.");
      int count = data[data.Length - 1];
      if (count < 1 || count > BlockSize)
        throw new CryptographicException("Padding is invalid and cannot be removed.");
      for (int index = data.Length - count; index < data.Length; index++)
      {
        if (data[index] != count)
          throw new CryptographicException("Padding is invalid and cannot be removed.");
      }
      byte[] result = new byte[data.Length - count];
      Array.Copy(data, result, result.Length);
      return result;
    }
  }
}
