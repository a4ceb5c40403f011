/*
 * Keeps files for one provider under "<path>/<provider>", with a case-insensitive XML catalog
 * there recording a YearWeek per key. Write stores data only when it is newer than the catalog
 * entry and then records the new entry; Open returns a read stream and drops catalog entries whose
 * file has vanished.
 */
namespace Routing
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Runtime.CompilerServices;
	using System.Xml.Linq;

	internal class VersionedFileStore
	{
		private string basePath;
		private Guid _Provider;
		private object _LockObject = new object();
		private bool _RetainOldVersion = true;

		public VersionedFileStore(string path, Guid provider)
		{
			this.Provider = provider;
			this.basePath = Path.Combine(path, provider.ToString());
			Directory.CreateDirectory(basePath);
			
		}

		public Guid Provider
		{
			get { return _Provider; }
			private set { _Provider = value; }
		}

		public bool RetainOldVersions
		{
			get { return _RetainOldVersion; }
			set { _RetainOldVersion = value; }
		}

		private string GetLocalFile(string path)
		{
			return System.IO.Path.Combine(basePath, path);
		}

		private CaseInsensitiveXmlStore GetCatalog()
		{
			// A new catalog object is made on every call rather than kept in a field.
			return new CaseInsensitiveXmlStore(basePath);
		}

		public bool Contains(string path)
		{
			return GetCatalog().Contains(path);
		}

		public IEnumerable<string> ListKeys()
		{
			return GetCatalog().AllInstanceIds;
		}

		public YearWeek GetInfo(string path)
		{
			lock (_LockObject)
			{
				return GetCatalog().Get(path);
			}
		}
		public Stream Open(string path)
		{
			lock (_LockObject)
			{
				var catalog = GetCatalog();
				if (catalog.Contains(path))
				{
					var filePath = GetLocalFile(path);
					if (File.Exists(filePath))
					{
						return File.OpenRead(filePath);
					}
					else
					{
						// Drops a catalog entry whose file is gone; the caller still gets null.
						catalog.Remove(path);
					}
				}
			}

			return null;
		}
		public void Write(string path, YearWeek entry, Stream data)
		{
			lock (_LockObject)
			{
				// GetInfo takes the same lock again; Monitor locks are re-entrant on one thread,
				// so this does not block.
				var currentEntry = GetInfo(path);
				// Equal or older entries are ignored without error: a YearWeek that is not after
				// the stored one leaves both file and catalog unchanged.
				if (currentEntry == null || currentEntry.IsBefore(entry))
				{
					var filePath = GetLocalFile(path);
					if (File.Exists(filePath))
					{
						if(RetainOldVersions)
						{
							CopyCurrentFileToBackup(filePath);
						}
					}

					using (var out_stream = File.Create(filePath))
					{
						// Rewinds the input first, so data must be seekable; the catalog is
						// updated only after the copy completes.
						data.Seek(0, SeekOrigin.Begin);
						data.CopyTo(out_stream);
					}

					GetCatalog().Set(path, entry);
				}
			}
		}

		private void CopyCurrentFileToBackup(string localFile)
		{
			string target = localFile + ".bak";
			// The old backup is removed first because File.Move fails if the target exists, so
			// only one previous version is kept.
			File.Delete(target);
			File.Move(localFile, target);
		}
	}
}
