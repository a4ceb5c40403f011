/*
 * Offers installation of packages from a path, from dropped files or by an online re-sync, all
 * through one license manager view model. Each route first checks the view model's
 * FeatureAvailable flag. The two file routes then build an InstallationChecker over the input and
 * the view model's Folders, and call InstallAsync only when the checker says CanInstall. The view
 * model holds all the state, including the busy flag and the error text.
 */
using System;
using System.Threading.Tasks;

namespace Routing
{
    internal class InstallCommand : IAsyncItem
    {
        /// <summary>
        /// The only state this command holds; availability, folders, the busy flag, the install
        /// itself and error display all go through this view model.
        /// </summary>
        private readonly LicenseManagerViewModel associatedVM;

        public InstallCommand(LicenseManagerViewModel viewModel)
        {
            associatedVM = viewModel;
        }

        private LicenseManagerViewModel AssociatedVM
        {
            get
            {
                return associatedVM;
            }
        }

        public string Name
        {
            get
            {
                return ResourceStrings.GetString(6851);
            }
        }

        public string ErrorDisplayTarget
        {
            get
            {
                return ErrorReport.InstallErrorTarget;
            }
        }

        public bool Busy
        {
            get
            {
                // Not tracked here: this mirrors the view model, so it reports work started by any
                // caller sharing that view model.
                return AssociatedVM.Busy;
            }
        }

        /// <summary>
        /// Installs from the given path, a package file or a folder. Nothing is installed when the
        /// checker rejects it.
        /// </summary>
        public async Task CheckFolderAsync(string path)
        {
            if (!AssociatedVM.FeatureAvailable)
            {
                return;
            }
            // A single path is checked here; HandleDroppedFiles does the same check with an array
            // of paths.
            InstallationChecker checker = new InstallationChecker(path, AssociatedVM.Folders);
            if (!checker.CanInstall)
            {
                return;
            }
            // Exceptions from the install are not caught here and reach whoever awaits this task,
            // unlike the dropped-files route.
            await AssociatedVM.InstallAsync(checker);
        }

        public async Task CheckOnlineAsync()
        {
            if (!AssociatedVM.FeatureAvailable)
            {
                return;
            }
            // The online check re-syncs the held publications.
            await AssociatedVM.SyncAenpHoldingsAsync();
        }

        /// <summary>
        /// Declared async void, so no caller can observe a failure; the catch below is the only
        /// place an error from this route is reported.
        /// </summary>
        public async void HandleDroppedFiles(string[] files)
        {
            try
            {
                if (AssociatedVM.FeatureAvailable)
                {
                    InstallationChecker checker = new InstallationChecker(files, AssociatedVM.Folders);
                    if (checker.CanInstall)
                    {
                        await AssociatedVM.InstallAsync(checker);
                    }
                }
            }
            catch (Exception ex)
            {
                // The user sees a resource prefix plus the exception message, while the crash log
                // gets the full report built from the exception.
                AssociatedVM.Error = ResourceStrings.GetString(459007) + ex.Message;
                CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(459046), ex));
            }
        }
    }
}
