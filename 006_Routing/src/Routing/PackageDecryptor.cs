namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;

    /// <summary>
    /// Class PackageDecryptor.
    /// </summary>
    internal class PackageDecryptor : IReferenceResolver, IKeyFormatter
    {
        /// <summary>
        /// The encryption vector provider
        /// </summary>
        private IPackageValidator encryptionVectorProvider;

        /// <summary>
        /// The failed
        /// </summary>
        private HashSet<string> failedCells = new HashSet<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageDecryptor" /> class.
        /// </summary>
        /// <param name="encryptionVectorProvider">The encryption vector provider.</param>
        public PackageDecryptor(IPackageValidator encryptionVectorProvider)
        {
            // Keys and validity come from the provider. The set of failed cells is kept for the
            // lifetime of this instance.
            this.EncryptionVectorProvider = encryptionVectorProvider;
        }

        /// <summary>
        /// Gets the encryption vector provider.
        /// </summary>
        /// <value>The encryption vector provider.</value>
        public IPackageValidator EncryptionVectorProvider
        {
            get
            {
                return this.encryptionVectorProvider;
            }
            set
            {
                this.encryptionVectorProvider = value;
            }
        }

        /// <summary>
        /// Gets the cell.
        /// </summary>
        /// <param name="package">The downloaded package.</param>
        /// <param name="destination">The destination.</param>
        /// <returns>InstalledPackage.</returns>
        public InstalledPackage Resolve(IPackageDownload package, string destination)
        {
            // A null range means the provider holds no key for the cell, and that is turned into
            // NotSupportedException.
            var encryptionVector = this.EncryptionVectorProvider.GetRange(package.Download.Name);

            if (encryptionVector == null) throw new NotSupportedException(ResourceStrings.GetString(373657));

            try
            {
                // The package stream is rewound first so extraction reads from its start.
                var cryptoTransform = new CellArchive(encryptionVector.Item1, encryptionVector.Item2, StreamExtensions.Rewind(package.PackageData, true));
                cryptoTransform.ExtractTo(destination);
            }
            catch (CryptographicException)
            {
                // Only cryptographic failures mark a cell as failed; other exceptions pass through
                // unrecorded. The exception is rethrown so the caller still sees it.
                this.failedCells.Add(package.Download.Name);
                throw;
            }
            return new InstalledPackage(package.Download.Version, destination);
        }

        public string FormatKey(IRateRecord record)
        {
            // Takes the first entry whose name matches the fixed resource string; later matches
            // are ignored.
            var keyAuth = record.Entries.FirstOrDefault(auth => auth.Name == ResourceStrings.GetString(461584));

            // A cell that has already failed to decrypt keeps getting the fallback value, even
            // while its permit still looks valid.
            if (this.EncryptionVectorProvider == null || keyAuth == null || this.failedCells.Contains(record.Cell.Name)) return ResourceStrings.GetString(373752);
            if (!this.EncryptionVectorProvider.IsValid(record.Cell.Name)) return ResourceStrings.GetString(373752);


            // The value returned is the matched entry's name, not a derived key.
            return keyAuth.Name;
        }
    }
}
