namespace OBBEBEX.Exceptions
{
    /// <summary>
    /// Messages for a licence file whose key cannot be used.
    /// </summary>
    internal static class MemorizedMemberResource
    {
        internal const string AVCSAKYIsInvalid = "The licence key in the file is not valid.";
        internal const string AVCSAccessLicenseExpired = "The licence in the file has expired.";
    }
}
