// Part of the stand-in for the commercial PDF library (ceTe.DynamicPDF): wraps text into lines that fit
// a width, measured with PDFsharp, and draws them.
using System;
using System.Collections.Generic;
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF
{
    internal static class TextLayout
    {
        private static readonly object Gate = new object();
        private static XGraphics measure;

        internal static double LineHeight(XFont font)
        {
            return font.Size * 1.2;
        }

        internal static double Width(string text, XFont font)
        {
            lock (Gate)
            {
                if (measure == null)
                {
                    measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
                }
                return measure.MeasureString(text, font).Width;
            }
        }

        /// <summary>Breaks the text at its line breaks, then between words so each line fits the width;
        /// a word wider than the width is broken between characters.</summary>
        internal static List<string> Wrap(string text, XFont font, double width)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                string line = string.Empty;
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (width <= 0 || Width(candidate, font) <= width)
                    {
                        line = candidate;
                        continue;
                    }
                    if (line.Length > 0)
                    {
                        lines.Add(line);
                    }
                    line = word;
                    while (line.Length > 1 && Width(line, font) > width)
                    {
                        int cut = line.Length - 1;
                        while (cut > 1 && Width(line.Substring(0, cut), font) > width)
                        {
                            cut--;
                        }
                        lines.Add(line.Substring(0, cut));
                        line = line.Substring(cut);
                    }
                }
                lines.Add(line);
            }
            return lines;
        }

        internal static double RequiredHeight(string text, XFont font, double width)
        {
            return Wrap(text, font, width).Count * LineHeight(font);
        }

        /// <summary>Draws the wrapped lines from the top of the box, as many as fit its height (all when the height is 0).</summary>
        internal static void Draw(XGraphics graphics, string text, XFont font, XBrush brush, double x, double y, double width, double height, TextAlign align)
        {
            double lineHeight = LineHeight(font);
            double top = y;
            foreach (string line in Wrap(text, font, width))
            {
                if (height > 0 && top + lineHeight > y + height + 0.01)
                {
                    break;
                }
                double lineWidth = Width(line, font);
                double left = x;
                if (align == TextAlign.Center)
                {
                    left = x + Math.Max(0, (width - lineWidth) / 2);
                }
                else if (align == TextAlign.Right)
                {
                    left = x + Math.Max(0, width - lineWidth);
                }
                graphics.DrawString(line, font, brush, new XPoint(left, top + font.Size), XStringFormats.Default);
                top += lineHeight;
            }
        }
    }
}
