/*
 * Copies a series' cells into per-cell folders under the resolver's root and passes the series to
 * the chart download service, logging either one outcome per cell or one outcome for the whole
 * series. Build first checks the permit registry and the installed package versions, returning
 * early with a logged reason when a check fails. It then clears a series folder, copies each
 * cell's files and finally deletes that folder again.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Routing
{
	internal class CellExporter : IReportBuilder
	{
		public CellExporter(PathResolver pathResolver, string key, PermitRegistry permitRegistry, IPackageSource packageSource)
		{
			this.pathResolver = pathResolver;
			this.key = key;
			this.permitRegistry = permitRegistry;
			this.packageSource = packageSource;
		}

		public void Build(IDataSeries series, List<CellInfo> cells, Catalog catalog, ImportLogger logger)
		{
			// An empty list returns without logging anything.
			if (!cells.Any<CellInfo>())
			{
				return;
			}
			if (!this.permitRegistry.Matches(series))
			{
				logger.LogCellOutcome(series.Name, default(MajorMinorVersion), ImportLogger.ImportOutcome.Missing);
				return;
			}
			VersionSet installed = this.packageSource.GetPackage(series.Name);
			if (installed.HasBaseVersion)
			{
				// Only the last cell's version is compared. An installed latest version at or
				// above it marks the whole batch Superseded, and nothing is copied.
				if (installed.LatestVersion >= cells.Last<CellInfo>().Version)
				{
					logger.LogCellOutcome(series.Name, cells.Last<CellInfo>().Version, ImportLogger.ImportOutcome.Superseded);
					return;
				}
			}
			else if (!cells.Where((CellInfo cell) => cell.IsWithdrawal == true).Any<CellInfo>())
			{
				logger.LogCellOutcome(series.Name, default(MajorMinorVersion), ImportLogger.ImportOutcome.Withdrawn);
				return;
			}
			string seriesDirectory = this.GetSeriesDirectory(series.Name);
			// The folder is created first so that DeleteDirectory, which reads and sets its
			// attributes, finds it even when it did not exist before.
			DirectoryInfo directoryInfo = Directory.CreateDirectory(seriesDirectory);
			this.DeleteDirectory(seriesDirectory);
			// Busy-waits until the directory is no longer reported as existing, so new content is
			// not written while the delete is still pending.
			while (Directory.Exists(seriesDirectory))
			{
				Thread.SpinWait(100);
			}
			foreach (CellInfo cell in cells)
			{
				string cellDirectory = this.GetCellDirectory(cell);
				DirectoryInfo cellDirectoryInfo = Directory.CreateDirectory(cellDirectory);
				using (IEnumerator<string> enumerator = cell.FilePaths.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						string sourceFile = enumerator.Current;
						string fileName = Path.GetFileName(sourceFile);
						string dest = Path.Combine(cellDirectory, fileName);
						// Overwrite is on, so a file of the same name already in the folder is
						// replaced.
						File.Copy(sourceFile, dest, true);
					}
				}
				cell.SaveToDirectory(cellDirectory);
				// A null IsWithdrawal counts as not withdrawn and logs Imported.
				logger.LogCellResult(cell, cell.IsWithdrawal.GetValueOrDefault(false) ? ImportLogger.ImportOutcome.Withdrawn : ImportLogger.ImportOutcome.Imported);
			}
			string overlayName = ChartDownloadService.InstallDownloadedCell(this.pathResolver, this.key, series.Name, seriesDirectory);
			logger.LogNote(overlayName);
			this.DeleteDirectory(seriesDirectory);
		}

		private string GetSeriesDirectory(string seriesName)
		{
			return Path.Combine(this.pathResolver.Root, seriesName);
		}

		private string GetCellDirectory(CellInfo cell)
		{
			// Invariant culture keeps the numbers plain. For example, cell "AB000001" with edition
			// 4 and update 2 gives Root\AB000001\4\2.
			return Path.Combine(new string[]
			{
				this.pathResolver.Root,
				cell.CellName,
				cell.EditionNumber.ToString(CultureInfo.InvariantCulture),
				cell.UpdateNumber.ToString(CultureInfo.InvariantCulture)
			});
		}

		private void DeleteDirectory(string path)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(path);
			// Read-only and other attributes are reset on the folder and on every entry below it,
			// because a recursive delete fails on read-only files.
			directoryInfo.Attributes = FileAttributes.Normal;
			foreach (FileSystemInfo fileSystemInfo in directoryInfo.GetFileSystemInfos("*", SearchOption.AllDirectories))
			{
				fileSystemInfo.Attributes = FileAttributes.Normal;
			}
			directoryInfo.Delete(true);
		}

		private PathResolver pathResolver;

		private string key;

		private PermitRegistry permitRegistry;

		private IPackageSource packageSource;
	}
}
