/*
 * Holds the application's licence state, together with the folders, stores and service clients
 * built from an installed product key and a chart data path. The constructor reads the saved
 * activation key into a Licence and picks a ProductProfile and activation address by matching the
 * product key. It then lays out the data folders and builds a FileBackedStore, a
 * PublicationCatalog, a LicenseFetcher and a StorageClient that is given that fetcher.
 * RefreshPermitsAsync syncs permit content into the store, and ApplyPermits parses it into the
 * current licence. Changing the licence key saves it to settings and raises LicenceChanged, while
 * RefreshRequested and Completed are raised through the dispatcher captured at construction.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Routing
{
    /// <summary>
    /// Marked invisible to COM, as are the three handler delegates below, so none of them appear in
    /// a COM type library built from this assembly.
    /// </summary>
    [ComVisible(false)]
    public class LicenseManager
    {
        [ComVisible(false)]
        public delegate void CompletedHandler();

        [ComVisible(false)]
        public delegate void LicenceChangedHandler(Licence licence);

        [ComVisible(false)]
        public delegate void RefreshRequestedHandler();

        /// <summary>
        /// Set once by SelectDistributor from the same branch that picks the profile, so the
        /// address and the profile always describe the same match.
        /// </summary>
        private string activationEmailAddress;

        public event LicenceChangedHandler LicenceChanged;

        public event RefreshRequestedHandler RefreshRequested;

        public event CompletedHandler Completed;

        private string senc;

        private ContentPaths aenpFolders;

        private FileBackedStore aenpStore;

        private PublicationCatalog chartReconciliation;

        private IOrderedNode chartOrdering;

        private readonly TemplateLibrary routePlanTemplatesManager;

        private StorageClient ucsClient;

        private LicenseFetcher tokenMaker;

        private readonly string galdaNiaFolder;

        private readonly string navAreaFolder;

        private readonly string routePlanTemplatesFolder;

        private readonly string weatherFolder;

        private readonly string weatherRouteOptFolder;

        private string cyrotoVersion;

        private DateTime cyrotoBuildDate;

        /// <summary>
        /// Replaced only through the CurrentLicence setter, which saves the key and raises
        /// LicenceChanged when the key differs.
        /// </summary>
        private Licence currentLicence;

        private const string ActivationKeyName = "Activation key";

        private const string WebLoginTokenName = "WebLoginToken";

        private const string WebLoginTokenTimestampName = "WebLoginTokenTimestamp";

        private string installedProductKey;

        private string copyright;

        private ProductProfile distributor;

        /// <summary>
        /// Dispatcher.CurrentDispatcher is the dispatcher of the thread that runs the constructor,
        /// so RefreshRequested and Completed handlers run on that thread whichever thread raises
        /// them.
        /// </summary>
        private Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        internal LicenseManager(string productKey, string sencPath)
        {
            // The product key must be stored before SelectDistributor and SelectServiceForRegion,
            // because both read InstalledProductKey.
            InstalledProductKey = productKey;
            Senc = sencPath;
            // No handler can be subscribed yet, so if the setter treats this as a change, it
            // writes the key back to settings and raises LicenceChanged to nobody.
            CurrentLicence = new Licence(StoredActivationKey);
            // Must run before the next line, because ApplicationName reads Distributor and would
            // throw while it is still null.
            SelectDistributor();
            // The name is handed to AppPaths2 before any of the DataFolder reads below.
            AppPaths2.SetApplicationName(ApplicationName);
            LicenceService.SelectServiceForRegion(InstalledProductKey);
            AENPFolders = ContentPaths.FromDirectory(AppPaths2.DataFolder);
            AenpStore = new FileBackedStore(AENPFolders.Root);
            ChartReconciliation = new PublicationCatalog(Senc);
            // The fetcher is created before the StorageClient because the client is given it. It
            // receives this instance while UcsClient and the folder fields are still unset.
            TokenMaker = new LicenseFetcher(this);
            UcsClient = new StorageClient(LicenceService.UcsServiceAddress, TokenMaker);
            routePlanTemplatesManager = new TemplateLibrary(AppPaths2.DataFolder);
            // These five folders are fixed here from DataFolder as it is now, so later changes to
            // AppPaths2 do not move them.
            galdaNiaFolder = Path.Combine(AppPaths2.DataFolder, ResourceStrings.GetString(1834));
            navAreaFolder = Path.Combine(AppPaths2.DataFolder, ResourceStrings.GetString(1861));
            routePlanTemplatesFolder = Path.Combine(AppPaths2.DataFolder, ResourceStrings.GetString(1878));
            weatherFolder = Path.Combine(AppPaths2.DataFolder, ResourceStrings.GetString(1915));
            weatherRouteOptFolder = Path.Combine(AppPaths2.DataFolder, ResourceStrings.GetString(1924));
        }

        /// <summary>
        /// Returns true only when the syncer reports that the stored permit content changed and the
        /// new content was applied. Any exception from the download, the store write or the parse
        /// is logged and gives false.
        /// </summary>
        internal async Task<bool> RefreshPermitsAsync()
        {
            try
            {
                FileSyncer syncer = new FileSyncer(UcsClient);
                bool updated = await syncer.UpdateFileAsync(AenpStore, CurrentLicence.UserPermit);
                if (updated)
                {
                    // ApplyPermits runs inside the try, so a parse failure returns false even
                    // though the store already holds the new content.
                    ApplyPermits();
                }
                return updated;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so callers see only the false result.
                CrashLogger.WriteToFile(ResourceStrings.GetString(450522), ex);
                return false;
            }
        }

        /// <summary>
        /// Does nothing when the store holds no content, which leaves any earlier AENPPermits on
        /// the licence unchanged.
        /// </summary>
        internal void ApplyPermits()
        {
            if (AenpStore.HasStoredContent())
            {
                string content = AenpStore.ReadContent();
                // The decoding key comes from the licence's user permit, so content saved under a
                // different permit is read with a different key.
                string key = ClientIdentity.BuildLicenceKey(CurrentLicence.UserPermit);
                CurrentLicence.AENPPermits = new ManifestIndex(content, key);
            }
        }

        /// <summary>
        /// Branches are tested in order and the first label that matches wins, so a key matching
        /// both label 2 and label 5 gets the standard profile. Any key that matches none gets the
        /// enterprise profile.
        /// </summary>
        private void SelectDistributor()
        {
            if (LabelCatalog.MatchesLabel1(InstalledProductKey))
            {
                Distributor = ProductProfile.CreateBaseProfile();
                ActivationEmailAddress = ResourceStrings.GetString(1184);
            }
            else if (LabelCatalog.MatchesLabel2(InstalledProductKey))
            {
                Distributor = ProductProfile.CreateStandardProfile();
                ActivationEmailAddress = ResourceStrings.GetString(1231);
            }
            else if (LabelCatalog.MatchesLabel3(InstalledProductKey))
            {
                Distributor = ProductProfile.CreateTrialProfile();
                ActivationEmailAddress = ResourceStrings.GetString(1276);
            }
            else if (LabelCatalog.MatchesLabel4(InstalledProductKey))
            {
                Distributor = ProductProfile.CreateEducationProfile();
                ActivationEmailAddress = ResourceStrings.GetString(1313);
            }
            else if (LabelCatalog.MatchesLabel5(InstalledProductKey))
            {
                Distributor = ProductProfile.CreateOemProfile();
                ActivationEmailAddress = ResourceStrings.GetString(1354);
            }
            else if (LabelCatalog.MatchesLabel6(InstalledProductKey))
            {
                Distributor = ProductProfile.CreateCommunityProfile();
                ActivationEmailAddress = ResourceStrings.GetString(1401);
            }
            else if (LabelCatalog.MatchesLabel7(InstalledProductKey))
            {
                Distributor = ProductProfile.CreateServerProfile();
                ActivationEmailAddress = ResourceStrings.GetString(1428);
            }
            else if (LabelCatalog.MatchesLabel8(InstalledProductKey))
            {
                Distributor = ProductProfile.CreateClientProfile();
                ActivationEmailAddress = ResourceStrings.GetString(1487);
            }
            else if (LabelCatalog.MatchesLabel9(InstalledProductKey))
            {
                Distributor = ProductProfile.CreateDeveloperProfile();
                ActivationEmailAddress = ResourceStrings.GetString(1538);
            }
            else if (LabelCatalog.MatchesLabel10(InstalledProductKey))
            {
                Distributor = ProductProfile.CreateSupportProfile();
                ActivationEmailAddress = ResourceStrings.GetString(1583);
            }
            else if (LabelCatalog.MatchesLabel11(InstalledProductKey))
            {
                Distributor = ProductProfile.CreateRetailProfile();
                ActivationEmailAddress = ResourceStrings.GetString(1642);
            }
            else if (LabelCatalog.MatchesLabel12(InstalledProductKey))
            {
                Distributor = ProductProfile.CreatePremiumProfile();
                ActivationEmailAddress = ResourceStrings.GetString(1691);
            }
            else
            {
                Distributor = ProductProfile.CreateEnterpriseProfile();
                ActivationEmailAddress = ResourceStrings.GetString(1736);
            }
        }

        public string ActivationEmailAddress
        {
            get
            {
                return activationEmailAddress;
            }
            private set
            {
                activationEmailAddress = value;
            }
        }

        /// <summary>
        /// Another read-only name for ActivationEmailAddress.
        /// </summary>
        public string ActivationEmail
        {
            get
            {
                return ActivationEmailAddress;
            }
        }

        public Licence CurrentLicence
        {
            get
            {
                return currentLicence;
            }
            // Assigning a licence with the same key does nothing, so there is no settings write
            // and no event. On a change, the key is written under the same settings value that
            // StoredActivationKey reads, so the next construction restores it.
            set
            {
                if (!Licence.AreSameKey(value, currentLicence))
                {
                    currentLicence = value;
                    AppConfiguration.WriteValue(SettingsKey, ResourceStrings.GetString(1777), currentLicence.LicenceKey);
                    // Raised synchronously on the assigning thread, not through the dispatcher.
                    NotifyLicenceChanged();
                }
            }
        }

        public bool IsActivated
        {
            get
            {
                return CurrentLicence.IsActivated;
            }
        }

        /// <summary>
        /// Each of these predicates repeats one LabelCatalog test from SelectDistributor. No
        /// predicate here tests label 1, 8 or 9.
        /// </summary>
        internal bool IsSecondDistributorKey()
        {
            return LabelCatalog.MatchesLabel2(InstalledProductKey);
        }

        internal bool IsThirdDistributorKey()
        {
            return LabelCatalog.MatchesLabel3(InstalledProductKey);
        }

        internal bool IsFourthDistributorKey()
        {
            return LabelCatalog.MatchesLabel4(InstalledProductKey);
        }

        internal bool IsFifthDistributorKey()
        {
            return LabelCatalog.MatchesLabel5(InstalledProductKey);
        }

        internal bool IsSixthDistributorKey()
        {
            return LabelCatalog.MatchesLabel6(InstalledProductKey);
        }

        internal bool IsSeventhDistributorKey()
        {
            return LabelCatalog.MatchesLabel7(InstalledProductKey);
        }

        internal bool IsEighthDistributorKey()
        {
            // Tests label 10, the branch that picks the support profile.
            return LabelCatalog.MatchesLabel10(InstalledProductKey);
        }

        internal bool IsNinthDistributorKey()
        {
            return LabelCatalog.MatchesLabel11(InstalledProductKey);
        }

        internal bool IsTenthDistributorKey()
        {
            return LabelCatalog.MatchesLabel12(InstalledProductKey);
        }

        /// <summary>
        /// Can be reassigned after construction, but ChartReconciliation keeps the path it was
        /// built with.
        /// </summary>
        public string Senc
        {
            get
            {
                return senc;
            }
            set
            {
                senc = value;
            }
        }

        /// <summary>
        /// Rebuilt from Senc on every read, so it follows later assignments to Senc.
        /// </summary>
        public string SencDataPath
        {
            get
            {
                return Path.Combine(Senc, ResourceStrings.GetString(1806));
            }
        }

        public ContentPaths AENPFolders
        {
            get
            {
                return aenpFolders;
            }
            private set
            {
                aenpFolders = value;
            }
        }

        public FileBackedStore AenpStore
        {
            get
            {
                return aenpStore;
            }
            private set
            {
                aenpStore = value;
            }
        }

        internal PublicationCatalog ChartReconciliation
        {
            get
            {
                return chartReconciliation;
            }
            private set
            {
                chartReconciliation = value;
            }
        }

        /// <summary>
        /// Nothing in this class assigns it, so it stays null until a caller sets it.
        /// </summary>
        internal IOrderedNode ChartOrdering
        {
            get
            {
                return chartOrdering;
            }
            set
            {
                chartOrdering = value;
            }
        }

        internal TemplateLibrary RoutePlanTemplatesManager
        {
            get
            {
                return routePlanTemplatesManager;
            }
        }

        internal StorageClient UcsClient
        {
            get
            {
                return ucsClient;
            }
            private set
            {
                ucsClient = value;
            }
        }

        internal LicenseFetcher TokenMaker
        {
            get
            {
                return tokenMaker;
            }
            private set
            {
                tokenMaker = value;
            }
        }

        /// <summary>
        /// The folder properties return paths fixed in the constructor. They do not reread
        /// DataFolder.
        /// </summary>
        public string GaldaNiaFolder
        {
            get
            {
                return galdaNiaFolder;
            }
        }

        public string NavAreaFolder
        {
            get
            {
                return navAreaFolder;
            }
        }

        public string RoutePlanTemplatesFolder
        {
            get
            {
                return routePlanTemplatesFolder;
            }
        }

        public string WeatherFolder
        {
            get
            {
                return weatherFolder;
            }
        }

        public string WeatherRouteOptFolder
        {
            get
            {
                return weatherRouteOptFolder;
            }
        }

        public string CyrotoVersion
        {
            get
            {
                return cyrotoVersion;
            }
            set
            {
                cyrotoVersion = value;
            }
        }

        /// <summary>
        /// Feeds the activation request in FetchWebLoginTokenAsync. If it is never set, it is
        /// DateTime.MinValue.
        /// </summary>
        public DateTime CyrotoBuildDate
        {
            get
            {
                return cyrotoBuildDate;
            }
            set
            {
                cyrotoBuildDate = value;
            }
        }

        public void NotifyLicenceChanged()
        {
            // Copying the event into a local first means an unsubscribe on another thread between
            // the null check and the call cannot leave a null delegate to invoke.
            LicenceChangedHandler handler = LicenceChanged;
            if (handler != null)
            {
                handler(CurrentLicence);
            }
        }

        public void NotifyRefreshRequested()
        {
            if (RefreshRequested != null)
            {
                // Invoke blocks the caller until every handler has run on the dispatcher thread.
                // The empty array matches the parameterless delegate.
                dispatcher.Invoke(RefreshRequested, new object[0]);
            }
        }

        public void NotifyCompletedIfMatch(Guid typeId)
        {
            // The double negation reduces to typeId == ProductGuids.ThirdTypeId, so Completed is
            // raised only for that id and only when someone is subscribed.
            if (!(typeId != ProductGuids.ThirdTypeId) && Completed != null)
            {
                dispatcher.Invoke(Completed, new object[0]);
            }
        }

        /// <summary>
        /// Both the write in the CurrentLicence setter and the read in StoredActivationKey use this
        /// path, so they refer to the same stored value.
        /// </summary>
        private string SettingsKey
        {
            get
            {
                return AppConfiguration.ApplicationKey + ResourceStrings.GetString(1813);
            }
        }

        private string StoredActivationKey
        {
            get
            {
                // A missing value, or null from ReadValue, becomes an empty string, so the
                // constructor never passes null to Licence.
                return AppConfiguration.ReadValue(SettingsKey, ResourceStrings.GetString(1777), string.Empty) ?? string.Empty;
            }
        }

        internal string InstalledProductKey
        {
            get
            {
                return installedProductKey;
            }
            private set
            {
                installedProductKey = value;
            }
        }

        public string Copyright
        {
            get
            {
                return copyright;
            }
            set
            {
                copyright = value;
            }
        }

        public ProductProfile Distributor
        {
            get
            {
                return distributor;
            }
            internal set
            {
                distributor = value;
            }
        }

        public string ApplicationName
        {
            get
            {
                // Throws until SelectDistributor has set Distributor, which the constructor does
                // early.
                return Distributor.ApplicationName;
            }
        }

        /// <summary>
        /// Builds the request URI from the licensing service address, a fixed segment, the
        /// activation request and the current licence key. It returns the token and saves it with
        /// its timestamp under the user settings key. A non-success status or a body that fails to
        /// parse gives null, but exceptions from GetAsync itself are not caught and reach the
        /// caller.
        /// </summary>
        public async Task<string> FetchWebLoginTokenAsync()
        {
            string activationRequest = Licence.BuildActivationRequest(CyrotoBuildDate);
            string uri = UriExtensions.CombineSegments(new Uri(LicenceService.AdeptLicensingWebService), new string[]
            {
                ResourceStrings.GetString(450587),
                activationRequest,
                CurrentLicence.LicenceKey
            }).AbsoluteUri;
            // A client is created and disposed on each call, and the response is disposed before
            // the method returns.
            using (HttpClient httpClient = new HttpClient())
            {
                using (HttpResponseMessage response = await httpClient.GetAsync(uri))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        try
                        {
                            // A body that is not valid ActivationToken JSON throws into the catch
                            // below, which logs it and falls through to return null.
                            ActivationToken activationToken = JsonConvert.DeserializeObject<ActivationToken>(await response.Content.ReadAsStringAsync());
                            // The token and its timestamp go under the user key, not SettingsKey
                            // where the licence key is kept.
                            AppConfiguration.WriteValue(AppConfiguration.UserKey, ResourceStrings.GetString(450638), activationToken.Token);
                            AppConfiguration.WriteValue(AppConfiguration.UserKey, ResourceStrings.GetString(450665), activationToken.Timestamp);
                            return activationToken.Token;
                        }
                        catch (Exception ex)
                        {
                            CrashLogger.WriteToFile(ResourceStrings.GetString(450710), ex);
                        }
                    }
                }
            }
            return null;
        }

        #region Names the callers use

        // Each of these is another name that callers use for a member above.

        public string DataFolder { get { return AppPaths2.DataFolder; } }

        /// <summary>
        /// DataPath and DataDirectory read AppPaths2.DataFolder on each access, like DataFolder
        /// above.
        /// </summary>
        public string DataPath { get { return AppPaths2.DataFolder; } }

        public string DataDirectory { get { return AppPaths2.DataFolder; } }

        /// <summary>
        /// True once the primary chart catalogue is held.
        /// </summary>
        internal bool AvcsDataSourceEnabled { get { return ChartReconciliation.Store.Exists(ProductGuids.ThirdTypeId); } }

        /// <summary>
        /// Same as NotifyRefreshRequested, including the blocking dispatcher call.
        /// </summary>
        public void Refresh()
        {
            NotifyRefreshRequested();
        }

        /// <summary>
        /// Returns the very task from FetchWebLoginTokenAsync, so null results and uncaught network
        /// errors behave the same.
        /// </summary>
        public Task<string> GetOrderTokenAsync()
        {
            return FetchWebLoginTokenAsync();
        }

        #endregion
    }
}
