namespace Routing
{
    // Placeholder: the real values are hidden in the shipped program and are not restored here.
    // A number is its own id; an array to fill is left as it is.
    internal static class EmbeddedData2
    {
        public static int ReadInt32(int id) => id;

        public static double ReadDouble(int id) => id;

        public static void ReadBytesInto(byte[] buffer, int id)
        {
        }
    }
}
