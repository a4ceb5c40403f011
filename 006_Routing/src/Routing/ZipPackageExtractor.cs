/*
 * Checks that a downloaded package has the expected format, extracts its zip data into the given
 * directory and returns an InstalledPackage for that directory, carrying the download's version.
 */
using System.IO;
using System.IO.Compression;

namespace Routing
{
    internal class ZipPackageExtractor : IReferenceResolver
    {
        public InstalledPackage Resolve(IPackageDownload ver, string versionRootPath)
        {
            // Extract the version package
            if (ver.Download.Format != DataPackageManager.VersionPackageFormat)
            {
                throw new InvalidDataException("Version package format is not supported");
            }

            using (var package = new ZipArchive(StreamExtensions.Rewind(ver.PackageData, true), ZipArchiveMode.Read))
            {
                package.ExtractToDirectory(versionRootPath);
            }

            return new InstalledPackage(ver.Download.Version, versionRootPath);
        }
    }
}
