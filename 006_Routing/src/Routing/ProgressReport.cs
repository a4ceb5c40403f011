namespace Routing {
    /// <summary>
    /// Holds progress counters for a processing run. Only code in the same assembly can change
    /// them, and outside callers can only read them.
    /// </summary>
    internal class ProgressReport {
        /// Current processing state
        private ProgressReport.ProgressState state;
        /// Number of things already done
        private int numberDone;
        /// number of things to process
        private int totalToDo;
        /// caching last File used
        private string lastFile;
        /// State of this instance
        public ProgressReport.ProgressState State {
            get {
                return this.state;
            }
            internal set {
                this.state = value;
            }
        }
        /// Current number of complete operations
        /// <remarks>
        /// use <see cref="HasStarted"/> to determine
        /// whether processing has commenced
        /// </remarks>
        public int NumberDone {
            get {
                return this.numberDone;
            }
            internal set {
                this.numberDone = value;
            }
        }
        /// The total number of file operations required to be performed
        /// <remarks>
        /// use <see cref="HasStarted"/> to determine
        /// whether processing has commenced
        /// </remarks>
        public int TotalToDo {
            get {
                return this.totalToDo;
            }
            internal set {
                this.totalToDo = value;
            }
        }
        /// Returns the last file operated on
        public string LastFile {
            get {
                return this.lastFile;
            }
            internal set {
                this.lastFile = value;
            }
        }
        /// Gets a value indicating if any processing has commenced
        public bool HasStarted {
            get {
                // Processing counts as started once TotalToDo is not zero. A run with zero items
                // to do therefore never reports as started, whatever State says.
                return (this.TotalToDo != 0);
            }
        }
        /// Valid States for ProgressReport instance
        public enum ProgressState {
            Idle,
            Reading,
            Writing,
            Verifying,
            Finalizing,
            Complete,
        }
    }
}
