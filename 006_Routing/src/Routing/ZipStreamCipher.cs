namespace Routing
{
  using System.IO;

  /// <summary>
  /// Encrypts a zipped cell file for installation; ArchiveExtractor.ExtractPayload reads it back.
  /// </summary>
  internal static class ZipStreamCipher
  {
    /// <summary>
    /// The zip, already padded to whole blocks (CellArchive pads it first), encrypted with
    /// BlockCipher on the key's hex text, as ExtractPayload decrypts it. The result is a
    /// MemoryStream at its start.
    /// </summary>
    internal static Stream EncryptZipStream(string hexKey, Stream zipStream)
    {
      using (MemoryStream memoryStream = new MemoryStream())
      {
        zipStream.CopyTo(memoryStream);
        return new MemoryStream(new BlockCipher(hexKey).Encrypt(memoryStream.ToArray()));
      }
    }
  }
}
