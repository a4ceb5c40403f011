using System;

namespace Routing
{
    #region Using Directives

    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    #endregion

    /// <summary>
    /// Static logger: every report is appended to the error log file first, then handed to the
    /// dispatcher captured by Attach for display.
    /// </summary>
    [ComVisible(false)]
    internal class CrashLogger
    {
        #region Delegates

        /// <summary>
        /// The report handler.
        /// </summary>
        [ComVisible(false)]
        public delegate void ReportHandler(ErrorReport creatureReport, string displayTarget);

        #endregion

        #region Fields

        /// <summary>
        /// Stays null until Attach runs; until then Publish only writes to the file.
        /// </summary>
        private static Dispatcher _control;

        private static ReportHandler dispatcherUnhandledException;

        #endregion

        #region Public Events

        /// <summary>
        /// The dispatcher unhandled exception.
        /// </summary>
        public static event ReportHandler DispatcherUnhandledException
        {
            // Lock-free subscribe: retry the combine until no other thread has swapped the
            // delegate between the read and the CompareExchange.
            add
            {
                ReportHandler _previousHandler;
                ReportHandler _currentHandler = dispatcherUnhandledException;

                do
                {
                    _previousHandler = _currentHandler;
                    ReportHandler _newHandler = (ReportHandler)Delegate.Combine(_previousHandler, value);
                    _currentHandler = Interlocked.CompareExchange(ref dispatcherUnhandledException, _newHandler, _previousHandler);
                } while (_currentHandler != _previousHandler);
            }

            // Same retry loop as add, using Delegate.Remove; removing a handler that was never
            // added leaves the list unchanged.
            remove
            {
                ReportHandler _previousHandler;
                ReportHandler _currentHandler = dispatcherUnhandledException;

                do
                {
                    _previousHandler = _currentHandler;
                    ReportHandler _newHandler = (ReportHandler)Delegate.Remove(_previousHandler, value);
                    _currentHandler = Interlocked.CompareExchange(ref dispatcherUnhandledException, _newHandler, _previousHandler);
                } while (_currentHandler != _previousHandler);
            }
        }

        /// <summary>
        /// The names the panes and view models subscribe under.
        /// </summary>
        public static event ReportHandler ErrorReported { add { DispatcherUnhandledException += value; } remove { DispatcherUnhandledException -= value; } }

        public static event ReportHandler ReportRaised { add { DispatcherUnhandledException += value; } remove { DispatcherUnhandledException -= value; } }

        public static event ReportHandler ReportLogged { add { DispatcherUnhandledException += value; } remove { DispatcherUnhandledException -= value; } }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Writes the report to the log and passes it to the UI dispatcher.
        /// </summary>
        /// <param name="creatureReport">
        /// The report.
        /// </param>
        /// <param name="displayTarget">
        /// The display target.
        /// </param>
        public static void Publish(ErrorReport creatureReport, string displayTarget)
        {
            // The file write comes first so the report is logged even when no UI handler is
            // attached or the dispatcher call throws.
            WriteToFile(creatureReport);
            if (dispatcherUnhandledException != null && _control != null)
            {
                // Invoke is synchronous, so the calling thread blocks until the UI thread reaches
                // idle priority and the handlers return.
                _control.Invoke(dispatcherUnhandledException, DispatcherPriority.ApplicationIdle, creatureReport, displayTarget);
            }
        }

        /// <summary>
        /// The log error.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="exception">
        /// The exception.
        /// </param>
        public static void LogError(string message, Exception exception)
        {
            // Each Log method differs only in the display target it passes to the handlers.
            PublishException(message, exception, ErrorReport.OUTPUTDEBUG);
        }

        /// <summary>
        /// The log exception.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="exception">
        /// The exception.
        /// </param>
        public static void LogException(string message, Exception exception)
        {
            PublishException(message, exception, ErrorReport.STORYBOARD);
        }

        /// <summary>
        /// The log exception.
        /// </summary>
        /// <param name="creatureReport">
        /// The report.
        /// </param>
        public static void LogException(ErrorReport creatureReport)
        {
            Publish(creatureReport, ErrorReport.STORYBOARD);
        }

        public static void LogReport(ErrorReport creatureReport)
        {
            LogException(creatureReport);
        }

        /// <summary>
        /// The log critical.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="exception">
        /// The exception.
        /// </param>
        public static void LogCritical(string message, Exception exception)
        {
            PublishException(message, exception, ErrorReport.MESSAGEBOX);
        }

        /// <summary>
        /// The log warning.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="exception">
        /// The exception.
        /// </param>
        public static void LogWarning(string message, Exception exception)
        {
            PublishException(message, exception, ErrorReport.INFO);
        }

        /// <summary>
        /// Writes the report to the error log file.
        /// </summary>
        /// <param name="creatureReport">
        /// The report.
        /// </param>
        public static void WriteToFile(ErrorReport creatureReport)
        {
            // Logging must never throw; a failed write is recorded in the report's Detail, so the
            // UI can still show it.
            try
            {
                string exceptionErrorDirectory = AppPaths2.ApplicationLogPath;
                if (!System.IO.Directory.Exists(exceptionErrorDirectory))
                {
                    System.IO.Directory.CreateDirectory(exceptionErrorDirectory);
                }

                // The true argument appends, so every report accumulates in one file; a blank line
                // separates entries.
                using (System.IO.StreamWriter errorFile = new System.IO.StreamWriter(System.IO.Path.Combine(exceptionErrorDirectory, "ERROR-Log.txt"), true) { })
                {
                    // Write to the file
                    errorFile.WriteLine(creatureReport.ToString());
                    errorFile.WriteLine();
                }
            }
            catch (Exception exception)
            {
                // The failure message is prefixed, so the original detail is kept after it.
                string _detailMessage = string.Format("Internal Application Error: {0}", exception.Message) + creatureReport.Detail;
                creatureReport.Detail = _detailMessage;
            }
        }

        /// <summary>
        /// Writes the message and exception to the error log file.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="exception">
        /// The exception.
        /// </param>
        public static void WriteToFile(string message, Exception exception)
        {
            WriteToFile(ErrorReport.FromException(message, exception));
        }

        /// <summary>
        /// Hooks the unhandled exception handler.
        /// </summary>
        public static void Attach()
        {
            // Handles UI exceptions
            _control = Dispatcher.CurrentDispatcher;
            // Attach should run on the UI thread, because the dispatcher captured here is the one
            // Publish invokes on.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
        }

        /// <summary>
        /// Unhooks the unhandled exception handler.
        /// </summary>
        public static void Detach()
        {
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainUnhandledException;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The publish exception.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="displayTarget">
        /// The display target.
        /// </param>
        internal static void PublishException(string message, Exception exception, string displayTarget)
        {
            Publish(ErrorReport.FromException(message, exception), displayTarget);
        }

        /// <summary>
        /// The current domain unhandled exception.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject may not be an Exception, in which case the as cast passes null to
            // FromException.
            Publish(
                ErrorReport.FromException("Unknown UI Application Exception", e.ExceptionObject as Exception), ErrorReport.MESSAGEBOX);

            MessageBoxResult result = MessageBox.Show(
                "Application encountered an unknown error\n\nPress OK to restart or Cancel to close\n\nCheck the log for more details", "Error");

            // The process exits with code 0 whichever button is pressed; the dialog result is not
            // used.
            System.Environment.Exit(0);
        }

        #endregion
    }
}
