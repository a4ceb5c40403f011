namespace Routing
{
    using System;
    using System.IO;

    /// <summary>
    /// Holds a lock file open while charts are installed, so a second run cannot take it. A run
    /// that finishes calls Invalidate and the file is removed on Dispose; a run that stops early
    /// leaves the file behind as a sign that the holding may be incomplete.
    /// </summary>
    internal sealed class FileLock : IDisposable
    {
        private readonly string path;
        private FileStream stream;
        private bool invalidated;

        /// <summary>
        /// Throws IOException while another run holds the same file.
        /// </summary>
        public FileLock(string path)
        {
            this.path = path;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }

        /// <summary>
        /// Marks the locked work as finished.
        /// </summary>
        public void Invalidate()
        {
            invalidated = true;
        }

        public void Dispose()
        {
            if (stream == null)
            {
                return;
            }
            stream.Dispose();
            stream = null;
            if (invalidated)
            {
                File.Delete(path);
            }
        }
    }
}
