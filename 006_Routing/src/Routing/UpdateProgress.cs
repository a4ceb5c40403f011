/*
 * Holds the mutable progress state passed through IProgress during an update run. PackageUpdater
 * reuses a single instance throughout a run. It first reports with ProgressMarquee set and no
 * maximum while the archive downloads. It then switches to counted mode, where CurrentProgress
 * climbs toward MaximumProgress by record sizes.
 */
namespace Routing
{
    internal class UpdateProgress
    {
        private int maximumProgress;
        private int currentProgress;
        private bool progressMarquee;
        private bool actualUpdate;
        /// <summary>
        /// Starts as an empty string, so readers see a non-null description before the first set.
        /// </summary>
        private string activityDescription = string.Empty;
        public int MaximumProgress
        {
            get
            {
                return this.maximumProgress;
            }
            set
            {
                this.maximumProgress = value;
            }
        }
        public int CurrentProgress
        {
            get
            {
                return this.currentProgress;
            }
            set
            {
                // Neither setter validates or clamps, so CurrentProgress is not limited to
                // MaximumProgress.
                this.currentProgress = value;
            }
        }
        public bool ProgressMarquee
        {
            get
            {
                return this.progressMarquee;
            }
            set
            {
                this.progressMarquee = value;
            }
        }
        public string ActivityDescription
        {
            get
            {
                return this.activityDescription;
            }
            set
            {
                this.activityDescription = value;
            }
        }
        public bool ActualUpdate
        {
            get
            {
                return this.actualUpdate;
            }
            set
            {
                this.actualUpdate = value;
            }
        }
    }
}
