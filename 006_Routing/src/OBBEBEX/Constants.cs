namespace OBBEBEX
{
    /// <summary>
    /// Names shared with the host.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The message type that tells the host the licence changed, so it refreshes its
        /// integration tab.
        /// </summary>
        internal const string IntegrationTabName = "IntegrationTab";
    }
}
