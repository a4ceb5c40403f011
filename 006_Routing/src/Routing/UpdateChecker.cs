/*
 * Runs update checks for a shared list of registered items, driven by two dispatcher timers: one
 * polls an updates folder on disk, the other asks each item to check online. StartTimers captures
 * the calling thread's dispatcher, which RaiseStatusChanged later uses to deliver status events,
 * so events are dropped until StartTimers has run. Both check passes stop their own timer while
 * they work, skip busy items, and log each item's failure without ending the pass. Each pass then
 * restarts its timer with a short retry interval or the regular one. Dropped files are handed
 * synchronously to each idle item.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Routing
{
  internal class UpdateChecker
  {
    public static event UpdateStatusHandler UpdateStatusChanged;

    private static DispatcherTimer diskTimer;
    private static DispatcherTimer internetTimer;
    /// <summary>
    /// Stays null until StartTimers runs; while it is null, RaiseStatusChanged raises nothing.
    /// </summary>
    private static Dispatcher dispatcher = null;
    private static TimeSpan regularDiskCheckInterval = TimeSpan.FromMinutes(5d);
    private static TimeSpan regularInternetCheckInterval = TimeSpan.FromHours(1d);
    private static bool allowInternetChecking = true;
    private static bool allowDiskChecking = true;
    private static string updatesFolder = string.Empty;
    private static bool licenceChanged = false;
    /// <summary>
    /// Passes loop over a copy from GetUpdatersSnapshot, so registering or unregistering during an
    /// await does not break a loop that is still running.
    /// </summary>
    private static List<IAsyncItem> updaters = new List<IAsyncItem>();

    internal static void StartTimers()
    {
      dispatcher = Dispatcher.CurrentDispatcher;
      // Repeated calls stop the earlier timers and replace them with new instances, so old timers
      // do not keep ticking.
      if (diskTimer != null)
        diskTimer.Stop();
      if (internetTimer != null)
        internetTimer.Stop();
      if (AllowDiskChecking)
      {
        diskTimer = new DispatcherTimer();
        // The first tick comes early, after 5 seconds for disk and 10 seconds for internet; each
        // pass then sets the longer regular interval.
        diskTimer.Interval = TimeSpan.FromSeconds(5d);
        diskTimer.Tick += new EventHandler(OnDiskTimerTick);
        diskTimer.Start();
      }
      // The internet timer is created whatever the settings; whether an item may go online is
      // decided per item in CheckUpdatersAsync.
      internetTimer = new DispatcherTimer();
      internetTimer.Interval = TimeSpan.FromSeconds(10d);
      internetTimer.Tick += new EventHandler(OnInternetTimerTick);
      internetTimer.Start();
    }

    internal static void RaiseStatusChanged(IAsyncItem updater, UpdateEventKind kind)
    {
      if (UpdateStatusChanged != null && dispatcher != null)
        dispatcher.Invoke(UpdateStatusChanged, DispatcherPriority.ApplicationIdle, updater, kind);
    }

    internal static void RegisterUpdater(IAsyncItem updater)
    {
      Updaters.Add(updater);
    }

    internal static void UnregisterUpdater(IAsyncItem updater)
    {
      Updaters.Remove(updater);
    }

    internal static TimeSpan RegularDiskCheckInterval
    {
      get { return regularDiskCheckInterval; }
      set { regularDiskCheckInterval = value; }
    }

    internal static TimeSpan RegularInternetCheckInterval
    {
      get { return regularInternetCheckInterval; }
      set { regularInternetCheckInterval = value; }
    }

    internal static void SetInternetTimerInterval(TimeSpan interval)
    {
      // Has no effect before StartTimers has created the timer.
      if (internetTimer != null)
        internetTimer.Interval = interval;
    }

    internal static bool AllowInternetChecking
    {
      get { return allowInternetChecking; }
      set { allowInternetChecking = value; }
    }

    internal static bool AllowDiskChecking
    {
      get { return allowDiskChecking; }
      set { allowDiskChecking = value; }
    }

    internal static string UpdatesFolder
    {
      get { return updatesFolder; }
      set { updatesFolder = value; }
    }

    internal static void StopTimers()
    {
      diskTimer?.Stop();
      internetTimer?.Stop();
    }

    private static async void OnInternetTimerTick(object sender, EventArgs e)
    {
      await CheckAllUpdatersAsync();
    }

    private static async Task CheckAllUpdatersAsync()
    {
      await CheckUpdatersAsync(GetUpdatersSnapshot(), false);
    }

    private static List<IAsyncItem> GetUpdatersSnapshot()
    {
      return Updaters.ToList();
    }

    /// <summary>
    /// With force set, every idle item checks online even when AllowInternetChecking is false; a
    /// LicenseImportViewModel item always checks.
    /// </summary>
    internal static async Task CheckUpdatersAsync(IEnumerable<IAsyncItem> updatersToCheck, bool force)
    {
      try
      {
        // Clears the flag before the loop, so a licence change raised by any CheckOnlineAsync below
        // is what stops the loop early and shortens the next check.
        if (LicenceChanged)
          LicenceChanged = false;
        // Stopping the timer keeps ticks from overlapping while the pass awaits; the outer finally
        // restarts it even after an error.
        internetTimer?.Stop();
        bool anyBusy = false;
        foreach (IAsyncItem updater in updatersToCheck)
        {
          if (updater.Busy)
          {
            anyBusy = true;
            continue;
          }
          try
          {
            bool isLicenceImport = updater is LicenseImportViewModel;
            if (AllowInternetChecking | isLicenceImport | force)
            {
              await updater.CheckOnlineAsync();
              // A licence change skips the remaining items, but the finally below still raises
              // Checking for the current item.
              if (LicenceChanged)
                break;
            }
          }
          catch (Exception ex)
          {
            LogUpdaterError(ex, updater);
          }
          finally
          {
            // Checking is raised for every non-busy item reached, whether its check succeeded or
            // threw.
            RaiseStatusChanged(updater, UpdateEventKind.Checking);
          }
        }
        // For example, if one of three items was busy, the next check comes after 30 seconds
        // instead of the regular hour.
        if (anyBusy || LicenceChanged)
        {
          if (internetTimer != null)
            internetTimer.Interval = TimeSpan.FromSeconds(30d);
        }
        else if (internetTimer != null)
        {
          internetTimer.Interval = RegularInternetCheckInterval;
        }
      }
      catch (Exception ex)
      {
        // When the failure comes before the interval is set, the timer restarts with its previous
        // interval.
        LogError(ResourceStrings.GetString(459320), ex);
      }
      finally
      {
        internetTimer?.Start();
      }
    }

    private static bool LicenceChanged
    {
      get { return licenceChanged; }
      set { licenceChanged = value; }
    }

    /// <summary>
    /// The flag makes a running pass stop after its current item, and the shorter interval brings
    /// the next check forward to 30 seconds.
    /// </summary>
    internal static void MarkLicenceChanged()
    {
      LicenceChanged = true;
      if (internetTimer != null)
        internetTimer.Interval = TimeSpan.FromSeconds(30d);
    }

    private static async void OnDiskTimerTick(object sender, EventArgs e)
    {
      await CheckDiskUpdatesAsync();
    }

    private static async Task CheckDiskUpdatesAsync()
    {
      // Returns without touching the timer, so it keeps ticking at its current interval.
      if (!AllowDiskChecking || string.IsNullOrWhiteSpace(UpdatesFolder))
        return;
      diskTimer.Stop();
      try
      {
        // Creating an existing folder does nothing; if creation fails, the outer catch logs it and
        // the interval stays unchanged.
        Directory.CreateDirectory(UpdatesFolder);
        foreach (IAsyncItem updater in GetUpdatersSnapshot())
        {
          if (updater.Busy)
            continue;
          try
          {
            await updater.CheckFolderAsync(UpdatesFolder);
          }
          catch (Exception ex)
          {
            LogUpdaterUpdateError(ex, updater);
          }
          finally
          {
            RaiseStatusChanged(updater, UpdateEventKind.Updating);
          }
        }
        // After the first successful pass, the 5-second start interval becomes the regular 5
        // minutes.
        diskTimer.Interval = RegularDiskCheckInterval;
      }
      catch (Exception ex)
      {
        LogError(ResourceStrings.GetString(459393), ex);
      }
      finally
      {
        diskTimer.Start();
      }
    }

    private static List<IAsyncItem> Updaters
    {
      get { return updaters; }
      set { updaters = value; }
    }

    internal static void OnFileDrop(object sender, DragEventArgs e)
    {
      try
      {
        // Drags that carry no file list are ignored.
        if (!e.Data.GetDataPresent(DataFormats.FileDrop))
          return;
        DispatchDroppedFiles((string[])e.Data.GetData(DataFormats.FileDrop));
      }
      catch (Exception ex)
      {
        LogError(ResourceStrings.GetString(45362), ex);
      }
    }

    internal static void ProcessDroppedFiles(string[] files)
    {
      try
      {
        DispatchDroppedFiles(files);
      }
      catch (Exception ex)
      {
        LogError(ResourceStrings.GetString(45362), ex);
      }
    }

    private static void DispatchDroppedFiles(string[] files)
    {
      // An empty array returns before any item is called.
      if (!files.Any())
        return;
      foreach (IAsyncItem updater in GetUpdatersSnapshot())
      {
        if (updater.Busy)
          continue;
        try
        {
          // Each idle item receives the same full array; busy items are skipped and do not get the
          // files later.
          updater.HandleDroppedFiles(files);
        }
        catch (Exception ex)
        {
          LogUpdaterCheckError(ex, updater);
        }
      }
    }

    internal static void OnDragOver(object sender, DragEventArgs e)
    {
      // Every drag is accepted as a copy whatever it holds; OnFileDrop filters out non-file data.
      e.Effects = DragDropEffects.Copy;
      e.Handled = true;
    }

    /// <summary>
    /// Prefixes the item's name to a resource message and reports it to that item's own display
    /// target; LogError uses the default target instead.
    /// </summary>
    public static void LogUpdaterError(Exception ex, IAsyncItem updater)
    {
      CrashLogger.PublishException(updater.Name + ResourceStrings.GetString(45433), ex, updater.ErrorDisplayTarget);
    }

    public static void LogUpdaterUpdateError(Exception ex, IAsyncItem updater)
    {
      CrashLogger.PublishException(updater.Name + ResourceStrings.GetString(45482), ex, updater.ErrorDisplayTarget);
    }

    public static void LogUpdaterCheckError(Exception ex, IAsyncItem updater)
    {
      CrashLogger.PublishException(updater.Name + ResourceStrings.GetString(45543), ex, updater.ErrorDisplayTarget);
    }

    public static void LogError(string message, Exception ex)
    {
      CrashLogger.PublishException(message, ex, ErrorReport.DefaultDisplayTarget);
    }

    /// <summary>
    /// Signature of the handlers that RaiseStatusChanged calls on the captured dispatcher.
    /// </summary>
    public delegate void UpdateStatusHandler(
      IAsyncItem updater,
      UpdateChecker.UpdateEventKind type);

    public enum UpdateEventKind
    {
      Checking = 0,
      Updating = 1,
      Completed = 2,
    }
  }
}
