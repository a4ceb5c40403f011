using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace Routing {
    /// <summary>
    /// Tie the providers with performing the work on a loader
    /// </summary>
    [ComVisible(false)]
    public abstract class UpdateProviderBase : IFileImporter {
        #region Fields

        /// <summary>
        /// Occurs when the current operation completes
        /// </summary>
        public event Action Finished;

        /// <summary>
        /// Occurs when the current operation starts
        /// </summary>
        public event Action Started;

        /// <summary>
        /// The returned status of an operation
        /// </summary>
        public event Action<string> MessageReported;

        #endregion
    

        #region Methods
        /// <summary>
        /// Runs the import or export on the given path
        /// </summary>
        public abstract Task RunAsync(String destination, IProgress<ProgressState> progress, CancellationToken cancelToken);

        /// <summary>
        /// Determines if a particular file should be handled by the process
        /// </summary>
        /// <param name="filepath">The filepath of the current file viewed</param>
        /// <returns>true to handle, false to discard</returns>
        public abstract bool CanHandle(String filepath);

        /// <summary>
        /// Notify everyone that the operation has started
        /// </summary>
        public virtual void OnStarted() {
            // The delegate is copied first so a handler removed on another thread between the
            // check and the call does not cause a null invocation.
            var handle = Started;
            if (handle != null) {
                handle();
            }
        }

        /// <summary>
        /// Notify everyone that the operation has finished
        /// </summary>
        public virtual void OnFinished() {
            // Same local copy as OnStarted; nothing happens if no handler is attached.
            var handle = Finished;
            if (handle != null) {
                handle();
            }
        }

        /// <summary>
        /// Publish a status report
        /// </summary>
        public virtual void ReportMessage(string message) {
            // This only raises MessageReported with the given text.
            var handle = MessageReported;
            if (handle != null) {
                handle(message);
            }
        }

        #endregion
    }
}
