namespace Routing
{
    using System.IO;

    /// <summary>
    /// Stream helpers for reading a package again from its start.
    /// </summary>
    internal static class StreamExtensions
    {
        /// <summary>
        /// Moves a seekable stream back to its start when asked and returns it, so the call can be
        /// used inline.
        /// </summary>
        public static Stream Rewind(this Stream stream, bool toStart)
        {
            if (toStart && stream.CanSeek)
            {
                stream.Position = 0;
            }
            return stream;
        }
    }
}
