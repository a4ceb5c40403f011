namespace OBBEBEX.Exceptions
{
    /// <summary>
    /// Messages for a licence file whose service reply does not authorise it.
    /// </summary>
    internal static class MemorizedUserAccountSecurityCredentialsResource
    {
        internal const string AVCSDate = "The licence file is no longer valid.";
        internal const string AVCSNotActivated = "The licence file is not activated.";
    }
}
