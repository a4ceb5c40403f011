/*
 * CatalogueEntryBase is a bindable tree node for one chart provider, identified by a GUID, that
 * shows a title, week number, tooltip and confidence level. The working constructor starts each
 * node in the Removed/Error state and registers a ChartSyncItem for it with UpdateChecker.
 * ApplyCatalogue later fills the display from a DocumentStore. Three subclasses only fix the
 * provider GUID, and DesignTimeCatalogueEntry supplies sample data for the designer.
 */
using OBBEBEX.Enums;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Windows;

namespace Routing {
    /// <summary>
    /// Base class for a node in a tree view for a provider.
    /// </summary>
    internal abstract class CatalogueEntryBase : NotifyPropertyChangedBase {

        #region Fields
        private LicenseManager _configuration;
        private string _providerName;
        private string _Title;
        private string _WeekNumber = string.Empty;
        private bool _hasCatalogue = false;
        private bool _busy = false;

        private UpdateConfidence _updateConfidence = UpdateConfidence.Warning;
        private string _toolTip;

        private Guid _providerGuid;
        private ChartSyncItem _updater;
        #endregion

        #region Constructors
        /// <summary>
        /// Sample values are filled in only in design mode. At run time every field keeps its
        /// default.
        /// </summary>
        public CatalogueEntryBase() {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) {
                ProviderGuid = ProductGuids.ThirdTypeId;
                Title = "27DEC09 IN<Updated chart>";
                HasCatalogue = true;
                WeekNumber = "27DEC09";
            }
        }
        /// <summary>
        /// SetErrorState runs after the Warning assignment and overrides it, so a new node shows
        /// Removed with Error until ApplyCatalogue runs. The ChartSyncItem is created last, after
        /// ProviderGuid and _configuration are set, and it receives this node.
        /// </summary>
        public CatalogueEntryBase(Guid chartTypeGuid, LicenseManager configuration, EventDispatcher config) {
            ProviderGuid = chartTypeGuid;
            _providerName = configuration.Distributor.Name;
            _configuration = configuration;
            UpdateConfidence = UpdateConfidence.Warning;

            SetErrorState();

            Updater = new ChartSyncItem(this, configuration, ProviderGuid, config);
            UpdateChecker.RegisterUpdater(Updater);
        }
        #endregion

        #region external setting
        /// <summary>
        /// For example, with a local outline named N at week 12, Title becomes "[Outline] N
        /// [Updated chart]" and ToolTip adds " - Week number: 12". When a catalogue exists,
        /// confidence changes to Warning only if SuppressAvcsHoldings is set. Otherwise it keeps
        /// its earlier value, such as Error from construction.
        /// </summary>
        internal void ApplyCatalogue(DocumentStore catalogEntries) {
            string abbreviatedName = ProductGuids.GetTypeName(ProviderGuid);
            HasCatalogue = catalogEntries.Exists(ProviderGuid);

            if (HasCatalogue) {
                Catalog productInfo = catalogEntries.GetDocument(ProviderGuid);

                StringBuilder sb = new StringBuilder();
                if (productInfo.IsLocalOutline) {
                    sb.Append("[Outline] ");
                }
                sb.Append(abbreviatedName);
                sb.Append(" [Updated chart]");
                Title = sb.ToString();
                WeekNumber = productInfo.WeekNumber.ToString();

                ToolTip = sb.ToString() + " - Week number: " + WeekNumber;

                if (_configuration.CurrentLicence.SuppressAvcsHoldings) {
                    UpdateConfidence = UpdateConfidence.Warning;
                }
            } else {
                // With no document for this GUID, the title marks the provider missing, the week
                // number is cleared and confidence is forced to Error.
                Title = "Missing " + abbreviatedName + " [Updated chart]";
                WeekNumber = string.Empty;
                UpdateConfidence = UpdateConfidence.Error;
                ToolTip = Title;
            }
        }

        /// <summary>
        /// The constructor also calls this. It leaves WeekNumber and HasCatalogue unchanged.
        /// </summary>
        internal void SetErrorState() {
            Title = "Removed";
            UpdateConfidence = UpdateConfidence.Error;
            ToolTip = string.Empty;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// A plain private property with no change notification. The constructors set it, and it is
        /// the key for the DocumentStore lookup and the type name.
        /// </summary>
        private Guid ProviderGuid {
            get { return _providerGuid; }
            set { _providerGuid = value; }
        }

        /// <summary>
        /// The display properties each pass their own name to the base class's SetProperty.
        /// </summary>
        public string Title {
            get { return _Title; }
            set {
                SetProperty(ref _Title, value, nameof(Title));
            }
        }

        public string WeekNumber {
            get { return _WeekNumber; }
            set {
                SetProperty(ref _WeekNumber, value, nameof(WeekNumber));
            }
        }

        public bool HasCatalogue {
            get { return _hasCatalogue; }
            set {
                SetProperty(ref _hasCatalogue, value, nameof(HasCatalogue));
            }
        }

        public UpdateConfidence UpdateConfidence {
            get {
                return _updateConfidence;
            }
            set {
                SetProperty(ref _updateConfidence, value, nameof(UpdateConfidence));
            }
        }

        /// <summary>
        /// Too small a time slot to be meaningful during update
        /// </summary>
        public bool Busy {
            get { return _busy; }
            set { SetProperty(ref _busy, value, nameof(Busy)); }
        }

        public string ToolTip {
            get { return _toolTip; }
            set {
                SetProperty(ref _toolTip, value, nameof(ToolTip));
            }
        }

        internal ChartSyncItem Updater {
            get {
                return _updater;
            }

            private set {
                _updater = value;
            }
        }
        #endregion
    }

    internal class SecondaryCatalogueEntry : CatalogueEntryBase {
        public SecondaryCatalogueEntry(LicenseManager configuration, EventDispatcher config) :
            base(ProductGuids.SecondTypeId, configuration, config) {
        }
    }

    internal class PrimaryCatalogueEntry : CatalogueEntryBase {
        public PrimaryCatalogueEntry(LicenseManager configuration, EventDispatcher config) :
            base(ProductGuids.ThirdTypeId, configuration, config) {
        }
    }

    internal class DefaultCatalogueEntry : CatalogueEntryBase {
        public DefaultCatalogueEntry(LicenseManager configuration, EventDispatcher config) :
            base(ProductGuids.FifthTypeId, configuration, config) {
        }
    }

    /// <summary>
    /// The base parameterless constructor runs first and fills in the sample data. This constructor
    /// then throws if it is used outside design mode.
    /// </summary>
    internal class DesignTimeCatalogueEntry : CatalogueEntryBase {
        public DesignTimeCatalogueEntry() {
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject())) {
                throw new Exception("Dummy object should only be used for the design mode.");
            }
        }
    }

}
