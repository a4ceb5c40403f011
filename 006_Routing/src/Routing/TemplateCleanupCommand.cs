/*
 * Imports route plan templates into the template manager of a RouteOptionsViewModel, either from a
 * folder scan or from dropped files. Folder imports show a busy cursor and rename each file after
 * it is imported. Dropped files are imported where they are, and Busy is always false.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Routing
{
    class TemplateCleanupCommand : IAsyncItem
    {
        private RouteOptionsViewModel AssociatedVM;

        public TemplateCleanupCommand(RouteOptionsViewModel viewModel)
        {
            AssociatedVM = viewModel;
        }

        public string Name => ResourceStrings.GetString(45153);
        public string ErrorDisplayTarget => ErrorReport.TemplateErrorDisplayTarget;

        public bool Busy => false;

        public async Task CheckFolderAsync(string folder)
        {
            // Disposing the BusyCursor when the using block ends restores the cursor even when an
            // import or a rename throws.
            using (new BusyCursor())
            {
                foreach (var file in Directory.EnumerateFiles(
            folder, ResourceStrings.GetString(70816), SearchOption.TopDirectoryOnly))
                {
                    AssociatedVM.RoutePlanTemplatesManager.ImportTemplate(file);

                    File.Move(file, Path.ChangeExtension(file, ResourceStrings.GetString(459188)));
                }
            }
        }

        /// <summary>
        /// Templates are loaded straight into the manager, so the online check has nothing to do.
        /// </summary>
        public Task CheckOnlineAsync()
        {
            return Task.CompletedTask;
        }

        public void HandleDroppedFiles(string[] files)
        {
            // Only files with the resource extension are imported, compared case-insensitively,
            // and dropped files are not renamed.
            var imageFiles = files.Where(f => Path.GetExtension(f).Equals(ResourceStrings.GetString(40172), StringComparison.InvariantCultureIgnoreCase));

            foreach (var file in imageFiles)
            {
                AssociatedVM.RoutePlanTemplatesManager.ImportTemplate(file);
            }
        }
    }
}
