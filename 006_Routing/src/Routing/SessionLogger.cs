/*
 * Collects timestamped log entries for one session in a memory buffer and writes them all to a
 * single file when Flush is called. The constructor builds the file name from the start time and
 * an id. Log, LogBlankLine and LogException append under one shared lock, and Flush appends a
 * closing block and then overwrites the file with the whole buffer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Routing
{
	[ComVisible(false)]
	internal class SessionLogger
	{
		public SessionLogger(string logFile, string overlayId)
		{
			// logFile is used as a folder, and the log file is created inside it.
			Directory.CreateDirectory(logFile);
			this.AnythingLogged = false;
			DateTime utcNow = DateTime.UtcNow;
			// Colons from the round-trip time format are replaced with hyphens, because Windows
			// file names cannot contain them.
			string str = utcNow.ToString("O", CultureInfo.InvariantCulture).Replace(':', '-');
			str = str + "_" + overlayId + ".log";
			this.FilePath = Path.Combine(logFile, str);
			this.buffer.Append("IMOSWin Log Started: ");
			this.buffer.AppendLine(utcNow.ToString(CultureInfo.InvariantCulture));
		}

		public void Log(string message)
		{
			object @lock = this.syncRoot;
			// lockTaken records whether Enter succeeded, so the finally block exits the monitor
			// only when this call holds it.
			bool lockTaken = false;
			try
			{
				Monitor.Enter(@lock, ref lockTaken);
				this.AppendTimestamp();
				this.buffer.AppendLine(message);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		/// <summary>
		/// Callers already hold the lock. The timestamp goes on a line of its own, and only entries
		/// set AnythingLogged; the constructor's header does not.
		/// </summary>
		private void AppendTimestamp()
		{
			this.buffer.Append("[");
			this.buffer.Append(DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
			this.buffer.AppendLine("] ");
			this.AnythingLogged = true;
		}

		public void LogBlankLine()
		{
			object @lock = this.syncRoot;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(@lock, ref lockTaken);
				this.AppendTimestamp();
				this.buffer.AppendLine("Start of Backtrace:");
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		public void LogException(Exception ex)
		{
			object @lock = this.syncRoot;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(@lock, ref lockTaken);
				this.AppendTimestamp();
				this.buffer.Append("Dump: ");
				using (new CultureScope())
				{
					this.buffer.AppendLine(ex.ToString());
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		public void Flush()
		{
			object @lock = this.syncRoot;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(@lock, ref lockTaken);
				this.buffer.AppendLine();
				this.buffer.Append("Session End: ");
				this.buffer.Append(ResourceStrings.GetString(39014));
				this.buffer.AppendLine(DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
				// Each Flush rewrites the file from the whole buffer, so a second call writes the
				// earlier entries again along with another end block.
				File.WriteAllText(this.FilePath, this.buffer.ToString());
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		public string FilePath
		{
			get
			{
				return this.filePath;
			}
			private set
			{
				this.filePath = value;
			}
		}

		public bool AnythingLogged
		{
			get
			{
				return this.anythingLogged;
			}
			private set
			{
				this.anythingLogged = value;
			}
		}

		private string filePath;

		private bool anythingLogged;

		private readonly object syncRoot = new object();

		private readonly StringBuilder buffer = new StringBuilder();
	}
}
