// Stand-in for the commercial PDF library's merger (namespace ceTe.DynamicPDF.Merger): reads existing
// PDF files, appends their pages to a document, places a page of one PDF on a page of another, and
// fills and flattens a PDF's text form fields. The PDF work is handed on to PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ceTe.DynamicPDF.Forms;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using SharpDocument = PdfSharp.Pdf.PdfDocument;

namespace ceTe.DynamicPDF.Merger
{
    /// <summary>An existing PDF file, read into memory.</summary>
    public class PdfDocument
    {
        private List<PdfPage> pages;

        public PdfDocument(string filePath) : this(File.ReadAllBytes(filePath))
        {
        }

        /// <summary>Reads the whole stream, from its start when it can seek.</summary>
        public PdfDocument(Stream stream)
        {
            if (stream is MemoryStream memory)
            {
                Bytes = memory.ToArray();
                return;
            }
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                Bytes = copy.ToArray();
            }
        }

        public PdfDocument(byte[] data)
        {
            Bytes = data ?? throw new ArgumentNullException(nameof(data));
        }

        internal byte[] Bytes { get; }

        public IReadOnlyList<PdfPage> Pages => pages ?? (pages = ReadPages());

        private List<PdfPage> ReadPages()
        {
            SharpDocument document = PdfReader.Open(new MemoryStream(Bytes), PdfDocumentOpenMode.Import);
            List<PdfPage> list = new List<PdfPage>();
            for (int index = 0; index < document.PageCount; index++)
            {
                list.Add(new PdfPage(this, index, (float)document.Pages[index].Width.Point, (float)document.Pages[index].Height.Point));
            }
            return list;
        }
    }

    /// <summary>One page of an existing PDF file.</summary>
    public class PdfPage
    {
        internal PdfPage(PdfDocument document, int index, float width, float height)
        {
            Document = document;
            Index = index;
            Width = width;
            Height = height;
        }

        internal PdfDocument Document { get; }

        internal int Index { get; }

        public float Width { get; }

        public float Height { get; }
    }

    public class MergeOptions
    {
        public MergeOptions(bool all)
        {
            FormFields = all;
        }

        /// <summary>Whether the form fields of a merged file are kept.</summary>
        public bool FormFields { get; }
    }

    /// <summary>A page of an existing PDF drawn at a place and scale on another page.</summary>
    public class ImportedPageArea : PageElement
    {
        public ImportedPageArea(PdfPage page, float x, float y) : this(page, x, y, 1.0f)
        {
        }

        public ImportedPageArea(PdfPage page, float x, float y, float scale)
        {
            Page = page;
            X = x;
            Y = y;
            Scale = scale;
        }

        public PdfPage Page { get; }

        public float X { get; set; }

        public float Y { get; set; }

        public float Scale { get; set; }

        public float Width => Page.Width * Scale;

        public float Height => Page.Height * Scale;

        internal override void Draw(XGraphics graphics, float left, float top)
        {
            // The form stays open: PDFsharp copies its page when the target document is saved.
            XPdfForm form = XPdfForm.FromStream(new MemoryStream(Page.Document.Bytes));
            form.PageIndex = Page.Index;
            graphics.DrawImage(form, left + X, top + Y, Width, Height);
        }
    }

    /// <summary>A document that starts from the pages (and form) of an existing PDF or from nothing,
    /// and to which pages of other PDFs can be appended.</summary>
    public class MergeDocument : Document
    {
        private readonly PdfDocument basis;

        public MergeDocument()
        {
            Form = new Form(null);
        }

        public MergeDocument(PdfDocument document) : this(document, new MergeOptions(true))
        {
        }

        public MergeDocument(PdfDocument document, MergeOptions options)
        {
            basis = document;
            foreach (PdfPage page in document.Pages)
            {
                Pages.Add(new Page(page));
            }
            Form = new Form(options.FormFields ? document : null);
        }

        public Form Form { get; }

        /// <summary>Appends every page of the file; returns how many were appended.</summary>
        public int Append(PdfDocument document)
        {
            foreach (PdfPage page in document.Pages)
            {
                Pages.Add(new Page(page));
            }
            return document.Pages.Count;
        }

        public int Append(string filePath)
        {
            return Append(new PdfDocument(filePath));
        }

        /// <summary>Draws into a fresh copy of the first file, with the form filled (and flattened
        /// when asked), so its pages keep their fields; other pages are added after it.</summary>
        internal override SharpDocument CreateOutput(out int existingPages)
        {
            if (basis == null)
            {
                return base.CreateOutput(out existingPages);
            }
            SharpDocument output = PdfReader.Open(new MemoryStream(basis.Bytes), PdfDocumentOpenMode.Modify);
            Form.Apply(output);
            existingPages = output.PageCount;
            return output;
        }
    }
}
