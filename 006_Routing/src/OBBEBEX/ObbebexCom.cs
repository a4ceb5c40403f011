/*
 * Acts as the object a COM client creates first. The constructor sets process-wide WPF and
 * networking defaults, Initialise builds the licence manager and the shared services, and the
 * Make...Pane factories pass this object into each pane they create. Every factory calls
 * EnsureInitialised, which throws until Initialise has set Knowledge. Download plans from a
 * planning pane come back through HandleRequestAsync to the OtherInformationPaneCom that
 * MakeOtherInformationPane registers, so that pane has to exist before such a request is handled.
 */
using Routing;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;

namespace OBBEBEX
{
  [Guid("A92BB18B-1E3C-458C-9688-633B0A5EDDF6")]
  [ClassInterface(ClassInterfaceType.None)]
  public class ObbebexCom : IObbebexCom
  {
    #region Private fields

    private WindowMessenger messenger;

    private BusyTracker busyTracker;

    private EventDispatcher eventDispatcher;

    private ClassRegistry classRegistry;

    private LicenseManager licenseManager;

    #endregion Private fields

    #region Public constructors

    public ObbebexCom()
    {
      // Overrides the default of FrameworkElement.Language for every WPF element in the process
      // with the current culture's IETF tag, so bound numbers and dates follow the user's culture
      // rather than WPF's default. WPF accepts this override only once per type, so constructing a
      // second instance in the same process throws here.
      FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
      // Both settings are process-wide: secure connections use TLS 1.2 only, and the per-host
      // connection limit is lifted so concurrent requests to one server are not queued.
      System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
      System.Net.ServicePointManager.DefaultConnectionLimit = int.MaxValue;
    }

    #endregion Public constructors

    #region Internal properties

    internal WindowMessenger MercuryMessenger
    {
      get
      {
        return messenger;
      }
      private set
      {
        messenger = value;
      }
    } // end property MercuryMessenger

    internal BusyTracker BusynessSharer
    {
      get
      {
        return busyTracker;
      }
      private set
      {
        busyTracker = value;
      }
    } // end property BusynessSharer

    internal EventDispatcher EventHub
    {
      get
      {
        return eventDispatcher;
      }
      private set
      {
        eventDispatcher = value;
      }
    } // end property EventHub

    internal ClassRegistry ClassRegister
    {
      get
      {
        return classRegistry;
      }
      private set
      {
        classRegistry = value;
      }
    } // end property ClassRegister

    public LicenseManager Knowledge
    {
      get
      {
        return licenseManager;
      }
      private set
      {
        licenseManager = value;
      }
    } // end property Knowledge

    #endregion Internal properties

    #region Public methods

    public void Initialise(IntPtr hwndParent, uint wmid, string installedProductKey, string regKey, string nunoVersion, DateTime buildDate, string sencDirectory, string copyright)
    {
      AppConfiguration.ApplicationKey = regKey;

      StorageClient.LogLevel = AppSettings2.LogLevel;

      Knowledge = new LicenseManager(installedProductKey, sencDirectory);
      Knowledge.CyrotoVersion = nunoVersion;
      Knowledge.CyrotoBuildDate = buildDate;
      Knowledge.Copyright = copyright;

      // A failure in ApplyPermits is logged and swallowed, so the remaining services are still
      // built and Knowledge stays set, which lets panes be made even then.
      try
      {
        Knowledge.ApplyPermits();
      }
      catch (Exception e)
      {
        CrashLogger.WriteToFile(ResourceStrings.GetString(2125), e);
      }

      MercuryMessenger = new WindowMessenger(hwndParent, wmid);
      BusynessSharer = new BusyTracker(MercuryMessenger);
      EventHub = new EventDispatcher();
      ClassRegister = new ClassRegistry();
      // This registration is what RefreshRegisteredPane later looks up; calling Initialise again
      // replaces every service with fresh instances.
      ClassRegister.RegisterClass<DataUpdater>(new DataUpdater());
    }

    internal void RefreshRegisteredPane()
    {
      DataUpdater dataUpdater = ClassRegister.LookupClass<DataUpdater>();
      if (dataUpdater == null)
      {
        return;
      }
      dataUpdater.Reset();
    }

