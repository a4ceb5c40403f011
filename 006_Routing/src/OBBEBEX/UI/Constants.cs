namespace OBBEBEX.UI
{
    /// <summary>
    /// Texts shown in the panes.
    /// </summary>
    internal static class Constants
    {
        internal static class SuccessLicense
        {
            internal const string KnowledgeInstalled = "The licence has been installed.";
        }
    }
}
