namespace OBBEBEX.Encryption
{
    /// <summary>
    /// How FileStore.EncryptDirectoryStructure treats the files already in a folder.
    /// </summary>
    internal static class EncryptionConstants
    {
        // Each file is checked and only those not yet encrypted are encrypted.
        internal const int EncryptionModeCheckSelectedFiles = 1;
    }
}
