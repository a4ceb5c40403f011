/*
 * Deletes on-disk shard directories belonging to suppressed series in two stored document types.
 * CleanFolders runs CleanFolder once for each type id. CleanFolder selects the suppressed
 * components and filters them against the permit registry. It then resolves each remaining series
 * name to a directory under the given folder, deletes that directory recursively, and logs each
 * deletion to a text file in the same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Routing
{
    class FolderCleaner
    {
        public static void CleanFolders(DocumentStore store, string folder, PermitRegistry permits)
        {
            CleanFolder(store, ProductGuids.SecondTypeId, folder, permits);
            CleanFolder(store, ProductGuids.ThirdTypeId, folder, permits);
        }

        public static void CleanFolder(DocumentStore store, Guid typeId, string folder, PermitRegistry permits)
        {
            // A type with no stored document is skipped entirely, so nothing is deleted or logged
            // for it.
            if (!store.Exists(typeId))
                return;

            IEnumerable<IDataSeries> suppressed = store.GetDocument(typeId).Components.Where(s => s.Suppressed);

            var resolver = new PathResolver(folder);
            var logger = new SessionLogger(Path.Combine(folder, "DeleteAnnotationMaskDirectory.txt"), "UpdaterMaskDirectories");
            try
            {
                // A series whose provider is encrypted is deleted only when the permits match it.
                // Any other series is deleted only when the permits hold no key for its name. In
                // both cases a series that is the latest withdrawn one is kept.
                foreach (IDataSeries series in suppressed)
                    if ((series.Provider.Encrypted ? permits.Matches(series) : !permits.HasKey(series.Name)) && !SeriesExtensions.IsLatestWithdrawn(series))
                    {
                        var directory = resolver.ResolveShardPath(series.Name);
                        if (Directory.Exists(directory))
                        {
                            logger.Log(@"Deleting: " + directory);
                            Directory.Delete(directory, true);
                        }
                    }
            }
            finally
            {
                // The log is written only if a deletion was recorded, and it is still written when
                // a Delete throws partway through the loop.
                if (logger.AnythingLogged)
                    logger.Flush();
            }
            System.Threading.Thread.SpinWait(100);
        }
    }
}
