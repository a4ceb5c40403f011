// Stand-in for the commercial PDF library's document model (namespace ceTe.DynamicPDF): documents of
// pages, each page a size with margins and a list of elements placed relative to its body (the area
// inside the margins), an optional template drawn behind every page, and the standard fonts. Drawing
// a document hands the PDF work on to PDFsharp.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using SharpDocument = PdfSharp.Pdf.PdfDocument;
using SharpPage = PdfSharp.Pdf.PdfPage;

namespace ceTe.DynamicPDF
{
    /// <summary>
    /// The enum has only Letter, Legal and A4, unlike the library's PageSize, which offers many
    /// more sizes.
    /// </summary>
    public enum PageSize
    {
        Letter,
        Legal,
        A4
    }

    public enum PageOrientation
    {
        Portrait,
        Landscape
    }

    public enum TextAlign
    {
        Left,
        Center,
        Right,
        /// <summary>
        /// In this stub Justify is drawn like Left, because TextLayout.Draw moves only Center and
        /// Right lines, while the library spreads each justified line to the full width.
        /// </summary>
        Justify
    }

    public enum LineStyle
    {
        Solid,
        Dash,
        Dots,
        None
    }

    /// <summary>A colour by its red, green and blue parts.</summary>
    public class RgbColor
    {
        public RgbColor(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; }

        public byte Green { get; }

        public byte Blue { get; }

        public static RgbColor Black => new RgbColor(0, 0, 0);

        internal XColor ToXColor()
        {
            return XColor.FromArgb(Red, Green, Blue);
        }
    }

    /// <summary>A standard font: a family and a face.</summary>
    public class Font
    {
        private Font(bool bold, bool italic)
        {
            Bold = bold;
            Italic = italic;
        }

        public static Font Helvetica { get; } = new Font(false, false);

        public static Font HelveticaBold { get; } = new Font(true, false);

        public static Font HelveticaOblique { get; } = new Font(false, true);

        internal bool Bold { get; }

        internal bool Italic { get; }

        internal XFont ToXFont(float size, bool underline = false)
        {
            FontResolver.Install();
            XFontStyleEx style = (Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular)
                | (Italic ? XFontStyleEx.Italic : XFontStyleEx.Regular)
                | (underline ? XFontStyleEx.Underline : XFontStyleEx.Regular);
            // Each face is drawn with a TrueType file that FontResolver finds on this machine and
            // embeds in the PDF, unlike the library, whose standard Helvetica needs no font file
            // and is not embedded.
            return new XFont("Helvetica", size, style);
        }
    }

    /// <summary>A standard font family, for formatted text that switches between its faces.</summary>
    public class FontFamily
    {
        private FontFamily(Font regular, Font bold, Font italic)
        {
            Regular = regular;
            Bold = bold;
            Italic = italic;
        }

        public static FontFamily Helvetica { get; } = new FontFamily(Font.Helvetica, Font.HelveticaBold, Font.HelveticaOblique);

        public Font Regular { get; }

        public Font Bold { get; }

        public Font Italic { get; }
    }

    /// <summary>Size and margins of a page; Body is the area inside the margins.</summary>
    public class PageDimensions
    {
        private const float DefaultMargin = 50;

        public PageDimensions() : this(PageSize.Letter, PageOrientation.Portrait)
        {
        }

        public PageDimensions(PageSize size, PageOrientation orientation)
        {
            float width;
            float height;
            switch (size)
            {
                case PageSize.Legal:
                    width = 612;
                    height = 1008;
                    break;
                case PageSize.A4:
                    width = 595;
                    height = 842;
                    break;
                default:
                    width = 612;
                    height = 792;
                    break;
            }
            Width = orientation == PageOrientation.Portrait ? width : height;
            Height = orientation == PageOrientation.Portrait ? height : width;
            TopMargin = BottomMargin = LeftMargin = RightMargin = DefaultMargin;
        }

        public PageDimensions(float width, float height)
        {
            Width = width;
            Height = height;
            TopMargin = BottomMargin = LeftMargin = RightMargin = DefaultMargin;
        }

        public float Width { get; set; }

        public float Height { get; set; }

        public float TopMargin { get; set; }

        public float BottomMargin { get; set; }

        public float LeftMargin { get; set; }

        public float RightMargin { get; set; }

        public PageBody Body => new PageBody(Width - LeftMargin - RightMargin, Height - TopMargin - BottomMargin);
    }

    /// <summary>The area of a page inside its margins.</summary>
    public class PageBody
    {
        internal PageBody(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }

        public float Height { get; }
    }

