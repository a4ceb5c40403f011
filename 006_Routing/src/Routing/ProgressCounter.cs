/*
 * Counts progress toward a fixed maximum that is set once at construction, with CurrentProgress
 * starting at zero.
 */
using System.Runtime.InteropServices;

namespace Routing
{
    [ComVisible(false)]
    internal class ProgressCounter
    {
        private int maximumProgress;
        private int currentProgress;
        private readonly object padLock = new object();

        internal ProgressCounter(int maximumProgress)
        {
            this.MaximumProgress = maximumProgress;
            this.CurrentProgress = 0;
        }

        internal int MaximumProgress { get => maximumProgress; private set => maximumProgress = value; }
        internal int CurrentProgress { get => currentProgress; private set => currentProgress = value; }
        
        /// <summary>
        /// Increments are made under padLock, so concurrent callers each add exactly one.
        /// </summary>
        internal void Increment()
        {
            lock (padLock)
            {
                this.CurrentProgress++;
            }
        }
    }
}
