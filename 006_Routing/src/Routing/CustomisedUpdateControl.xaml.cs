/*
 * Shows an update item, taken from the data context, and applies it on button click, logging any
 * exception instead of letting it escape.
 */
namespace Routing
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class UpdateView : UserControl
    {
        public UpdateView()
        {
            Resources = ResourceLoader.SharedResources;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            { ViewModel.Apply(); }
            catch (System.Exception ex)
            { CrashLogger.LogException("Error:", ex); }
        }

        /// <summary>
        /// Null unless the data context implements IUpdateItem.
        /// </summary>
        private IUpdateItem ViewModel
        {
            get { return DataContext as IUpdateItem; }
        }
    }
}
