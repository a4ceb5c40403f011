/*
 * Keeps the state behind a chart purchase view: a collection of chart licence options the user
 * includes or excludes, plus the XML order elements collected with them. Orders come in through
 * MergeIntoOrder, ReplaceOrder or SetIncluded. Each of these goes through RefreshPurchase, which
 * recounts the included charts, rebuilds the header, can send outline cell names through the
 * WindowMessenger, and refreshes the change tracker's reference. The included charts can then be
 * submitted through LicenseReportService, written to a data folder as a payload or a formatted
 * report, or copied to the clipboard. Each chart's Changed event is wired to OnChartChanged so the
 * price follows edits. The parameterless constructor leaves licenseManager, messenger and the
 * callbacks unset, so members that use them need the second constructor.
 */
namespace Routing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class ChartPurchaseViewModel : NotifyPropertyChangedBase, IOrderedNode
    {
        /// <summary>
        /// Callback from the owner. It is called with true after an order is loaded or a chart is
        /// set, and with false by ClearPurchase.
        /// </summary>
        private readonly System.Action<bool> showOrHideTab;

        private readonly BusyTracker busyness;

        private LicenseManager licenseManager;

        private WindowMessenger messenger;

        private StatusViewModel statusViewModel;

        private string aprFileLink;

        private string error;

        private bool enablePurchaseSendClick;

        private int purchaseCount;

        /// <summary>
        /// Observes the current ChartsForPurchase collection. Its Ref is handed to
        /// LicenseReportService on submit and export. RefreshRef is called at the end of
        /// RefreshPurchase and in OnChartChanged.
        /// </summary>
        private ChangeTracker<ChartLicenceOption> changeTracker = new ChangeTracker<ChartLicenceOption>();

        private string name = string.Empty;

        /// <summary>
        /// Collects the XML elements passed to MergeIntoOrder, skipping nulls. ReplaceOrder starts
        /// a new list and ClearPurchase empties it. Submission and both report payloads receive the
        /// list as it stands.
        /// </summary>
        private System.Collections.Generic.List<System.Xml.Linq.XElement> orderElements = new System.Collections.Generic.List<System.Xml.Linq.XElement>();

        private System.Collections.ObjectModel.ObservableCollection<ChartLicenceOption> chartsForPurchase = new System.Collections.ObjectModel.ObservableCollection<ChartLicenceOption>();

        private string purchaseResultText = string.Empty;

        /// <summary>
        /// Holds a resource text until UpdateOrderPrice first runs. After that it holds either a
        /// prefixed total or an empty string.
        /// </summary>
        private string formattedOrderPrice = ResourceStrings.GetString(50059);

        private bool showChartOutlines = true;

        private string orderStatusLink = string.Empty;

        private string chartPurchasesHeader = ResourceStrings.GetString(50072);

        public ChartPurchaseViewModel()
        {
            Name = ResourceStrings.GetString(50099);
        }

        public ChartPurchaseViewModel(LicenseManager licenseManager, WindowMessenger messenger, BusyTracker busyness, StatusViewModel statusViewModel, System.Action<bool> showOrHideTab)
        {
            this.showOrHideTab = showOrHideTab;
            this.busyness = busyness;
            this.licenseManager = licenseManager;
            this.messenger = messenger;
            this.statusViewModel = statusViewModel;
            AprFileLink = string.Empty;

            // The initial collection must be observed here, because the ChartsForPurchase setter
            // observes again only when a different collection is assigned.
            changeTracker.Observe(ChartsForPurchase);
            // Each licence change only raises one property-changed notification. It does not
            // recompute the price, the count or the header.
            this.licenseManager.LicenceChanged += new LicenseManager.LicenceChangedHandler(OnLicenceChanged);
        }

        public System.Action<bool> ShowOrHideTab
        {
            get
            {
                return showOrHideTab;
            }
        }

        public BusyTracker Busyness
        {
            get
            {
                return busyness;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                bool changed = this.SetProperty<string>(ref name, value, ResourceStrings.GetString(11696));
            }
        }

        private void OnLicenceChanged(Licence licence)
        {
            OnPropertyChanged(ResourceStrings.GetString(49218));
        }

        /// <summary>
        /// Runs on any subscribed chart's Changed event. It refreshes the tracker reference and the
        /// price but does not recount or resend outlines; that is left to RefreshPurchase.
        /// </summary>
        private void OnChartChanged()
        {
            changeTracker.RefreshRef();
            UpdateOrderPrice();
        }

        /// <summary>
        /// Matches charts by exact, case-sensitive Name. An unknown name is appended as given, and
        /// a known chart can only be switched from excluded to included. Example: existing A is
        /// excluded and incoming A is included, so A becomes included; existing B is included and
        /// incoming B is excluded, so B stays included.
        /// </summary>
        public void MergeIntoOrder(System.Xml.Linq.XElement element, System.Collections.Generic.List<ChartLicenceOption> charts)
        {
            if (element != null)
            {
                orderElements.Add(element);
            }

            foreach (ChartLicenceOption chart in charts)
            {
                var existing = System.Linq.Enumerable.FirstOrDefault<ChartLicenceOption>(ChartsForPurchase, other => other.Name == chart.Name);
                if (existing != null)
                {
                    if (!existing.Included)
                    {
                        if (chart.Included)
                        {
                            existing.Included = true;
                        }
                    }
                }
                else
                    ChartsForPurchase.Add(chart);
            }

            // Clears any earlier send or export message before the recount.
            PurchaseResultText = string.Empty;
            RefreshPurchase();

            // Every chart in the collection, old or new, is attached to OnChartChanged before the
            // price is computed.
            foreach (ChartLicenceOption chart in ChartsForPurchase)
            {
                chart.Changed += new ChartLicenceOption.ChangedHandler(OnChartChanged);
            }

            UpdateOrderPrice();
            ShowOrHideTab(true);
        }

        /// <summary>
        /// Unlike MergeIntoOrder, this throws away the previous order elements and charts and starts
        /// from the given ones.
        /// </summary>
        public void ReplaceOrder(System.Xml.Linq.XElement element, System.Collections.Generic.List<ChartLicenceOption> charts)
        {
            orderElements = new System.Collections.Generic.List<System.Xml.Linq.XElement>();
            if (element != null)
            {
                orderElements.Add(element);
            }

            PurchaseResultText = string.Empty;
            // Assigning a new collection goes through the setter, which points the change tracker
            // at the new instance.
            ChartsForPurchase = new System.Collections.ObjectModel.ObservableCollection<ChartLicenceOption>(charts);
            RefreshPurchase();

            foreach (ChartLicenceOption chart in ChartsForPurchase)
            {
                chart.Changed += new ChartLicenceOption.ChangedHandler(OnChartChanged);
            }

            UpdateOrderPrice();
            ShowOrHideTab(true);
        }

        public bool ShowPrices
        {
            get
            {
                // Read from the current licence on every call, so it follows licence changes
                // without being stored.
                return licenseManager.CurrentLicence.DisplayPrices;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ChartLicenceOption> ChartsForPurchase
        {
            get
            {
                return chartsForPurchase;
            }

            set
            {
                // SetProperty reports whether the value changed. Assigning the same instance
                // therefore does not call Observe again.
                if (this.SetProperty<System.Collections.ObjectModel.ObservableCollection<ChartLicenceOption>>(ref chartsForPurchase, value, ResourceStrings.GetString(49239)))
                {
                    changeTracker.Observe(chartsForPurchase);
                }
            }
        }

        /// <summary>
        /// Sums Rrp over the included charts that have one. Example: included charts priced 10.50
        /// and 4.00, one included chart without a price, and an excluded chart priced 99 give
        /// 14.50. The total is formatted with invariant culture after a prefix. A zero total, or
        /// prices hidden by the licence, gives an empty string.
        /// </summary>
        private void UpdateOrderPrice()
        {
            if (ShowPrices)
            {
                decimal total = System.Linq.Enumerable.Sum<ChartLicenceOption>(System.Linq.Enumerable.Where<ChartLicenceOption>(ChartsForPurchase, chart => chart.Included && chart.Rrp.HasValue), chart => chart.Rrp.Value);
                if (total != 0.0m)
                {
                    FormattedOrderPrice = ResourceStrings.GetString(49274) + total.ToString(ResourceStrings.GetString(49277), System.Globalization.CultureInfo.InvariantCulture);
                    return;
                }
            }

            FormattedOrderPrice = string.Empty;
        }

        public string PurchaseResultText
        {
            get
            {
                return purchaseResultText;
            }

            set
            {
                bool changed = this.SetProperty<string>(ref purchaseResultText, value, ResourceStrings.GetString(6919));
            }
        }

        /// <summary>
        /// Empties the existing collection in place, so the tracker still observes the same
        /// instance. The recount then gives zero and disables sending, and the tab is hidden.
        /// </summary>
        internal void ClearPurchase()
        {
            orderElements.Clear();
            ChartsForPurchase.Clear();
            RefreshPurchase();
            OnPropertyChanged(ResourceStrings.GetString(49286));
            ShowOrHideTab(false);
        }

        public string FormattedOrderPrice
        {
            get
            {
                return formattedOrderPrice;
            }

            set
            {
                this.SetProperty<string>(ref formattedOrderPrice, value, ResourceStrings.GetString(49341));
            }
        }

        /// <summary>
        /// Posts one message carrying the cell list; an empty string is sent when outlines are
        /// turned off. Any exception is logged and not rethrown, so a recount still finishes when
        /// messaging fails.
        /// </summary>
        private void SendOutlines(string cellNames)
        {
            try
            {
                messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(49380)).AddField(ResourceStrings.GetString(49405), cellNames));
            }
            catch (System.Exception ex)
            {
                CrashLogger.LogException(ResourceStrings.GetString(49380), ex);
            }
        }

        /// <summary>
        /// Flattens RelevantCellNames of every included chart and joins them with a resource
        /// separator, without removing duplicates. Example: included charts with [a, b] and [b]
        /// give a, b, b.
        /// </summary>
        private string GetIncludedCellNames()
        {
            System.Collections.Generic.IEnumerable<ChartLicenceOption> included = System.Linq.Enumerable.Where<ChartLicenceOption>(ChartsForPurchase, chart => chart.Included);
            System.Collections.Generic.IEnumerable<System.String> cellNames = System.Linq.Enumerable.SelectMany<System.String[], System.String>(System.Linq.Enumerable.Select<ChartLicenceOption, System.String[]>(included, chart => chart.RelevantCellNames), names => names);
            return string.Join(ResourceStrings.GetString(2283), cellNames);
        }

        public bool ShowChartOutlines
        {
            get
            {
                return showChartOutlines;
            }

            set
            {
                // Only a real change sends anything. Turning outlines on sends the current
                // included cells, and turning them off sends an empty list.
                if (this.SetProperty<bool>(ref showChartOutlines, value, ResourceStrings.GetString(49432)))
                {
                    if (ShowChartOutlines)
                    {
                        SendOutlines(GetIncludedCellNames());
                    }
                    else
                    {
                        SendOutlines(string.Empty);
                    }
                }
            }
        }

        public string OrderStatusLink
        {
            get
            {
                return orderStatusLink;
            }

            set
            {
                bool changed = this.SetProperty<string>(ref orderStatusLink, value, ResourceStrings.GetString(7644));
            }
        }

        public string ChartPurchasesHeader
        {
            get
            {
                return chartPurchasesHeader;
            }

            set
            {
                bool changed = this.SetProperty<string>(ref chartPurchasesHeader, value, ResourceStrings.GetString(49467));
            }
        }

        /// <summary>
        /// Shows an in-progress text and clears both links first. It then checks access and submits
        /// the tracker reference, charts, order elements and primary publication.
        /// OnPurchaseCompleted is passed so it can fill OrderStatusLink later. On success, sending
        /// stays disabled until the next UpdatePurchaseCount. An exception from the access check or
        /// the submission shows its message, is written to the crash log, and leaves sending
        /// enabled.
        /// </summary>
        internal async System.Threading.Tasks.Task SendPurchaseAsync()
        {
            PurchaseResultText = ResourceStrings.GetString(459478);
            OrderStatusLink = string.Empty;
            AprFileLink = string.Empty;

            try
            {
                await statusViewModel.CheckAccessAsync(ResourceStrings.GetString(459553));
                await LicenseReportService.SubmitExtendedReportAsync(changeTracker.Ref, ChartsForPurchase, orderElements, licenseManager, licenseManager.ChartReconciliation.GetPrimaryPublication(), OnPurchaseCompleted);
                PurchaseResultText = ResourceStrings.GetString(456431) + licenseManager.Distributor.Name + ResourceStrings.GetString(459725);
                EnablePurchaseSendClick = false;
            }
            catch (System.Exception ex)
            {
                PurchaseResultText = ex.Message;
                CrashLogger.WriteToFile(ResourceStrings.GetString(459810), ex);
            }
        }

        public string AprFileLink
        {
            get
            {
                return aprFileLink;
            }

            set
            {
                bool changed = this.SetProperty<string>(ref aprFileLink, value, ResourceStrings.GetString(7905));
            }
        }

        internal void ExportAprFile()
        {
            OrderStatusLink = string.Empty;
            // The link is set to the target folder before writing so OpenAprFile can open it. On
            // failure it is reset to empty.
            AprFileLink = System.IO.Path.Combine(AppPaths2.DataFolder, ResourceStrings.GetString(6736));
            try
            {
                // Builds the same payload that SendPurchaseAsync submits. CreateDirectory succeeds
                // when the folder already exists. The payload is written into the folder and also
                // passed to SaveReportToFile.
                string payload = LicenseReportService.BuildExtendedReportPayload(changeTracker.Ref, ChartsForPurchase, orderElements, licenseManager, licenseManager.ChartReconciliation.GetPrimaryPublication());
                System.IO.DirectoryInfo directory = System.IO.Directory.CreateDirectory(AprFileLink);
                System.IO.File.WriteAllText(System.IO.Path.Combine(AprFileLink, ResourceStrings.GetString(6757)), payload);
                PurchaseResultText = ResourceStrings.GetString(6796) + licenseManager.Distributor.SalesEmail;
                LicenseReportService.SaveReportToFile(payload, ResourceStrings.GetString(39341));
            }
            catch (System.Exception ex)
            {
                PurchaseResultText = ex.Message;
                AprFileLink = string.Empty;
                CrashLogger.WriteToFile(ResourceStrings.GetString(49508), ex);
            }
        }

        /// <summary>
        /// Copies the included charts into an array, so the formatter works from the current
        /// selection.
        /// </summary>
        private ChartLicenceOption[] GetIncludedCharts()
        {
            return System.Linq.Enumerable.ToArray<ChartLicenceOption>(System.Linq.Enumerable.Where<ChartLicenceOption>(ChartsForPurchase, chart => chart.Included));
        }

        private string GetClipboardText()
        {
            // Whether prices appear in the summary follows the current licence's DisplayPrices.
            return new ChartReportFormatter(GetIncludedCharts()).FormatSummary(licenseManager.CurrentLicence.DisplayPrices);
        }

        /// <summary>
        /// There is no exception handling here. If setting the clipboard throws, the exception goes
        /// to the caller and the links and result text stay unchanged.
        /// </summary>
        internal void CopyToClipboard()
        {
            System.Windows.Clipboard.SetText(GetClipboardText());
            AprFileLink = string.Empty;
            OrderStatusLink = string.Empty;
            PurchaseResultText = ResourceStrings.GetString(49571);
        }

        /// <summary>
        /// Uses the same folder as ExportAprFile. It writes a report formatted from the
        /// PricingConfig template path instead of a payload.
        /// </summary>
        internal void ExportChartFile()
        {
            OrderStatusLink = string.Empty;
            AprFileLink = System.IO.Path.Combine(AppPaths2.DataFolder, ResourceStrings.GetString(6736));
            try
            {
                ChartReportFormatter formatter = new ChartReportFormatter(GetIncludedCharts());
                string report = formatter.FormatReport(PricingConfig.ReportTemplatePath);
                System.IO.DirectoryInfo directory = System.IO.Directory.CreateDirectory(AprFileLink);
                System.IO.File.WriteAllText(System.IO.Path.Combine(AprFileLink, ResourceStrings.GetString(49632)), report);
                PurchaseResultText = ResourceStrings.GetString(49661);
            }
            catch (System.Exception ex)
            {
                PurchaseResultText = ex.Message;
                AprFileLink = string.Empty;
                CrashLogger.WriteToFile(ResourceStrings.GetString(49508), ex);
            }
        }

        /// <summary>
        /// Opens AprFileLink through the shell. An empty link fails at start. Failures are reported
        /// through Error, not PurchaseResultText, and logged.
        /// </summary>
        internal void OpenAprFile()
        {
            try
            {
                var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(AprFileLink) { UseShellExecute = true });
            }
            catch (System.Exception ex)
            {
                Error = ResourceStrings.GetString(7928) + ex.Message;
                CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(8049), ex));
            }
        }

        /// <summary>
        /// Resolves the cell to a product through a one-item price list over the primary
        /// publication, using the configured licence period. It takes the first group's Code and
        /// returns true if any chart with that name, ignoring case, is included. There is no
        /// null-catalog check or catch here, so failures reach the caller.
        /// </summary>
        public bool IsIncluded(string cellName)
        {
            Catalog catalog = licenseManager.ChartReconciliation.GetPrimaryPublication();
            ResolvedPriceList priceList = new ResolvedPriceList(new[] { new ItemReference(cellName, (int)PricingConfig.LicencePeriod) }, catalog);
            ResolvedItem product = System.Linq.Enumerable.First(priceList.Groups);
            System.Collections.Generic.IEnumerable<ChartLicenceOption> matching = System.Linq.Enumerable.Where<ChartLicenceOption>(ChartsForPurchase, chart => chart.Name.Equals(product.Code, System.StringComparison.InvariantCultureIgnoreCase));
            return System.Linq.Enumerable.Any<ChartLicenceOption>(System.Linq.Enumerable.Where<ChartLicenceOption>(matching, chart => chart.Included));
        }

        public string Error
        {
            get
            {
                return error;
            }

            set
            {
                this.SetProperty<string>(ref error, value, ResourceStrings.GetString(4699));
            }
        }

        /// <summary>
        /// Sets Included on the chart that matches the resolved product, or builds and adds a new
        /// chart when none matches. A null catalog returns without change. Any exception is logged
        /// and not rethrown.
        /// </summary>
        public void SetIncluded(string cellName, bool included)
        {
            try
            {
                var catalog = licenseManager.ChartReconciliation.GetPrimaryPublication();
                if (catalog == null)
                {
                    return;
                }

                ResolvedPriceList priceList = new ResolvedPriceList(new[] { new ItemReference(cellName, (int)PricingConfig.LicencePeriod) }, catalog);
                ResolvedItem product = System.Linq.Enumerable.First(priceList.Groups);
                // The product name is matched ignoring case, unlike the exact match in
                // MergeIntoOrder.
                ChartLicenceOption existing = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Where(ChartsForPurchase, chart => chart.Name.Equals(product.Code, System.StringComparison.InvariantCultureIgnoreCase)));
                if (existing != null)
                {
                    existing.Included = included;
                }
                else
                {
                    // The period comes from the resolved item's Revision, the expiry from the
                    // permits for this cell, and the bounds from the catalog page's extent.
                    var period = (OBBEBEX.Model.LicencePeriodOption)product.Revision;
                    var expiry = licenseManager.ChartReconciliation.Permits.GetExpiryDate(cellName);
                    var bounds = catalog.FindPage(cellName).Extent.Bounds;
                    var providerId = catalog.Provider.Guid.ToString();
                    var chartToPurch = new ChartLicenceOption(product, providerId, period, expiry, bounds);
                    // A newly built chart must be subscribed here, because MergeIntoOrder and
                    // ReplaceOrder subscribe only the charts present when they run.
                    chartToPurch.Changed += new ChartLicenceOption.ChangedHandler(OnChartChanged);

                    ChartsForPurchase.Add(chartToPurch);
                }

                if (included)
                {
                    ShowOrHideTab(true);
                }

                RefreshPurchase();
                UpdateOrderPrice();
                ShowOrHideTab(true);
            }
            catch (System.Exception ex)
            {
                CrashLogger.LogException(ResourceStrings.GetString(49702), ex);
            }
        }

        /// <summary>
        /// Shared recount path. It updates the count and header first, then sends outlines if they
        /// are shown, then refreshes the tracker reference.
        /// </summary>
        internal void RefreshPurchase()
        {
            UpdatePurchaseCount();
            if (ShowChartOutlines)
            {
                SendOutlines(GetIncludedCellNames());
            }

            changeTracker.RefreshRef();
        }

        /// <summary>
        /// Sending is enabled only when at least one chart is included. The header is formatted
        /// from the count and an add-on listing reasons. One reason is added if any chart is not
        /// Suggested, and another if local outlines exist. Example: 3 included with both conditions
        /// true gives both texts joined inside the add-on; with neither, the add-on is empty.
        /// </summary>
        private void UpdatePurchaseCount()
        {
            PurchaseCount = System.Linq.Enumerable.Count<ChartLicenceOption>(System.Linq.Enumerable.Where<ChartLicenceOption>(ChartsForPurchase, chart => chart.Included));
            EnablePurchaseSendClick = PurchaseCount > 0;

            System.Collections.Generic.List<string> strCantIncludeSuggestedToPurchaseBecause = new System.Collections.Generic.List<string>();
            if (System.Linq.Enumerable.Any<ChartLicenceOption>(System.Linq.Enumerable.Where<ChartLicenceOption>(ChartsForPurchase, chart => !chart.Suggested)))
            {
                strCantIncludeSuggestedToPurchaseBecause.Add(ResourceStrings.GetString(49731));
            }

            if (licenseManager.ChartReconciliation.HasLocalOutlines())
            {
                strCantIncludeSuggestedToPurchaseBecause.Add(ResourceStrings.GetString(49816));
            }

            string strAddOn = System.Linq.Enumerable.Any<string>(strCantIncludeSuggestedToPurchaseBecause) ?
                ResourceStrings.GetString(21617) + string.Join(ResourceStrings.GetString(5823), strCantIncludeSuggestedToPurchaseBecause.ToArray()) + ResourceStrings.GetString(15645) :
                string.Empty;

            ChartPurchasesHeader = string.Format(ResourceStrings.GetString(49899), PurchaseCount, strAddOn);
        }

        /// <summary>
        /// The given charts are updated whether or not they are in ChartsForPurchase. The method
        /// does not call UpdateOrderPrice itself.
        /// </summary>
        internal void SetChartsIncluded(System.Collections.Generic.IEnumerable<ChartLicenceOption> charts, bool included)
        {
            PurchaseResultText = string.Empty;

            foreach (ChartLicenceOption chart in charts)
            {
                chart.Included = included;
            }

            RefreshPurchase();
        }

        public bool AnyChartsIncludedToPurchase
        {
            get
            {
                // Derived from PurchaseCount, so it is only current after UpdatePurchaseCount has
                // run.
                return PurchaseCount != 0;
            }
        }

        public bool EnablePurchaseSendClick
        {
            get
            {
                return enablePurchaseSendClick;
            }

            set
            {
                bool changed = this.SetProperty<bool>(ref enablePurchaseSendClick, value, ResourceStrings.GetString(49950));
            }
        }

        public int PurchaseCount
        {
            get
            {
                return purchaseCount;
            }

            set
            {
                // A real change also raises the same additional notification that ClearPurchase
                // raises.
                if (this.SetProperty<int>(ref purchaseCount, value, ResourceStrings.GetString(49997)))
                {
                    OnPropertyChanged(ResourceStrings.GetString(49286));
                }
            }
        }

        public bool HasOrder
        {
            get
            {
                // True when the collection holds any chart, included or not.
                return System.Linq.Enumerable.Any<ChartLicenceOption>(ChartsForPurchase);
            }
        }

        /// <summary>
        /// Sends one message with the box edges added in west, south, east, north order.
        /// </summary>
        internal void SendOrderToBus(GeoBox box)
        {
            XmlMessage message = new XmlMessage(ResourceStrings.GetString(50024));
            message.AddField(ResourceStrings.GetString(21938), box.West);
            message.AddField(ResourceStrings.GetString(33521), box.South);
            message.AddField(ResourceStrings.GetString(50053), box.East);
            message.AddField(ResourceStrings.GetString(50056), box.North);
            messenger.QueueAndNotify(message);
        }

        /// <summary>
        /// Builds the order status link only when exactly one order id came back and the service
        /// URL is not blank. If fetching the login token fails, the failure is logged and the link
        /// is still built with an empty token segment.
        /// </summary>
        private async void OnPurchaseCompleted(OrderRequest orderRequest)
        {
            if (orderRequest != null && orderRequest.OrderIds.Length == 1)
            {
                if (!StringExtensions.IsBlank(LicenceService.ServiceUrl))
                {
                    System.Uri uri = new System.Uri(LicenceService.ServiceUrl);
                    string orderId = orderRequest.OrderIds[0];
                    string token = string.Empty;
                    try
                    {
                        string key = await licenseManager.FetchWebLoginTokenAsync();
                        token = key;
                    }
                    catch (System.Exception ex)
                    {
                        CrashLogger.WriteToFile(ResourceStrings.GetString(456691), ex);
                    }
                    OrderStatusLink = UriExtensions.CombineSegments(uri, new string[]
                    {
                        ResourceStrings.GetString(39397),
                        ResourceStrings.GetString(37740),
                        orderId,
                        token
                    }).AbsoluteUri;
                }
            }
        }
    }
}
