namespace Routing
{
    /// <summary>
    /// Names of the files and folders the stores keep under their root folders.
    /// </summary>
    internal static class FileNames
    {
        public const string TEMP_KSF_FILE_FOLDER = "ksf";

        public const string RAW_KSF_DAY_JSON = "ksf_day.json";

        public const string RAW_KSF_MOD_XML = "ksf_modified.xml";

        public const string FLEET_TRACK_TOKENS_FILENAME = "FleetTrackTokens.xml";
    }
}
