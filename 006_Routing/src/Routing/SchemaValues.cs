namespace Routing
{
    /// <summary>
    /// Element and attribute names of the small XML files the stores write.
    /// </summary>
    internal static class SchemaValues
    {
        public const string KsfDateModified = "KsfDateModified";

        public const string DateModifiedValue = "value";

        public const string TokensElement = "Tokens";

        public const string TokenElement = "Token";

        public const string TokenKeyElement = "Key";

        public const string TokenValueElement = "Value";
    }
}
