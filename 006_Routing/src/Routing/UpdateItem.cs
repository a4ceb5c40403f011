using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Routing
{
    /// <summary>
    /// Task item that connects the update view model to the IAsyncItem contract.
    /// </summary>
    internal class UpdateItem : IAsyncItem
    {
        private readonly UpdateViewModel associatedViewModel;

        public UpdateItem(UpdateViewModel viewModel)
        {
            this.associatedViewModel = viewModel;
        }

        public string Name
        {
            get
            {
                return ResourceStrings.GetString(45615);            
            }
        }
        
        private UpdateViewModel AssociatedVM
        {
            get
            {
                return this.associatedViewModel;
            }
        }

        public string ErrorDisplayTarget
        {
            get
            {
                return ErrorReport.DisplayTarget;
            }
        }

        public bool Busy
        {
            get
            {
                // Reports the view model's own busy flag without adding anything to it.
                return this.AssociatedVM.Busy;
            }
        }

        public async Task CheckOnlineAsync()
        {
            // When auto updates are on, the online check installs the updates. Otherwise it only checks for
            // new ones.
            if (AssociatedVM.AutoUpdatesOn)
                await AssociatedVM.PerformUpdateAsync();
            else
                await AssociatedVM.CheckForUpdatesAsync();
        }

        /// <summary>
        /// Folder checks and dropped files have no effect for this item.
        /// </summary>
        public async Task CheckFolderAsync(string folder)
        {
        }

        public void HandleDroppedFiles(string[] files)
        {
        }
    }
}
