/*
 * Maintains the list of licence entries found near a route and keeps it current. SetRoute
 * serializes the waypoints to XML, caches the string, and queries the data source only when it
 * differs from the cached one; a DataChanged event re-queries with the cached string. Found items
 * are swapped for the GetAll entry sharing their Handle.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Globalization;

namespace Routing
{
  class RouteAreasViewModel : NotifyPropertyChangedBase
  {
    private ObservableCollection<LicenceEntry> _areasOnRoute;
    /// <summary>
    /// Empty until the first SetRoute, so DataChanged does nothing before a route is set.
    /// </summary>
    private string _dotoaXML;

    private readonly IDataSource _parent;

    internal RouteAreasViewModel(IDataSource dataSource)
    {
      _parent = dataSource;
      _parent.DataChanged += _parent_DataChanged;
    }
    
    #region Public Properties

    public ObservableCollection<LicenceEntry> AreasOnRoute
    {
      get
      {
        if (_areasOnRoute == null)
          SetProperty(ref _areasOnRoute, new ObservableCollection<LicenceEntry>(), "AreasOnRoute");
        return _areasOnRoute;
      }
      set => SetProperty(ref _areasOnRoute, value, "AreasOnRoute");
    }

    #endregion

    public void SetRoute(Route5 route)
    {
      var doToaXml = BuildRouteXml(route);
      if (string.IsNullOrEmpty(_dotoaXML) || _dotoaXML != doToaXml)
      {
        _dotoaXML = doToaXml;
        BuildAreasOnRoute(_dotoaXML);
      }
    }

    private void _parent_DataChanged()
    {
      if(!string.IsNullOrEmpty(_dotoaXML))
        BuildAreasOnRoute(_dotoaXML);
    }

    private void BuildAreasOnRoute(string CCSDOTOAXML)
    {
      AreasOnRoute.Clear();
      var areasOnRoute = _parent.FindItems(CCSDOTOAXML, 200d);
      var allAreas = _parent.GetAll();

      foreach (var area in areasOnRoute)
      {
        // SingleOrDefault throws if two entries share the Handle; with no match the found item
        // itself is kept.
        var currentArea = allAreas.SingleOrDefault(a => a.Handle == area.Handle) ?? area;
        AreasOnRoute.Add(currentArea);
      }

      OnPropertyChanged("AreasOnRoute");
    }
    
    internal static string BuildRouteXml(Route5 route)
    {
      var CCSRouteXml = new XElement("routeXml");
      var CCSVirtualFleetXml = new XElement("Virtual_Fleet");
      var CCSVirtualFleetItemXml = new XElement("Virtual_Fleet_Item");

      var sb = new StringBuilder();

      foreach (var wp in route.Waypoints)
      {
        // Invariant culture keeps the dot decimal: lat 51.5, lon -0.1 give
        // "pt:51.5000000,-0.1000000,". Trim removes only whitespace, so the last comma stays.
        sb.Append(string.Format(CultureInfo.InvariantCulture, "pt:{0:N7},{1:N7},", wp.Lat, wp.Lon));
      }

      CCSVirtualFleetItemXml.SetValue(sb.ToString().Trim());
      CCSVirtualFleetXml.Add(CCSVirtualFleetItemXml);
      CCSRouteXml.Add(CCSVirtualFleetXml);

      return CCSRouteXml.ToString();
    }
  }
}
