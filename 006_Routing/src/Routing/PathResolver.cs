namespace Routing
{
    using System;
    using System.IO;

    /// <summary>
    /// Builds every chart data folder path by combining the root given at construction with fixed
    /// resource segments. Nothing is created on disk here.
    /// </summary>
    internal class PathResolver
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PathResolver"/> class.
        /// </summary>
        /// <param name="root">The root.</param>
        public PathResolver(string root)
        {
            // The root is never checked here. A null root makes every property below throw when
            // Path.Combine runs.
            this.Root = root;
        }

        #region Properties

        /// <summary>
        /// Gets the root.
        /// </summary>
        /// <value>The root.</value>
        public string Root { get; private set; }

        /// <summary>
        /// Gets the enc folder.
        /// </summary>
        /// <value>The enc folder.</value>
        public string ENCFolder
        {
            get
            {
                // ENCCurrentFolder, ENCBaseFolder and TempDownloadFolder all sit under this same
                // first segment, so changing this segment moves all of them.
                return Path.Combine(this.Root, ResourceStrings.GetString(39087));
            }
        }

        public string ENCCurrentFolder
        {
            get
            {
                return Path.Combine(this.Root, ResourceStrings.GetString(39087), ResourceStrings.GetString(373198));
            }
        }

        /// <summary>
        /// Gets the enc base folder.
        /// </summary>
        /// <value>The enc base folder.</value>
        public string ENCBaseFolder
        {
            get
            {
                return Path.Combine(this.Root, ResourceStrings.GetString(39087), ResourceStrings.GetString(373225));
            }
        }

        /// <summary>
        /// Gets the enc base base folder.
        /// </summary>
        /// <value>The enc base base folder.</value>
        public string ENCBaseBaseFolder
        {
            get
            {
                // This path starts from a different first segment than ENCBaseFolder, so the two
                // folders do not share a parent.
                return Path.Combine(this.Root, ResourceStrings.GetString(373286), ResourceStrings.GetString(373301));
            }
        }

        /// <summary>
        /// Gets the temp download folder.
        /// </summary>
        /// <value>The temp download folder.</value>
        public string TempDownloadFolder
        {
            get
            {
                return Path.Combine(this.Root, ResourceStrings.GetString(39087), ResourceStrings.GetString(67085));
            }
        }

        /// <summary>
        /// Gets the eTrackDirectory folder.
        /// </summary>
        /// <value>The eTrackDirectory folder.</value>
        public string eTrackDirectory
        {
            get
            {
                return Path.Combine(this.Root, ResourceStrings.GetString(373316));
            }
        }

        /// <summary>
        /// Gets the ShapeSDirectory folder.
        /// </summary>
        /// <value>The ShapeSDirectory folder.</value>
        public string ShapeSDirectory
        {
            get
            {
                // ShapeSDirectory and permissiedECSDirectory share their first segment and differ
                // only in the last one.
                return Path.Combine(this.Root, ResourceStrings.GetString(373343), ResourceStrings.GetString(373362));
            }
        }

        /// <summary>
        /// Gets the permissiedECSDirectory folder.
        /// </summary>
        /// <value>The permissiedECSDirectory folder.</value>
        public string permissiedECSDirectory
        {
            get
            {
                return Path.Combine(this.Root, ResourceStrings.GetString(373343), ResourceStrings.GetString(373399));
            }
        }

        /// <summary>
        /// Gets the viewModelsDirectory folder.
        /// </summary>
        /// <value>The viewModelsDirectory folder.</value>
        public string viewModelsDirectory
        {
            get
            {
                return Path.Combine(this.Root, ResourceStrings.GetString(373444));
            }
        }

        /// <summary>
        /// Session and import logs.
        /// </summary>
        public string LogFolder
        {
            get { return Path.Combine(this.Root, "Logs"); }
        }

        /// <summary>
        /// Downloaded cells that could not be installed are moved here.
        /// </summary>
        public string FailedFolder
        {
            get { return Path.Combine(this.TempDownloadFolder, "Failed"); }
        }

        /// <summary>
        /// Held while charts are installed or imported, so two runs do not write at once.
        /// </summary>
        public string LockFilePath
        {
            get { return Path.Combine(this.Root, "install.lock"); }
        }

        /// <summary>
        /// Time-stamped holdings backups, written when a support archive includes data.
        /// </summary>
        public string BackupDirectory
        {
            get { return Path.Combine(this.Root, "Backup"); }
        }

        /// <summary>
        /// The cell directory the chart system keeps for the installed charts; the holdings
        /// list is read only when it exists.
        /// </summary>
        public string MscdPath
        {
            get { return Path.Combine(this.ENCFolder, "MSCD.xml"); }
        }

        /// <summary>
        /// The installed-chart list the chart system writes when it refreshes the cell directory.
        /// </summary>
        public string HoldingsPath
        {
            get { return Path.Combine(this.Root, "Holdings.xml"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the cache path.
        /// </summary>
        /// <param name="chartName">Name of the chart.</param>
        /// <returns>System.String.</returns>
        public string ResolveShardPath(string chartName)
        {
            // The prefix test picks which of two sibling folders holds the chart. Everything else
            // about the resulting path is the same in both branches.
            if (chartName.StartsWith(ResourceStrings.GetString(18806)))
            {
                // The third character of the name picks the subfolder, so the name must be at
                // least 3 characters long or Substring throws. For example, "AB1CDEF" resolves to
                // <root>/…/…/1/AB1CDEF.
                return Path.Combine(this.Root, ResourceStrings.GetString(372916), ResourceStrings.GetString(372934), chartName.Substring(2, 1), chartName);
            }

            return Path.Combine(this.Root, ResourceStrings.GetString(372916), ResourceStrings.GetString(372927), chartName.Substring(2, 1), chartName);
        }
        #endregion
    }
}
