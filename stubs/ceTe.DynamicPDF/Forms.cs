// Stand-in for the commercial PDF library's form support (namespace ceTe.DynamicPDF.Forms): the text
// fields of a PDF's interactive form, filled by name; on output the form is kept or flattened (each
// value drawn into its field's box on the page and the fields removed). The PDF work is handed on to
// PDFsharp.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;
using SharpDocument = PdfSharp.Pdf.PdfDocument;

namespace ceTe.DynamicPDF.Forms
{
    public enum FormOutput
    {
        Retain,
        Flatten,
        Remove
    }

    /// <summary>A field of the form.</summary>
    public class FormField
    {
        internal FormField(string name, string fullName, string value)
        {
            Name = name;
            FullName = fullName;
            Value = value;
        }

        /// <summary>The field's own (partial) name.</summary>
        public string Name { get; }

        /// <summary>The names of the field and its parents, joined by dots.</summary>
        public string FullName { get; }

        public string Value { get; set; }
    }

    /// <summary>A text field; MaximumLength is -1 when the field sets no limit.</summary>
    public class TextField : FormField
    {
        internal TextField(string name, string fullName, string value, int maximumLength, bool multiline)
            : base(name, fullName, value)
        {
            MaximumLength = maximumLength;
            Multiline = multiline;
        }

        public int MaximumLength { get; }

        public bool Multiline { get; }
    }

    public class FormFieldList : IEnumerable<FormField>
    {
        private readonly List<FormField> fields;

        internal FormFieldList(List<FormField> fields)
        {
            this.fields = fields;
        }

        /// <summary>The field by full name, else by its own name; null when there is none.</summary>
        public FormField this[string name] =>
            fields.FirstOrDefault(f => f.FullName == name) ?? fields.FirstOrDefault(f => f.Name == name);

        public FormField this[int index] => fields[index];

        public int Count => fields.Count;

        public IEnumerable<TextField> GetTextFields()
        {
            return fields.OfType<TextField>().ToList();
        }

