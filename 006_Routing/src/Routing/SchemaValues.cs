namespace Routing
{
    /// <summary>
    /// Element and attribute names of the token and KSF store files.
    /// </summary>
    internal static class SchemaValues
    {
        internal const string TokensElement = "Tokens";
        internal const string TokenElement = "Token";
        internal const string TokenKeyElement = "Key";
        internal const string TokenValueElement = "Value";
        internal const string KsfDateModified = "KsfDateModified";
        internal const string DateModifiedValue = "DateModified";
    }
}
