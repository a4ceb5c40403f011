/*
 * Writes a per-run import report. Every call appends text to one in-memory buffer under a shared
 * lock, and nothing reaches disk until OnCompleted. Typical use is OnStarted, then WriteHeader,
 * then one call per cell, with OnError as needed, and finally OnCompleted. The three counters it
 * keeps feed the summary that OnCompleted writes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Routing
{
	internal class ImportLogger : IProcessListener
	{
		/// <summary>
		/// Places the log under the machine-wide application data folder, using three fixed
		/// subfolder names.
		/// </summary>
		internal ImportLogger() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ResourceStrings.GetString(378956), ResourceStrings.GetString(378973), ResourceStrings.GetString(378982)))
		{
		}

		public ImportLogger(string folder)
		{
			// CreateDirectory also creates any missing parent folders, so a nested default path
			// works on a first run.
			if (!new DirectoryInfo(folder).Exists)
			{
				Directory.CreateDirectory(folder);
			}

			// Names the file after the UTC time of construction. Colons are swapped for dashes
			// because Windows file names cannot contain colons.
			string fileName = DateTime.UtcNow.ToString(ResourceStrings.GetString(33521), CultureInfo.InvariantCulture).Replace(':', '-');
			fileName += ResourceStrings.GetString(67515);
			FilePath = Path.Combine(folder, fileName);
		}

		public string FilePath
		{
			get
			{
				return filePath;
			}
			private set
			{
				filePath = value;
			}
		}

		public int ImportCount
		{
			get
			{
				return importCount;
			}
			private set
			{
				importCount = value;
			}
		}

		public int IgnoreCount
		{
			get
			{
				return ignoreCount;
			}
			private set
			{
				ignoreCount = value;
			}
		}

		private int TotalFilesImportedCount
		{
			get
			{
				return totalFilesImportedCount;
			}
			set
			{
				totalFilesImportedCount = value;
			}
		}

		/// <summary>
		/// Any value outside the six defined outcomes throws instead of being written as blank
		/// text.
		/// </summary>
		private string DescribeOutcome(ImportOutcome outcome)
		{
			switch (outcome)
			{
			case ImportLogger.ImportOutcome.Pending:
				return ResourceStrings.GetString(67149);
			case ImportLogger.ImportOutcome.Imported:
				return ResourceStrings.GetString(378230);
			case ImportLogger.ImportOutcome.Withdrawn:
				return ResourceStrings.GetString(378273);
			case ImportLogger.ImportOutcome.Superseded:
				return ResourceStrings.GetString(378332);
			case ImportLogger.ImportOutcome.Invalid:
				return ResourceStrings.GetString(378439);
			case ImportLogger.ImportOutcome.Missing:
				return ResourceStrings.GetString(378512);
			default:
				throw new ArgumentOutOfRangeException(ResourceStrings.GetString(67249), outcome, null);
			}
		}

		public void WriteHeader(ExchangeSetInfo2 info)
		{
			lock (syncRoot)
			{
				log.AppendLine(ResourceStrings.GetString(378581));
				log.Append(ResourceStrings.GetString(39056));
				log.AppendLine(DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
				log.Append(ResourceStrings.GetString(378644));
				log.AppendLine(ProductGuids.GetTypeName(info.Provider));
				log.Append(ResourceStrings.GetString(378667));
				log.AppendLine(info.BaseOrUpdate);
				log.Append(ResourceStrings.GetString(378682));
				log.AppendLine(info.Date.ToUniversalTime().ToShortDateString());
				foreach (ExchangeSetInfo exchangeSetInfo in info.ExchangeSets)
				{
					log.Append(ResourceStrings.GetString(378719));
					log.AppendLine(exchangeSetInfo.EncRootPath);
				}
			}
		}

		/// <summary>
		/// Pending and Imported cells get a detailed entry. That entry adds one to the file total
		/// for the cell and one more for each file reference, so a cell with two references adds 3
		/// files and 1 import. Every other outcome goes to LogCellOutcome and is counted as
		/// ignored.
		/// </summary>
		public void LogCellResult(CellInfo cell, ImportLogger.ImportOutcome outcome)
		{
			lock (syncRoot)
			{
				if (outcome == ImportLogger.ImportOutcome.Pending || outcome == ImportLogger.ImportOutcome.Imported)
				{
					log.Append(ResourceStrings.GetString(378760));
					log.Append(string.Format(ResourceStrings.GetString(378789), cell.CellName, cell.CellFileExtension, cell.Version));
					log.AppendLine(string.Format(ResourceStrings.GetString(67324), DescribeOutcome(outcome)));
					TotalFilesImportedCount++;
					foreach (CellInfo.CellFileReference fileReference in cell.FileReferences)
					{
						log.Append(ResourceStrings.GetString(67309));
						log.AppendLine(fileReference.FileName);
						TotalFilesImportedCount++;
					}
					ImportCount++;
					return;
				}
				// Calling this while the lock is held works because C# locks are re-entrant on the
				// same thread.
				LogCellOutcome(cell.CellName, cell.Version, outcome);
			}
		}

		public void LogNote(string note)
		{
			lock (syncRoot)
			{
				log.Append(ResourceStrings.GetString(378826));
				log.AppendLine(note);
			}
		}

		/// <summary>
		/// Writes a single line with no file list. Pending and Imported still count as imports
		/// here, but they add nothing to the file total.
		/// </summary>
		public void LogCellOutcome(string cellName, MajorMinorVersion version, ImportLogger.ImportOutcome outcome)
		{
			lock (syncRoot)
			{
				log.Append(ResourceStrings.GetString(378760));
				log.Append(string.Format(ResourceStrings.GetString(23797), cellName, version));
				log.AppendLine(string.Format(ResourceStrings.GetString(67324), DescribeOutcome(outcome)));
				if (outcome == ImportLogger.ImportOutcome.Pending || outcome == ImportLogger.ImportOutcome.Imported)
				{
					ImportCount++;
				}
				else
				{
					IgnoreCount++;
				}
			}
		}

		/// <summary>
		/// This is the only place the file is written. Each call overwrites the whole file with
		/// everything logged so far, so work logged after an earlier call is kept if OnCompleted is
		/// called again.
		/// </summary>
		public void OnCompleted()
		{
			lock (syncRoot)
			{
				log.AppendLine();
				log.Append(ResourceStrings.GetString(67337));
				log.Append(ResourceStrings.GetString(67372));
				log.Append(TotalFilesImportedCount.ToString());
				log.Append(ResourceStrings.GetString(378857));
				log.Append(ImportCount.ToString());
				log.Append(ResourceStrings.GetString(378882));
				log.Append(IgnoreCount.ToString());
				log.AppendLine(ResourceStrings.GetString(378915));
				log.Append(ResourceStrings.GetString(39014));
				log.AppendLine(DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
				File.WriteAllText(FilePath, log.ToString());
			}
		}

		public void OnStarted()
		{
			lock (syncRoot)
			{
				log.AppendLine();
				log.Append(ResourceStrings.GetString(67447));
				log.AppendLine(DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Only appends the error report to the buffer. It reaches the file only if OnCompleted
		/// runs afterwards.
		/// </summary>
		public void OnError(Exception exception)
		{
			lock (syncRoot)
			{
				using (CultureScope cultureScope = new CultureScope())
				{
					log.AppendLine();
					log.Append(ResourceStrings.GetString(67484));
					log.AppendLine(DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
					log.Append(ResourceStrings.GetString(38960));
					log.Append(ExceptionFormatter.BuildErrorReport(exception, "", ""));
				}
			}
		}

		private string filePath;

		private int importCount;

		private int ignoreCount;

		private int totalFilesImportedCount;

		/// <summary>
		/// Guards the buffer and all three counters. StringBuilder itself does not support
		/// concurrent writers.
		/// </summary>
		private readonly object syncRoot = new object();

		private readonly StringBuilder log = new StringBuilder();

		public enum ImportOutcome
		{
			Pending,
			Imported,
			Withdrawn,
			Superseded,
			Invalid,
			Missing
		}
	}
}
