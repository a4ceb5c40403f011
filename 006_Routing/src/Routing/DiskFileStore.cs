using System.IO;

namespace Routing
{
	/// <summary>
	/// An <see cref="IFileStore"/> on a folder of the disk: paths are relative to the folder, and
	/// writing creates the folders a path needs and replaces the file.
	/// </summary>
	internal class DiskFileStore : IFileStore
	{
		private readonly string root;

		public DiskFileStore(string root)
		{
			this.root = root;
		}

		public bool Exists(string path)
		{
			return File.Exists(FullPath(path));
		}

		public Stream OpenRead(string path)
		{
			return new FileStream(FullPath(path), FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		public Stream OpenWrite(string path)
		{
			string fullPath = FullPath(path);
			Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
			return new FileStream(fullPath, FileMode.Create, FileAccess.Write);
		}

		public void Delete(string path)
		{
			File.Delete(FullPath(path));
		}

		private string FullPath(string path)
		{
			return Path.Combine(root, path);
		}
	}
}
