/*
 * Builds an import of chart cells from a task's exchange sets, checked against a catalog.
 * ImportCells first rejects a catalog whose week is before the task's week. FindFilesToImport then
 * reads each exchange set's catalog file and sorts its records into two dictionaries: cells keyed
 * by directory, and leftover file references. ImportPerSubscriptionCell merges the cells by name,
 * orders each group by Version, and either passes it to the report builder or logs it as invalid
 * when the catalog has no page for it. Progress goes to the optional reporter throughout, and
 * cancellation reports Failed before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Routing
{
	internal class CellImporter
	{
		#region Private fields

		private readonly ExchangeSetInfo2 _taskItem;
		private readonly Catalog _scdef;
		private readonly IProgress<ImportProgress> _progress;
		private readonly CancellationToken _cancellationToken;
		private ImportLogger _currentImporter;
		/// <summary>
		/// Keyed by directory name; each list starts with one cell and only grows, so First() on a
		/// value is always safe. It is created in FindFilesToImport and must exist before
		/// ImportPerSubscriptionCell runs.
		/// </summary>
		private Dictionary<string, List<CellInfo>> _encCellDictionary;
		/// <summary>
		/// Holds file references, keyed by directory, that found no cell to attach to. ImportCells
		/// logs them all at the end as one invalid entry.
		/// </summary>
		private Dictionary<string, List<CellInfo.CellFileReference>> _appendingDictionary;
		private IReportBuilder _au2Writer;

		#endregion Private fields

		#region Public constructors

		public CellImporter(ExchangeSetInfo2 taskItem, Catalog scdef, IProgress<ImportProgress> progress, CancellationToken cancellationToken, ImportLogger currentImporter, IReportBuilder au2Writer)
		{
			ExceptionFactory = new ImportExceptionFactory();
			_cancellationToken = cancellationToken;
			_progress = progress;
			_taskItem = taskItem;
			_appendingDictionary = new Dictionary<string, List<CellInfo.CellFileReference>>();
			_scdef = scdef;
			_currentImporter = currentImporter;
			_au2Writer = au2Writer;
		}

		#endregion Public constructors

		public ImportExceptionFactory ExceptionFactory { get; set; }

		#region Public methods

		public void ImportCells()
		{
			if (_scdef == null)
			{
				throw ExceptionFactory.CreateDefaultException();
			}


			var taskSSWeekNumber = _scdef.WeekNumber;
			var importSSWeekNumber = _taskItem.WeekNumber;

			// Equal weeks pass; only a catalog week strictly before the task week is a conflict.
			if (taskSSWeekNumber.IsBefore(importSSWeekNumber))
			{
				throw ExceptionFactory.CreateConflictException(taskSSWeekNumber, importSSWeekNumber);
			}

			try
			{
				FindFilesToImport();

				ImportPerSubscriptionCell();

				if (_appendingDictionary.Any())
				{
					// Collects every leftover reference under a single placeholder cell, so the
					// log gets one invalid line rather than one per directory.
					CellInfo appendingHeader = new CellInfo("n/a", ResourceStrings.GetString(377507));
					foreach (var appendingRecords in _appendingDictionary.Values)
					{
						appendingHeader.FileReferences.AddRange(appendingRecords);
					}
					_currentImporter.LogCellResult(appendingHeader, ImportLogger.ImportOutcome.Invalid);
				}
			}
			catch (OperationCanceledException)
			{
				SendProgressStepMessage(ImportProgress.ImportState.Failed, _currentImporter.ImportCount);
				throw;
			}
		}

		#endregion Public methods

		#region Private methods

		private void FindFilesToImport()
		{
			SendProgressStepMessage(ImportProgress.ImportState.Running);

			_encCellDictionary = new Dictionary<string, List<CellInfo>>();

			foreach (var exchangeSet in _taskItem.ExchangeSets)
			{
				_cancellationToken.ThrowIfCancellationRequested();

				List<CatalogEntry> catalogRecords = ReadCatalog040Record(exchangeSet.EncRootPath).BuildCatalogEntries();

				// Ordering by a bool puts false first, so records whose method equals the resource
				// string are processed first. Their cells are then already in _encCellDictionary
				// when ProcessCellRecord looks up their directory.
				foreach (var record in catalogRecords.OrderBy(r => !string.Equals(r.ImplementationMethod, ResourceStrings.GetString(377530), StringComparison.CurrentCultureIgnoreCase)))
				{
					_cancellationToken.ThrowIfCancellationRequested();

					if (ShouldIncludeCatalogRecord(record))
					{
						if (string.Equals(record.ImplementationMethod, ResourceStrings.GetString(377530), StringComparison.InvariantCultureIgnoreCase))
						{
							ProcessApuRecord(record, exchangeSet);
						}
						else
						{
							ProcessCellRecord(record, exchangeSet);
						}
					}
				}
			}
		}
		/// <summary>
		/// Turns a record into a CellInfo using the fields in its ADMNI path. Records whose file
		/// has no directory are skipped.
		/// </summary>
		private void ProcessApuRecord(CatalogEntry record, ExchangeSetInfo exchangeSet)
		{
			FileInfo file = new FileInfo(Path.Combine(exchangeSet.EncRootPath, record.Filename));
			string directory = file.DirectoryName;
			if (string.IsNullOrWhiteSpace(directory))
			{
				return;
			}

			int fileEditionNumber = ParseEditionFromPath(file);
			int recordEditionNumber = ParseEditionNumber(record.GetADMNIPath());

			CheckFileNameAndRecordEditionMatch(recordEditionNumber, fileEditionNumber, file.DirectoryName);


			CellInfo encFile = new CellInfo(file.DirectoryName, file.Name)
			{
				CountryCode = file.Name.Substring(0, 2),
				CellFileExtension = file.Extension,
				Checksum = record.CRC,
				EditionNumber = fileEditionNumber,
				UpdateNumber = ParseUpdateNumber(record.GetADMNIPath()),
				UADT = ParseUpdateDate(record.GetADMNIPath()),
				IssueDate = ParseIssueDate(record.GetADMNIPath()),
				IMPL = record.ImplementationMethod,
				LFIL = record.LongFilename,
				NLAT = record.NorthLat,
				SLAT = record.SouthLat,
				ELON = record.EastLon,
				WLON = record.WestLon,
				IsWithdrawal = recordEditionNumber == 0
			};
			if (!_encCellDictionary.ContainsKey(directory))
			{
				_encCellDictionary.Add(directory, new List<CellInfo>() { encFile });
			}
			else
			{
				_encCellDictionary[directory].Add(encFile);
			}
		}

		/// <summary>
		/// Walks up from the file's folder until it finds a folder whose parent is named like the
		/// file stem, then parses that folder's name. Example: .../AB123456/3/0/AB123456.000 starts
		/// at "0", whose parent "3" does not match, then moves to "3", whose parent matches, and
		/// returns 3. When no ancestor matches, it returns -1; a non-numeric folder name makes
		/// int.Parse throw.
		/// </summary>
		internal static int ParseEditionFromPath(FileInfo file)
		{
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file.Name);
			DirectoryInfo folder = file.Directory;
			while (folder != null && folder.Parent != null && !folder.Parent.Name.Equals(fileNameWithoutExtension, StringComparison.InvariantCultureIgnoreCase))
			{
				folder = folder.Parent;
			}

			if (folder == null || folder.Parent == null)
			{
				return -1; // This is a Simplified 10.4 subscription
			}

			return int.Parse(folder.Name);
		}

		private void CheckFileNameAndRecordEditionMatch(int recordEditionNumber, int fileEditionNumber, string filePath)
		{
			// When either edition is absent, there is nothing to compare.
			if (recordEditionNumber == 0 || fileEditionNumber == -1)
			{
				return; // This is a withdrawal or a Simplified 10.4 subscription
			}

			if (recordEditionNumber != fileEditionNumber)
			{
				throw new FormatException(Constants.OBBEBEX_IMPORT_EDTN_MISMATCH);
			}
		}

		/// <summary>
		/// Attaches a non-primary record to cells already found in the same directory. References
		/// that cannot be attached go to _appendingDictionary, and records whose cell has no
		/// catalog page are dropped.
		/// </summary>
		private void ProcessCellRecord(CatalogEntry record, ExchangeSetInfo exchangeSet)
		{
			var fileInfo = new FileInfo(Path.Combine(exchangeSet.EncRootPath, record.Filename));

			var directoryName = fileInfo.DirectoryName;
			if (string.IsNullOrWhiteSpace(directoryName))
			{
				return;
			}

			var pathParts = directoryName.Split('\\');
			// The cell id is the last backslash-separated segment exactly eight characters long.
			var encCellId = pathParts.LastOrDefault(s => s.Length == 8);
			if (_scdef.FindPage(encCellId) == null)
			{
				return;
			}

			var cellFileRecord = new CellInfo.CellFileReference()
			{
				Checksum = record.CRC,
				FileName = fileInfo.Name,
				IMPL = record.ImplementationMethod
			};


			if (_encCellDictionary.ContainsKey(directoryName))
			{
				var cellId = fileInfo.Name;
				string extension = cellId.Split('.').Last();
				// With a numeric extension such as "001", the reference goes only to the cell
				// whose extension (".001" from FileInfo) ends in the same part. Any other
				// extension, such as "TXT", goes to every cell in the directory.
				if (cellId.Split('.').Last().All(char.IsNumber))
				{
					var currentENC = _encCellDictionary[directoryName].FirstOrDefault(x => x.CellFileExtension.Split('.').LastOrDefault() == extension);
					if (currentENC != null)
					{
						currentENC.FileReferences.Add(cellFileRecord);
					}
					else
					{
						AddEncCellFileToDictionary(directoryName, cellFileRecord);
					}

				}
				else
				{
					foreach (var cell in _encCellDictionary[directoryName])
					{
						cell.FileReferences.Add(cellFileRecord);
					}
				}
			}
			else
			{
				AddEncCellFileToDictionary(directoryName, cellFileRecord);
			}
		}

		private void AddEncCellFileToDictionary(string key,  CellInfo.CellFileReference cellFileRecord)
		{
			if (!_appendingDictionary.ContainsKey(key))
			{
				_appendingDictionary.Add(key, new List<CellInfo.CellFileReference>() { cellFileRecord});
			}
			else
			{
				_appendingDictionary[key].Add(cellFileRecord);
			}
		}

		/// <summary>
		/// Every failure inside the try is wrapped with the directory path, including the not-found
		/// case. The cancellation check sits outside the try, so it propagates unwrapped.
		/// </summary>
		private SectionIndex ReadCatalog040Record(string directoryPath)
		{
			_cancellationToken.ThrowIfCancellationRequested();

			try
			{
				var catalogPath = Path.Combine(directoryPath, Constants.CATALOG_FILE_NAME);
				var catalogFileInfo = new FileInfo(catalogPath);

				if (!catalogFileInfo.Exists)
				{
					throw ExceptionFactory.CreateFileNotFoundException(catalogPath);
				}

				// The reader and stream are disposed as soon as the SectionIndex constructor
				// returns.
				using (var recordReader = new RecordReader(new FileStream(catalogPath, FileMode.Open, FileAccess.Read)))
				{
					return new SectionIndex(recordReader);
				}
			}
			catch (Exception ex)
			{
				throw ExceptionFactory.CreateWrappedException(directoryPath, ex);
			}
		}


		/// <summary>
		/// Skips the catalog files themselves, compared ignoring case.
		/// </summary>
		private static bool ShouldIncludeCatalogRecord(CatalogEntry item)
		{
			return !string.Equals(item.Filename, Constants.CATALOG_FILE_NAME, StringComparison.InvariantCultureIgnoreCase) &&
				   !string.Equals(item.Filename, Constants.INFO_CATALOG_FILE_NAME, StringComparison.InvariantCultureIgnoreCase);
		}

		private void ImportPerSubscriptionCell()
		{
			_cancellationToken.ThrowIfCancellationRequested();
			
			// Aborts before any header is written when no report builder was supplied.
			if (_au2Writer == null)
			{
				throw ExceptionFactory.CreateAbortException();
			}
			var fileCount = 0;
			// Counts cells, not attached file references, and that count becomes the progress
			// total.
			var totalEncFiles = _encCellDictionary.SelectMany(x => x.Value).Count();

			SendProgressStepMessage(ImportProgress.ImportState.Running, totalNumberToDo: totalEncFiles);

			_currentImporter.WriteHeader(_taskItem);

			// Lists are grouped by the name of their first cell, so directories that start with
			// the same cell name are merged into one group.
			foreach (var ll in _encCellDictionary.Values.GroupBy(x => x.First().CellName))
			{
				_cancellationToken.ThrowIfCancellationRequested();
				List<CellInfo> cellPermitFiles = new List<CellInfo>();

				foreach (var overlapedCells in ll)
				{
					cellPermitFiles.AddRange(overlapedCells);
				}
				var currendAddsCellFiles = cellPermitFiles.OrderBy(c => c.Version).ToList();
				// Returns the running total. For example, groups of 2 and 3 cells report 2 and
				// then 5.
				int totalWrittenData = Interlocked.Add(ref fileCount, currendAddsCellFiles.Count);
				var permitAgainstRecord = _scdef.FindPage(ll.Key);

				if (permitAgainstRecord == null)
				{
					foreach (var cellFile in currendAddsCellFiles)
					{
						_currentImporter.LogCellResult(cellFile, ImportLogger.ImportOutcome.Invalid);
					}
				}
				else
				{
					_au2Writer.Build(permitAgainstRecord, currendAddsCellFiles, _scdef, _currentImporter);
				}

				SendProgressStepMessage(ImportProgress.ImportState.Running, totalWrittenData, totalEncFiles);
			}


			SendProgressStepMessage(ImportProgress.ImportState.Completed, _currentImporter.ImportCount);
		}

		/// <summary>
		/// A missing field makes int.Parse throw, since GetFieldValue then returns null.
		/// </summary>
		internal static int ParseEditionNumber(string record)
		{
			return int.Parse(GetFieldValue(record, ResourceStrings.GetString(351224)), CultureInfo.InvariantCulture);
		}

		internal static int ParseUpdateNumber(string file)
		{
			return int.Parse(GetFieldValue(file, Constants.ADMNI_FILE_UPDN), CultureInfo.InvariantCulture);
		}

		internal static DateTime? ParseUpdateDate(string record)
		{
			// A missing or malformed update date gives null, whereas ParseIssueDate throws in the
			// same case.
			var uaStr = GetFieldValue(record, Constants.ADMNI_FILE_UADT);
			DateTime dateResult;
			if (string.IsNullOrEmpty(uaStr) ||
				!DateTime.TryParseExact(uaStr, Constants.ADMNI_DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dateResult))
			{
				return null;
			}
			return dateResult;
		}

		internal static DateTime ParseIssueDate(string record)
		{
			return DateTime.ParseExact(GetFieldValue(record, Constants.ADMNI_FILE_ISDT), Constants.ADMNI_DATE_FORMAT, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Returns the trimmed value after '=' for the piece whose key matches exactly and
		/// case-sensitively. For example, "EDTN=3;UPDN=1" with "UPDN" gives "1". Pieces with no '='
		/// or more than one are ignored, an absent key gives null, and a key present twice makes
		/// SingleOrDefault throw.
		/// </summary>
		internal static string GetFieldValue(string record, string admniLineItem)
		{
			// ADMNI records are comma or semicolon separated.
			var parts = record.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
			var value = parts.Select(p => p.Split('='))
							 .Where(p => p.Length == 2 && p[0].Equals(admniLineItem))
							 .Select(p => p[1].Trim())
							 .SingleOrDefault();
			return value;
		}

		/// <param name="state">The state.</param>
		/// <param name="numberDone">The number done.</param>
		/// <param name="totalNumberToDo">The total number to do.</param>
		private void SendProgressStepMessage(ImportProgress.ImportState state, int numberDone = 0, int totalNumberToDo = 0)
		{
			// Reporting is optional; with no reporter, nothing is sent.
			if (_progress != null)
			{
				_progress.Report(new ImportProgress
				{
					NumberDone = numberDone,
					TotalToDo = totalNumberToDo,
					State = state,
				});
			}
		}

		#endregion Private methods
	}
}
