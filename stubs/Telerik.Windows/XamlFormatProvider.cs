// Stand-in for the control suite's XAML format provider of rich-text documents
// (namespace Telerik.Windows.Documents.FormatProviders.Xaml): writes a document as XAML-style XML and
// reads it back, element for element, with the style repository.
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.Model.Styles;

namespace Telerik.Windows.Documents.FormatProviders.Xaml
{
    public class XamlFormatProvider
    {
        private static readonly XNamespace Ns = "http://schemas.telerik.com/2008/xaml/presentation";

        public string Export(RadDocument document)
        {
            // Only paragraphs are written here. Tables and other block kinds are dropped in this
            // stub, whereas Telerik's provider exports them.
            XElement root = new XElement(Ns + "RadDocument",
                new XElement(Ns + "RadDocument.StyleRepository", document.StyleRepository.Select(ExportStyle)),
                document.Sections.Select(section => new XElement(Ns + "Section",
                    section.Blocks.OfType<Paragraph>().Select(ExportParagraph))));
            return root.ToString(SaveOptions.DisableFormatting);
        }

        public RadDocument Import(string xaml)
        {
            XElement root = XElement.Parse(xaml);
            if (root.Name != Ns + "RadDocument")
            {
                throw new FormatException("Not a document: " + root.Name.LocalName);
            }
            RadDocument document = new RadDocument();
            foreach (XElement style in root.Elements(Ns + "RadDocument.StyleRepository").Elements(Ns + "StyleDefinition"))
            {
                document.StyleRepository.Add(ImportStyle(style));
            }
            foreach (XElement sectionElement in root.Elements(Ns + "Section"))
            {
                Section section = new Section();
                foreach (XElement paragraphElement in sectionElement.Elements(Ns + "Paragraph"))
                {
                    section.Blocks.Add(ImportParagraph(paragraphElement));
                }
                document.Sections.Add(section);
            }
            return document;
        }

        private static XElement ExportParagraph(Paragraph paragraph)
        {
            // LeftIndent is the only paragraph property written here. Telerik's provider also
            // writes spacing, alignment and the other paragraph properties.
            return new XElement(Ns + "Paragraph",
                new XAttribute("LeftIndent", paragraph.LeftIndent.ToString(CultureInfo.InvariantCulture)),
                paragraph.Inlines.Select(ExportInline));
        }

        private static XElement ExportInline(Inline inline)
        {
            switch (inline)
            {
                case Span span:
                    return new XElement(Ns + "Span",
                        new XAttribute("Text", span.Text ?? string.Empty),
                        span.StyleName == null ? null : new XAttribute("StyleName", span.StyleName),
                        new XAttribute("FontWeight", span.FontWeight.ToString()),
                        new XAttribute("FontStyle", span.FontStyle.ToString()));
                case HyperlinkRangeStart start:
                    return new XElement(Ns + "HyperlinkRangeStart",
                        new XAttribute("AnnotationID", start.AnnotationID),
                        new XAttribute("NavigateUri", start.HyperlinkInfo?.NavigateUri ?? string.Empty));
                case HyperlinkRangeEnd end:
                    return new XElement(Ns + "HyperlinkRangeEnd", new XAttribute("AnnotationID", end.AnnotationID));
                // Inlines other than spans and hyperlink range marks throw in this stub. Telerik's
                // provider exports images, fields and other inlines.
                default:
                    throw new NotSupportedException(inline.GetType().Name);
            }
        }

        private static Paragraph ImportParagraph(XElement element)
        {
            Paragraph paragraph = new Paragraph
            {
                LeftIndent = double.Parse((string)element.Attribute("LeftIndent") ?? "0", CultureInfo.InvariantCulture)
            };
            foreach (XElement inline in element.Elements())
            {
                paragraph.Inlines.Add(ImportInline(inline));
            }
            return paragraph;
        }

        private static Inline ImportInline(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "Span":
                    return new Span((string)element.Attribute("Text") ?? string.Empty)
                    {
                        StyleName = (string)element.Attribute("StyleName"),
                        FontWeight = (FontWeight)new FontWeightConverter().ConvertFromInvariantString((string)element.Attribute("FontWeight") ?? "Normal"),
                        FontStyle = (FontStyle)new FontStyleConverter().ConvertFromInvariantString((string)element.Attribute("FontStyle") ?? "Normal")
                    };
                case "HyperlinkRangeStart":
                    return new HyperlinkRangeStart
                    {
                        AnnotationID = (int)element.Attribute("AnnotationID"),
                        HyperlinkInfo = new HyperlinkInfo { NavigateUri = (string)element.Attribute("NavigateUri") }
                    };
                case "HyperlinkRangeEnd":
                    return new HyperlinkRangeEnd { AnnotationID = (int)element.Attribute("AnnotationID") };
                default:
                    throw new FormatException("Unknown inline: " + element.Name.LocalName);
            }
        }

        private static XElement ExportStyle(StyleDefinition style)
        {
            return new XElement(Ns + "StyleDefinition",
                new XAttribute("Name", style.Name ?? string.Empty),
                new XAttribute("Type", style.Type),
                style.BasedOnName == null ? null : new XAttribute("BasedOnName", style.BasedOnName),
                style.SpanProperties.ForeColor == null ? null : new XAttribute("ForeColor", style.SpanProperties.ForeColor.Value.ToString(CultureInfo.InvariantCulture)),
                style.SpanProperties.UnderlineColor == null ? null : new XAttribute("UnderlineColor", style.SpanProperties.UnderlineColor.Value.ToString(CultureInfo.InvariantCulture)));
        }

        private static StyleDefinition ImportStyle(XElement element)
        {
            StyleDefinition style = new StyleDefinition
            {
                Name = (string)element.Attribute("Name"),
                Type = (StyleType)Enum.Parse(typeof(StyleType), (string)element.Attribute("Type")),
                BasedOnName = (string)element.Attribute("BasedOnName")
            };
            string fore = (string)element.Attribute("ForeColor");
            string underline = (string)element.Attribute("UnderlineColor");
            if (fore != null)
            {
                style.SpanProperties.ForeColor = (Color)ColorConverter.ConvertFromString(fore);
            }
            if (underline != null)
            {
                style.SpanProperties.UnderlineColor = (Color)ColorConverter.ConvertFromString(underline);
            }
            return style;
        }
    }
}
