namespace Routing
{
    using System;

    /// <summary>
    /// Opens an encrypted cell key of a permit line with the hardware id it was issued for (the
    /// same key rule as SignatureVerifier) and returns the five key bytes as hex.
    /// </summary>
    internal static class CellKeyDeriver
    {
        public static string DeriveCellKey(string hardwareId, string encryptedCellKey)
        {
            var cipher = new BlockCipher(hardwareId + hardwareId.Substring(0, 2));
            byte[] plain = cipher.Decrypt(HexExtensions.ToHexBytes(encryptedCellKey));
            return BitConverter.ToString(plain, 0, 5).Replace("-", string.Empty);
        }
    }
}
