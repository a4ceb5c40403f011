using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;

namespace Routing
{
    /// <summary>
    /// Dialog wrapper: PickFolder picks a folder, PickArchive picks an archive file, and either
    /// returns null when the user cancels.
    /// </summary>
    public class PathPicker : ITextTransform
    {

        public PathPicker()
        {
        }

        /// <summary>
        /// Navigate to a file
        /// </summary>
        public string PickArchive(string path)
        {
            // Configure Open File Dialogue
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog()
            {
                DefaultExt = ".zip",
                Filter = "Archived Swift Workspace|*.zip"
            };

            // If path exists
            if (File.Exists(path))
            {
                // Set initial directory to the path
                dialog.InitialDirectory = Path.GetDirectoryName(path);
            }
            // Checked after the file test, so a path that exists as a folder wins and is used
            // directly as the starting directory.
            if (Directory.Exists(path))
            {
                dialog.InitialDirectory = path;
            }

            // If Open dialogue is closed without selecting a file, return null
            if (dialog.ShowDialog() != true)
            {
                return null;
            }

            // Return path
            return dialog.FileName;
        }

        /// <summary>
        /// Navigate to a folder/directory
        /// </summary>
        public string PickFolder(string path)
        {
            // FolderBrowserDialog is disposable, so the using block releases it whether or not a
            // folder is chosen.
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = "Please select a folder.";
                // Preselects the given path; a path that does not exist simply opens at the
                // dialog's default location.
                dialog.SelectedPath = path;

                // Open the dialog and retrieve the selected folder - if OK is pressed...
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
        /// <summary>
        /// Test if the path exists as a file or folder
        /// </summary>
        public bool IsPathAcceptable(string path)
        {
            // Accepts either kind of path, so both the folder and the archive pickers can share
            // this check.
            return Directory.Exists(path) || File.Exists(path);
        }
    }
}
