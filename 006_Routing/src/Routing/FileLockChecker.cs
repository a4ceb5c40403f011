using System;
using System.IO;

namespace Routing {
    sealed class FileLockChecker {
        internal static bool IsFileLocked(string path) {
            // A missing file throws here rather than returning true; only other I/O failures on the
            // open count as locked.
            FileStream stream;
            try {
                stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            }
            catch (FileNotFoundException) {
                throw;
            }
            catch (DirectoryNotFoundException) {
                throw;
            }
            catch (IOException) {
                return true;
            }
            using (stream) {
                try {
                    // Any failure while constructing the reader counts as locked.
                    new RecordReader(stream);
                }
                catch (Exception) {
                    return true;
                }
            }

            return false;
        }
    }
}
