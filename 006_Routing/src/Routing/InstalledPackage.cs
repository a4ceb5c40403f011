using JetBrains.Annotations;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Routing
{
    /// <summary>
    /// InstalledPackage consists path to extraxted version package files and typed parsed version to simplify consumption of parsed version
    /// by install agents as well as reporting agents
    /// </summary>
    internal class InstalledPackage : IDisposable
    {
        #region Ctors

        public InstalledPackage(IRateRecord obbebex, [NotNull] string rootPath) : this()
        {
            Version = obbebex;
            RootPath = rootPath;
            DisposeAfterInstallation = true;
        }

        private InstalledPackage()
        {
            // Reading is deferred until Reader is first used, and a failure is cached by Lazy and
            // rethrown on every later access.
            reader = new Lazy<CellInfo>(() => { return CellInfo.LoadFromSource(this); });
        }

        #endregion

        #region Properties

        public IRateRecord Version { get; private set; }
        public string RootPath { get; private set; }
        public bool DisposeAfterInstallation { get; set; }

        private Lazy<CellInfo> reader;

        public CellInfo Reader { get { return reader.Value; } }

        #endregion

        #region Methods

        /// Intentionally avoid using finalizer - in flop cases as it is not deterministic since latency of 
        /// GC could be quite large

        public void DeleteFiles()
        {
            // Recursive delete; a missing folder is ignored, so repeated Dispose calls do nothing
            // more.
            if (Directory.Exists(RootPath))
                Directory.Delete(RootPath, true);
        }

        /// <summary>
        /// Calls DeleteFiles
        /// </summary>
        public void Dispose()
        {
            DeleteFiles();
        }

        #endregion
    }
}
