/*
 * Code-behind for a WPF page that builds the main view model from injected services and hands its
 * sub-view-models to the child views. Display-time changes go through a half-second delayed action
 * before the GaldaNia view refreshes, and weather requests are routed to the weather view model.
 * Crash reports raised after construction are applied to the map's view model, and drag-and-drop
 * is handed to UpdateChecker.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Routing;


namespace Routing
{
  /// <summary>
  /// Interaction logic for UI_BlankPane.xaml
  /// </summary>
  public partial class MainPage : Page
  {
    internal WindowMessenger Messenger;
    internal LicenseManager Knowledge;
    private DelayedAction _galdaNiaTimeUpdater;

    public MainPage()
    {
      // Set before InitializeComponent so resource lookups made while the XAML loads resolve
      // against the shared dictionary.
      Resources = Routing.ResourceLoader.SharedResources;

      InitializeComponent();
    }

    internal MainPage(Routing.WindowMessenger mercury, Routing.BusyTracker busynessSharer, Routing.LicenseManager knowledge, Routing.IDataSource obbebexClassRegister) : this()
    {
      Messenger = mercury;
      Knowledge = knowledge;
      CrashLogger.Attach();
      // Map.ViewModel must exist before the ReportRaised subscription below, because
      // OnReportRaised writes to it.
      Map.ViewModel = new Routing.ValidatingViewModel(ErrorReport.Current, knowledge, mercury);
      Panel.ViewModel = new Routing.StatusViewModel();
      CrashLogger.ReportRaised += OnReportRaised;

      // Panel.ViewModel is created first because the main view model is given that same instance.
      var mainViewModel = new MainViewModel(knowledge, busynessSharer, mercury, Panel.ViewModel, obbebexClassRegister);
      DataContext = mainViewModel;
      WeatherView.ViewModel = mainViewModel.WeatherViewModel;
      GaldaNiaView.ViewModel = mainViewModel.GaldaNiaViewModel;
      PrirorioUpdateView.ViewModel = mainViewModel.PrirorioUpdateViewModel;
      NavAreasView.DataContext = mainViewModel.NavAreasViewModel;
      AenpView.DataContext = mainViewModel.AENPViewModel;

      // Time changes are delayed by half a second before the galdania view is refreshed.
      _galdaNiaTimeUpdater = new DelayedAction(TimeSpan.FromSeconds(0.5), UpdateGaldaNiaCallback);
    }

    internal void QueueTimeUpdate(DateTime displayTime, bool usingCurrentTime)
    {
      _galdaNiaTimeUpdater.Schedule(displayTime, usingCurrentTime);
    }

    void UpdateGaldaNiaCallback(DateTime displayTime, bool usingCurrentTime)
    {
      // With the parameterless constructor, DataContext is not a MainViewModel, so the refresh is
      // skipped.
      if (DataContext is MainViewModel viewModel)
      {
        viewModel.RefreshGaldaNia(displayTime, usingCurrentTime);
      }
    }

    internal async Task<bool> FetchWeatherAsync(Routing.DownloadPlan view)
    {
      // Returns false rather than throwing when no main or weather view model is present.
      if (DataContext is MainViewModel viewModel && viewModel.WeatherViewModel != null)
      {
        return await viewModel.WeatherViewModel.DownloadForViewAsync(view);
      }
      else
      {
        return false;
      }
    }

    private void OnDrop(object sender, DragEventArgs e)
    {
      Routing.UpdateChecker.OnFileDrop(sender, e);
    }

    private void OnDragEnter(object sender, DragEventArgs e)
    {
      // Drag-enter reuses UpdateChecker's drag-over handler.
      Routing.UpdateChecker.OnDragOver(sender, e);
    }

    private void OnReportRaised(ErrorReport report, string message)
    {
      Map.ViewModel.ApplyError(report, message);
    }
  }
}
