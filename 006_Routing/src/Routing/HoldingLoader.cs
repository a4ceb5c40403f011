namespace Routing
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Reads the installed cells of a SENC folder from their metadata files (one per cell
    /// version, as CellInfo writes them).
    /// </summary>
    internal class HoldingLoader
    {
        private readonly string sencPath;

        public HoldingLoader(string sencPath)
        {
            this.sencPath = sencPath;
        }

        /// <summary>
        /// A missing folder gives an empty list.
        /// </summary>
        public static List<string> ListHoldingFiles(string sencPath)
        {
            if (!Directory.Exists(sencPath))
            {
                return new List<string>();
            }
            return Directory.EnumerateFiles(sencPath, ResourceStrings.GetString(372960), SearchOption.AllDirectories).ToList();
        }

        /// <summary>
        /// Read afresh on each call; update number 0 is a base edition.
        /// </summary>
        public IPackageSource Holding
        {
            get
            {
                var index = new CellVersionIndex();
                foreach (string file in ListHoldingFiles(sencPath))
                {
                    CellInfo cell = CellInfo.LoadCell(file);
                    index.AddVersion(cell.CellName, cell.Version, cell.UpdateNumber == 0);
                }
                return index;
            }
        }
    }
}
