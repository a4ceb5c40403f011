/*
 * Presents one catalogued cell as a rate record by pairing its descriptive metadata with the page
 * the catalog returns for its name. The page is looked up once, in the constructor, and kept.
 * Every other property reads the metadata when asked. The entry list is different: it measures the
 * cell's files on disk each time it is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Routing
{
	internal class CellSnapshot : IRateRecord
	{
		/// <summary>
		/// The catalog lookup happens only here, so a page added to the catalog later does not show
		/// up in an existing snapshot.
		/// </summary>
		public CellSnapshot(Catalog catalog, CellInfo info)
		{
			cellInfo = info;
			cell = catalog.FindPage(info.CellName);
		}

		public IDataSeries Cell
		{
			get
			{
				return cell;
			}
		}

		public MajorMinorVersion VersionNumber
		{
			get
			{
				return cellInfo.Version;
			}
		}

		public bool IsBase
		{
			get
			{
				return cellInfo.IsBase;
			}
		}

		public bool IsWithdrawal
		{
			get
			{
				// A missing withdrawal flag counts as not withdrawn.
				return cellInfo.IsWithdrawal.GetValueOrDefault(false);
			}
		}

		/// <summary>
		/// Returns exactly one entry, with a fixed label and the combined byte size of all the
		/// cell's files. For example, files of 100 and 250 bytes give 350, and no paths give 0.
		/// Each read opens fresh FileInfo objects, so a path that no longer exists makes
		/// FileInfo.Length throw FileNotFoundException.
		/// </summary>
		public IReadOnlyList<NamedSize> Entries
		{
			get
			{
				NamedSize[] entries = new NamedSize[1];

				string label = ResourceStrings.GetString(373752);
				IEnumerable<string> paths = cellInfo.FilePaths;
				// The delegate is created on first use, cached in a static field and reused after
				// that.
				Func<string, FileInfo> fileInfoFactory = Callbacks.FileInfoFactory ?? (Callbacks.FileInfoFactory = new Func<string, FileInfo>(Callbacks.Instance.CreateFileInfo));
				IEnumerable<FileInfo> files = Enumerable.Select(paths, fileInfoFactory);
				Func<FileInfo, long> lengthSelector = Callbacks.FileLengthSelector ?? (Callbacks.FileLengthSelector = new Func<FileInfo, long>(Callbacks.Instance.GetLength));
				long totalLength = Enumerable.Sum<FileInfo>(files, lengthSelector);
				NamedSize namedSize = new NamedSize(label, totalLength);
				entries[0] = namedSize;
				return new List<NamedSize>(entries).AsReadOnly();
			}
		}

		public DateTime? IssueDate
		{
			get
			{
				// Always returns a value, because the stored issue date is not nullable.
				return new DateTime?(cellInfo.IssueDate);
			}
		}

		public DateTime? ApplicationDate
		{
			get
			{
				return cellInfo.UADT;
			}
		}

		private CellInfo cellInfo;

		private IDataSeries cell;

		[Serializable]
		private sealed class Callbacks
		{
			public Callbacks()
			{
			}

			internal FileInfo CreateFileInfo(string path)
			{
				return new FileInfo(path);
			}

			internal long GetLength(FileInfo file)
			{
				return file.Length;
			}

			public static readonly Callbacks Instance = new Callbacks();

			public static Func<string, FileInfo> FileInfoFactory;

			public static Func<FileInfo, long> FileLengthSelector;
		}
	}
}
