/*
 * Creates a new, randomly named folder under the system temp path and deletes it with all its
 * contents on Dispose, or later from the finalizer if Dispose is never called.
 */
using System;
using System.IO;

namespace Routing
{
	internal class TempDirectory : IDisposable
	{
		private string root;

		public TempDirectory()
		{
			bool flag;
            do
			{
				this.Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
				flag = Directory.Exists(this.Root);
			}
			while (flag);
			Directory.CreateDirectory(this.Root);
		}
        
        public string Root
		{
			get 
			{
				return this.root;
			}
			private set
			{
				this.root = value;
			}
		}

		public void Dispose()
		{
			if (Directory.Exists(this.Root))
			{
				Directory.Delete(this.Root, true);
			}
		}

		~TempDirectory()
		{
			if (Directory.Exists(this.Root))
			{
				Directory.Delete(this.Root, true);
			}
		}
	}
}
