/*
 * Builds a multi-page PDF report in a DynamicPDF MergeDocument, with sections added in a fixed
 * order by the constructor: merged route map pages, an optional AENP entitlement section with
 * appended permit pages, the installed charts table, an optional replacement charts table, and a
 * certificate image page. The finished document is kept in a field and written out by Save. Text
 * helpers stack elements down a page by returning the next free Y position, which callers thread
 * through each call. Tables taller than the space left are split into overflow rows, and each full
 * page is added before a fresh one is started.
 */
using Adept.Aenp;
using PRIRORIO.Updating;
using ceTe.DynamicPDF;
using ceTe.DynamicPDF.Merger;
using ceTe.DynamicPDF.PageElements;
using OBBEBEX.Charts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Routing
{
    class ChartReportBuilder
    {
        /// <summary>
        /// Set only at the end of the constructor, once every section has been added; Save draws
        /// this document.
        /// </summary>
        private MergeDocument mergedDocument;

        /// <summary>
        /// Font sizes for text areas and table rows: LargeBody for section headings, StandardBody
        /// for section text, SubHeading for short notes and the replacement table header, Small for
        /// the installed table header.
        /// </summary>
        private const int LargeBody = 30;
        private const int StandardBody = 20;
        private const int SubHeading = 12;
        private const int Small = 10;

        /// <summary>
        /// Body is the font of every text area made by AddTextArea; BodyBold is used for table
        /// header rows.
        /// </summary>
        private Font Body = Font.Helvetica;
        private Font BodyBold = Font.HelveticaBold;
        private Font Title = Font.HelveticaOblique;

        /// <summary>
        /// A null or empty replacementChartEntries list leaves out the replacement charts section.
        /// </summary>
        public ChartReportBuilder(RouteViewModel2 routeModel, LicenseManager request, RouteViewModel3 plan, DocumentSource map, IEnumerable<InstalledChartEntry> installedChartEntries, IList<LicenceEntry> replacementChartEntries = null)
        {
            var document = new MergeDocument();

            // The map pages are appended first, so they lead the report ahead of every other
            // section.
            AddMapRoute(ref document, plan, map);

            // The AENP entitlement section and its permit pages appear only when the current
            // licence has the AENP flag set.
            if (request.CurrentLicence.AENP)
                AddAENPTextIntro(document, routeModel, request);

            AddInstalledCharts(ref document, installedChartEntries, request);

            if (replacementChartEntries != null && replacementChartEntries.Any())
                AddReplacementCharts(document, replacementChartEntries);

            // A COMException from the certificate step is logged and not rethrown, so the report
            // is still built, just without the certificate page.
            try
            {
                var updateState = new UpdateStateClass();
                try
                {
                    // DrawCertificate returns a GDI bitmap handle as a number; it is wrapped in an
                    // IntPtr so FromHbitmap can build a managed Bitmap from it.
                    System.Drawing.Bitmap image = System.Drawing.Image.FromHbitmap(new IntPtr(updateState.DrawCertificate()));

                    Page extraPage = new Page();
                    // The certificate image goes at the page origin, scaled to 0.4 of its size.
                    extraPage.Elements.Add(new Image(image, 0, 0, 0.4f));

                    document.Pages.Add(extraPage);
                }
                finally
                {
                    // Released in finally so the COM object is let go even if building the image
                    // or page throws.
                    Marshal.ReleaseComObject(updateState);
                }
            }
            catch (COMException ex)
            {
                CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(30998), ex));
            }

            this.mergedDocument = document;
        }

        private void AddReplacementCharts(MergeDocument document, IList<LicenceEntry> replacementChartEntries)
        {
            Page replacePage = new Page();

            // The heading is drawn at the top of the page, and the returned Y is where the table
            // starts.
            var lastPositionY = AddTextArea(ResourceStrings.GetString(30374), 0, replacePage);

            // Four equal columns across the page body width.
            var columnWidth = replacePage.Dimensions.Body.Width / 4;

            // The table is clipped to the space left below the heading. Rows that don't fit are
            // carried onto further pages as overflow rows.
            var bottomOfPage = replacePage.Dimensions.Body.Height;
            // The height starts at zero and is set below, once all rows are in and the required
            // height is known.
            var table = new Table2( 0, lastPositionY, replacePage.Dimensions.Body.Width, 0)
            {
                Border = { LineStyle = LineStyle.Solid, Width = 1 },
                CellDefault = { Border = { LineStyle = LineStyle.Solid, Width = 0.5f } }
            };

            table.Columns.Add(columnWidth);
            table.Columns.Add(columnWidth);
            table.Columns.Add(columnWidth);
            table.Columns.Add(columnWidth);

            // The header row uses the bold font at SubHeading size, and its bottom border is made
            // thicker below to set it apart from the data rows.
            Row2 headerRow = table.Rows.Add(this.BodyBold, SubHeading);
            Cell2 chartType = headerRow.Cells.Add(ResourceStrings.GetString(3999));
            headerRow.Cells.Add(ResourceStrings.GetString(11696));
            Cell2 isLicenced = headerRow.Cells.Add(ResourceStrings.GetString(30411));
            headerRow.Cells.Add(ResourceStrings.GetString(30428));

            foreach (Cell2 cell in headerRow.Cells)
            {
                cell.Border.Bottom.Width = 1;
            }

            // Each entry becomes one row: chart type, label, a licensed or unlicensed resource
            // string, and the updated-to description.
            foreach (var replacementChartEntry in replacementChartEntries)
            {
                var row = table.Rows.Add();
                var rowHeading = row.Cells.Add(replacementChartEntry.Type.ToString());
                row.Cells.Add(replacementChartEntry.Label);
                var licencedCell = row.Cells.Add(replacementChartEntry.IsLicenced ? ResourceStrings.GetString(30454) : ResourceStrings.GetString(30449));
                var updateCell = row.Cells.Add(replacementChartEntry.UpdatedToDescription);
            }

            // The table is capped to the space under the heading. For example, with a body height
            // of 700, a heading ending at 60 and rows needing 1000, the height becomes 640 and the
            // remaining rows become overflow.
            table.Height = Math.Min(table.GetRequiredHeight(), bottomOfPage - lastPositionY);
            replacePage.Elements.Add(table);

            // Each overflow set gets its own page. The current page is added before the new one is
            // made, the overflow is placed at the top, and its height is capped to a full page
            // body. The loop ends when GetOverflowRows returns null.
            for (var overflow = table.GetOverflowRows(); overflow != null; overflow = overflow.GetOverflowRows())
            {
                document.Pages.Add(replacePage);
                replacePage = new Page();
                overflow.Height = Math.Min(overflow.GetRequiredHeight(), bottomOfPage);
                overflow.Y = 0;
                replacePage.Elements.Add(overflow);
            }

            // Adds the last, or only, page, which the loop never adds itself.
            document.Pages.Add(replacePage);
        }

        private void AddMapRoute(ref MergeDocument document, RouteViewModel3 plan, DocumentSource map)
        {
            // Merges the route and its waypoints into the map source, draws the result to PDF
            // bytes, and appends those pages to the document.
            var report = new PdfSheetMerger(map);
            var route = report.MergeRecords(plan.Route, plan.Waypoints);
            var bytes = route.Draw();
            var appendedPages = document.Append(new PdfDocument(bytes));
        }

        private float AddTextArea(string text, float lastPositionY, Page page)
        {
            return AddTextArea(text, lastPositionY, page, LargeBody);
        }

        /// <summary>
        /// Same as AddTextArea but at StandardBody size, used for section text under headings.
        /// </summary>
        private float AddControlChartTextArea(string text, float lastPositionY, Page page)
        {
            return AddTextArea(text, lastPositionY, page, StandardBody);
        }

        /// <summary>
        /// Same again at SubHeading size, used for short notes.
        /// </summary>
        private float AddControlChartSmallTextArea(string text, float lastPositionY, Page page)
        {
            return AddTextArea(text, lastPositionY, page, SubHeading);
        }

        private float AddTextArea(string text, float lastPositionY, Page page, int textSize)
        {
            // A centred area spanning the full body width, at most a quarter of the body height
            // tall, in the Body font.
            TextArea textArea = new TextArea(text, 0, lastPositionY, page.Dimensions.Body.Width, page.Dimensions.Body.Height / 4, Body, textSize, TextAlign.Center);

            page.Elements.Add(textArea);
            // The next Y is the text's required height plus 10 of spacing. For example, from Y 0
            // with a required height of 36, the call returns 46.
            lastPositionY += textArea.GetRequiredHeight() + 10;

            return lastPositionY;
        }

        private void AddAENPTextIntro(MergeDocument document, RouteViewModel2 routeModel, LicenseManager request)
        {
            Page requestPage = new Page();

            float lastPositionY = 0;
            lastPositionY = AddTextArea(ResourceStrings.GetString(30461), lastPositionY, requestPage);

            // The catalogue file is read through PublicationIndex so that its entries can be
            // matched against the route's zones.
            var fileDownload = new PublicationIndex(request.AENPFolders.CatalogueFile);

            // The zone names of the route are treated as catalogue numbers when filtering entries
            // below.
            var selectedCatalogNumbers = routeModel.GetZoneNames();

            // The subheading for the route's charts is written only when at least one zone is
            // selected.
            if (selectedCatalogNumbers.Any())
            {
                lastPositionY = AddControlChartTextArea(ResourceStrings.GetString(30492), lastPositionY, requestPage);
            }

            // One entitlement line per catalogue entry whose number is among the selected zones. A
            // new page is started whenever Y has passed 690.
            foreach (PublicationEntry chart in fileDownload.Entries.Where(c => selectedCatalogNumbers.Contains(c.CatalogNumber)))
            {
                lastPositionY = AddPageBreak(document, ref requestPage, lastPositionY, 690);
                lastPositionY = populateEntitlementLines(request, requestPage, lastPositionY, chart.DatasetTitle, chart.CatalogNumber);
            }

            // Extra spacing, plus a lower break threshold of 650, so the next heading and at least
            // its first lines fit on the same page.
            lastPositionY += 10;
            lastPositionY = AddPageBreak(document, ref requestPage, lastPositionY, 650);

            lastPositionY = AddControlChartTextArea(ResourceStrings.GetString(30509), lastPositionY, requestPage);
            
            // The second list covers every catalogue entry that is both for sale and worldwide.
            foreach (PublicationEntry chart in fileDownload.Entries.Where(c => c.ForSale && c.WorldWide))
            {
                lastPositionY = AddPageBreak(document, ref requestPage, lastPositionY, 690);
                lastPositionY = populateEntitlementLines(request, requestPage, lastPositionY, chart.DatasetTitle, chart.CatalogNumber);
            }

            // The entitlement page is added before the permit file is appended, so the permit
            // pages follow it.
            document.Pages.Add(requestPage);

            var userPermit = ClientIdentity.BuildLicenceKey(request.CurrentLicence.UserPermit);
            // An activation file is built from the AENP folders, permits, distributor and site
            // settings, and its pages are appended after the entitlement pages.
            var certificate = LicenseManagerViewModel.ExportActivationFile(false, new PermitReport2(request.AENPFolders, request.CurrentLicence.AENPPermits, request.Distributor, PricingConfig.SiteName, PricingConfig.SiteMark));
            var permitCertificate = document.Append(certificate);
        }

        /// <summary>
        /// Add page break if new passed in point is beyond target Y.
        /// Return new or current Y value.
        /// </summary>
        private static float AddPageBreak(MergeDocument document, ref Page page, float lastPositionY, float targetHeight)
        {
            // The test is strictly greater than the target: Y 695 against 690 adds the page and
            // restarts at 0, while Y 690 stays put. Page is passed by ref so the caller keeps
            // drawing on the new page.
            if (lastPositionY > targetHeight)
            {
                var pageNum = document.Pages.Add(page);
                page = new Page();
                lastPositionY = 0;
            }

            return lastPositionY;
        }

        private static float populateEntitlementLines(LicenseManager request, Page permitsPage, float lastPositionY, string chartTitle, string chartEditionTitle)
        {
            // A permit counts as valid only if one is found for the catalogue number and its
            // expiry is later than the current UTC time.
            Permit permit = request.CurrentLicence.AENPPermits.RetrievePermit(chartEditionTitle);
            var validPermit = permit != null && permit.ExpiryDate > DateTime.UtcNow;

            // The title column spans x 0 to 300, with its height fitted to the wrapped title text.
            TextArea chartTitleTextArea = new TextArea(chartTitle, 0, lastPositionY, 300, 0);
            chartTitleTextArea.Height = chartTitleTextArea.GetRequiredHeight();
            permitsPage.Elements.Add(chartTitleTextArea);

            if (validPermit)
            {
                // The status column starts at x 350 and has the title's height so both columns
                // line up. The text is a prefix followed by the expiry date, formatted with a
                // resource format string in the current culture.
                TextArea entitlementTextArea = new TextArea(ResourceStrings.GetString(30934) + permit.ExpiryDate.ToString(ResourceStrings.GetString(28834), CultureInfo.CurrentCulture), 350, lastPositionY, 250, chartTitleTextArea.Height);
                permitsPage.Elements.Add(entitlementTextArea);
            }
            else
            {
                TextArea noEntitlementTextArea = new TextArea(ResourceStrings.GetString(30973), 350, lastPositionY, 250, chartTitleTextArea.Height);
                permitsPage.Elements.Add(noEntitlementTextArea);
            }

            // The next line starts 5 below the title's height.
            lastPositionY += chartTitleTextArea.Height + 5;
            return lastPositionY;
        }

        private void AddInstalledCharts(ref MergeDocument document, IEnumerable<InstalledChartEntry> installedChartEntries, LicenseManager request)
        {
            Page installedPage = new Page();
            var lastPositionY = AddTextArea(ResourceStrings.GetString(30528), 0, installedPage);

            // Update-schedule text sits between the heading and the table, and the table starts at
            // the Y this returns.
            lastPositionY = AddOnOutlinePermitReconciliation(request, installedPage, lastPositionY);

            float chartListColumnWidth = installedPage.Dimensions.Body.Width;
            var bottomOfPage = installedPage.Dimensions.Body.Height;
            float borderWidth = 0.5f;

            Table2 table = new Table2(0, lastPositionY, installedPage.Dimensions.Body.Width, 0)
            {
                Border = { Width = borderWidth },
                RepeatColumnHeaderCount = 1
            };

            // Each column's header, share of the body width and cell value come from one spec. The
            // shares add up to 1.0, so the columns fill the width exactly.
            var columnInfo = new List<ColumnSpec>
            {
                new ColumnSpec { Header = ResourceStrings.GetString(30555), WidthFactor = .11f, ValueSelector = entry => entry.CellName },
                new ColumnSpec { Header = ResourceStrings.GetString(27593), WidthFactor = .26f, ValueSelector = entry => entry.Description },
                new ColumnSpec { Header = ResourceStrings.GetString(30564), WidthFactor = .1f, ValueSelector = entry => entry.ScaleString },
                new ColumnSpec { Header = ResourceStrings.GetString(30575), WidthFactor = .06f, ValueSelector = entry => entry.Held },
                new ColumnSpec { Header = ResourceStrings.GetString(30584), WidthFactor = .07f, ValueSelector = entry => entry.Latest },
                new ColumnSpec { Header = ResourceStrings.GetString(30428), WidthFactor = .1f, ValueSelector = entry => entry.UpdatedToWeek },
                new ColumnSpec { Header = ResourceStrings.GetString(30597), WidthFactor = .1f, ValueSelector = entry => entry.ExpiryString },
                new ColumnSpec { Header = ResourceStrings.GetString(30610), WidthFactor = .1f, ValueSelector = entry => entry.IssuedString },
                new ColumnSpec { Header = ResourceStrings.GetString(30623), WidthFactor = .1f, ValueSelector = entry => entry.BaseIssuedString },
            };

            // For example, with a body width of 500 the first column is 55 wide and the
            // description column 130.
            columnInfo.ForEach(c => table.Columns.Add(chartListColumnWidth * c.WidthFactor));

            Row2 headerRow = table.Rows.Add();
            headerRow.CellDefault.FontSize = Small;
            headerRow.CellDefault.Border.Width = borderWidth;
            headerRow.CellDefault.Font = BodyBold;
            columnInfo.ForEach(c => headerRow.Cells.Add(c.Header));

            foreach (var entry in installedChartEntries)
            {
                Row2 dataRow = table.Rows.Add();
                // Data rows are one point smaller than the header row.
                dataRow.CellDefault.FontSize = 9;
                dataRow.CellDefault.Border.Width = borderWidth;
                columnInfo.ForEach(c => dataRow.Cells.Add(c.ValueSelector(entry)));
            }

            table.Height = Math.Min(table.GetRequiredHeight(), bottomOfPage - lastPositionY);
            installedPage.Elements.Add(table);

            // Splits overflow across pages the same way as the replacement table: finish the page,
            // start a new one, place the overflow at the top.
            for (var overflow = table.GetOverflowRows(); overflow != null; overflow = overflow.GetOverflowRows())
            {
                document.Pages.Add(installedPage);
                installedPage = new Page();
                overflow.Height = Math.Min(table.GetRequiredHeight(), bottomOfPage);
                overflow.Y = 0;
                installedPage.Elements.Add(overflow);
            }

            document.Pages.Add(installedPage);
        }

        private float AddOnOutlinePermitReconciliation(LicenseManager request, Page installedPage, float lastPositionY)
        {
            // With no publications, a single message is written and its Y returned.
            var detail = request.ChartReconciliation.GetPublications();

            if (!detail.Any())
            {
                return AddControlChartTextArea(ResourceStrings.GetString(30646), lastPositionY, installedPage);
            }
            else
            {
                // Two passes over the publications: first one line each with the provider name and
                // week number, then, after all of those, a small note for each local outline
                // schedule.
                foreach (var schedule in detail)
                {
                    lastPositionY = AddControlChartTextArea(string.Format(ResourceStrings.GetString(30727), schedule.Provider.Name, schedule.WeekNumber), lastPositionY, installedPage);
                }

                foreach (var schedule in detail)
                {
                    if (schedule.IsLocalOutline)
                    {
                        lastPositionY = AddControlChartSmallTextArea(schedule.Provider.Name + ResourceStrings.GetString(30794), lastPositionY, installedPage);
                    }
                }
            }

            return lastPositionY;
        }

        internal void Save(string accessName)
        {
            // Draws the document built by the constructor to the given name.
            mergedDocument.Draw(accessName);
        }

        /// <summary>
        /// Describes one installed-table column: its header text, its fraction of the body width,
        /// and the function that produces the cell text from an entry.
        /// </summary>
        private struct ColumnSpec
        {
            public string Header;
            public float WidthFactor;
            public Func<InstalledChartEntry, string> ValueSelector;
        }
    }

}
