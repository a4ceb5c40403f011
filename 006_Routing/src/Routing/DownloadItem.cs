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
        /// Saving this item only refreshes predictions, and it passes no cancellation token, so the
        /// refresh cannot be cancelled from here.
        /// </summary>
        public async Task SaveAsync()
        {
            await AssociatedVM.RefreshPredictionsAsync(CancellationToken.None);
        }

        /// <summary>
        /// Renaming and attaching have no effect for this item.
        /// </summary>
        public async Task RenameAsync(string reason)
        {
        }

        public void Attach(string[] variables)
        {
        }
    }
}
