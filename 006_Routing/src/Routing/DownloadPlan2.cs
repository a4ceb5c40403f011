/*
 * Compares two file snapshots. Each entry of the new snapshot that is not in the old one is queued
 * in Downloads. CopyUpdates records whether the old snapshot is a subset of the new one.
 */
using PRIRORIO.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    class DownloadPlan2
    {
        bool _copyUpdates = false;
        List<PackageRecord> _downloads = new List<PackageRecord>();

        public DownloadPlan2(FileSnapshot oldList, FileSnapshot newList)
        {
            foreach (var pubEntry in newList.Entries)
            {
                // The test uses whatever equality the Entries collection applies, so a changed
                // entry that compares unequal to its old form is queued.
                if (!oldList.Entries.Contains(pubEntry))
                {
                    Downloads.Add(pubEntry);
                }
            }

            CopyUpdates = oldList.IsSubsetOf(newList);
        }

        public List<PackageRecord> Downloads
        {
            get { return _downloads; }
            private set { _downloads = value; }
        }

        public bool CopyUpdates
        {
            get { return _copyUpdates; }
            private set { _copyUpdates = value; }
        }
    }
}
