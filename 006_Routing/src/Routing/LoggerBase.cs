using System;
using System.IO;
using System.Text;

namespace Routing
{
  /// <summary>
  /// Writes messages for a module to its log file.
  /// </summary>
  internal abstract class LoggerBase
  {
    /// <summary>
    /// Resolved once in the constructor from the log folder and a fixed file name, so every logger
    /// built from this base writes to that same file.
    /// </summary>
    string logFilePath;
    /// <summary>   Gets the prefix placed before each log message. Typically, identifies the program module logging the message. </summary>
    protected abstract string MessagePrefix { get; }
    /// <summary>   Constructor. </summary>
    public LoggerBase() { logFilePath = Path.Combine(AppPaths2.LogFolder, ResourceStrings.GetString(60641)); }
    /// <summary>   Appends (with prefix) a heading message, preceded by a separator, to the log file. </summary>
    /// <param name="message">   The message to write. </param>
		public void LogHeading(string message) { AppendToLog(MessagePrefix + ResourceStrings.GetString(60361) + message, true); }
    /// <summary>   Appends (with prefix) a start message to the log file. </summary>
		public void LogStart() { AppendToLog(MessagePrefix + ResourceStrings.GetString(60392)); }
    /// <summary>   Appends (with prefix) a message containing a number to the log file. </summary>
    /// <param name="value">   The number to write. </param>
		public void LogProgress(int value) { AppendToLog(string.Format(ResourceStrings.GetString(60441), MessagePrefix, value)); }
    /// <summary>   Appends an unmodified message to the log file. </summary>
    /// <param name="message">   The message to write. </param>
		public void LogMessage(string message) { AppendToLog(message); }
    /// <summary>   Appends (with prefix) an exception message to the log file. </summary>
    /// <param name="exception">   The exception to write. </param>
		internal void LogException(Exception exception) { AppendToLog(string.Format(ResourceStrings.GetString(60510), MessagePrefix, exception)); }
    /// <summary>
    /// Opens and closes the file on each call, so nothing stays locked between messages; calls from
    /// several threads are not serialized here.
    /// </summary>
    private void AppendToLog(string message, bool withSeparator = false)
    {
      // AppendText creates the file if it is absent and always adds to the end, never overwriting
      // earlier entries.
      using (StreamWriter writer = File.AppendText(logFilePath))
      {
        // A blank line, the separator and another blank line go before the heading so it stands
        // apart from earlier entries.
        if (withSeparator) { writer.WriteLine(); writer.WriteLine(ResourceStrings.GetString(60545)); writer.WriteLine(); }
        // Stamps each line with UTC time, so entries do not shift with the machine's time zone.
        writer.WriteLine(string.Format(ResourceStrings.GetString(60624), DateTime.UtcNow, message));
      }
    }
  }
}
