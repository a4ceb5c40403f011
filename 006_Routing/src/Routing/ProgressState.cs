using System.Runtime.InteropServices;
using System.Windows;

namespace Routing
{
  /// <summary>Provides properties used for monitoring and reporting the progress of a long-running asynchronous procedure.</summary>
  [ComVisible(false)]
  public class ProgressState
  {
    /// <summary>
    /// Fields are written only through the properties below; only the increment is done under the
    /// lock.
    /// </summary>
    int maximumProgress;
    int currentProgress;
    bool marquee;
    string currentOperation;
    /// <summary>
    /// Guards the read-modify-write in IncrementProgress so concurrent workers do not lose counts.
    /// </summary>
    readonly object progressLock = new object();

    /// <summary>Instantiates a new instance of the ProgressState class. </summary>
    /// <param name="maximum"> The maximum progress value.</param>
    public ProgressState(int maximum) { MaximumProgress = maximum; }
    /// <summary>Gets/ sets the maximum progress value.</summary>
    internal int MaximumProgress { get { return maximumProgress; } private set { maximumProgress = value; } }
    /// <summary>Gets/ sets the progress.</summary>
    internal int CurrentProgress { get { return currentProgress; } private set { currentProgress = value; } }
    /// <summary>Gets/ sets a value specifying whether progress bar is in marquee mode.</summary>
    internal bool Marquee { get { return marquee; } private set { marquee = value; } }
    /// <summary>Gets/ sets a value specifying the current operation.</summary>
    internal string CurrentOperation { get { return currentOperation; } set { currentOperation = value; } }
    /// <summary>Increments progress.</summary>
    internal void IncrementProgress() { lock (progressLock) { ++CurrentProgress; } }
  }
}
