namespace OBBEBEX.Resources.Constants
{
    /// <summary>
    /// Headlines of the licence import results shown in the licence status.
    /// </summary>
    internal static class MessageSource
    {
        internal const string InvalidLicenseError = "Licence not installed";
        internal const string SucessfulEnumerationError = "Licence installed";
    }
}
