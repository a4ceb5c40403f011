/*
 * Wraps an ImportViewModel so it can act as the cloud item of an IAsyncItem list, taking its name
 * and error target from constants and its busy state from the view model. A folder is scanned as a
 * SubmissionPackage and the bundle is awaited. Dropped files switch to the install-from-disk tab
 * and start a path import in the background.
 */
using System;
using System.Threading.Tasks;

namespace Routing
{
    class InstallTabViewModel : IAsyncItem
    {
        #region Data
        private readonly Action _showInstallFromDiskTab;
        private readonly ImportViewModel _associatedVM;
        #endregion

        public InstallTabViewModel(Action showInstallFromDiskTab, ImportViewModel vm)
        {
            _showInstallFromDiskTab = showInstallFromDiskTab;
            _associatedVM = vm;
        }

        #region Properties

        public string Name { get { return OBBEBEX.Models.Constants.Constants.CloudTitle; } }

        public string ErrorDisplayTarget { get { return ErrorReport.CloudErrors; } }

        public bool Busy { get { return AssociatedVM.Busy; } }

        public Action ShowInstallFromDiskTab { get { return _showInstallFromDiskTab; } }

        private ImportViewModel AssociatedVM { get { return _associatedVM; } }

        #endregion

        public async Task CheckOnlineAsync()
        {
        }

        /// <summary>
        /// The package is scanned first, and a bundle starts only when the scan returns true. The
        /// package is disposed after StartBundleAsync completes, because the call is awaited inside
        /// the using block.
        /// </summary>
        public async Task CheckFolderAsync(string path)
        {
            using (var package = new SubmissionPackage(path))
            {
                if (await package.ScanAsync())
                {
                    await AssociatedVM.StartBundleAsync(package);
                }
            }
        }

        /// <summary>
        /// The package is used only to test for supported content, and the import receives the raw
        /// file paths. Task.Run is not awaited, so this method returns while ImportPathsAsync may
        /// still be running, and its outcome is not observed here.
        /// </summary>
        public void HandleDroppedFiles(string[] files)
        {
            using (var package = new SubmissionPackage(files))
            {
                if (package.HasSupportedContent)
                {
                    ShowInstallFromDiskTab();
                    var t = Task.Run(() => AssociatedVM.ImportPathsAsync(files));
                }
            }
        }
    }
}
