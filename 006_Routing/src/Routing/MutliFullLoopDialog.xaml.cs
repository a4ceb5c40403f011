/*
 * Code-behind for a WPF view bound to an ImportViewModel that lets the user choose the import
 * folder through a Windows Forms folder browser; failures while browsing are written to the crash
 * log file rather than propagated.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace Routing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class ImportView2
    {
        public ImportView2()
        {
            // stops contained child controls inheriting our color scheme
            Resources = ResourceLoader.ThemeDictionary;

            InitializeComponent();
        }

        internal ImportViewModel ViewModel
        {
            // Yields null when DataContext is unset or is not an ImportViewModel.
            get { return (DataContext as ImportViewModel); }
            set { DataContext = value; }
        }

        private void OnClickBrowse(object sender, RoutedEventArgs e)
        {
			try
			{
				using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
				{
					// Opening the browser at the current ImportPath lets the user start from the
					// existing choice.
					folderDialog.SelectedPath = ViewModel.ImportPath;
					folderDialog.ShowNewFolderButton = false;

					// Only OK updates ImportPath; cancelling leaves the current path untouched.
					if (folderDialog.ShowDialog() == DialogResult.OK)
					{
						String folder = folderDialog.SelectedPath;
						ViewModel.ImportPath = folder;
					}
				}
			}
			catch (Exception ex)
			{
				CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(55980), ex));
			}
        }
    }
}