    /// <summary>Something drawn on a page, placed relative to the page body.</summary>
    public abstract class PageElement
    {
        internal abstract void Draw(XGraphics graphics, float left, float top);
    }

    /// <summary>Elements drawn in the order added.</summary>
    public class Group : IEnumerable<PageElement>
    {
        private readonly List<PageElement> elements = new List<PageElement>();

        public void Add(PageElement element)
        {
            elements.Add(element);
        }

        public int Count => elements.Count;

        public IEnumerator<PageElement> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void Draw(XGraphics graphics, PageDimensions dimensions)
        {
            foreach (PageElement element in elements)
            {
                element.Draw(graphics, dimensions.LeftMargin, dimensions.TopMargin);
            }
        }
    }

    /// <summary>Elements drawn behind every page of a document.</summary>
    public class Template
    {
        public Group Elements { get; } = new Group();
    }

    /// <summary>A page: new, or taken from an existing PDF (then its elements are drawn over it).</summary>
    public class Page
    {
        public Page() : this(new PageDimensions())
        {
        }

        public Page(PageSize size) : this(new PageDimensions(size, PageOrientation.Portrait))
        {
        }

        public Page(PageSize size, PageOrientation orientation) : this(new PageDimensions(size, orientation))
        {
        }

        public Page(PageDimensions dimensions)
        {
            Dimensions = dimensions;
        }

        internal Page(Merger.PdfPage source) : this(new PageDimensions(source.Width, source.Height) { TopMargin = 0, BottomMargin = 0, LeftMargin = 0, RightMargin = 0 })
        {
            Source = source;
        }

        public PageDimensions Dimensions { get; }

        public Group Elements { get; } = new Group();

        internal Merger.PdfPage Source { get; }
    }

    /// <summary>The pages of a document; Add returns the index of the page added.</summary>
    public class PageList : IEnumerable<Page>
    {
        private readonly List<Page> pages = new List<Page>();

        public int Add(Page page)
        {
            pages.Add(page);
            return pages.Count - 1;
        }

        public Page this[int index] => pages[index];

        public int Count => pages.Count;

        public IEnumerator<Page> GetEnumerator()
        {
            return pages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A PDF document built page by page.</summary>
    public class Document
    {
        public PageList Pages { get; } = new PageList();

        public Template Template { get; set; }

        /// <summary>Writes the document as a PDF file.</summary>
        public void Draw(string filePath)
        {
            File.WriteAllBytes(filePath, Draw());
        }

        /// <summary>The document as PDF bytes.</summary>
        public byte[] Draw()
        {
            FontResolver.Install();
            int firstPage;
            SharpDocument output = CreateOutput(out firstPage);
            Dictionary<Merger.PdfDocument, SharpDocument> imports = new Dictionary<Merger.PdfDocument, SharpDocument>();
            for (int index = 0; index < Pages.Count; index++)
            {
                Page page = Pages[index];
                SharpPage target;
                bool imported = page.Source != null;
                if (index < firstPage)
                {
                    target = output.Pages[index];
                }
                else if (imported)
                {
                    if (!imports.TryGetValue(page.Source.Document, out SharpDocument source))
                    {
                        source = PdfReader.Open(new MemoryStream(page.Source.Document.Bytes), PdfDocumentOpenMode.Import);
                        imports.Add(page.Source.Document, source);
                    }
                    target = output.AddPage(source.Pages[page.Source.Index]);
                }
                else
                {
                    target = output.AddPage();
                    target.Width = XUnit.FromPoint(page.Dimensions.Width);
                    target.Height = XUnit.FromPoint(page.Dimensions.Height);
                }
                if (Template != null && Template.Elements.Count > 0)
                {
                    using (XGraphics graphics = XGraphics.FromPdfPage(target, imported ? XGraphicsPdfPageOptions.Prepend : XGraphicsPdfPageOptions.Append))
                    {
                        Template.Elements.Draw(graphics, page.Dimensions);
                    }
                }
                if (page.Elements.Count > 0)
                {
                    using (XGraphics graphics = XGraphics.FromPdfPage(target, XGraphicsPdfPageOptions.Append))
                    {
                        page.Elements.Draw(graphics, page.Dimensions);
                    }
                }
            }
            using (MemoryStream stream = new MemoryStream())
            {
                output.Save(stream, false);
                return stream.ToArray();
            }
        }

        /// <summary>The PDFsharp document to draw into, and how many of its pages are already there.</summary>
        internal virtual SharpDocument CreateOutput(out int existingPages)
        {
            existingPages = 0;
            return new SharpDocument();
        }
    }
}
