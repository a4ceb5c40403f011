namespace Routing.Properties
{
    /// <summary>
    /// Messages of the token fetch.
    /// </summary>
    internal static class Resources
    {
        internal static string TokenServerNotReachable
        {
            get { return "The token server could not be reached."; }
        }
    }
}
