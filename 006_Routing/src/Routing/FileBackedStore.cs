/*
 * Keeps one block of text content and the date it was saved as two files side by side in one
 * subfolder of the root path. SaveContent writes the text file and then an XML file carrying the
 * date as an attribute. ReadContent and GetSavedAt read them back and return null when a file they
 * need is absent. PurgeAsync deletes both files. Before overwriting or deleting a file,
 * RemoveReadOnly copies it to a ".bak" sibling and changes the access rules on that copy.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Routing
{
    /// <summary>
    /// This class keeps content and the date it was saved in files below a root path
    /// </summary>
    public class FileBackedStore
    {

        private string _rootTempPath;

        /// <summary>
        /// Only SaveContent takes this lock, so two concurrent saves cannot interleave their writes
        /// of the content and date files.
        /// </summary>
        private object _lockObj = new object();
        public string RootPath
        {
            get { return _rootTempPath; }

            private set
            {
                _rootTempPath = value;
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="FileBackedStore"/> class.
        /// </summary>
        /// <param name="rootTempPath">The root temp path.</param>
        public FileBackedStore(string rootTempPath)
        {

            RootPath = rootTempPath;
            // The folder is created here, but the subfolder for the files is created later by the
            // path helpers.
            if (!System.IO.Directory.Exists(rootTempPath))
            {
                System.IO.DirectoryInfo dirInfo = System.IO.Directory.CreateDirectory(rootTempPath);
            }
        }

        #region Methods

        /// <summary>
        /// Both path helpers combine the same subfolder, so the content and date files always share
        /// a directory. CreateDirectory runs on every call and does nothing if the folder exists,
        /// so callers can write straight to the returned path.
        /// </summary>
        private string GetRawPathDay()
        {
			//make the path; make sure it exists; return the path
			string dayFile = System.IO.Path.Combine(RootPath, FileNames.TEMP_KSF_FILE_FOLDER, FileNames.RAW_KSF_DAY_JSON);
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(dayFile));
            return dayFile;
        }

        private string GetRawPathModified()
        {
            string modFile = System.IO.Path.Combine(RootPath, FileNames.TEMP_KSF_FILE_FOLDER, FileNames.RAW_KSF_MOD_XML);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(modFile));
            return modFile;
        }

        #region Cache-Related hooks

	    public bool HasStoredContent()
	    {
		    return System.IO.File.Exists(GetRawPathDay());
	    }

	    public string ReadContent()
	    {

		    string fileName = GetRawPathDay();
		    if (!System.IO.File.Exists(fileName))
		    {
			    return null;
		    }

		    return System.IO.File.ReadAllText(fileName);
	    }

	    public DateTime? GetSavedAt()
	    {
		    // A date is only reported when the content file exists too, so a leftover date file
		    // alone yields null.
		    if (!HasStoredContent())
		    {
			    return null;
		    }

		    string modFile = GetRawPathModified();
		    if (!System.IO.File.Exists(modFile))
		    {
			    return null;
		    }

		    XElement x = XElement.Load(modFile);

		    // The explicit cast gives null when the attribute is missing rather than throwing.
		    return (DateTime?)x.Attribute(SchemaValues.DateModifiedValue);
	    }

        internal void SaveContent(string data, DateTime lastUpdateDate)
        {

            lock (_lockObj)
            {
                string fileName = GetRawPathDay();
                RemoveReadOnly(fileName);

                // The content is written before the date file, so if the second write fails,
                // GetSavedAt still returns the previous date or null.
                System.IO.File.WriteAllText(fileName, data);

                string dateFile = GetRawPathModified();
                RemoveReadOnly(dateFile);

                //keep it in xml for speed/ease-of-use
                XElement modifiedDate = new XElement(SchemaValues.KsfDateModified);
                // The DateTime is stored in XML date form, which the DateTime? cast in GetSavedAt
                // parses back.
                modifiedDate.Add(new XAttribute(SchemaValues.DateModifiedValue, lastUpdateDate));
                modifiedDate.Save(dateFile);
            }
        }

        /// <summary>
        /// Deletes the stored content and its date file, waiting until both are gone
        /// </summary>
        /// <param name="id">the id</param>
        /// <param name="key">the key</param>
        internal async Task PurgeAsync(Guid id, string key)
        {
            System.IO.FileInfo dayFile = new System.IO.FileInfo(GetRawPathDay());
            if (dayFile.Exists)
            {
                RemoveReadOnly(dayFile.FullName);
                dayFile.Delete();
                // The loop polls every 100 ms and ends only once the file is gone, so when the
                // method returns neither file exists.
                while (System.IO.File.Exists(dayFile.FullName))
                {
                    await Task.Delay(100);
                }
            }

            System.IO.FileInfo modFile = new System.IO.FileInfo(GetRawPathModified());
            if (modFile.Exists)
            {
                RemoveReadOnly(modFile.FullName);
                modFile.Delete();
                while (System.IO.File.Exists(modFile.FullName))
                {
                    await Task.Delay(100);
                }
            }
        }
        #endregion

		#endregion

		/// <summary>
		/// Removes the read only attribute.
		/// </summary>
		/// <param name="filename">The filename.</param>
		private void RemoveReadOnly(string filename)
        {
            if (System.IO.File.Exists(filename))
            {
	            // For example, "a.json" is copied to "a.json.bak". File.Delete does not throw when
	            // that copy is absent, and the spin loop waits until an earlier copy is really
	            // gone so File.Copy does not fail on an existing target.
	            string newFilename = filename + ".bak";
                System.IO.File.Delete(newFilename);
                while (System.IO.File.Exists(newFilename))
                {
                    System.Threading.Thread.SpinWait(100);
                }
                System.IO.File.Copy(filename, newFilename);
                var accessControl = System.IO.FileSystemAclExtensions.GetAccessControl(new System.IO.FileInfo(newFilename));
                // Passing false for protection lets the copy inherit access rules from its parent
                // folder; existing explicit rules are kept.
                accessControl.SetAccessRuleProtection(false, false);
                System.IO.FileSystemAclExtensions.SetAccessControl(new System.IO.FileInfo(newFilename), accessControl);
            }
        }
	}
}
