/*
 * Code-behind for a support-message panel bound to a ValidatingViewModel, which the ViewModel
 * property both reads and assigns. Send runs MakeSupportZipCommand with no parameter. Hide clears
 * the error for the view model's TargetName and turns off both the completion flag and the options
 * flag of the support-zip view model.
 */
namespace Routing
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for SendSupportMessageControl.xaml
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class SupportMessageView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SupportMessageView"/> class.
        /// </summary>
        public SupportMessageView()
        {
            Resources = ResourceLoader.SharedResources;
            InitializeComponent();
        }

        internal ValidatingViewModel ViewModel
        {
            get { return DataContext as ValidatingViewModel; }
            // Setting ViewModel replaces DataContext, so the XAML bindings follow the new
            // instance.
            set { DataContext = value; }
        }

        void ClickSendSupportMessage(object sender, RoutedEventArgs e)
        {
            ViewModel.MakeSupportEmailVM.MakeSupportZipCommand.Execute(null);
        }

        void ClickHide(object sender, RoutedEventArgs e)
        {
            ViewModel.ApplyError(null, ViewModel.TargetName);
            ViewModel.MakeSupportEmailVM.ShowSupportZipCompletion = false;
            ViewModel.MakeSupportEmailVM.ShowSupportZipOptions = false;
        }
    }
}
