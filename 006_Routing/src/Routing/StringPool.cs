namespace Routing
{
    // Placeholder: the real values are hidden in the shipped program and are not restored here.
    // A string is "s" followed by its id.
    internal static class StringPool
    {
        public static string ReadInternedString(int id) => "s" + id;
    }
}
