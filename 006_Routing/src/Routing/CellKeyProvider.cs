namespace Routing
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Derives a cell's two 64-bit keys from the permit registry. The date string feeds the key
    /// derivation, and the date number becomes the block cipher key.
    /// </summary>
    [ComVisible(false)]
    internal class CellKeyProvider : IPackageValidator
    {
        #region Fields

        /// <summary>
        /// The date created
        /// </summary>
        private string dateCreated;

        /// <summary>
        /// The creation date long
        /// </summary>
        private ulong creationDateLong;

        /// <summary>
        /// The permit registry
        /// </summary>
        private PermitRegistry permitRegistry;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CellKeyProvider"/> class.
        /// </summary>
        /// <param name="permitRegistry">The permit registry.</param>
        /// <param name="dateCreated">The date created.</param>
        /// <param name="creationDateLong">The creation date long.</param>
        public CellKeyProvider(PermitRegistry permitRegistry, string dateCreated, ulong creationDateLong)
        {
            this.permitRegistry = permitRegistry;
            this.dateCreated = dateCreated;
            this.creationDateLong = creationDateLong;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the encryption vector.
        /// </summary>
        /// <param name="name">Name of the chart.</param>
        /// <returns>System.Tuple&lt;System.UInt64, System.UInt64&gt;.</returns>
        public Tuple<ulong, ulong> GetRange(string name)
        {
            // First we check to see if we can decrypt
            if (!this.IsValid(name)) return null;

            // Read the key set and decrypt them.

            var cevProvider = new PermitLine(this.permitRegistry.GetPermitData(name));

            // Each permit key goes through two steps in this order: CellKeyDeriver turns it into
            // hex, then the BlockCipher below decrypts it. Swapping the steps changes both
            // resulting keys.
            byte[] key1PreProcessed = this.ToPreProcessedArray(CellKeyDeriver.DeriveCellKey(dateCreated, cevProvider.EncryptedCellKey1));
            byte[] key2PreProcessed = this.ToPreProcessedArray(CellKeyDeriver.DeriveCellKey(dateCreated, cevProvider.EncryptedCellKey2));

            // GetBytes of a ulong always gives 8 bytes, in machine byte order.
            var arrayTransformer = new BlockCipher(BitConverter.GetBytes(this.creationDateLong));

            // Only the first 8 bytes of the decrypted block are read as the key.
            var key1 = BitConverter.ToUInt64(arrayTransformer.Decrypt(key1PreProcessed), 0);

            var key2 = BitConverter.ToUInt64(arrayTransformer.Decrypt(key2PreProcessed), 0);

            return Tuple.Create(key1, key2);
        }

        /// <summary>
        /// Cans the decrypt.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns><c>true</c> if chart name is valid, <c>false</c> otherwise.</returns>
        public bool IsValid(string name)
        {
            // Only asks the registry for the name; no expiry date is checked here.
            return this.permitRegistry.HasKey(name);
        }

        /// <summary>
        /// Hexadecimals the string to bytes.
        /// </summary>
        /// <param name="hex">The hexadecimal.</param>
        /// <returns>System.Byte[].</returns>
        private static byte[] HexStringToBytes(string hex)
        {
            // Each pair of hex digits becomes one byte, so "0A1F" becomes {0x0A, 0x1F}. An odd
            // length makes the last Substring throw, and a non-hex character throws
            // FormatException.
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
            byte[] source = HexStringToBytes(cellKey);

            // The block is always 8 bytes. A source longer than 8 bytes makes CopyTo throw
            // ArgumentException.
            byte[] returnArray = new byte[8];

            source.CopyTo(returnArray, 0);

            // Bytes 5–7 are overwritten with copies of bytes 2–4. For example, 01 02 03 04 05
            // becomes 01 02 03 04 05 03 04 05.
            for (int i = 5; i < 8; i++)
            {
                returnArray[i] = returnArray[i - 3];
            }

            return returnArray;
        }
        #endregion
    }
}
