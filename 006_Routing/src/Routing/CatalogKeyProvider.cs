namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    

    /// <summary>
    /// Class CatalogKeyProvider.
    /// </summary>
    internal class CatalogKeyProvider : IPackageValidator
    {
        /// <summary>
        /// The cells
        /// </summary>
        private Dictionary<string, PermitLine> cells;

        /// <summary>
        /// The date created
        /// </summary>
        private string dateCreated;

        /// <summary>
        /// The creation date long
        /// </summary>
        private ulong creationDateLong;

        /// <summary>
        /// Initializes a new instance of the <see cref="CatalogKeyProvider"/> class.
        /// </summary>
        /// <param name="report">The cells.</param>
        /// <param name="dateCreated">The date created.</param>
        /// <param name="creationDateLong">The creation date long.</param>
        public CatalogKeyProvider(PermitReport report, string dateCreated, ulong creationDateLong)
        {
            this.dateCreated = dateCreated;
            this.creationDateLong = creationDateLong;
            SignatureVerifier verifier = new SignatureVerifier(this.dateCreated);
            // Only permits that pass signature verification against the date string are kept.
            // ToDictionary throws ArgumentException if two verified permits share a cell name.
            this.cells = report.FirstBlockLines.Where(new Func<PermitLine, bool>(verifier.Verify)).ToDictionary(line => line.CellName);
        }

        /// <summary>
        /// Determines whether this instance can decrypt.
        /// </summary>
        /// <param name="chartName">Name of the chart.</param>
        /// <returns><c>true</c> if this instance can decrypt; otherwise, <c>false</c>.</returns>
        public bool IsValid(string chartName)
        {
            if (!this.cells.ContainsKey(chartName))
            {
                return false;
            }

            // The expiry must be strictly later than the current UTC time. A permit that expires
            // exactly now is already treated as invalid.
            return this.cells[chartName].ExpiryDate > DateTime.UtcNow;
        }

        /// <summary>
        /// Gets the encryption vector.
        /// </summary>
        /// <param name="chartName">Name of the chart.</param>
        /// <returns>Tuple&lt;System.UInt64, System.UInt64&gt;.</returns>
        public Tuple<ulong, ulong> GetRange(string chartName)
        {
            // Only asks whether the cell is present; the expiry test in IsValid is not repeated
            // here.
            if (!this.cells.ContainsKey(chartName))
            {
                return null;
            }

            var permit = this.cells[chartName];
            // Same two-step derivation as in CellKeyProvider: the permit key is derived to hex,
            // then block-decrypted with the 8-byte date key.
            byte[] key1PreProcessed = this.ToPreProcessedArray(CellKeyDeriver.DeriveCellKey(this.dateCreated, permit.EncryptedCellKey1));
            byte[] key2PreProcessed = this.ToPreProcessedArray(CellKeyDeriver.DeriveCellKey(this.dateCreated, permit.EncryptedCellKey2));
            BlockCipher arrayTransformer = new BlockCipher(BitConverter.GetBytes(this.creationDateLong));
            ulong key1 = BitConverter.ToUInt64(arrayTransformer.Decrypt(key1PreProcessed), 0);
            ulong key2 = BitConverter.ToUInt64(arrayTransformer.Decrypt(key2PreProcessed), 0);
            return Tuple.Create(key1, key2);
        }

        /// <summary>
        /// Hexadecimals the string to bytes.
        /// </summary>
        /// <param name="hex">The hexadecimal.</param>
        /// <returns>System.Byte[].</returns>
        public static byte[] HexStringToBytes(string hex)
        {
            return Enumerable
                .Range(0, hex.Length)
                .Where(index => index % 2 == 0)
                .Select(index => Convert.ToByte(hex.Substring(index, 2), 16))
                .ToArray();
        }

        /// <summary>
        /// Converts the string to pre processed 8 bit length byte array.
        /// </summary>
        /// <param name="cellKey">The cell key.</param>
        /// <returns>System.Byte[].</returns>
        private byte[] ToPreProcessedArray(string cellKey)
        {
            // Same hex rule as above: pairs become bytes, and odd or non-hex input throws.
            byte[] source = HexStringToBytes(cellKey);

            byte[] returnArray;

            returnArray = new byte[8];

            source.CopyTo(returnArray, 0);

            // Copies bytes 2–4 into 5–7. For example, AA BB CC DD EE becomes AA BB CC DD EE CC DD
            // EE.
            for (int i = 5; i < 8; i++)
            {
                returnArray[i] = returnArray[i - 3];
            }

            return returnArray;
        }
    }
}
