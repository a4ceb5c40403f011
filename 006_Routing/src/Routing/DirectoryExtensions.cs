/*
 * Deletion extensions: a directory goes through FileSystemHelper's recursive delete, and any other
 * file-system entry is deleted in a loop that retries on IOException and then waits until the
 * entry is gone.
 */
using System.IO;
using System.Threading;

namespace Routing
{
    internal static class DirectoryExtensions
    {
        public static void Delete(this DirectoryInfo info, int retryCount=0)
        {
            Delete(info, CancellationToken.None, retryCount);
        }

        public static void Delete(this DirectoryInfo info, CancellationToken cancellation, int retryCount=0)
        {
            FileSystemHelper.DeleteDirectory(info.FullName, cancellation, true, retryCount);
        }

        public static void Delete(this FileSystemInfo file, int retryCount = int.MaxValue)
        {
            // Makes retryCount + 1 attempts, and an IOException on the last one is no longer
            // caught and propagates.
            for (int i = 0; i <= retryCount; i++)
            {
                try
                {
                    file.Delete();

                    while (file.Exists)
                    {
                        Thread.SpinWait(100);
                        // Refresh is needed because Exists reports cached state.
                        file.Refresh();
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
    }
}
