namespace Routing
{
    /// <summary>
    /// The web-service settings ClientIdentity reads: the id this computer sends ahead of its
    /// machine name in a licence key. Kept in the user settings; empty until one is set.
    /// </summary>
    internal static class GaldaNiaSettings
    {
        internal static string SendingComputerId => AppConfiguration.GetValue(AppConfiguration.UserKey, "SendingComputerId", string.Empty);
    }
}
