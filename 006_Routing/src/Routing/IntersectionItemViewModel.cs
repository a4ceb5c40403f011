/*
 * Wraps one zone crossing on a planned route as a list row: the constructor copies values from a
 * zone and a route waypoint, builds the display text, picks the details link text, decides whether
 * details may be shown and sets the row's top and bottom brushes and thicknesses from the crossing
 * type. FlyTo and ShowDetails, exposed as the ClickFlyTo and ClickDetails commands, post an
 * XmlMessage through the shared WindowMessenger, and each first checks its Can flag. The details
 * check consults the LicenseManager's current licence for a permit whose id is taken from the
 * pipe-separated zone address. Setters only store the value and raise no change events, so values
 * a view should show must be set before it binds.
 */
using Adept.Aenp;
using OBBEBEX.Planning.Model;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Routing
{
  internal class IntersectionItemViewModel : IWriterOptions
  {
    private DateTime? eta;
    private string name;
    private bool isIndented;
    private string product;
    private string detailsLinkText;
    private readonly string address;
    private Length2 distanceFromStart;
    private Color zoneColor;
    private bool isFirst;
    private Thickness crossingIndent;
    private IntersectionType type;
    private Brush topBrush;
    private Brush bottomBrush;
    private int topThickness;
    private int bottomThickness;
    /// <summary>
    /// Set once from the waypoint and sent by FlyTo as the map position.
    /// </summary>
    private readonly double lat;
    private readonly double lon;
    private string text;
    private bool canFlyTo;
    private bool canShowDetails;
    private readonly ICommand clickDetails;
    private readonly ICommand clickFlyTo;
    private WindowMessenger messenger;
    private LicenseManager licenseManager;

    public IntersectionItemViewModel(
      Zone2 zone,
      RouteWaypoint waypoint,
      WindowMessenger messenger,
      LicenseManager licenseManager)
    {
      this.messenger = messenger;
      this.licenseManager = licenseManager;
      this.ZoneColor = zone.Color;
      // Text is built from waypoint.Type before Type is assigned. GetTypeLabel throws
      // ArgumentException for a value outside its five cases, so such a waypoint makes the
      // constructor fail.
      this.Text = this.GetTypeLabel(waypoint.Type) + ResourceStrings.GetString(21530) + zone.Type + ResourceStrings.GetString(34943) + zone.Name;
      if (!string.IsNullOrEmpty(zone.Applicability))
        this.Text = this.Text + ResourceStrings.GetString(14363) + zone.Applicability;
      this.Name = zone.Name;
      this.Eta = waypoint.Eta;
      this.Type = waypoint.Type;
      this.Product = zone.Product;
      this.address = zone.Address;
      this.lat = waypoint.Lat;
      this.lon = waypoint.Lon;
      // A null zone.Product throws NullReferenceException here, before CanShowZoneDetails runs.
      this.DetailsLinkText = zone.Product.Equals(ResourceStrings.GetString(6851), StringComparison.InvariantCultureIgnoreCase) ? ResourceStrings.GetString(34963) : ResourceStrings.GetString(34948);
      this.DistanceFromStart = waypoint.DistanceFromRouteStart;
      // CanFlyTo is only ever set here, so the guard in FlyTo passes for every instance.
      this.CanFlyTo = true;
      this.CanShowDetails = this.CanShowZoneDetails(zone);
      this.clickFlyTo = new RelayCommand2(new Action(this.FlyTo));
      this.clickDetails = new RelayCommand2(new Action(this.ShowDetails));
      // Leaving rows fade the top edge and keep the bottom solid, with the faint edge drawn
      // thicker. Every other type, Inside and Transiting included, reverses this. Example: zone
      // colour (200,0,0) when leaving gives a top brush of ARGB(60,200,0,0) at thickness 4 and a
      // bottom brush of solid (200,0,0) at thickness 2.
      if (this.Type == IntersectionType.Leaving)
      {
        this.TopBrush = new SolidColorBrush(Color.FromArgb(60, this.ZoneColor.R, this.ZoneColor.G, this.ZoneColor.B));
        this.BottomBrush = new SolidColorBrush(this.ZoneColor);
        this.TopThickness = 4;
        this.BottomThickness = 2;
      }
      else
      {
        this.TopBrush = new SolidColorBrush(this.ZoneColor);
        this.BottomBrush = new SolidColorBrush(Color.FromArgb(60, this.ZoneColor.R, this.ZoneColor.G, this.ZoneColor.B));
        this.TopThickness = 2;
        this.BottomThickness = 4;
      }
    }

    public DateTime? Eta
    {
      get => this.eta;
      set => this.eta = value;
    }

    public string Name
    {
      get => this.name;
      set => this.name = value;
    }

    public string EtaString
    {
      get
      {
        // A missing ETA yields an empty string, which suits a binding that expects text. Otherwise
        // the ETA is formatted with a resource pattern in the current culture.
        DateTime? eta = this.Eta;
        if (!eta.HasValue)
          return "";
        DateTime dateTime = eta.Value;
        return dateTime.ToString(ResourceStrings.GetString(33665), CultureInfo.CurrentCulture);
      }
    }

    public string EtaToolTip
    {
      get => this.Eta.HasValue ? string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(34311), this.Eta.Value) : "";
    }

    public bool IsIndented
    {
      get => this.isIndented;
      set => this.isIndented = value;
    }

    public string Product
    {
      get => this.product;
      set => this.product = value;
    }

    public string DetailsLinkText
    {
      get => this.detailsLinkText;
      set => this.detailsLinkText = value;
    }

    public string Address => this.address;

    public Length2 DistanceFromStart
    {
      get => this.distanceFromStart;
      set => this.distanceFromStart = value;
    }

    private Color ZoneColor
    {
      get => this.zoneColor;
      set => this.zoneColor = value;
    }

    public bool IsFirst
    {
      get => this.isFirst;
      set => this.isFirst = value;
    }

    public Thickness CrossingIndent
    {
      get => this.crossingIndent;
      private set => this.crossingIndent = value;
    }

    /// <summary>
    /// Inside counts as entering. Leaving, Transiting and LeavingAndReentering give false.
    /// </summary>
    public bool Entering
    {
      get
      {
        IntersectionType type = this.Type;
        return type == IntersectionType.Entering || type == IntersectionType.Inside;
      }
    }

    public IntersectionType Type
    {
      get => this.type;
      set => this.type = value;
    }

    public Brush TopBrush
    {
      get => this.topBrush;
      private set => this.topBrush = value;
    }

    public Brush BottomBrush
    {
      get => this.bottomBrush;
      private set => this.bottomBrush = value;
    }

    public int TopThickness
    {
      get => this.topThickness;
      private set => this.topThickness = value;
    }

    public int BottomThickness
    {
      get => this.bottomThickness;
      private set => this.bottomThickness = value;
    }

    public double Lat => this.lat;

    public double Lon => this.lon;

    public string Text
    {
      get => this.text;
      private set => this.text = value;
    }

    public bool CanFlyTo
    {
      get => this.canFlyTo;
      private set => this.canFlyTo = value;
    }

    public bool CanShowDetails
    {
      get => this.canShowDetails;
      private set => this.canShowDetails = value;
    }

    public ICommand ClickDetails => this.clickDetails;

    public ICommand ClickFlyTo => this.clickFlyTo;

    public string Comment { get; set; }

    public bool EtaFixed { get; set; }

    /// <summary>
    /// Products in a fixed list of five, matched case-insensitively with the invariant culture,
    /// never show details. The product that names permit zones shows details only while a valid
    /// permit exists. Any other product always may.
    /// </summary>
    private bool CanShowZoneDetails(Zone2 zone)
    {
      if (zone.Product.Equals(ResourceStrings.GetString(34588), StringComparison.InvariantCultureIgnoreCase) || zone.Product.Equals(ResourceStrings.GetString(34595), StringComparison.InvariantCultureIgnoreCase) || zone.Product.Equals(ResourceStrings.GetString(34612), StringComparison.InvariantCultureIgnoreCase) || zone.Product.Equals(ResourceStrings.GetString(34649), StringComparison.InvariantCultureIgnoreCase) || zone.Product.Equals(ResourceStrings.GetString(34686), StringComparison.InvariantCultureIgnoreCase))
        return false;
      return zone.Product.Equals(ResourceStrings.GetString(6851), StringComparison.InvariantCultureIgnoreCase) ? this.HasValidPermit(zone.Address) : true;
    }

    /// <summary>
    /// The address must split on '|' into exactly three parts, and the middle part is the permit
    /// id: "x|P1|y" looks up "P1", while "x|P1" gives false. A null AENPPermits collection also
    /// gives false through the null-conditional call. A permit still counts as valid at the instant
    /// its expiry equals the current UTC time.
    /// </summary>
    private bool HasValidPermit(string address)
    {
      string[] strArray = address.Split('|');
      if (strArray.Length != 3)
        return false;
      string permitId = strArray[1];
      Permit permit = this.licenseManager.CurrentLicence.AENPPermits?.GetPermit(permitId);
      if (permit == null)
        return false;
      return permit.ExpiryDate >= DateTime.UtcNow;
    }

    public void FlyTo()
    {
      if (!this.CanFlyTo)
        return;
      // The message carries latitude, longitude and the row's Text.
      this.messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(34705)).AddField(ResourceStrings.GetString(34722), this.Lat).AddField(ResourceStrings.GetString(34729), this.Lon).AddField(ResourceStrings.GetString(4019), this.Text));
    }

    public void ShowDetails()
    {
      if (!this.CanShowDetails)
        return;
      // This branch tests the address prefix with a culture-sensitive, case-sensitive StartsWith,
      // while CanShowDetails tested Product case-insensitively. The two therefore need not agree
      // for the same zone.
      if (this.Address.StartsWith(ResourceStrings.GetString(6851)))
      {
        string[] strArray = this.Address.Split('|');
        // An address that does not have exactly three parts sends nothing. The middle part goes
        // out as the permit id, as in HasValidPermit.
        if (strArray.Length != 3)
          return;
        this.messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(27172)).AddField(ResourceStrings.GetString(34736), strArray[1]));
      }
      else
        this.messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(32701)).AddField(ResourceStrings.GetString(32724), this.Product).AddField(ResourceStrings.GetString(32739), this.Address));
    }

    /// <summary>
    /// Maps each of the five crossing types to a resource label. Any other enum value throws, which
    /// also aborts the constructor.
    /// </summary>
    public string GetTypeLabel(IntersectionType type)
    {
      switch (type)
      {
        case IntersectionType.Leaving:
          return ResourceStrings.GetString(34767);
        case IntersectionType.Inside:
          return ResourceStrings.GetString(34782);
        case IntersectionType.Entering:
          return ResourceStrings.GetString(34795);
        case IntersectionType.Transiting:
          return ResourceStrings.GetString(34812);
        case IntersectionType.LeavingAndReentering:
          return ResourceStrings.GetString(34833);
        default:
          throw new ArgumentException(string.Format(ResourceStrings.GetString(34880), type), ResourceStrings.GetString(3999));
      }
    }
  }
}
