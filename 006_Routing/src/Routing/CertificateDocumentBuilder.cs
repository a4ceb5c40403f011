/*
 * Builds a PDF certificate from a permit report: the first page of the distributor's certificate
 * PDF becomes the document template, then summary text, optional limitations text and a table of
 * codes, labels and effective dates are laid out top to bottom. A running y coordinate is passed
 * into each Add method and returned advanced, so the call order in CreateDocument sets the
 * vertical placement. When table rows overflow, DrawTable adds the full page to the document and
 * swaps in a fresh page through its ref parameters. CreateDocument adds the final page itself and
 * wraps the document in a PdfSaver.
 */
using System;
using System.Linq;
using ceTe.DynamicPDF;
using ceTe.DynamicPDF.Merger;
using ceTe.DynamicPDF.PageElements;
using GaldaNia.Web.APIData;
using Page = ceTe.DynamicPDF.Page;
using PdfDocument = ceTe.DynamicPDF.Merger.PdfDocument;

namespace Routing
{
    /// <summary>
    /// This class contains methods for creating a certificate document from a report
    /// </summary>
    internal class CertificateDocumentBuilder
    {
        private PermitReport2 report;
        /// <summary>
        /// Starting y on each page, including pages opened when the table overflows.
        /// </summary>
        private readonly float topMargin = 40;

        /// <summary>
        /// Initializes a new instance of the CertificateDocumentBuilder class
        /// </summary>
        /// <param name="permitReport">The report</param>
        public CertificateDocumentBuilder(PermitReport2 permitReport)
        {
            report = permitReport;
        }
        public PdfSaver CreateDocument()
        {
            Document document = new Document();
            ApplyTemplate(document);
            Page page = new Page();
            float y = topMargin;
            y = AddSummary(page, y);
            // Without limitations, the table starts 20 units below the summary.
            if (report.LimitationList.Any())
            {
                y = AddLimitations(ref document, ref page, y);
            }
            /* draw the table */
            y = AddRevisionTable(ref document, ref page, y);
            // Overflow pages were already added inside DrawTable, so this adds only the last page
            // and keeps the page order.
            int pageIndex = document.Pages.Add(page);
            return new PdfSaver(document);
        }
        private float AddSummary(Page page, float y)
        {
            // The height starts at 0 and is then set to the measured required height so the text
            // is not clipped. For example, 60 units of text at y 40 moves y to 120, which includes
            // the 20-unit gap.
            FormattedTextArea textArea = new FormattedTextArea(report.BuildSummary(), 0.0f, y, 500, 0.0f, FontFamily.Helvetica, 16, true);
            textArea.Height = textArea.GetRequiredHeight();
            page.Elements.Add(textArea);
            y += textArea.Height + 20;
            return y;
        }
        private float AddRevisionTable(ref Document document, ref Page page, float y)
        {
            Table2 table = CreateTable();
          
            /* create the rows */
            foreach (var revision in report.BooksAndExpiry)
            {
                // Each revision gives one row of three cells, matching the three columns defined
                // in CreateTable.
                Row2 row = table.Rows.Add();
                row.Cells.Add(revision.Code);
                Cell2 labelCell = row.Cells.Add(revision.Label);
                var cells = row.Cells;
                var effectiveDate = revision.EffectiveDate;
               
                Cell2 dateCell = cells.Add(effectiveDate.ToShortDateString());
            }

            /* draw the table */
            y = DrawTable(table, ref document, ref page, y);
            return y;
        }
        private float AddLimitations(ref Document document, ref Page page, float y)
        {
            FormattedTextArea textArea = new FormattedTextArea(report.FormatLimitations(),
            0.0f, y, 500, 0.0f, FontFamily.Helvetica, 16, true);
            textArea.Height = textArea.GetRequiredHeight();
            page.Elements.Add(textArea);
            y += textArea.Height + 20;
            return y;
        }
        private float DrawTable(Table2 table, ref Document document, ref Page page, float y)
        {
            table.Y = y;
            // Height is capped at the space left on the page, and rows that do not fit become
            // overflow rows.
            table.Height = Math.Min(table.GetRequiredHeight(), GetAvailableHeight(y));
            table.Width = table.GetRequiredWidth();
            page.Elements.Add(table);
            y += table.Height;
            // Recurses once per overflow page, each time at topMargin on a new page, until every
            // row is placed. The returned y refers to the last page.
            if (table.HasOverflowRows())
            {
                Table2 overflowTable = table.GetOverflowRows();
                int pageIndex = document.Pages.Add(page);
                page = new Page();
                y = topMargin;
                y = DrawTable(overflowTable, ref document, ref page, y);
            }
            return y;
        }
        private void ApplyTemplate(Document document)
        {
            Template template = new Template();
            // The template page is drawn at an offset of -50,-50 at scale 1.0, behind the content
            // of every page.
            ImportedPageArea pageArea = new ImportedPageArea(new PdfDocument(report.Distributor.CertificateTemplate.Content).Pages[0], -50, -50, 1.0f);
            template.Elements.Add(pageArea);
            document.Template = template;
        }
        private Table2 CreateTable()
        {
            // The table width is 600, and borders on the table and its cells are turned off.
            Table2 table = new Table2(0, 0, 0, 600) { Border = { Width = 0 } };
            table.CellDefault.Border.Width = 0;

            /* define the 3 columns */
            table.Columns.Add(85);
            Column2 labelColumn = table.Columns.Add(290);
            Column2 dateColumn = table.Columns.Add(100);

            /* turn on the repeating of the header row and col, in case the first row of columns is overflowed */
            table.RepeatRowHeaderCount = 1;
            table.RepeatColumnHeaderCount = 1;
            /* create the first row of columns*/
            Row2 headerRow = table.Rows.Add();
            headerRow.CellDefault.Underline = true;
            // This header cell spans the code and label columns, so two header cells cover all
            // three columns.
            Cell2 nameHeader = headerRow.Cells.Add(ResourceStrings.GetString(69428), 2);
            Cell2 dateHeader = headerRow.Cells.Add(ResourceStrings.GetString(69451));
            return table;
        }
        private float AddPage(Document document, ref Page page)
        {
            // Adds the current page, replaces it with a Letter page, and returns topMargin as the
            // new y.
            int pageIndex = document.Pages.Add(page);
            page = new Page(ceTe.DynamicPDF.PageSize.Letter);
            return topMargin;
        }
        private float GetAvailableHeight(float y)
        {
            // Space left is the Letter body height minus y minus 220 reserved units. With y at
            // 300, the table may use the body height minus 520.
            return new Page(ceTe.DynamicPDF.PageSize.Letter).Dimensions.Body.Height - y - 220;
        }
    }
}
