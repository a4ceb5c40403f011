using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Routing
{
    internal class NavigationMenu : INotifier
    {
        private List<ServiceOption> options;

        public NavigationMenu()
        {
            this.options = new List<ServiceOption>()
      {
        new ServiceOption() { ShortCode = ResourceStrings.GetString(17270), Name = ResourceStrings.GetString(17270), OpenByDefault = false, Open = false },
        new ServiceOption() { ShortCode = ResourceStrings.GetString(17277), Name = ResourceStrings.GetString(17277), OpenByDefault = true, Open = false },
        new ServiceOption() { ShortCode = ResourceStrings.GetString(17284), Name = ResourceStrings.GetString(17284), OpenByDefault = true, Open = true },
        new ServiceOption() { ShortCode = ResourceStrings.GetString(17291), Name = ResourceStrings.GetString(17291), OpenByDefault = false, Open = false },
        new ServiceOption() { ShortCode = ResourceStrings.GetString(17298), Name = ResourceStrings.GetString(17298), OpenByDefault = false, Open = true },
        new ServiceOption() { ShortCode = ResourceStrings.GetString(17305), Name = ResourceStrings.GetString(17305), OpenByDefault = true, Open = false }
      };
        }

        public bool IsValid => true;

        public bool IsReady
            => this.options.Any<ServiceOption>();

        public List<ServiceOption> Items
            => this.options;

        public event RouteManager.ChangedHandler Changed;

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void Reset()
        {
        }

        public bool IsEnabled
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
    }

    public class MainView2 : System.Windows.Controls.UserControl,
                                                     System.Windows.Markup.IComponentConnector
    {
        private bool contentLoaded;

        public MainView2()
        {
            this.Resources = ResourceLoader.SharedResources;
            this.InitializeComponent();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
                return;
            this.contentLoaded = true;
            System.Windows.Application.LoadComponent((object)this,
                new System.Uri(
                    ResourceStrings.GetString(17312),
                    System.UriKind.Relative));
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            this.contentLoaded = true;
        }
    }

    public partial class GridPageView : System.Windows.Controls.UserControl,
                                                     System.Windows.Markup.IComponentConnector
    {
        public GridPageView()
        {
            this.Resources = ResourceLoader.SharedResources;
            this.InitializeComponent();
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class ImportView : System.Windows.Controls.UserControl,
                                                     System.Windows.Markup.IComponentConnector
    {
        public ImportView()
        {
            this.Resources = ResourceLoader.SharedResources;
            this.InitializeComponent();
        }

        private LicenseManagerViewModel ViewModel
            => this.DataContext as LicenseManagerViewModel;

        private void OnClickBrowse(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    folderBrowserDialog.SelectedPath = this.ViewModel.ImportPath;
                    folderBrowserDialog.ShowNewFolderButton = false;
                    if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string selectedPath = folderBrowserDialog.SelectedPath;
                        this.ViewModel.ImportPath = selectedPath;
                    }
                }
            }
            catch (System.Exception ex)
            {
                CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(17490), ex));
            }
        }

        private async void RefreshClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!this.ViewModel.Busy && !this.ViewModel.ShowSpinner)
            {
                try
                {
                    await this.ViewModel.SyncAenpHoldingsAsync();
                }
                catch (System.Exception ex)
                {
                    CrashLogger.WriteToFile(
                        ResourceStrings.GetString(456394), ex);
                }
            }
        }

        private void ShowCertificate_Click(object sender, System.Windows.RoutedEventArgs e)
            => this.ViewModel.ExportActivationFile(true);

        private void Hyperlink_RequestNavigate(
            object sender,
            System.Windows.Navigation.RequestNavigateEventArgs e)
            => this.ViewModel.OpenActivationFile();
    }
}
