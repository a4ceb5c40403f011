using System;
using System.IO;
using System.Threading;
using System.Globalization;

namespace Routing
{
    internal static class UpdatePathExtensions
    {
        /// <summary>
        /// Each Resolve method chains Add calls on the packager and returns the chain's result.
        /// This group is the base set that CreateArchive adds to every archive, whatever the flags.
        /// </summary>
        internal static ZipPackager ResolveRootPaths(this ZipPackager packager)
        {
            return packager
                .AddFile(ResourceStrings.GetString(45622))
                .AddFile(ResourceStrings.GetString(45647))
                .AddDirectory(ResourceStrings.GetString(9475))
                .AddExcludedDirectory(ResourceStrings.GetString(1861))
                .AddFile(ResourceStrings.GetString(45698));
        }

        internal static ZipPackager ResolveLogPaths(this ZipPackager packager)
        {
            return packager
                .AddDirectory(ResourceStrings.GetString(45739))
                .AddDirectory(ResourceStrings.GetString(45758))
                .AddExcludedDirectory(ResourceStrings.GetString(45783))
                .AddExcludedDirectory(ResourceStrings.GetString(45808));
        }

        internal static ZipPackager ResolveCachePaths(this ZipPackager packager)
        {
            return packager
                .AddFile(ResourceStrings.GetString(45843))
                .AddDirectory(ResourceStrings.GetString(45918))
                .AddDirectory(ResourceStrings.GetString(45943))
                .AddDirectory(ResourceStrings.GetString(45966))
                .AddExcludedDirectory(ResourceStrings.GetString(45999))
                .AddExcludedDirectory(ResourceStrings.GetString(46034));
        }

        internal static ZipPackager ResolveTempPaths(this ZipPackager packager)
        {
            return packager
                .AddExcludedDirectory(ResourceStrings.GetString(46075))
                .AddExcludedDirectory(ResourceStrings.GetString(46096))
                .AddExcludedDirectory(ResourceStrings.GetString(46121));
        }

        internal static ZipPackager ResolveBackupPaths(this ZipPackager packager)
        {
            return packager
                .AddDirectory(ResourceStrings.GetString(1924))
                .AddExcludedDirectory(ResourceStrings.GetString(1915));
        }

        /// <summary>
        /// The name is the time formatted with the invariant culture, so it does not depend on the
        /// user's locale, then a fixed part, then one suffix for each true flag in a fixed order,
        /// then a closing part. For example, clean and includeData true with the other two false
        /// gives time, fixed part, clean suffix, data suffix, closing part. The file goes in a
        /// fixed subfolder of dir.
        /// </summary>
        internal static string BuildArchiveFileName(string dir, DateTime time, bool clean, bool includeData, bool selectedTimeDefined, bool selectedMachinesDefined)
        {
            string backupFileName = time.ToString(ResourceStrings.GetString(16625), CultureInfo.InvariantCulture) + ResourceStrings.GetString(46138);
            if (clean)
                backupFileName += ResourceStrings.GetString(46155);
            if (includeData)
                backupFileName += ResourceStrings.GetString(46166);
            if (selectedTimeDefined)
                backupFileName += ResourceStrings.GetString(46179);
            if (selectedMachinesDefined)
                backupFileName += ResourceStrings.GetString(46204);
            backupFileName += ResourceStrings.GetString(3098);
            return Path.Combine(dir, ResourceStrings.GetString(46221), backupFileName);
        }

        public static string CreateArchive(string dir, string existingFramesDir, bool clean, bool includeData, bool selectedTimeDefined, bool selectedMachinesDefined)
        {
            var backtest = ResolveRootPaths(new ZipPackager(dir));
            // The holding snapshot is saved before any path groups are added. BackupHolding
            // catches its own failures, so a failed snapshot does not stop the archive.
            if (includeData)
            {
                BackupHolding(existingFramesDir);
            }
            if (clean)
            {
                ResolveLogPaths(backtest);
            }
            if (includeData)
            {
                var changeResults = ResolveCachePaths(backtest);
            }
            if (selectedTimeDefined)
            {
                ResolveTempPaths(backtest);
            }
            if (selectedMachinesDefined)
            {
                var changeResults = ResolveBackupPaths(backtest);
            }
            // The name is built from the current UTC time.
            var backupFile = BuildArchiveFileName(dir, DateTime.UtcNow, clean, includeData, selectedTimeDefined, selectedMachinesDefined);
            var backupPath = Path.GetDirectoryName(backupFile);
            // The whole output folder is deleted with its contents, so earlier archives in it are
            // removed. The loop spins until the folder is no longer reported, so that
            // CreateDirectory does not run while the delete is still pending.
            if (Directory.Exists(backupPath))
            {
                Directory.Delete(backupPath, recursive: true);
                while (Directory.Exists(backupPath))
                {
                    Thread.SpinWait(100);
                }
            }
            var info = Directory.CreateDirectory(backupPath);
            // FileMode.CreateNew throws if the file already exists. Because the folder was just
            // created again, it is empty at this point.
            using (var file = new FileStream(backupFile, FileMode.CreateNew))
            {
                backtest.WriteArchive(file);
                file.Close();
            }
            return backupFile;
        }

        /// <summary>
        /// Does nothing if the folder is missing. Otherwise it loads the holding from the folder,
        /// turns it into XML and saves it under a UTC-timestamped name in the resolver's backup
        /// directory.
        /// </summary>
        private static void BackupHolding(string existingFramesDir)
        {
            // The resolver is created outside the try block, so an exception here is not caught
            // and goes back to CreateArchive.
            var recentFileManager = new PathResolver(existingFramesDir);
            try
            {
                if (!Directory.Exists(existingFramesDir))
                {
                    return;
                }
                Directory.CreateDirectory(recentFileManager.BackupDirectory);
                var ds = new HoldingLoader(existingFramesDir);
                var xml = HoldingXml.HoldingToXml(ds.Holding);
                var time = DateTime.UtcNow;
                // Colons in the formatted time are replaced with dashes, because colons are not
                // allowed in Windows file names.
                var backupFile = Path.Combine(
                    recentFileManager.BackupDirectory,
                    time.ToString(ResourceStrings.GetString(33521), CultureInfo.InvariantCulture).Replace(':', '-') + ResourceStrings.GetString(46236));
                xml.Save(backupFile);
            }
            catch (Exception e)
            {
                // On any failure, a text file is written instead, with the same timestamp style
                // but a different ending, holding a fixed prefix and the exception text. If this
                // write fails too, the exception goes back to CreateArchive.
                var time = DateTime.UtcNow;
                File.WriteAllText(Path.Combine(
                    recentFileManager.BackupDirectory,
                    time.ToString(ResourceStrings.GetString(33521), CultureInfo.InvariantCulture).Replace(':', '-') + ResourceStrings.GetString(46261)), ResourceStrings.GetString(46310) + 
                        e.ToString());
            }
        }
    }
}
