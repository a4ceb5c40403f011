/*
 * Stores permits per Guid in a folder named after the id: one "<code>.xml" text file per permit
 * plus a "$permits$.xml" list describing them. AddPermit updates the list in memory and writes the
 * permit file, and callers persist the returned list with SavePermitList. Before an overwrite or
 * delete, the current file is copied to a ".bak" beside it. Writers share _LockObject; reads and
 * deletes take no lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
	internal class PermitStore
	{
		private string _RootPath;
		private readonly bool _AllVesselPermits;
		private object _LockObject = new object();

		public PermitStore(string path, bool allVesselPermits)
		{
			RootPath = path;
			_AllVesselPermits = allVesselPermits;
			if (!Directory.Exists(path))
			{
				var directoryInfo = Directory.CreateDirectory(path);
			}
		}

		public string RootPath
		{
			get { return _RootPath; }
			private set { _RootPath = value; }
		}

		internal bool AllVesselPermits
		{
			get { return _AllVesselPermits; }
		}

		public string GetPermitPath(Guid id, string code)
		{
			// Both path helpers create the id's folder as a side effect, so even HasPermit leaves
			// an empty folder behind for an unknown id.
			string path = Path.Combine(RootPath, id.ToString(), code + ".xml");

			Directory.CreateDirectory(Path.GetDirectoryName(path));

			return path;
		}

		public bool HasPermit(Guid id, string code)
		{
			return File.Exists(GetPermitPath(id, code));
		}

		public bool HasAnyPermit(Guid id)
		{
			// False both when no list file exists and when the list has no entries.
			var envelope = LoadPermitList(id);
			if (envelope != null)
			{
				return envelope.Permits.Any();
			}

			return false;
		}

		public PermitDocument LoadPermitList(Guid id)
		{
			string path = GetPermitsPath(id);

			if (!File.Exists(path))
			{
				return null;
			}
			using (FileStream stream = File.OpenRead(path))
			{
				return PermitDocument.Load(stream);
			}
		}

		public PermitReport LoadPermit(Guid id, string code)
		{
			string filePath = GetPermitPath(id, code);
			if (System.IO.File.Exists(filePath))
			{
				return PermitReport.FromFile(filePath);
			}
			else
			{
				return null;
			}
		}

		private string GetPermitsPath(Guid id)
		{
			string path = Path.Combine(RootPath, id.ToString(), @"$permits$.xml");

			var di = Directory.CreateDirectory(Path.GetDirectoryName(path));

			return path;
		}

		internal void SavePermitList(Guid id, PermitDocument envelope)
		{
			lock (_LockObject)
			{
				var filePath = GetPermitsPath(id);
				MoveCurrentFileAside(filePath);
				envelope.ToXml().Save(filePath);
			}
		}

		internal PermitDocument AddPermit(Guid id, Permit2 permit, PermitReport stream)
		{
			lock (_LockObject)
			{
				PermitDocument envelope 
					= LoadPermitList(id);

				if (envelope == null)
				{
					envelope = new PermitDocument();
				}

				Permit2 temp 
					= envelope.Permits.FirstOrDefault(p => p.UserPermit == permit.UserPermit);

				if (temp != null)
				{
					envelope.Permits.Remove(temp);
				}

				envelope.Permits.Add(permit);

				// The permit file is named by UserPermit, keeping the list entry and its file
				// keyed by the same code.
				var filePath = GetPermitPath(id, permit.UserPermit);

				MoveCurrentFileAside(filePath);

				// Eleven attempts, retryCount 0 to 10, spinning briefly after each IOException and
				// rethrowing the eleventh.
				for (int retryCount = 0; retryCount <= 10; retryCount ++)
				{
					try
					{
						File.WriteAllText(filePath, stream.BuildText());
						break;
					}
					catch (IOException)
					{
						if (retryCount == 10)
						{
							throw;
						}

						Thread.SpinWait(50);
					}
				}

				// The list has not been written to disk here; persisting it needs SavePermitList.
				return envelope;
			}
		}

		internal async Task DeletePermitAsync(Guid id, string code)
		{
			var path
				= GetPermitPath(id, code); 
			var info 
				= new FileInfo(path);

			if (info.Exists)
			{
				MoveCurrentFileAside(info.FullName);
				info.Delete();
				while(File.Exists(info.FullName))
				{
					await Task.Delay(100);
				}
			}
		}

		private void MoveCurrentFileAside(string filePath)
		{
			string destPath = filePath + ".bak";
			if (File.Exists(filePath))
			{
				File.Delete(destPath);
				while (File.Exists(destPath))
				{
					Thread.SpinWait(100);
				}
				// Copies rather than moves, so the original stays in place for the overwrite or
				// delete that follows; the old ".bak" is deleted first because File.Copy without
				// overwrite fails if the target exists.
				File.Copy(filePath, destPath);
                var fileSecurity = new FileInfo(destPath).GetAccessControl();
                fileSecurity.SetAccessRuleProtection(false, false);
                new FileInfo(destPath).SetAccessControl(fileSecurity);
            }
		}

		public void RemovePermitList(Guid id)
		{
			// A list file with zero permits makes HasAnyPermit false, so such a file is left on
			// disk.
			if (this.HasAnyPermit(id))
			{
				var path
					= GetPermitsPath(id);
				MoveCurrentFileAside(path);
				File.Delete(path);
			}
		}
	}
}
