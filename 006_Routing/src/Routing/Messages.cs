namespace Routing
{
    // Placeholder: the real values are hidden in the shipped program and are not restored here.
    // A string is "s" followed by its id.
    internal static class Messages
    {
        public static string GetString(int id) => "s" + id;

        public static string Get(int id) => "s" + id;

        public static string cb22ceac5c821bd250bc58bcab3f10140(int id) => "s" + id;
    }
}
