// Stand-in for the commercial PDF library's page elements (namespace ceTe.DynamicPDF.PageElements):
// wrapped text boxes, formatted text, images and tables that split into overflow tables, drawn
// through PDFsharp.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF.PageElements
{
    /// <summary>Text wrapped into a box; a height of 0 shows every line.</summary>
    public class TextArea : PageElement
    {
        public TextArea(string text, float x, float y, float width, float height)
            : this(text, x, y, width, height, Font.Helvetica, 12, TextAlign.Left)
        {
        }

        public TextArea(string text, float x, float y, float width, float height, Font font, float fontSize, TextAlign align)
        {
            Text = text;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Font = font;
            FontSize = fontSize;
            Align = align;
        }

        public string Text { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public Font Font { get; set; }

        public float FontSize { get; set; }

        public TextAlign Align { get; set; }

        public float GetRequiredHeight()
        {
            return (float)TextLayout.RequiredHeight(Text, Font.ToXFont(FontSize), Width);
        }

        internal override void Draw(XGraphics graphics, float left, float top)
        {
            TextLayout.Draw(graphics, Text, Font.ToXFont(FontSize), XBrushes.Black, left + X, top + Y, Width, Height, Align);
        }
    }

    /// <summary>Text with simple markup: &lt;br&gt; and &lt;p&gt; break lines, &lt;b&gt; text is bold,
    /// other tags are dropped and entities decoded.</summary>
    public class FormattedTextArea : PageElement
    {
        private static readonly Regex Breaks = new Regex(@"<\s*(br|/p|p)\s*/?\s*>", RegexOptions.IgnoreCase);
        private static readonly Regex Bold = new Regex(@"<\s*(b|strong)\s*>", RegexOptions.IgnoreCase);
        private static readonly Regex Tags = new Regex(@"<[^>]*>");

        public FormattedTextArea(string text, float x, float y, float width, float height, FontFamily fontFamily, float fontSize, bool preserveWhitespace)
        {
            Text = text;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            FontFamily = fontFamily;
            FontSize = fontSize;
            PreserveWhitespace = preserveWhitespace;
        }

        public string Text { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public FontFamily FontFamily { get; }

        public float FontSize { get; set; }

        public bool PreserveWhitespace { get; }

        /// <summary>Each line of plain text with whether it was marked bold.</summary>
        private IEnumerable<(string Text, bool Bold)> Lines()
        {
            string text = Text ?? string.Empty;
            if (!PreserveWhitespace)
            {
                text = Regex.Replace(text, @"\s+", " ");
            }
            foreach (string line in Breaks.Replace(text, "\n").Split('\n'))
            {
                // A bold or strong tag anywhere in a line makes the whole line bold in this stub.
                // Italic, underline and font tags, which DynamicPDF's formatted text honours, are
                // dropped with the other tags.
                yield return (WebUtility.HtmlDecode(Tags.Replace(line, string.Empty)), Bold.IsMatch(line));
            }
        }

        public float GetRequiredHeight()
        {
            return (float)Lines().Sum(l => TextLayout.RequiredHeight(l.Text, Face(l.Bold), Width));
        }

        internal override void Draw(XGraphics graphics, float left, float top)
        {
            double y = top + Y;
            foreach ((string text, bool bold) in Lines())
            {
                XFont font = Face(bold);
                double height = TextLayout.RequiredHeight(text, font, Width);
                if (Height > 0 && y + height > top + Y + Height + 0.01)
                {
                    break;
                }
                TextLayout.Draw(graphics, text, font, XBrushes.Black, left + X, y, Width, 0, TextAlign.Left);
                y += height;
            }
        }

        private XFont Face(bool bold)
        {
            return (bold ? FontFamily.Bold : FontFamily.Regular).ToXFont(FontSize);
        }
    }

    /// <summary>A bitmap placed at a scale of its pixel size.</summary>
    public class Image : PageElement
    {
        private readonly byte[] png;
        private readonly int pixelWidth;
        private readonly int pixelHeight;

        public Image(System.Drawing.Bitmap bitmap, float x, float y, float scale)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                png = stream.ToArray();
            }
            pixelWidth = bitmap.Width;
            pixelHeight = bitmap.Height;
            X = x;
            Y = y;
            Scale = scale;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public float Scale { get; set; }

        internal override void Draw(XGraphics graphics, float left, float top)
        {
            using (XImage image = XImage.FromStream(new MemoryStream(png)))
            {
                graphics.DrawImage(image, left + X, top + Y, pixelWidth * Scale, pixelHeight * Scale);
            }
        }
    }

    /// <summary>One side of a border; an unset width or style falls back to the whole border's.</summary>
    public class BorderSide
    {
        public float? Width { get; set; }

        public LineStyle? LineStyle { get; set; }
    }

    /// <summary>Border of a table or cell.</summary>
    public class Border
    {
        public float? Width { get; set; }

        public LineStyle? LineStyle { get; set; }

        public RgbColor Color { get; set; }

        public BorderSide Top { get; } = new BorderSide();

        public BorderSide Bottom { get; } = new BorderSide();

        public BorderSide Left { get; } = new BorderSide();

        public BorderSide Right { get; } = new BorderSide();
    }

    /// <summary>Defaults for the cells of a table or row; unset values fall back to the next level.</summary>
    public class CellDefault
    {
        public Border Border { get; } = new Border();

        public Font Font { get; set; }

        public float? FontSize { get; set; }

        public RgbColor TextColor { get; set; }

        public bool? Underline { get; set; }

        public TextAlign? Align { get; set; }
    }

    public class Column2
    {
        internal Column2(float width)
        {
            Width = width;
        }

        public float Width { get; set; }
    }

    public class ColumnList : IEnumerable<Column2>
    {
        private readonly List<Column2> columns = new List<Column2>();

        public Column2 Add(float width)
        {
            Column2 column = new Column2(width);
            columns.Add(column);
            return column;
        }

        public int Count => columns.Count;

        public Column2 this[int index] => columns[index];

        public IEnumerator<Column2> GetEnumerator()
        {
            return columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Cell2
    {
        internal Cell2(string text, int columnSpan)
        {
            Text = text;
            ColumnSpan = columnSpan;
        }

        public string Text { get; set; }

        public int ColumnSpan { get; }

        public Border Border { get; } = new Border();

        public Font Font { get; set; }

        public float? FontSize { get; set; }

        public RgbColor TextColor { get; set; }
    }

    public class CellList : IEnumerable<Cell2>
    {
        private readonly List<Cell2> cells = new List<Cell2>();

        public Cell2 Add(string text)
        {
            return Add(text, 1);
        }

        public Cell2 Add(string text, int columnSpan)
        {
            Cell2 cell = new Cell2(text ?? string.Empty, Math.Max(1, columnSpan));
            cells.Add(cell);
            return cell;
        }

        public int Count => cells.Count;

        public IEnumerator<Cell2> GetEnumerator()
        {
            return cells.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Row2
    {
        public CellList Cells { get; } = new CellList();

        public CellDefault CellDefault { get; } = new CellDefault();
    }

    public class RowList : IEnumerable<Row2>
    {
        private readonly List<Row2> rows = new List<Row2>();

        public Row2 Add()
        {
            Row2 row = new Row2();
            rows.Add(row);
            return row;
        }

        public Row2 Add(Font font, float fontSize)
        {
            Row2 row = Add();
            row.CellDefault.Font = font;
            row.CellDefault.FontSize = fontSize;
            return row;
        }

        internal void Add(Row2 row)
        {
            rows.Add(row);
        }

        public int Count => rows.Count;

        public Row2 this[int index] => rows[index];

        public IEnumerator<Row2> GetEnumerator()
        {
            return rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Table of rows and columns. The rows that fit its Height are drawn; the rest are
    /// handed on by GetOverflowRows, after the repeated header rows.</summary>
    public class Table2 : PageElement
    {
        private const double Padding = 2;

        public Table2(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public Border Border { get; } = new Border();

        public CellDefault CellDefault { get; } = new CellDefault();

        public ColumnList Columns { get; } = new ColumnList();

        public RowList Rows { get; } = new RowList();

        /// <summary>Rows repeated at the top of every overflow table.</summary>
        public int RepeatColumnHeaderCount { get; set; }

        /// <summary>Columns repeated on tables split across; this table never splits across.</summary>
        public int RepeatRowHeaderCount { get; set; }

        public float GetRequiredHeight()
        {
            return (float)Rows.Sum(RowHeight);
        }

        public float GetRequiredWidth()
        {
            return Columns.Sum(c => c.Width);
        }

        public bool HasOverflowRows()
        {
            return FittedRows() < Rows.Count;
        }

        /// <summary>The rows that did not fit, under copies of the header rows; null when all fit.</summary>
        public Table2 GetOverflowRows()
        {
            int fitted = FittedRows();
            if (fitted >= Rows.Count)
            {
                return null;
            }
            Table2 overflow = new Table2(X, Y, Width, Height)
            {
                RepeatColumnHeaderCount = RepeatColumnHeaderCount,
                RepeatRowHeaderCount = RepeatRowHeaderCount
            };
            CopyBorder(Border, overflow.Border);
            CopyDefault(CellDefault, overflow.CellDefault);
            foreach (Column2 column in Columns)
            {
                overflow.Columns.Add(column.Width);
            }
            for (int index = 0; index < Math.Min(RepeatColumnHeaderCount, Rows.Count); index++)
            {
                overflow.Rows.Add(Rows[index]);
            }
            for (int index = fitted; index < Rows.Count; index++)
            {
                overflow.Rows.Add(Rows[index]);
            }
            return overflow;
        }

        /// <summary>How many leading rows fit the height; at least the headers and one more row, so
        /// that splitting always moves on.</summary>
        private int FittedRows()
        {
            int headers = Math.Min(RepeatColumnHeaderCount, Rows.Count);
            double used = 0;
            int count = 0;
            foreach (Row2 row in Rows)
            {
                double height = RowHeight(row);
                if (used + height > Height + 0.01 && count > headers)
                {
                    break;
                }
                used += height;
                count++;
            }
            return count;
        }

        private double RowHeight(Row2 row)
        {
            double height = 0;
            int column = 0;
            foreach (Cell2 cell in row.Cells)
            {
                double width = SpanWidth(column, cell.ColumnSpan);
                height = Math.Max(height, TextLayout.RequiredHeight(cell.Text, CellFont(row, cell), width - 2 * Padding));
                column += cell.ColumnSpan;
            }
            return (height == 0 ? TextLayout.LineHeight(CellFont(row, null)) : height) + 2 * Padding;
        }

        private double SpanWidth(int first, int span)
        {
            double width = 0;
            for (int index = first; index < first + span && index < Columns.Count; index++)
            {
                width += Columns[index].Width;
            }
            return width;
        }

        private XFont CellFont(Row2 row, Cell2 cell)
        {
            Font font = cell?.Font ?? row.CellDefault.Font ?? CellDefault.Font ?? Font.Helvetica;
            float size = cell?.FontSize ?? row.CellDefault.FontSize ?? CellDefault.FontSize ?? 12;
            bool underline = row.CellDefault.Underline ?? CellDefault.Underline ?? false;
            return font.ToXFont(size, underline);
        }

        internal override void Draw(XGraphics graphics, float left, float top)
        {
            int fitted = FittedRows();
            double y = top + Y;
            for (int index = 0; index < fitted; index++)
            {
                Row2 row = Rows[index];
                double height = RowHeight(row);
                double x = left + X;
                int column = 0;
                foreach (Cell2 cell in row.Cells)
                {
                    double width = SpanWidth(column, cell.ColumnSpan);
                    RgbColor color = cell.TextColor ?? row.CellDefault.TextColor ?? CellDefault.TextColor ?? RgbColor.Black;
                    TextAlign align = row.CellDefault.Align ?? CellDefault.Align ?? TextAlign.Left;
                    TextLayout.Draw(graphics, cell.Text, CellFont(row, cell), new XSolidBrush(color.ToXColor()), x + Padding, y + Padding, width - 2 * Padding, 0, align);
                    DrawCellBorder(graphics, row, cell, x, y, width, height);
                    x += width;
                    column += cell.ColumnSpan;
                }
                y += height;
            }
            DrawRectangle(graphics, Border, null, left + X, top + Y, GetRequiredWidth(), y - (top + Y));
        }

        private void DrawCellBorder(XGraphics graphics, Row2 row, Cell2 cell, double x, double y, double width, double height)
        {
            // Border colours of the cell, the row and the table's cell default are not carried
            // into this fallback. Cell lines are therefore always drawn black in this stub,
            // whereas DynamicPDF uses the colour that was set.
            Border fallback = new Border
            {
                Width = cell.Border.Width ?? row.CellDefault.Border.Width ?? CellDefault.Border.Width,
                LineStyle = cell.Border.LineStyle ?? row.CellDefault.Border.LineStyle ?? CellDefault.Border.LineStyle
            };
            DrawRectangle(graphics, fallback, cell.Border, x, y, width, height);
        }

        private static void DrawRectangle(XGraphics graphics, Border border, Border sides, double x, double y, double width, double height)
        {
            DrawSide(graphics, border, sides?.Top, x, y, x + width, y);
            DrawSide(graphics, border, sides?.Bottom, x, y + height, x + width, y + height);
            DrawSide(graphics, border, sides?.Left, x, y, x, y + height);
            DrawSide(graphics, border, sides?.Right, x + width, y, x + width, y + height);
        }

        private static void DrawSide(XGraphics graphics, Border border, BorderSide side, double x1, double y1, double x2, double y2)
        {
            float width = side?.Width ?? border.Width ?? 1;
            LineStyle style = side?.LineStyle ?? border.LineStyle ?? LineStyle.Solid;
            if (width <= 0 || style == LineStyle.None)
            {
                return;
            }
            XPen pen = new XPen((border.Color ?? RgbColor.Black).ToXColor(), width)
            {
                DashStyle = style == LineStyle.Dash ? XDashStyle.Dash : style == LineStyle.Dots ? XDashStyle.Dot : XDashStyle.Solid
            };
            graphics.DrawLine(pen, x1, y1, x2, y2);
        }

        private static void CopyBorder(Border from, Border to)
        {
            to.Width = from.Width;
            to.LineStyle = from.LineStyle;
            to.Color = from.Color;
        }

        private static void CopyDefault(CellDefault from, CellDefault to)
        {
            CopyBorder(from.Border, to.Border);
            to.Font = from.Font;
            to.FontSize = from.FontSize;
            to.TextColor = from.TextColor;
            to.Underline = from.Underline;
            to.Align = from.Align;
        }
    }
}
