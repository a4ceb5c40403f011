/*
 * Extension methods that move one object of type T between a stream and indented Json.NET text.
 */
using Newtonsoft.Json;

namespace Routing
{
    static class JsonStreamExtensions
    {
        public static T ReadJson<T>(this System.IO.Stream stream)
        {
            // With NullValueHandling.Ignore, a JSON null leaves the target property at its
            // initialized value, so "Fixes": null keeps the empty list.
            var serializer = new JsonSerializer()
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore
            };
            using (var sr = new System.IO.StreamReader(stream))
            using (var reader = new JsonTextReader(sr))
            {
                return (T)serializer.Deserialize(reader, typeof(T));
            }
        }

        public static void WriteJson<T>(this T item, System.IO.Stream stream)
        {
            var serializer = new JsonSerializer()
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore
            };
            // Disposing the writer flushes the text and by default also disposes the caller's
            // stream; the reader in ReadJson does the same on load.
            using (var sw = new System.IO.StreamWriter(stream))
            using (var writer = new JsonTextWriter(sw))
            {
                serializer.Serialize(writer, item);
            }
        }
    }
}
