/*
 * Collects the versions of one named cell and works out which of them still matter after the
 * latest base version. TryAddCell accepts matching entries and moves the latest-base marker
 * forward when a base arrives. Versions filters the stored list against that marker each time it
 * is read. IsDiscoverable is recomputed from Versions on every access, so its answer depends on
 * everything added so far.
 */
namespace Routing
{
    using System.Collections.Generic;
    using System.Linq;

    internal class CellUpdateTracker
    {
        private string cellName;
        private IDataSeries catCell;
        private MajorMinorVersion versionOfLatestBase;
        /// <summary>
        /// Holds every accepted entry in arrival order, including ones that later fall before a
        /// newer base; filtering against the latest base happens only when Versions is read.
        /// </summary>
        private readonly List<CellInfo> versions = new List<CellInfo>();

        /// <summary>
        /// Initializes a new instance of the celement class.
        /// </summary>
        /// <param name="cellName">The value for the name.</param>
        /// <param name="catalog">The catalog to look the cell up in.</param>
        public CellUpdateTracker(string cellName, Catalog catalog)
        {
            this.CellName = cellName;
            // The catalog lookup happens once, here; later changes to CellName do not refresh
            // CatCell.
            this.CatCell = catalog.FindPage(this.CellName);
        }

        #region Public properties
        public string CellName
        {
            get { return this.cellName; }
            set { this.cellName = value; }
        }

        public IDataSeries CatCell
        {
            get { return this.catCell; }
            set { this.catCell = value; }
        }

        /// <summary>
        /// Sorts by version, drops leading entries older than the latest base, and then removes
        /// non-base entries that share the base's version. Skipping stops at the first entry that
        /// is not older or is a withdrawal. For example, with base 3.0 and entries 2.1, 3.0 (base),
        /// 3.0 (update) and 3.1, the result is 3.0 (base), 3.1.
        /// </summary>
        public IEnumerable<CellInfo> Versions => this.versions.OrderBy(a => a.Version)
                                                                                .SkipWhile(a => IsBeforeLatestBase(a))
                                                                                .Where(a => IsNotSameVersionUpdate(a));

        /// <summary>
        /// Returns true only for a non-base entry whose version equals the given one; a base with
        /// that version returns false.
        /// </summary>
        internal static bool IsSameVersionUpdate(CellInfo cell, MajorMinorVersion version)
        {
            var sameVersion = cell.Version == version;
            return !cell.IsBase && sameVersion;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Check if the celement is discoverable.
        /// </summary>
        /// <returns>Flag if the celement is discoverable.</returns>
        public bool IsDiscoverable { get { return ComputeIsDiscoverable(); } }

        /// <summary>
        /// Adds a version to the celement.
        /// </summary>
        /// <param name="version">The version to add.</param>
        public bool TryAddCell(CellInfo version)
        {
            // Accepts an entry only if its name matches and it is not older than the latest base;
            // an entry with EditionNumber 0 passes the version check at any age.
            if (version.CellName == this.CellName
                && (version.Version >= this.VersionOfLatestBase || version.EditionNumber == 0))
            {
                // Any accepted base becomes the latest base, even one accepted through the
                // EditionNumber 0 path with a lower version.
                if (version.IsBase)
                    this.VersionOfLatestBase = version.Version;

                this.versions.Add(version);
                return true;
            }
            return false;
        }

        private MajorMinorVersion VersionOfLatestBase { get { return this.versionOfLatestBase; } set { this.versionOfLatestBase = value; } }

        private bool ComputeIsDiscoverable()
        {
            var versionList = Versions.Select(c => c.Version).ToList();
            // The predicate holds when the next minor number is exactly one above the previous, so
            // a gap such as 3.1 to 3.3 breaks the run.
            var chunks = GeneralExtensions2.ChunkWhile(versionList, (f,g) => g.Minor == f.Minor+1);
            // First throws if Versions yields nothing.
            var first =versionList.First();
            // Discoverable only when the filtered list starts at the latest base and ChunkWhile
            // returns one single chunk.
            return (first.Equals(this.VersionOfLatestBase) && chunks.Count()==1);
        }

       
        private bool IsBeforeLatestBase(CellInfo cell) => cell.Version < this.VersionOfLatestBase && !(cell.IsWithdrawal ?? false);
        private bool IsNotSameVersionUpdate(CellInfo cell) => !CellUpdateTracker.IsSameVersionUpdate(cell, this.VersionOfLatestBase);

        #endregion
    }
}
