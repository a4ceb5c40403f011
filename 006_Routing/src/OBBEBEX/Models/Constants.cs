namespace OBBEBEX.Models.Constants
{
    /// <summary>
    /// Names of the install tabs.
    /// </summary>
    internal static class Constants
    {
        internal const string CloudTitle = "Cloud";
        internal const string MDSTitle = "MDS";
    }
}
