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
        public event Action ImportFinished;

        /// <summary>
        /// Occurs when the current operation starts
        /// </summary>
        public event Action ImportStarted;

        /// <summary>
        /// The returned status of an operation
        /// </summary>
        public event Action<string> MessageReported;

        #endregion
    

        #region Methods
        /// <summary>
        /// Imports the files from the given destination
        /// </summary>
        public abstract Task ImportAsync(String destination, IProgress<ProgressState> progress, CancellationToken cancelToken);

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
            var handle = ImportStarted;
            if (handle != null) {
                handle();
            }
        }

        /// <summary>
        /// Notify everyone that the operation has finished
        /// </summary>
        public virtual void OnFinished() {
            // Same local copy as OnStarted; nothing happens if no handler is attached.
            var handle = ImportFinished;
            if (handle != null) {
                handle();
            }
        }

        /// <summary>
        /// Publish a status report
        /// </summary>
        public virtual void Load(string status) {
            // Despite its name, this only raises MessageReported with the given text and loads
            // nothing.
            var handle = MessageReported;
            if (handle != null) {
                handle(status);
            }
        }

        #endregion
    }
}
