namespace Routing
{
    // Placeholder: the real values are hidden in the shipped program and are not restored here.
    // A number is its own id; an array to fill is left as it is.
    internal static partial class Constants
    {
        public static int GetInt(int id) => id;

        public static double GetDouble(int id) => id;

        public static float GetFloat(int id) => id;

        public static void LoadArray<T>(T[] array, int id)
        {
        }
    }
}
