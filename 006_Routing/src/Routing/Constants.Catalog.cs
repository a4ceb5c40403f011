namespace Routing
{
    // Named values of the exchange-set import (plain names, not hidden ids).
    internal static partial class Constants
    {
        internal const string CATALOG_FILE_NAME = "CATALOG.031";
        internal const string INFO_CATALOG_FILE_NAME = "CATALOG.XML";
        internal const string ADMNI_FILE_UPDN = "UPDN";
        internal const string ADMNI_FILE_UADT = "UADT";
        internal const string ADMNI_FILE_ISDT = "ISDT";
        /// <summary>
        /// Eight digits with no separators: a four-digit year, then a two-digit month, then a
        /// two-digit day.
        /// </summary>
        internal const string ADMNI_DATE_FORMAT = "yyyyMMdd";
        internal const string OBBEBEX_IMPORT_EDTN_MISMATCH = "The edition in the catalogue does not match the edition of the cell file.";
    }
}
