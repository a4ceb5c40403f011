namespace Routing
{
    using System.IO;

    /// <summary>
    /// Gathers each installed package into one folder per cell under the download folder, where
    /// ChartDownloadService.InstallDownloadedCellsAsync picks the cells up. Later versions
    /// overwrite files of the same name.
    /// </summary>
    internal class DirectoryInstaller : IEntryProcessor
    {
        private readonly PathResolver paths;

        public DirectoryInstaller(PathResolver paths)
        {
            this.paths = paths;
        }

        public void Process(InstalledPackage package)
        {
            string target = Path.Combine(paths.TempDownloadFolder, package.Version.Cell.Name);
            foreach (string file in Directory.EnumerateFiles(package.RootPath, "*", SearchOption.AllDirectories))
            {
                string destination = Path.Combine(target, Path.GetRelativePath(package.RootPath, file));
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                File.Copy(file, destination, true);
            }
            // The extracted copy is no longer needed once its files are gathered.
            package.DisposeAfterInstallation = true;
        }
    }
}
