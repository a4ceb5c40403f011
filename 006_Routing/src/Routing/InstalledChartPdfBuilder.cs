using System;
using System.Globalization;
using System.Linq;
using ceTe.DynamicPDF;
using ceTe.DynamicPDF.PageElements;
using System.Collections.Generic;
using RgbColor = ceTe.DynamicPDF.RgbColor;
using OBBEBEX.Charts;

namespace Routing
{
    /// <summary>
    /// Handles creation of an installed chart list PDF
    /// </summary>
    internal class InstalledChartPdfBuilder
    {
        Document Pdf;
        const int MainTitleFontSize = 24;
        const int SecondaryTitleFontSize = 16;
        const int CoverNoteFontSize = 9;
        const int TableFontSize = 10;

        Font TitleFont = Font.Helvetica;
        Font MainHeadingFont = Font.HelveticaBold;
        Font NoteFont = Font.HelveticaOblique;

        /// <summary>
        /// Column definition: header, share of the page width and cell value
        /// </summary>
        private struct ColumnSpec
        {
            public string HeaderText;
            public float WidthRatio;
            public Func<InstalledChartEntry, string> ValueSelector;
        }

        public InstalledChartPdfBuilder(PublicationCatalog Publications, IEnumerable<InstalledChartEntry> Entries)
        {
            // Create document
            Document pdf = new Document();
            Page page = new Page();


            // Main title
            float y = PrintMainHeading(ResourceStrings.GetString(48589), 0f, page);

            // Date, user and area
            y = PrintDateAndName(PricingConfig.SiteName, PricingConfig.SiteMark, page, y);

            // Outline and update information
            y = PrintSyncInformation(Publications, page, y);


            // Column widths are shares of this value, which is the body width; the nine ratios add
            // up to 1.0, so the table spans the page, e.g. 0.26 of a 500-point body is a 130-point
            // description column.
            float printableHeight = page.Dimensions.Body.Width;

            // The body height is the lower limit for every table slice; the first slice gets
            // bottom minus y below the header block.
            float bottom = page.Dimensions.Body.Height;
            float lineWidth = 0.5f;

            // Split charts by whether they have licence information
            IEnumerable<InstalledChartEntry> entriesWithLicenceNum = Entries.Where(e => e.Expiry.HasValue);
            // The two filters split on the same test, so each chart lands in exactly one of the
            // two tables.
            IEnumerable<InstalledChartEntry> entriesWithoutLicenceNum = Entries.Where(e => !e.Expiry.HasValue);


            // Create table
            page = CoverNoteTable(entriesWithLicenceNum, pdf, page, y, printableHeight, bottom, lineWidth);

            // The second section starts on a fresh page with its own heading; the first table's
            // last page has already been added to the document by CoverNoteTable.
            if (AppSettings2.ListChartsWithoutLicence)
            {
                // New page
                Page page2 = new Page();

                // Print title of section
                y = PrintSubHeading(ResourceStrings.GetString(48610), 0f, page2);

                // Print table for charts without licence information
                page = CoverNoteTable(entriesWithoutLicenceNum, pdf, page2, y, printableHeight, bottom, lineWidth);
            }

            // The document is kept only for SaveToFile; nothing is drawn until then.
            Pdf = pdf;
        }

        /// <summary>
        /// Get issued string. Will give withdrawn for charts that are.
        /// </summary>
        /// <param name="InstalledChart">chart</param>
        /// <returns>display string</returns>
        static string PrintedCopyCode(InstalledChartEntry InstalledChart)
        {
            // A withdrawn chart shows the withdrawn text instead of its issued value.
            if (InstalledChart.Withdrawn)
                return ResourceStrings.GetString(48493);
            else
                return InstalledChart.IssuedString;
        }

        /// <summary>
        /// Get provider description, or replacement information.
        /// </summary>
        /// <param name="InstalledChart">InstalledChartEntry</param>
        /// <returns>display string, replacement info if replaced</returns>
        static string Description(InstalledChartEntry InstalledChart)
        {
            // Withdrawn charts show replacement cell names when they have any, otherwise the
            // withdrawn text; the provider description is shown only for charts still in force.
            if (InstalledChart.Withdrawn)
            {
                // Replacements are joined with a resource separator, so two replacements give
                // prefix, first, separator, second.
                if (InstalledChart.Replaced)
                    return ResourceStrings.GetString(48512) + string.Join(ResourceStrings.GetString(5823), InstalledChart.Replacements);
                else
                    return ResourceStrings.GetString(48493);
            }
            else
                return InstalledChart.Description;
        }

