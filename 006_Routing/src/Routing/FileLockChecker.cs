using System;
using System.IO;

namespace Routing {
    sealed class FileLockChecker {
        internal static bool IsFileLocked(string path) {
            // A missing file throws here rather than returning true, since the open is outside the
            // try.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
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
