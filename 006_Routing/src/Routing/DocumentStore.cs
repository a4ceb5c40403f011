/*
 * Keeps one XML file per Guid under a root folder and hands out parsed Catalog objects through a
 * MemoCache built with LoadDocument as its loader. Save overwrites a file, optionally moving the
 * previous copy to a ".bak" name first, and DeleteAsync removes it; both then evict the id from
 * the cache. Loading, saving and the backup move share _LockObject, so within one store a parse
 * never overlaps a write.
 */
namespace Routing
{
	using System;
	using System.IO;
	using System.Threading.Tasks;
	using System.Xml;

	internal class DocumentStore
	{
		private string _RootPath;
		private MemoCache<Guid, Catalog> _Documents;
		private object _LockObject = new object();
		/// <summary>
		/// When true, each Save first renames the existing file to its ".bak" backup.
		/// </summary>
		private bool _DeleteCurrentFirst = true;

		public DocumentStore(string path)
		{
			_RootPath = path;
			if (!Directory.Exists(path))
			{
				var directoryInfo = Directory.CreateDirectory(path);
			}
			_Documents = new MemoCache<Guid, Catalog>(LoadDocument);
		}

		private string GetFilePath(Guid id)
		{
			// The file for an id is "<id>_$blob$.xml" directly in the root; the directory is
			// re-created on every call, so even Exists can bring back a root folder that was
			// removed.
			string path = Path.Combine(_RootPath, string.Format(@"{0}_$blob$.xml", id));

			Directory.CreateDirectory(Path.GetDirectoryName(path));

			return path;
		}

		public bool Exists(Guid id)
		{
			return File.Exists(GetFilePath(id));
		}

		public Catalog GetDocument(Guid id)
		{
			return _Documents[id];
		}

		internal FileStream OpenFile(Guid id)
		{
			return File.OpenRead(GetFilePath(id));
		}

		private Catalog LoadDocument(Guid id)
		{
			// Held so a parse never reads a file that Save is halfway through writing.
			lock (_LockObject)
			{
				string path = GetFilePath(id);
				if (!File.Exists(path))
				{
					throw new FileNotFoundException(string.Format(ResourceStrings.GetString(374681), ProductGuids.GetTypeName(id), path));
				}
				using (FileStream stream = OpenFile(id))
				{
					return Catalog.Load(stream);
				}
			}
		}

		public bool DeleteCurrentFileFirst
		{
			get { return _DeleteCurrentFirst; }
			set { _DeleteCurrentFirst = value; }
		}

		public void Save(Guid id, XmlDocument document)
		{
			lock (_LockObject)
			{
				if (_DeleteCurrentFirst)
				{
					MoveCurrentFile(id);
				}

				// retryCount runs from 0 through 10, so there are 11 tries; an IOException on the
				// last one is rethrown, and earlier ones wait briefly and retry.
				for (int retryCount = 0; retryCount <= 10; retryCount++)
				{
					try
					{
						using (FileStream stream = File.Open(GetFilePath(id), FileMode.Create))
						{
							document.Save(stream);
							// Leaving the loop from inside the using still disposes the stream, so
							// the file is closed before the cache eviction below.
							break;
						}
					}
					catch (IOException)
					{
						if (retryCount == 10)
						{
							throw;
						}

						System.Threading.Thread.SpinWait(50);
					}
				}
			}

			// Evict after the write so a later GetDocument parses the new file instead of
			// returning the stale cached copy. This runs outside the lock: the cache holds its
			// own lock while LoadDocument waits for this one.
			_Documents.Remove(id);
		}

		public void Save(Guid id, Stream data)
		{
			lock (_LockObject)
			{
				if (_DeleteCurrentFirst)
				{
					MoveCurrentFile(id);
				}

				for (int retryCount = 0; retryCount <= 10; retryCount++)
				{
					try
					{
						using (FileStream stream = File.Open(GetFilePath(id), FileMode.Create))
						{
							data.CopyTo(stream);
							break;
						}
					}
					catch (IOException)
					{
						if (retryCount == 10)
						{
							throw;
						}

						System.Threading.Thread.SpinWait(50);
					}
				}
			}

			_Documents.Remove(id);
		}

		private void MoveCurrentFile(Guid id)
		{
			// Any older backup is deleted and polled until gone, because File.Move fails if the
			// target exists; the second wait frees the original name before the caller recreates
			// it.
			string filePath = GetFilePath(id);
			string destPath = filePath + ".bak";
			if (File.Exists(filePath))
			{
                File.Delete(destPath);
                while (File.Exists(destPath))
                {
                    System.Threading.Thread.SpinWait(100);
                }
                File.Move(filePath, destPath);
                while (File.Exists(filePath))
                {
                    System.Threading.Thread.SpinWait(100);
                }
                var fileSecurity = new FileInfo(destPath).GetAccessControl();
                // Turning protection off lets the backup inherit access rules from its folder
                // instead of keeping only the rules it had as the live file.
                fileSecurity.SetAccessRuleProtection(false, false);
                new FileInfo(destPath).SetAccessControl(fileSecurity);
            }
		}

		internal async Task DeleteAsync(Guid id)
		{
			var path = GetFilePath(id); 
			var info 
				= new FileInfo(path);

			if (info.Exists)
			{
				info.Delete();
				// Polls every 100 ms until the file no longer shows up, so an Exists or Save right
				// after the await sees it missing; this path takes no lock.
				while (File.Exists(info.FullName))
				{
					await Task.Delay(100);
				}
			}

			_Documents.Remove(id);
		}

		public DateTime? GetUpdateDate(Guid id)
		{
			// Returns null for a missing file or a local outline; otherwise it loads through the
			// cache and reports the catalog's UpdateDate.
			if (!Exists(id))
			{
				return null;
			}

			Catalog document = GetDocument(id);
			if (document.IsLocalOutline)
			{
				return null;
			}

			return document.UpdateDate;
		}
	}
}