    private void EnsureInitialised()
    {
      if (Knowledge == null)
      {
        throw new Exception(ResourceStrings.GetString(2188));
      }
    }

    /// <summary>
    /// Before Initialise there is no messenger, so the host gets null instead of a message.
    /// </summary>
    public string GetNextMessage()
    {
      WindowMessenger windowMessenger = MercuryMessenger;
      if (windowMessenger == null)
      {
        return null;
      }
      return windowMessenger.TakeNextMessage();
    }

    public IPlanningPaneCom MakePlanningPane(IntPtr hwndParent, int x, int y, int width, int height, uint wmid)
    {
      EnsureInitialised();
      // HandleRequestAsync becomes the page's save-validation callback, which routes download
      // plans to the other-information pane.
      return new PlanningPaneCom(this, hwndParent, x, y, width, height, wmid, HandleRequestAsync);
    }

    public IObbebexPaneCom MakeOBBEBEXPane(IntPtr hwndParent, int x, int y, int width, int height, uint wmid, int themeId)
    {
      EnsureInitialised();
      return new ObbebexPaneCom(this, hwndParent, x, y, width, height, wmid, themeId);
    }

    public IOtherInformationPaneCom MakeOtherInformationPane(IntPtr hwndParent, int x, int y, int width, int height, uint wmid)
    {
      EnsureInitialised();
      OtherInformationPaneCom otherInformationPaneCom = new OtherInformationPaneCom(this, hwndParent, x, y, width, height, wmid);
      ClassRegister.RegisterClass<OtherInformationPaneCom>(otherInformationPaneCom);
      return otherInformationPaneCom;
    }

    public IChartsPaneCom MakeChartsPane(IntPtr hwndParent, int x, int y, int width, int height, uint wmid)
    {
      EnsureInitialised();
      return new ChartsPaneCom(this, hwndParent, x, y, width, height, wmid);
    }

    public void StartScheduler()
    {
      UpdateChecker.AllowDiskChecking = AppSettings2.EnableAutoOSCharts;
      UpdateChecker.UpdatesFolder = AppSettings2.BaseDriveUpdateFolder;
      // Internet checks are allowed only when auto-update is on in settings and the current
      // licence does not set SuppressAvcsHoldings; reading Knowledge here needs Initialise to have
      // run.
      UpdateChecker.AllowInternetChecking = AppSettings2.AllowAutoUpdate && !Knowledge.CurrentLicence.SuppressAvcsHoldings;
      UpdateChecker.StartTimers();
      // Subscribed after the timers start; each call adds another handler, so repeated calls flag
      // one licence change more than once.
      Knowledge.LicenceChanged += new LicenseManager.LicenceChangedHandler(OnLicenceChanged);
    }

    /// <summary>
    /// Parses the dropped list as delimited text, using the delimiter from resource string 2283
    /// with quoted fields allowed, and passes each line's fields as one array to
    /// ProcessDroppedFiles; for example, two lines give two calls, and an empty string gives none.
    /// </summary>
    public void OnDropFiles(string csvFiles)
    {
      using (TextFieldParser parser = new TextFieldParser(new StringReader(csvFiles)))
      {
        parser.HasFieldsEnclosedInQuotes = true;
        parser.SetDelimiters(new string[] { ResourceStrings.GetString(2283) });
        while (!parser.EndOfData)
        {
          UpdateChecker.ProcessDroppedFiles(parser.ReadFields());
        }
        parser.Close();
      }
    }

    #endregion Public methods

    #region Private methods

    internal async Task<bool> HandleRequestAsync(DownloadPlan request)
    {
      // Awaits DownloadWeather on the registered other-information pane and returns its result to
      // the planning pane that asked.
      return await ClassRegister.GetRequiredClass<OtherInformationPaneCom>().DownloadWeather(request);
    }

    private void OnLicenceChanged(Licence licence)
    {
      // The new licence itself is not used; UpdateChecker is only told that a change happened.
      UpdateChecker.MarkLicenceChanged();
    }

    #endregion Private methods
  } // end class ObbebexCom
} // end namespace OBBEBEX
