namespace Routing
{
    /// <summary>
    /// Names of the files the stores keep under their root folders.
    /// </summary>
    internal static class FileNames
    {
        internal const string FLEET_TRACK_TOKENS_FILENAME = "FleetTrackTokens.xml";
        internal const string TEMP_KSF_FILE_FOLDER = "Ksf";
        internal const string RAW_KSF_DAY_JSON = "KsfDay.json";
        internal const string RAW_KSF_MOD_XML = "KsfModified.xml";
    }
}
