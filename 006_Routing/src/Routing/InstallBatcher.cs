/*
 * Groups installed packages by the cell of their version and hands each cell to a callback once
 * every expected package for it has arrived. The constructor counts expected packages per cell
 * from the package list. Process can run on several threads: under a lock it appends each package
 * to its cell's list and fires the callback with the group sorted by version number.
 * ActionInstallHandler simply forwards each package to its callback.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal class InstallBatcher : IEntryProcessor
    {
        private Action<IDataSeries, IEnumerable<InstalledPackage>> installCallback;
        /// <summary>
        /// Expected package count per cell, built once in the constructor; Process indexes this
        /// directly, so a package whose cell was not in the constructor list throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<IDataSeries, int> versionCounts;
        private Dictionary<IDataSeries, List<InstalledPackage>> versions = new Dictionary<IDataSeries, List<InstalledPackage>>();
        private object locker = new object();

        public InstallBatcher([NotNull]IEnumerable<PackageItem> comms, Action<IDataSeries, IEnumerable<InstalledPackage>> cb)
        {
            installCallback = cb;

            versionCounts = comms.Select(c => c.Version).GroupBy(g => g.Cell).
                ToDictionary(g => g.Key, g => g.Count());
        }

        public void Process(InstalledPackage ic)
        {
            IDataSeries k = ic.Version.Cell;

            lock(locker)
            {
                ic.DisposeAfterInstallation = false;

                List<InstalledPackage> versionGroup = null;

                if (!versions.TryGetValue(k, out versionGroup))
                {
                    versionGroup = new List<InstalledPackage>();

                    versions.Add(k, versionGroup);
                }

                versionGroup.Add(ic);

                // Fires only on exact equality: with 3 expected for a cell, the third arrival
                // triggers the callback; the list is not cleared afterwards.
                if (versionGroup.Count == versionCounts[k])
                {
                    // All packages of the cell are present. Start full install:
                    installCallback(k, versionGroup.OrderBy(v => v.Version.VersionNumber));
                }
            }
        }
    }

    internal class ActionInstallHandler : IEntryProcessor
    {
        private Action<InstalledPackage> installCallback;

        public ActionInstallHandler(Action<InstalledPackage> callback)
        {
            installCallback = callback;
        }

        public void Process(InstalledPackage package)
        {
            installCallback(package);
        }
    }
}
