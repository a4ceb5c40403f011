using System.Runtime.InteropServices;

namespace Routing
{
    [ComVisible(false)]
    internal class ProgressCounter
    {
        private int maximumProgress;
        private int currentProgress;

        internal ProgressCounter(int maximumProgress)
        {
            this.MaximumProgress = maximumProgress;
            this.CurrentProgress = 0;
        }

        internal int MaximumProgress { get => maximumProgress; private set => maximumProgress = value; }
        internal int CurrentProgress { get => currentProgress; private set => currentProgress = value; }
        
        internal void Increment()
        {
            object padLock = new object();
            lock (padLock)
            {
                this.CurrentProgress++;
            }
        }
    }
}
