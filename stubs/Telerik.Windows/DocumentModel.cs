// Stand-in for the control suite's rich-text document model (namespaces Telerik.Windows.Documents.Model
// and .Model.Styles): a document of sections, paragraphs and inlines (spans and hyperlink range
// marks) with a style repository, as the route notes build and read it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Documents.Model.Styles;

namespace Telerik.Windows.Documents.Model
{
    /// <summary>Node of the document tree.</summary>
    public abstract class DocumentElement
    {
        public DocumentElement Parent { get; internal set; }

        internal virtual IList<DocumentElement> ChildElements => Array.Empty<DocumentElement>();

        public DocumentElement PreviousSibling => Sibling(-1);

        public DocumentElement NextSibling => Sibling(1);

        /// <summary>Every descendant of type T, in document order.</summary>
        public IEnumerable<T> EnumerateChildrenOfType<T>() where T : DocumentElement
        {
            foreach (DocumentElement child in ChildElements)
            {
                if (child is T match)
                {
                    yield return match;
                }
                foreach (T inner in child.EnumerateChildrenOfType<T>())
                {
                    yield return inner;
                }
            }
        }

        private DocumentElement Sibling(int offset)
        {
            if (Parent == null)
            {
                return null;
            }
            IList<DocumentElement> siblings = Parent.ChildElements;
            int index = siblings.IndexOf(this) + offset;
            return index >= 0 && index < siblings.Count ? siblings[index] : null;
        }
    }

    /// <summary>Child list of a document element; adding a child sets its parent.</summary>
    public class DocumentElementCollection<T> : Collection<T> where T : DocumentElement
    {
        private readonly DocumentElement owner;

        internal DocumentElementCollection(DocumentElement owner)
        {
            this.owner = owner;
        }

        internal IList<DocumentElement> AsElements => this.Cast<DocumentElement>().ToList();

        protected override void InsertItem(int index, T item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            item.Parent = owner;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }

    /// <summary>The document: its sections and its styles.</summary>
    public class RadDocument : DocumentElement
    {
        public RadDocument()
        {
            Sections = new DocumentElementCollection<Section>(this);
        }

        public DocumentElementCollection<Section> Sections { get; }

        public StyleRepository StyleRepository { get; } = new StyleRepository();

        internal override IList<DocumentElement> ChildElements => Sections.AsElements;
    }

    /// <summary>Section of a document: a list of blocks.</summary>
    public class Section : DocumentElement
    {
        public Section()
        {
            Blocks = new DocumentElementCollection<Block>(this);
        }

        public DocumentElementCollection<Block> Blocks { get; }

        public DocumentElementCollection<Block> Children => Blocks;

        internal override IList<DocumentElement> ChildElements => Blocks.AsElements;
    }

    /// <summary>Block-level element.</summary>
    public abstract class Block : DocumentElement
    {
    }

    /// <summary>Paragraph: a list of inlines, indented from the left.</summary>
    public class Paragraph : Block
    {
        public Paragraph()
        {
            Inlines = new DocumentElementCollection<Inline>(this);
        }

        public DocumentElementCollection<Inline> Inlines { get; }

        public DocumentElementCollection<Inline> Children => Inlines;

        public double LeftIndent { get; set; }

        internal override IList<DocumentElement> ChildElements => Inlines.AsElements;
    }

    /// <summary>Inline element of a paragraph.</summary>
    public abstract class Inline : DocumentElement
    {
    }

    /// <summary>Run of text with one style.</summary>
    public class Span : Inline
    {
        public Span()
        {
        }

        public Span(string text)
        {
            Text = text;
        }

        /// <summary>A span with the style of another; its text is not copied.</summary>
        public Span(Span styleSource)
        {
            StyleName = styleSource.StyleName;
            FontWeight = styleSource.FontWeight;
            FontStyle = styleSource.FontStyle;
        }

        public string Text { get; set; } = string.Empty;

        public string StyleName { get; set; }

        public FontWeight FontWeight { get; set; } = FontWeights.Normal;

        public FontStyle FontStyle { get; set; } = FontStyles.Normal;
    }

    /// <summary>Start mark of a hyperlink range; the spans up to the matching end mark are the link text.</summary>
    public class HyperlinkRangeStart : Inline
    {
        public int AnnotationID { get; set; }

        public HyperlinkInfo HyperlinkInfo { get; set; }
    }

    /// <summary>End mark of a hyperlink range.</summary>
    public class HyperlinkRangeEnd : Inline
    {
        public int AnnotationID { get; set; }
    }

    /// <summary>Target of a hyperlink.</summary>
    public class HyperlinkInfo
    {
        public string NavigateUri { get; set; }
    }

    /// <summary>Names of the styles every document has.</summary>
    public static class RadDocumentDefaultStyles
    {
        public const string HyperlinkStyleName = "Hyperlink";
    }

    /// <summary>Raised when a hyperlink of the document is clicked; Handled stops the default navigation.</summary>
    public class HyperlinkClickedEventArgs : EventArgs
    {
        public HyperlinkClickedEventArgs(string url)
        {
            URL = url;
        }

        public string URL { get; }

        public bool Handled { get; set; }
    }
}

namespace Telerik.Windows.Documents.Model.Styles
{
    public enum StyleType
    {
        Character,
        Paragraph,
        Table,
        Numbering
    }

    /// <summary>Text properties a character style sets.</summary>
    public class SpanProperties
    {
        public Color? ForeColor { get; set; }

        public Color? UnderlineColor { get; set; }
    }

    /// <summary>Named style, optionally based on another.</summary>
    public class StyleDefinition
    {
        public string Name { get; set; }

        public StyleType Type { get; set; }

        public string BasedOnName { get; set; }

        public SpanProperties SpanProperties { get; } = new SpanProperties();
    }

    /// <summary>The styles of a document, by name.</summary>
    public class StyleRepository : IEnumerable<StyleDefinition>
    {
        private readonly List<StyleDefinition> styles = new List<StyleDefinition>();

        public void Add(StyleDefinition style)
        {
            styles.RemoveAll(s => s.Name == style.Name);
            styles.Add(style);
        }

        public StyleDefinition GetValueOrNull(string name)
        {
            return styles.FirstOrDefault(s => s.Name == name);
        }

        public IEnumerator<StyleDefinition> GetEnumerator()
        {
            return styles.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
