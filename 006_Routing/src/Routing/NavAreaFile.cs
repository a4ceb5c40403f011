using System;
using System.IO;

namespace Routing
{
    /// <summary>
    /// One navigational area ('.lnd') file held on this machine.
    /// </summary>
    internal class NavAreaFile
    {
        public NavAreaFile(string fileName)
        {
            FileName = fileName;
            Name = Path.GetFileNameWithoutExtension(fileName);
            Modified = File.GetLastWriteTimeUtc(fileName);
        }

        /// <summary>
        /// The full path of the file.
        /// </summary>
        public string FileName { get; }

        public string Name { get; }

        public DateTime Modified { get; }
    }
}
