namespace Routing
{
    /// <summary>
    /// Names of the messages the panes send the host about fleet tracking.
    /// </summary>
    internal static class API_Example
    {
        /// <summary>
        /// The message telling the host that the licence does not include fleet tracking, so
        /// vessels are not shown.
        /// </summary>
        public static string DEMO_ComposeWarningNotVisibleInGaldaNia()
        {
            return "WarningNotVisibleInGaldaNia";
        }
    }
}
