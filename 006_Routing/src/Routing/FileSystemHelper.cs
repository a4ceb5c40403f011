/*
 * Deletes files and directories with retries: after each IOException the code spins briefly and
 * tries again, up to retryCount + 1 attempts. After a successful call it spins until the path no
 * longer exists. Recursive deletion walks the tree depth-first, removing files, then
 * subdirectories, then the emptied directory, and checks for cancellation before each entry.
 * RecreateDirectory leaves an empty directory at the path.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace Routing
{
    internal static class FileSystemHelper
    {
        public static string SanitizeFileName(string name)
        {
            // The escaped invalid characters form a regex character class, so each invalid
            // character becomes an underscore; on Windows, a:b?.txt becomes a_b_.txt.
            var regexSearch = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            var regex = string.Format(@"[{0}]", regexSearch);
            return Regex.Replace(name, regex, "_");
        }

        public static void DeleteFileWithRetry(string path, int retryCount = int.MaxValue)
        {
            for (int i = 0; i <= retryCount; i++)
            {
                try
                {
                    System.IO.File.Delete(path);

                    // Returns only once the file is no longer reported as existing.
                    while (System.IO.File.Exists(path))
                    {
                        Thread.SpinWait(100);
                    }

                }
                catch (IOException) when (i != retryCount)
                {
                    Thread.SpinWait(50);
                    continue;
                }

                break;
            }
        }

        public static void DeleteDirectory(string path, bool recursive = false, int retryCount = int.MaxValue)
        {
            DeleteDirectory(path, CancellationToken.None, recursive, retryCount);
        }

        public static void DeleteDirectory(string path, CancellationToken cancellation, bool recursive = false, int retryCount = int.MaxValue)
        {
            if (recursive)
            {
                DeleteDirectoryRetryRecursive(path, cancellation, retryCount);
                return;
            }

            for (int i = 0; i <= retryCount; i++)
            {
                try
                {
                    // Without recursion this call throws IOException while the directory still
                    // holds entries, and the loop treats that as retryable.
                    System.IO.Directory.Delete(path);

                    while (System.IO.Directory.Exists(path))
                    {
                        Thread.SpinWait(100);
                    }

                }
                catch (IOException)  when (i != retryCount)
                {
                    Thread.SpinWait(50);
                    continue;
                }

                break;
            }
        }

        static void DeleteDirectoryRetryRecursive(string path, CancellationToken cancellation,  int retryCount)
        {
            // A missing path is treated as already deleted.
            if (!Directory.Exists(path))
                return;

            DirectoryInfo info = new DirectoryInfo(path);

            foreach (var file in info.EnumerateFiles())
            {
                // Cancellation stops the walk between entries and leaves whatever is not yet
                // deleted in place.
                cancellation.ThrowIfCancellationRequested();
                DeleteFileWithRetry(file.FullName, retryCount);
            }

            foreach (var dir in info.EnumerateDirectories())
            {
                cancellation.ThrowIfCancellationRequested();
                DeleteDirectoryRetryRecursive(dir.FullName, cancellation, retryCount);
            }

            // The contents are gone by now, so the non-recursive delete can remove the directory
            // itself.
            DeleteDirectory(path, false, retryCount);
        }

        public static void RecreateDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                // This path makes one attempt with no retry, so an IOException here reaches the
                // caller.
                Directory.Delete(path, true);

                while (Directory.Exists(path))
                {
                    Thread.SpinWait(100);
                }
            }

            Directory.CreateDirectory(path);

            while (!Directory.Exists(path))
            {
                Thread.SpinWait(100);
            }
        }
    }
}
