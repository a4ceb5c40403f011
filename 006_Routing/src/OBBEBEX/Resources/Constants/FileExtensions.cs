namespace OBBEBEX.Resources.Constants
{
    /// <summary>
    /// Extensions of the licence key files that are dropped or put in the updates folder.
    /// </summary>
    internal static class FileExtensions
    {
        internal const string KeyFile = ".aky";
        internal const string KeyFileSearchPattern = "*" + KeyFile;
        // A key file is renamed to this once imported, so the updates folder does not import it again.
        internal const string ImportedKeyFile = ".imported";
    }
}
