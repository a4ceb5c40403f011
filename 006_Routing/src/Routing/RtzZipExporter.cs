/*
 * Packs a route into a zip archive. It writes the route as plain RTZ XML into a working folder
 * named after the target file, compresses that folder to a ".rtzp" file beside it, then removes
 * the XML file and the folder.
 */
using System.IO;
using System.IO.Compression;
using Zalvedor.RouteFormats;

namespace Routing
{
    class RtzZipExporter : ILogWriter
    {
        public RtzZipExporter()
        {
        }

        public void Write(Route5 route, string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            // For a target "routes\a.rtzp" the folder is "routes\a", the XML is "routes\a\a.xml"
            // and the archive is "routes\a.rtzp", whatever extension the given path had.
            string dirPath = Path.Combine(Path.GetDirectoryName(path), name);
            DirectoryInfo directoryInfo = Directory.CreateDirectory(dirPath);

            RtzExporter rtzExporter = new RtzExporter(FileFormat.Rtz);
            string text = Path.Combine(dirPath, name + ".xml");
            rtzExporter.Write(route, text);
            string sourceDirectoryName = dirPath;
            // CreateFromDirectory throws if the ".rtzp" file already exists, so any earlier
            // archive at that path is replaced.
            File.Delete(sourceDirectoryName + ".rtzp");
            ZipFile.CreateFromDirectory(sourceDirectoryName, sourceDirectoryName + ".rtzp");
            File.Delete(text);
            Directory.Delete(dirPath);
        }
    }
}
