using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;


namespace Routing
{
	/// <summary>
	/// Holds one downloaded file's path and the root it came from, and classifies the file by its
	/// name.
	/// </summary>
	[ComVisible(false)]
	internal class CachedFile
	{
		public CachedFile()
		{
		}

		public string FilePath
		{
			get
			{
				return this.filePath;
			}
			set
			{
				this.filePath = value;
			}
		}

		public string OriginalRoot
		{
			get
			{
				return this.originalRoot;
			}
			set
			{
				this.originalRoot = value;
			}
		}

		public string FileName
		{
			get
			{
				return Path.GetFileName(this.FilePath);
			}
		}

		public bool IsTextFile
		{
			get
			{
				// Files matching "v*.txt" (name starting with "v", ending in ".txt") are excluded.
				string name = Path.GetFileName(this.FilePath);
				if (name != null && name.StartsWith("v", StringComparison.OrdinalIgnoreCase) && name.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
				return GeneralExtensions.EqualsIgnoreCase(Path.GetExtension(this.FilePath), ".txt");
			}
		}

		public bool IsVersionFile
		{
			get
			{
				// Matches "v*.000.txt": a name starting with "v" and ending in ".000.txt".
				string name = Path.GetFileName(this.FilePath);
				return name != null && name.StartsWith("v", StringComparison.OrdinalIgnoreCase) && name.EndsWith(".000.txt", StringComparison.OrdinalIgnoreCase);
			}
		}

		public bool IsDeleteFile
		{
			get
			{
				return GeneralExtensions.EqualsIgnoreCase(Path.GetFileName(this.FilePath), "vdelete.000.txt");
			}
		}

		public bool IsNewChartFile
		{
			get
			{
				return GeneralExtensions.EqualsIgnoreCase(Path.GetFileName(this.FilePath), "vnewchart.000.txt");
			}
		}

		public bool IsUpdateFile
		{
			get
			{
				return GeneralExtensions.EqualsIgnoreCase(Path.GetFileName(this.FilePath), "vupdate.000.txt");
			}
		}

		public bool HasPackageId
		{
			get
			{
				return PackageReader.GetIdFromFileName(this.FilePath) != null;
			}
		}

		public bool IsCellFile
		{
			get
			{
				// A cell file has an eight-character base name and a three-digit numeric
				// extension, for example "ABCDEFGH.001".
				if (Path.GetFileNameWithoutExtension(this.FilePath).Length != 8)
				{
					return false;
				}
				string extension = Path.GetExtension(this.FilePath);
				if (extension.Length == 4)
				{
					int number;
					// TryParse also accepts a sign or spaces, so "+12" counts as numeric here.
					return int.TryParse(extension.Substring(1, 3), out number);
				}
				return false;
			}
		}

		public bool IsArchive
		{
			get
			{
				return GeneralExtensions.EqualsIgnoreCase(Path.GetExtension(this.FilePath), ".zip");
			}
		}

		/// <summary>
		/// The cell permit file of an exchange set.
		/// </summary>
		public bool IsPermit
		{
			get
			{
				return GeneralExtensions.EqualsIgnoreCase(this.FileName, "PERMIT.TXT");
			}
		}

		/// <summary>
		/// A special permit package, imported into the permit store.
		/// </summary>
		public bool IsSpecialPermit
		{
			get
			{
				return GeneralExtensions.EqualsIgnoreCase(Path.GetExtension(this.FilePath), ".pmt");
			}
		}

		/// <summary>
		/// The catalogue file that lists the contents of an exchange set.
		/// </summary>
		public bool IsManifest
		{
			get
			{
				return GeneralExtensions.EqualsIgnoreCase(this.FileName, "CATALOG.031");
			}
		}

		/// <summary>
		/// The folder holding a catalogue file is a transmittal.
		/// </summary>
		public bool IsTransmittalManifest
		{
			get
			{
				return this.IsManifest;
			}
		}

		/// <summary>
		/// An archive is extracted into a folder named after it.
		/// </summary>
		public string ExtractFolderName
		{
			get
			{
				return Path.GetFileNameWithoutExtension(this.FilePath);
			}
		}

		public bool IsInRoot(string root)
		{
			string directoryName = Path.GetDirectoryName(this.FilePath);
			// A root longer than the directory cannot be its prefix, and this check keeps
			// Substring from throwing.
			if (root.Length > directoryName.Length)
			{
				return false;
			}
			// This is a plain prefix test, so a root of "C:\a" also matches a directory "C:\ab".
			return GeneralExtensions.EqualsIgnoreCase(directoryName.Substring(0, root.Length), root);
		}

		private string filePath;

		private string originalRoot;
	}
}
