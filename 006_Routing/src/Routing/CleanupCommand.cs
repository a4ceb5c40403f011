/*
 * Feeds files into a NavAreaViewModel, either picked up from a folder or dropped by the user. Both
 * paths go through ProcessDroppedFiles, which loads each file and renames it afterwards only for
 * folder imports. Busy is set for the whole run and cleared in a finally block, so a failing load
 * still releases it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Routing
{
    class CleanupCommand : IAsyncItem
    {
        private NavAreaViewModel AssociatedVM;

        public CleanupCommand(NavAreaViewModel viewModel)
        {
            AssociatedVM = viewModel;
        }

        public string Name => ResourceStrings.GetString(1861);
        public string ErrorDisplayTarget => ErrorReport.ErrorDisplayTarget;

        public bool Busy => AssociatedVM.Busy;

        public async Task CheckFolderAsync(string folder)
        {
            // Only top-level files that match the resource pattern are taken, and true marks them
            // for renaming once they are loaded.
            ProcessDroppedFiles(Directory.EnumerateFiles(
        folder, ResourceStrings.GetString(39715), SearchOption.TopDirectoryOnly), true);
        }

        public async Task CheckOnlineAsync()
        {
            try
            {
                AssociatedVM.Busy = true;
                await AssociatedVM.RefreshAsync();
            }
            finally
            {
                AssociatedVM.Busy = false;
            }
        }

        public void HandleDroppedFiles(string[] files)
        {
            // A dropped file qualifies only when both its name prefix and its extension match,
            // compared case-insensitively.
            var imageFiles = files.Where(f =>
                Path.GetFileName(f).StartsWith(ResourceStrings.GetString(459171), StringComparison.InvariantCultureIgnoreCase)
                && Path.GetExtension(f).Equals(ResourceStrings.GetString(3098), StringComparison.InvariantCultureIgnoreCase));
            if (!imageFiles.Any())
                return;

            ProcessDroppedFiles(imageFiles, false);
        }

        private void ProcessDroppedFiles(IEnumerable<string> imageFiles, bool imported)
        {
            if (!imageFiles.Any())
                return;

            try
            {
                AssociatedVM.Busy = true;

                foreach (var file in imageFiles)
                {
                    AssociatedVM.Load(file);

                    if (imported)
                        File.Move(file, Path.ChangeExtension(file, ResourceStrings.GetString(45124)));
                }
            }
            finally
            {
                AssociatedVM.Busy = false;
            }
        }
    }
}
