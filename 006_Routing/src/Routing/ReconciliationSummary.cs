using OBBEBEX;

namespace Routing
{
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Holds the summary figures of the current permit reconciliation.
    /// </summary>
    internal class ReconciliationSummary : NotifyPropertyChangedBase
    {
        #region Fields

        private bool busy;
        private LicenseManager mOBBEBEXKnowledge;
        private readonly UpdateCheckCommand updater;

        private string mNumber = string.Empty;
        private string mSmallText = string.Empty;
        /// <summary>
        /// Starts at Error; nothing in this class changes it.
        /// </summary>
        private OBBEBEX.Enums.UpdateConfidence mUpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Error;
        private string mToolTip = string.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Used for design time
        /// </summary>
        public ReconciliationSummary()
        {
            // Placeholder values appear only in the designer. At runtime this constructor leaves
            // Knowledge null, so RefreshSummary would throw.
            if (DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()))
            {
                this.SmallText = "not set";
                this.Number = "9999";
            }
        }

        /// <summary>
        /// Used during runtime
        /// </summary>
        /// <param name="knowledge">The datasource to read from</param>
        public ReconciliationSummary(LicenseManager knowledge)
        {
            this.Knowledge = knowledge;
            // The summary is computed before the update command exists, so it already has values
            // when registration happens below.
            RefreshSummary();
            // Knowledge must be assigned first; the command and RefreshSummary both read it.
            updater = new UpdateCheckCommand(this.Knowledge, this);
            UpdateChecker.RegisterUpdater(this.Updater);
        }

        #endregion

        #region Methods

        internal void RefreshSummary()
        {
            PermitRegistry reconcil = this.Knowledge.ChartReconciliation.Permits;
            var localNotice = this.Knowledge.ChartReconciliation.GetPrimaryPublication();
            // With no local notice there is nothing to check withdrawals against, so every permit
            // in the registry is counted.
            if (localNotice == null)
            {
                this.UpdateInformation(reconcil.Permits.Count);
                return;
            }

            // A permit is counted when its key is "NEW" in any casing, or when the notice has a
            // page for its key and that page's latest record is not a withdrawal. Keys with no
            // page are not counted.
            var apps = reconcil.Permits.Where(p =>
            {
                if (p.Key.Equals("NEW", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                var series = localNotice.FindPage(p.Key);
                if (series == null)
                {
                    return false;
                }

                // Last() throws if a page exists with no records, so a page found here is expected
                // to hold at least one.
                return !series.Items.Last().IsWithdrawal;
            });
            // The query is deferred, so FindPage runs here, once per permit, during the Count.
            this.UpdateInformation(apps.Count());
        }

        private void UpdateInformation(int total)
            {
                // "N0" groups digits in the current culture with no decimals, e.g. 12345 becomes
                // "12,345" under en-US.
                this.Number = total.ToString("N0");
                this.SmallText = "not set";
                // Reads the properties just set, so Number and SmallText must be assigned before
                // the tooltip.
                this.ToolTip = $"{Number}\r\n{SmallText}";
            }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the displayed number
        /// </summary>
        public string Number
        {
            get 
            { 
                return this.mNumber; 
            }

            set
            {
                this.SetProperty(ref mNumber, value, nameof(this.Number));
            }
        }

        /// <summary>
        /// Gets or sets the secondary text shown beneath the number.
        /// </summary>
        public string SmallText 
        {
            get 
            { 
                return this.mSmallText; 
            }

            set
            {
                this.SetProperty(ref this.mSmallText, value, nameof(this.SmallText));
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="OBBEBEX.Enums.UpdateConfidence"/>
        /// </summary>
        public OBBEBEX.Enums.UpdateConfidence UpdateConfidence
        {
            get
            {
                return this.mUpdateConfidence;
            }

            set
            {
                this.SetProperty(ref this.mUpdateConfidence, value, nameof(this.UpdateConfidence));
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this item is currently busy.
        /// </summary>
        public bool Busy
        {
            get
            {
                return busy;
            }

            set
            {
                this.SetProperty(ref busy, value, nameof(this.Busy));
            }
        }

        /// <summary>
        /// Gets or sets the tooltip text
        /// </summary>
        public string ToolTip
        {
            get
            {
                return this.mToolTip;
            }

            set
            {
                this.SetProperty(ref this.mToolTip, value, nameof(this.ToolTip));
            }
        }

        /// <summary>
        /// Gets or sets the underlying data store/source for this class
        /// </summary>
        private LicenseManager Knowledge
        {
            get { return this.mOBBEBEXKnowledge; }
            set { this.mOBBEBEXKnowledge = value; }
        }

        /// <summary>
        /// Gets the update command registered for this summary.
        /// </summary>
        internal UpdateCheckCommand Updater
        {
            get { return this.updater; }
        }
        #endregion

    }
}
