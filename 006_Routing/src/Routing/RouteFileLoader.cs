/*
 * Picks a reader for a route file and runs it. Each reader in a fixed list is asked whether it can
 * read the path; LoadRoutes tries the ones that accept it in list order, each on a freshly opened
 * stream, and returns the first successful result. Failures are collected so the final exception
 * says which readers recognised the file and why they failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Routing
{
    internal static class RouteFileLoader
    {
        /// <summary>
        /// Order matters: when several readers accept a file, the earliest one that parses without
        /// throwing wins.
        /// </summary>
        private static readonly List<IDocumentReader> SperryRouteImporters = new List<IDocumentReader>
        {
            new RouteParser(),
            new RecordParser(),
            new BinaryTrackReader(),
            new XmlRouteParser(),
            new RouteReader(),
            new SurveyParser(),
            new XmlTrackReader(),
            new StreamingXmlImporter(),
            new LegacyRecordFileReader(),
            new CachedSurveyParser(),
            new XmlRouteReader(),
            new ZipRouteReader(),
            new GpsTrackReader(),
            new FeedReader(),
            new SeriesXmlReader(),
            new SectionFileReader(),
            new RouteFileReader(),
            new IniRouteParser(),
            new CatalogReader(),
            new XDocumentImporter()
        };

        public static bool CanLoad(string filePath)
        {
            return SperryRouteImporters.Any(_ => _.CanRead(filePath));
        }

        public static List<Route5> LoadRoutes(string path)
        {
            // Null, blank or missing paths fail with a plain Exception before any reader is
            // consulted.
            if (string.IsNullOrWhiteSpace(path) || !new FileInfo(path).Exists)
            {
                throw new Exception($"Failed to open RRD file {path} for route import");
            }

            var importers = SperryRouteImporters.Where(_ => _.CanRead(path)).ToList();

            var errors = new List<Tuple<IDocumentReader, Exception>>();
            foreach (var importer in importers)
            {
                // The file is reopened for each attempt so every reader starts at the beginning,
                // and the stream is closed whether the reader returns or throws.
                using (var stream = File.OpenRead(path))
                {
                    try
                    {
                        return importer.ParseRecords(stream);
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new Tuple<IDocumentReader, Exception>(importer, ex));
                    }
                }
            }

            // One failing reader: its exception becomes the inner exception, with the reader's
            // type name and the error message in the text.
            if (errors.Count == 1)
            {
                var errorTest = errors[0].Item2;

                throw new InvalidDataException(
                    $"Importing Sperry RRD file at {path} failed. Detected file as a valid {errors[0].Item1.GetType().Name}, but an error occurred while importing the file: {errorTest.Message}",
                    errorTest);
            }
            // Several failing readers: all their exceptions go into an AggregateException, and the
            // message lists the reader type names in list order.
            if (errors.Count > 1)
            {
                var allErrorTypes = string.Join(", ", errors.Select(_ => _.Item1.GetType().Name));
                throw new InvalidDataException(
                    $"Importing Sperry RRD file at {path} failed. Detected file as a valid versions of {allErrorTypes}, but errors occurred while importing the file.",
                    new AggregateException(
                        $"Importing Sperry RRD file at {path} failed. Detected file as a valid versions of {allErrorTypes}, but errors occurred while importing the file.",
                        errors.Select(_ => _.Item2)));
            }

            // Reached only when no reader accepted the path.
            throw new InvalidDataException(
                $"Importing Sperry RRD file at {path} failed. Failed to detect file as any version of valid sperry RRD. Contact support if you believe this file is correct.");
        }
    }
}
