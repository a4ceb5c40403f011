using System.IO;
using OBBEBEX.Encryption;
using Routing;

namespace OBBEBEX.Storage
{
    /// <summary>
    /// Protects the permit store on disk with the file system's encryption.
    /// </summary>
    internal static class FileStore
    {
        /// <summary>
        /// Marks the folder at rootPath and each folder below it as encrypted, so files written
        /// there later are encrypted too. With EncryptionModeCheckSelectedFiles the files already
        /// there are checked and those not encrypted yet are encrypted. The file system's
        /// encryption is Windows only; elsewhere this throws PlatformNotSupportedException.
        /// folders are the content folders of the store the root holds.
        /// </summary>
        internal static void EncryptDirectoryStructure(string rootPath, ContentPaths folders, int mode)
        {
            var root = new DirectoryInfo(rootPath);
            foreach (var dir in root.GetDirectories("*", SearchOption.AllDirectories))
            {
                EncryptIfNeeded(dir);
            }
            EncryptIfNeeded(root);
            if (mode == EncryptionConstants.EncryptionModeCheckSelectedFiles)
            {
                foreach (var file in root.GetFiles("*", SearchOption.AllDirectories))
                {
                    EncryptIfNeeded(file);
                }
            }
        }

        private static void EncryptIfNeeded(FileSystemInfo item)
        {
            if ((item.Attributes & FileAttributes.Encrypted) == 0)
            {
                File.Encrypt(item.FullName);
            }
        }
    }
}
