/*
 * Loads a QC package either from an unpacked folder or from a .qcpackage zip, parses its
 * package.xml into a MissionForm, and lists the PDFs it holds by file-name prefix. The constructor
 * decides which kind of source it is. A folder counts only when Document.pdf, package.xml and
 * XSOutput.xml all sit in it, which also marks the source as in development; otherwise the path
 * must be a .qcpackage file whose archive has all three entries. Each document getter repeats the
 * folder-or-zip test on Root.
 */
using ceTe.DynamicPDF.Merger;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Telerik.Windows.Controls.GridView;

namespace Routing
{
    class DocumentSource
    {
        /// <summary>
        /// Either a package folder or a .qcpackage file path; it is read again on each document
        /// request rather than cached.
        /// </summary>
        private string Root;

        public DocumentSource(string root)
        {
            Root = root;
            if (Directory.Exists(Root))
            {
                if (File.Exists(Path.Combine(Root, "Document.pdf")))
                {
                    if (File.Exists(Path.Combine(Root, "package.xml")))
                    {
                        if (File.Exists(Path.Combine(Root, "XSOutput.xml")))
                        {
                            Data = MissionForm.LoadFile(Path.Combine(Root, "package.xml"));
                            _isInDevelopment = true;
                            return;
                        }
                    }
                }
            }
            // File.Exists is false for a directory, so a folder missing any of the three files
            // falls through to the exception below.
            if (File.Exists(Root))
            {
                if (Path.GetExtension(Root).Equals(".qcpackage", StringComparison.InvariantCultureIgnoreCase))
                {
                    using (FileStream fileStream = File.OpenRead(Root))
                    {
                        using (ZipArchive archive = new ZipArchive(fileStream))
                        {
                            ZipArchiveEntry pdfEntry = ZipArchiveExtensions.FindEntry(archive, "Document.pdf");
                            ZipArchiveEntry packageEntry = ZipArchiveExtensions.FindEntry(archive, "package.xml");
                            ZipArchiveEntry xsOutputEntry = ZipArchiveExtensions.FindEntry(archive, "XSOutput.xml");
                            if (pdfEntry != null && packageEntry != null && xsOutputEntry != null)
                            {
                                Data = MissionForm.FromZipEntry(packageEntry);
                                return;
                            }
                        }
                    }
                }
            }
            throw new FormatException("Wrong QCSheet package format. " + Root);
        }

        /// <summary>
        /// A file named Pkg.qcpackage and a folder named Pkg both give "Pkg".
        /// </summary>
        public string Name
        {
            get
            {
                return Path.GetFileNameWithoutExtension(Root);
            }
        }

        public MissionForm Data { get; private set; }

        /// <summary>
        /// Set only by the folder branch of the constructor, so zip packages report false.
        /// </summary>
        private readonly bool _isInDevelopment;

        public bool IsInDevelopment
        {
            get
            {
                return _isInDevelopment;
            }
        }

        public void Reload()
        {
            Data = MissionForm.LoadFile(Path.Combine(Root, "package.xml"));
        }

        /// <summary>
        /// First throws InvalidOperationException when no TestData_ PDF exists, whereas the method
        /// below returns null when no TestDataBs_ PDF exists.
        /// </summary>
        public PdfDocument GetFirstDocument()
        {
            return GetDocuments("TestData_").First();
        }

        public PdfDocument GetFirstDocumentOrDefault()
        {
            return GetDocuments("TestDataBs_").FirstOrDefault();
        }

        public List<PdfDocument> GetDocuments()
        {
            return GetDocuments("Sample_");
        }

        public List<PdfDocument> GetEntryDocuments()
        {
            return GetDocuments("Scope_");
        }

        private List<PdfDocument> GetDocuments(string prefix)
        {
            if (Directory.Exists(Root))
            {
                // Sorting uses the default string comparer, so Sample_10.pdf comes before
                // Sample_2.pdf.
                return Directory.EnumerateFiles(Root, prefix + "*.pdf").OrderBy(x => Path.GetFileName(x)).Select(x => new PdfDocument(x)).ToList();
            }
            using (FileStream fileStream = File.OpenRead(Root))
            {
                using (ZipArchive archive = new ZipArchive(fileStream))
                {
                    return archive.Entries.Where(o => o.Name.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase) && o.Name.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase)).OrderBy(o => o.Name).Select(o =>
                    {
                        // Each entry is copied into memory because the archive and file stream are
                        // disposed once this method returns. The buffer is presized from the
                        // entry's uncompressed length.
                        MemoryStream memoryStream = new MemoryStream((int)o.Length);
                        using(Stream stream = o.Open())
                        {
                            stream.CopyTo(memoryStream);
                            return new PdfDocument(memoryStream);
                        }
                    }).ToList();
                }
            }
        }
    }
}
