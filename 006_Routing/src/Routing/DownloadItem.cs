using System;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
    /// <summary>
    /// Task item that exposes the forecast view model's prediction refresh through the IAsyncItem
    /// contract.
    /// </summary>
    internal class DownloadItem : IAsyncItem
    {
        private readonly ForecastViewModel associatedViewModel;

        public DownloadItem(ForecastViewModel viewModel)
        {
            this.associatedViewModel = viewModel;
        }

        public string Name
        {
            get
            {
                return ResourceStrings.GetString(45600);            
            }
        }
        
        private ForecastViewModel AssociatedVM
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
                // Busy while either a check or a download is running on the view model, so the
                // item stays blocked until both have finished.
                return this.AssociatedVM.CheckBusy || this.AssociatedVM.DownloadBusy;
            }
        }

        /// <summary>
        /// Checking this item online only refreshes predictions, and it passes no cancellation token, so the
        /// refresh cannot be cancelled from here.
        /// </summary>
        public async Task CheckOnlineAsync()
        {
            await AssociatedVM.RefreshPredictionsAsync(CancellationToken.None);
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
