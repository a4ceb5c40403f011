/*
 * Code-behind for a WPF view bound to a ChartUpdateViewModel: the cancel button cancels the
 * update, and the start-again button reruns the full update loop, with any exception from that
 * rerun logged instead of escaping the click handler.
 */
using System;
using System.Windows;

namespace Routing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class RetryView
    {
        public RetryView()
        {
            // stops contained child controls inheriting our color scheme
            Resources = ResourceLoader.ThemeDictionary;

            InitializeComponent();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            ViewModel.CancelUpdate();
        }

        internal ChartUpdateViewModel ViewModel
        {
            get { return (DataContext as ChartUpdateViewModel); }
            set { DataContext = value; }
        }

        private void StartAgainClick(object sender, RoutedEventArgs e)
        {
			try
			{
				// Reset before running so the rerun begins with a retry count of zero.
				ViewModel.FullLoopRetryCount = 0;

				ViewModel.RunFullUpdateLoop();
			}
			catch (Exception ex)
			{
				CrashLogger.LogException(ResourceStrings.GetString(55818), ex);
			}
        }
    }
}