        /// <summary>
        /// Creates the table of installed charts
        /// </summary>
        /// <param name="InstalledCharts">Charts to fit on the page</param>
        /// <param name="pdf"></param>
        /// <param name="page"></param>
        /// <param name="y"></param>
        /// <param name="printableHeight"></param>
        /// <param name="bottom"></param>
        /// <param name="lineWidth"></param>
        /// <returns></returns>
        private Page CoverNoteTable(IEnumerable<InstalledChartEntry> InstalledCharts, Document pdf, Page page, float y, float printableHeight, float bottom, float lineWidth)
        {
            // Table
            Table2 table = new Table2(0, y, page.Dimensions.Body.Width, 0);
            // The same line width is applied to the table border and to every header and data
            // cell.
            table.Border.Width = lineWidth;
            // Repeat header row for extra pages
            table.RepeatColumnHeaderCount = 1;

            // Column order here sets both the header order and the cell order of each row, because
            // both loops walk this list.
            List<ColumnSpec> titles = new List<ColumnSpec>();

            // Define columns
            titles.Add(new ColumnSpec { HeaderText = ResourceStrings.GetString(30555), WidthRatio = 0.11f, ValueSelector = a => a.CellName });
            titles.Add(new ColumnSpec { HeaderText = ResourceStrings.GetString(27593), WidthRatio = 0.26f, ValueSelector = a => Description(a) });
            titles.Add(new ColumnSpec { HeaderText = ResourceStrings.GetString(30564), WidthRatio = 0.1f, ValueSelector = a => a.ScaleString });
            titles.Add(new ColumnSpec { HeaderText = ResourceStrings.GetString(30575), WidthRatio = 0.06f, ValueSelector = a => a.Held });
            titles.Add(new ColumnSpec { HeaderText = ResourceStrings.GetString(30584), WidthRatio = 0.07f, ValueSelector = a => a.Latest });
            titles.Add(new ColumnSpec { HeaderText = ResourceStrings.GetString(30428), WidthRatio = 0.1f, ValueSelector = a => a.UpdatedToWeek });
            titles.Add(new ColumnSpec { HeaderText = ResourceStrings.GetString(30597), WidthRatio = 0.1f, ValueSelector = a => a.ExpiryString });
            titles.Add(new ColumnSpec { HeaderText = ResourceStrings.GetString(30610), WidthRatio = 0.1f, ValueSelector = a => PrintedCopyCode(a) });
            titles.Add(new ColumnSpec { HeaderText = ResourceStrings.GetString(30623), WidthRatio = 0.1f, ValueSelector = a => a.BaseIssuedString });


            // Create columns
            titles.ForEach(a => table.Columns.Add(printableHeight * a.WidthRatio));

            // Create header
            Row2 title = table.Rows.Add();
            title.CellDefault.FontSize = TableFontSize;
            title.CellDefault.Border.Width = lineWidth;
            title.CellDefault.Font = MainHeadingFont;
            titles.ForEach(a => title.Cells.Add(a.HeaderText));

            // Print rows for all charts
            foreach (var installedChart in InstalledCharts)
            {
                // Each row selector reads from this local, so the cell values belong to the chart
                // of the current pass.
                var entry = installedChart;

                // Create row
                Row2 row = table.Rows.Add();
                // Data rows use a fixed size of 9, one point smaller than the header.
                row.CellDefault.FontSize = 9;
                row.CellDefault.Border.Width = lineWidth;

                // Print cells
                titles.ForEach(a => row.Cells.Add(a.ValueSelector(entry)));

                // Colour withdrawn charts in grey
                if (entry.Withdrawn)
                {
                    // The grey is set on the row default after the cells are added, so the whole
                    // row is greyed.
                    row.CellDefault.TextColor = new RgbColor(128, 128, 128);
                }
            }

            // Resize table to fit into available space

            table.Height = Math.Min(table.GetRequiredHeight(), bottom - y);


            // Add table to page
            page.Elements.Add(table);

            // Overflow from 'table' to new pages
            for (Table2 overFlowTable = table.GetOverflowRows(); overFlowTable != null; overFlowTable = overFlowTable.GetOverflowRows())
            {
                // New page for the overflow rows
                pdf.Pages.Add(page);
                page = new Page();

                // Each overflow page starts at the top of the body, so the height cap is the full
                // body height, not the remaining space below the header.
                overFlowTable.Height = Math.Min(table.GetRequiredHeight(), bottom);
                overFlowTable.Y = 0;
                page.Elements.Add(overFlowTable);
            }

            // Add final page
            pdf.Pages.Add(page);

            return page;
        }

