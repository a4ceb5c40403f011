namespace Routing
{
    using System;
    using System.Globalization;

    /// <summary>
    /// One cell permit line: cell name (8), expiry date yyyyMMdd (8), two encrypted cell keys
    /// (16 hex each) and the encrypted check value (16 hex), then comma-separated extra fields.
    /// </summary>
    internal class PermitLine
    {
        public PermitLine(string line)
        {
            OriginalPermitLine = line;
            int comma = line.IndexOf(',');
            Text = comma < 0 ? line : line.Substring(0, comma);
        }

        public string OriginalPermitLine { get; private set; }

        /// <summary>
        /// The fixed-width part before the first comma.
        /// </summary>
        public string Text { get; private set; }

        public string CellName
        {
            get { return Text.Substring(0, 8); }
        }

        public DateTime ExpiryDate
        {
            get { return DateTime.ParseExact(Text.Substring(8, 8), "yyyyMMdd", CultureInfo.InvariantCulture); }
        }

        public string EncryptedCellKey1
        {
            get { return Text.Substring(16, 16); }
        }

        public string EncryptedCellKey2
        {
            get { return Text.Substring(32, 16); }
        }

        public string Crc
        {
            get { return Text.Substring(48, 16); }
        }
    }
}