        public IEnumerator<FormField> GetEnumerator()
        {
            return fields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The interactive form of a merged PDF.</summary>
    public class Form
    {
        private const int MultilineFlag = 1 << 12;
        private static readonly Regex FontSize = new Regex(@"(\d+(\.\d+)?)\s+Tf");

        internal Form(Merger.PdfDocument source)
        {
            List<FormField> list = new List<FormField>();
            if (source != null)
            {
                SharpDocument document = PdfReader.Open(new MemoryStream(source.Bytes), PdfDocumentOpenMode.Modify);
                foreach (PdfDictionary field in TerminalFields(document))
                {
                    // Only string values are read. A value stored as a PDF name, as check boxes
                    // and radio buttons hold theirs, gives null here.
                    string value = Inherited(field, "/V") is PdfString text ? text.Value : null;
                    // Only text fields get their own class in this stub. Check boxes, radio
                    // buttons, lists and buttons all become a plain FormField, whereas DynamicPDF
                    // gives each kind of field its own class.
                    if (Inherited(field, "/FT") is PdfName type && type.Value == "/Tx")
                    {
                        int flags = Inherited(field, "/Ff") is PdfInteger ff ? ff.Value : 0;
                        int maxLength = Inherited(field, "/MaxLen") is PdfInteger max ? max.Value : -1;
                        list.Add(new TextField(field.Elements.GetString("/T"), FullName(field), value, maxLength, (flags & MultilineFlag) != 0));
                    }
                    else
                    {
                        list.Add(new FormField(field.Elements.GetString("/T"), FullName(field), value));
                    }
                }
            }
            Fields = new FormFieldList(list);
        }

        public FormFieldList Fields { get; }

        public FormOutput Output { get; set; } = FormOutput.Retain;

        /// <summary>Writes the field values into the document, then keeps, flattens or removes the form.</summary>
        internal void Apply(SharpDocument document)
        {
            Dictionary<string, PdfDictionary> byName = TerminalFields(document).ToDictionary(FullName, f => f);
            foreach (FormField field in Fields)
            {
                if (field.Value != null && byName.TryGetValue(field.FullName, out PdfDictionary target))
                {
                    target.Elements["/V"] = new PdfString(field.Value);
                }
            }
            if (Output == FormOutput.Retain)
            {
                if (Fields.Count > 0)
                {
                    document.AcroForm.Elements["/NeedAppearances"] = new PdfBoolean(true);
                }
                return;
            }
            foreach (PdfPage page in document.Pages)
            {
                PdfArray annotations = page.Elements.GetArray("/Annots");
                if (annotations == null)
                {
                    continue;
                }
                List<PdfDictionary> widgets = annotations.Elements.Select(Resolve)
                    .Where(a => a != null && a.Elements.GetName("/Subtype") == "/Widget").ToList();
                if (Output == FormOutput.Flatten && widgets.Count > 0)
                {
                    using (XGraphics graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
                    {
                        foreach (PdfDictionary widget in widgets)
                        {
                            DrawValue(graphics, page, widget);
                        }
                    }
                }
                for (int index = annotations.Elements.Count - 1; index >= 0; index--)
                {
                    if (widgets.Contains(Resolve(annotations.Elements[index])))
                    {
                        annotations.Elements.RemoveAt(index);
                    }
                }
            }
            document.Internals.Catalog.Elements.Remove("/AcroForm");
        }

        /// <summary>Draws a text field's value into the widget's box, in the size the field asks for
        /// (a size of 0 fits the box height), wrapped when the field is multi-line.</summary>
        private static void DrawValue(XGraphics graphics, PdfPage page, PdfDictionary widget)
        {
            // Flattening draws only the values of text fields. Other fields lose their look when
            // they are removed, whereas DynamicPDF flattens them as they appear.
            if (!(Inherited(widget, "/FT") is PdfName type) || type.Value != "/Tx" || !(Inherited(widget, "/V") is PdfString value) || value.Value.Length == 0)
            {
                return;
            }
            PdfRectangle rect = widget.Elements.GetRectangle("/Rect");
            double height = Math.Abs(rect.Y2 - rect.Y1);
            double width = Math.Abs(rect.X2 - rect.X1);
            string appearance = Inherited(widget, "/DA") is PdfString da ? da.Value : string.Empty;
            Match match = FontSize.Match(appearance);
            double size = match.Success ? double.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) : 0;
            bool multiline = Inherited(widget, "/Ff") is PdfInteger ff && (ff.Value & MultilineFlag) != 0;
            if (size <= 0)
            {
                size = multiline ? 10 : Math.Max(4, Math.Min(12, height * 0.7));
            }
            XFont font = Font.Helvetica.ToXFont((float)size);
            double top = page.Height.Point - Math.Max(rect.Y1, rect.Y2);
            double left = Math.Min(rect.X1, rect.X2) + 2;
            if (multiline)
            {
                TextLayout.Draw(graphics, value.Value, font, XBrushes.Black, left, top + 1, width - 4, height, TextAlign.Left);
            }
            else
            {
                double baseline = top + (height + size * 0.7) / 2;
                graphics.DrawString(value.Value.Replace("\r", " ").Replace("\n", " "), font, XBrushes.Black, new XPoint(left, baseline));
            }
        }

        /// <summary>The fields that hold values (those without child fields), in form order.</summary>
        private static IEnumerable<PdfDictionary> TerminalFields(SharpDocument document)
        {
            PdfDictionary form = Resolve(document.Internals.Catalog.Elements["/AcroForm"]);
            PdfArray roots = form == null ? null : Deref(form.Elements["/Fields"]) as PdfArray;
            if (roots == null)
            {
                return Enumerable.Empty<PdfDictionary>();
            }
            return roots.Elements.Select(Resolve).Where(f => f != null).SelectMany(Terminals);
        }

        private static IEnumerable<PdfDictionary> Terminals(PdfDictionary field)
        {
            List<PdfDictionary> kids = (Deref(field.Elements["/Kids"]) as PdfArray)?.Elements
                .Select(Resolve).Where(k => k != null && k.Elements.ContainsKey("/T")).ToList();
            if (kids == null || kids.Count == 0)
            {
                return new[] { field };
            }
            return kids.SelectMany(Terminals);
        }

        private static string FullName(PdfDictionary field)
        {
            List<string> parts = new List<string>();
            for (PdfDictionary current = field; current != null; current = Resolve(current.Elements["/Parent"]))
            {
                if (current.Elements.ContainsKey("/T"))
                {
                    parts.Insert(0, current.Elements.GetString("/T"));
                }
            }
            return string.Join(".", parts);
        }

        /// <summary>A field entry, looked up through the field's parents when the field lacks it.</summary>
        private static PdfItem Inherited(PdfDictionary field, string key)
        {
            for (PdfDictionary current = field; current != null; current = Resolve(current.Elements["/Parent"]))
            {
                PdfItem item = current.Elements[key];
                if (item != null)
                {
                    return Deref(item);
                }
            }
            return null;
        }

        private static PdfDictionary Resolve(PdfItem item)
        {
            return Deref(item) as PdfDictionary;
        }

        private static PdfItem Deref(PdfItem item)
        {
            return item is PdfSharp.Pdf.Advanced.PdfReference reference ? reference.Value : item;
        }
    }
}