        /// <summary>
        /// Prints the date and time, then the user name and area
        /// </summary>
        /// <param name="Name">name</param>
        /// <param name="Code">area</param>
        /// <param name="Page">output page</param>
        /// <param name="yPos">y offset</param>
        /// <returns>new Y pos</returns>
        private float PrintDateAndName(string Name, string Code, Page Page, float yPos)
        {
            // View date and time printed
            DateTime datenow = DateTime.UtcNow;
            // The timestamp is formatted with the invariant culture, so the pattern gives the same
            // output on any machine; the time shown is UTC.
            yPos = PrintLine(ResourceStrings.GetString(48537) + datenow.ToString(ResourceStrings.GetString(33521), CultureInfo.InvariantCulture) + ResourceStrings.GetString(3494), yPos, Page);

            // The user line is printed only when a name is present; the area is appended only when
            // both a name and an area are present.
            if (!string.IsNullOrWhiteSpace(Name))
            {
                string output = ResourceStrings.GetString(48572) + Name;
                if (!string.IsNullOrWhiteSpace(Code))
                {
                    output += ResourceStrings.GetString(21617) + Code + ResourceStrings.GetString(15645);
                }
                yPos = PrintLine(output, yPos, Page);
            }
            return yPos;
        }

        /// <summary>
        /// Prints outline and update information
        /// </summary>
        /// <param name="data">publication data</param>
        /// <param name="Page">output page</param>
        /// <param name="yPos">y offset</param>
        /// <returns>new Y pos</returns>
        private float PrintSyncInformation(PublicationCatalog data, Page Page, float yPos)
        {
            List<Catalog> updateInfo = data.GetPublications();

            // With no publications a single subheading replaces the per-provider lines, and the
            // outline loop below has nothing to print.
            if (!updateInfo.Any())
            {
                return PrintSubHeading(ResourceStrings.GetString(30646), yPos, Page);
            }
            else
            {
                foreach (var provider in updateInfo)
                {
                    // There is one line per provider, giving its name and update week number.
                    yPos = PrintLine(string.Format(ResourceStrings.GetString(30727), provider.Provider.Name, provider.WeekNumber), yPos, Page);
                }
            }

            foreach (Catalog entry in updateInfo)
            {
                // A further line is printed for each provider whose outline is local.
                if (entry.IsLocalOutline)
                {
                    yPos = PrintLine(entry.Provider.Name + ResourceStrings.GetString(30794), yPos, Page);
                }
            }

            return yPos;
        }

        #region Printing lines
        private float PrintMainHeading(string Text, float yPos, Page Page)
        {
            return PrintPdfLine(Text, yPos, Page, MainTitleFontSize);
        }

        private float PrintSubHeading(string Text, float yPos, Page Page)
        {
            return PrintPdfLine(Text, yPos, Page, SecondaryTitleFontSize);
        }


        private float PrintLine(string Text, float yPos, Page Page)
        {
            // Plain lines use the same size 9 as the table rows.
            return PrintPdfLine(Text, yPos, Page, 9);
        }


        float PrintPdfLine(string text, float yPos, Page Page, int fontSize)
        {
            // Create text area
            TextArea textArea = new TextArea(text, 0, yPos, Page.Dimensions.Body.Width, Page.Dimensions.Body.Height / 4, TitleFont, fontSize, TextAlign.Center);

            // Add to page
            Page.Elements.Add(textArea);

            // Advance to next position
            yPos += textArea.GetRequiredHeight() + 10f;

            return yPos;
        }

        #endregion

        internal void SaveToFile(string Path)
        {
            Pdf.Draw(Path);
        }
    }
}
