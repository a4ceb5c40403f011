/*
 * Builds the flat list of display rows for one route, such as ETA rows, legs, tide ports, zone
 * intersections and date-change rows, and exposes it through Items for binding. A constructor
 * passes the route to Initialize, which collects error text and zone names and then asks
 * CreateWaypointItems for each waypoint's rows. InsertDayChangeRows adds a row wherever the date
 * rolls over, and a leading row goes before the first timed ETA row. ScheduleRow markers bracket
 * runs of non-significant waypoints, and in static-content mode GroupIndentedItems folds each such
 * run into a RouteSummary.
 */
using OBBEBEX.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using OBBEBEX.Planning.Model;

namespace Routing
{
	class RouteViewModel2 : INotifyPropertyChanged
	{
		private int routeId;

		private TimeSpan routeDuration;

		private string routeErrors;

		private ObservableChildCollection<IWriterOptions> items;

		private DocumentSource documentSource;

		private Route5 route;

		private bool staticContent;

		private WindowMessenger messenger;

		private LicenseManager licenseManager;

		public List<string> ZoneNames = new List<string>();

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Only design mode gets sample content here. At run time this constructor leaves Items
		/// empty and sets no collaborators.
		/// </summary>
		public RouteViewModel2()
		{
			Items = new ObservableChildCollection<IWriterOptions>();
			if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
			{
				AppPaths2.Initialize(ResourceStrings.GetString(34196));
				AppConfiguration.ApplicationKey = AppPaths2.ApplicationKey;
				Route5 designRoute = RouteXmlReader.ParseRoute(Strings.Route);
				RouteInfo routeInfo = new RouteInfo(Strings.Features, LayerFilter.CreateDefault(), true);
				Initialize(designRoute, routeInfo, ModeProvider.GetMode(), ModeProvider.GetDefaultMode(), ModeProvider.GetStyle(), bStaticContent: false);
			}
		}

		public RouteViewModel2(Route5 route, RouteInfo routeInfo, bool bStaticContent, WindowMessenger messenger, LicenseManager licenseManager, DocumentSource documentSource)
		{
			Items = new ObservableChildCollection<IWriterOptions>();
			this.documentSource = documentSource;
			this.messenger = messenger;
			this.licenseManager = licenseManager;
			Initialize(route, routeInfo, ModeProvider.GetMode(), ModeProvider.GetDefaultMode(), ModeProvider.GetStyle(), bStaticContent);
		}

		public int RouteId
		{
			get
			{
				return routeId;
			}
			set
			{
				routeId = value;
			}
		}

		public TimeSpan RouteDuration
		{
			get
			{
				return routeDuration;
			}
			private set
			{
				routeDuration = value;
			}
		}

		public string RouteErrors
		{
			get
			{
				return routeErrors;
			}
			set
			{
				// The two change notifications are raised only when the text really changes, so
				// the += appends in Initialize each trigger them.
				if (routeErrors != value)
				{
					routeErrors = value;
					OnPropertyChanged(ResourceStrings.GetString(33738));
					OnPropertyChanged(ResourceStrings.GetString(33761));
				}
			}
		}

		public bool HasErrors => !string.IsNullOrWhiteSpace(RouteErrors);

		public ObservableChildCollection<IWriterOptions> Items
		{
			get
			{
				return items;
			}
			private set
			{
				items = value;
			}
		}

		/// <summary>
		/// This only updates rows that are in Items right now. A later Initialize builds new rows
		/// with the units it is passed.
		/// </summary>
		public void SetDistanceUnits(Length2.LengthUnit distanceUnit)
		{
			foreach (LegViewModel item in Items.OfType<LegViewModel>())
			{
				item.SelectedDistanceUnits = distanceUnit;
			}
			foreach (RouteSummary summary in Items.OfType<RouteSummary>())
			{
				summary.SelectedDistanceUnits = distanceUnit;
			}
		}

		public void SetDepthUnits(Length2.LengthUnit depthUnit)
		{
			foreach (TidePort item in Items.OfType<TidePort>())
			{
				item.SelectedDepthUnits = depthUnit;
			}
		}

		public void SetSpeedUnits(Angle3.AngleUnit speedUnit)
		{
			foreach (LegViewModel item in Items.OfType<LegViewModel>())
			{
				item.SelectedSpeedUnits = speedUnit;
			}
			foreach (RouteSummary summary in Items.OfType<RouteSummary>())
			{
				summary.SelectedSpeedUnits = speedUnit;
			}
		}

		internal List<string> GetZoneNames()
		{
			return ZoneNames;
		}

		private void LoadZoneNames(RouteInfo routeInfo)
		{
			if (routeInfo == null)
			{
				ZoneNames = new List<string>();
				return;
			}
			// Keeps zones whose Type matches the resource string, ignoring case, and takes the
			// text after the first '|' of each Address, so "A|B|C" yields "B". Each matching
			// Address needs at least one '|', or indexing [1] throws.
			ZoneNames = (from zone in routeInfo.Zones
				where zone.Type.Equals(ResourceStrings.GetString(6851), StringComparison.InvariantCultureIgnoreCase)
				select zone.Address.Split(new char[1]
				{
					'|'
				})[1] into x
				orderby x
				select x).ToList();
		}

		private void Initialize(Route5 route, RouteInfo routeInfo, Length2.LengthUnit distanceUnit, Length2.LengthUnit depthUnit, Angle3.AngleUnit speedUnit, bool bStaticContent)
		{
			this.route = route;
			staticContent = bStaticContent;
			LoadZoneNames(routeInfo);
			// The error text is reset first so that each message below is appended to an empty
			// string and appears at most once.
			RouteErrors = string.Empty;
			if (route.Waypoints.Any((Waypoint4 a) => a.EtaErrored))
			{
				RouteErrors += ResourceStrings.GetString(33780);
			}
			if (route.Waypoints.Any((Waypoint4 a) => a.Leg != null && a.Leg.SpeedErrored))
			{
				RouteErrors += ResourceStrings.GetString(33986);
			}
			RouteId = route.Id;
			RouteDuration = RouteExtensions2.GetDuration(route);
			List<IWriterOptions> list = new List<IWriterOptions>();
			// This holds the last row of the previous waypoint and is the context for the indent
			// markers and date comparisons of the next one.
			IWriterOptions previousItem = null;
			Waypoint4 firstWaypoint = route.Waypoints.FirstOrDefault();
			Waypoint4 lastWaypoint = route.Waypoints.LastOrDefault();
			foreach (Waypoint4 waypoint in route.Waypoints)
			{
				IEnumerable<IWriterOptions> enumerable = CreateWaypointItems(route, waypoint, previousItem, routeInfo, distanceUnit, depthUnit, speedUnit, firstWaypoint.Id == waypoint.Id, lastWaypoint.Id == waypoint.Id);
				InsertDayChangeRows(ref enumerable, previousItem);
				// CreateWaypointItems always yields the ETA row, so Last() has a row to return.
				// Because InsertDayChangeRows has already made the sequence into a list, Last()
				// and AddRange do not run the iterator again and do not build duplicate view
				// models.
				previousItem = enumerable.Last();
				list.AddRange(enumerable);
			}
			if (list.Any())
			{
				// The leading row goes before the first ETA row that has a time. For the first
				// waypoint it goes at index 0, ahead of any inside-zone rows. Its Eta is copied
				// from whatever row is first in the list.
				EtaRowViewModel firstEtaRow = (from c in list.OfType<EtaRowViewModel>()
					where c.Eta.HasValue
					select c).FirstOrDefault();
				if (firstEtaRow != null)
				{
					int index = list.IndexOf(firstEtaRow);
					if (firstEtaRow.IsFirst)
					{
						index = 0;
					}
					list.Insert(index, new FirstLegRow
					{
						Eta = list.First().Eta,
						IsFirst = firstEtaRow.IsFirst
					});
				}
			}
			// Grouping must come after all markers and date-change rows are in place, because it
			// removes the markers and folds everything between them.
			if (bStaticContent)
			{
				list = GroupIndentedItems(list, distanceUnit, speedUnit).ToList();
			}
			// Clearing and refilling the same collection keeps the instance that bindings already
			// hold.
			Items.Clear();
			Items.AddRange(list);
		}

		/// <summary>
		/// Compares each row's date with the row before it, starting from startItem, the last row
		/// of the prior waypoint. For example, 23:30 on day 1 followed by 00:15 on day 2 records
		/// that row's index, and a row carrying the same Eta and indent is inserted before it.
		/// </summary>
		private void InsertDayChangeRows(ref IEnumerable<IWriterOptions> items, IWriterOptions startItem)
		{
			List<IWriterOptions> list = items.ToList();
			Dictionary<int, DateTime> dictionary = new Dictionary<int, DateTime>();
			IWriterOptions previousItem = startItem;
			foreach (IWriterOptions item in list)
			{
				// ScheduleRow markers are skipped and do not become the previous row, so date
				// comparisons jump across them.
				if (item is ScheduleRow)
				{
					continue;
				}
				if (previousItem != null && item.Eta.HasValue && previousItem.Eta.HasValue && item.Eta.Value.Date > previousItem.Eta.Value.Date)
				{
					dictionary.Add(list.IndexOf(item), item.Eta.Value.Date);
				}
				previousItem = item;
			}
			foreach (KeyValuePair<int, DateTime> dayChange in dictionary)
			{
				list.Insert(dayChange.Key, new FirstLegRow
				{
					Eta = list[dayChange.Key].Eta,
					IsIndented = list[dayChange.Key].IsIndented,
					IsFirst = false
				});
			}
			items = list;
		}

		/// <summary>
		/// Items between a ScheduleRow pair are folded into one RouteSummary. The ScheduleRow
		/// markers are dropped. Items after an unmatched opening marker are folded the same way.
		/// </summary>
		private IEnumerable<IWriterOptions> GroupIndentedItems(IEnumerable<IWriterOptions> targetItems, Length2.LengthUnit distanceUnit, Angle3.AngleUnit speedUnit)
		{
			List<IWriterOptions> stalingItems = new List<IWriterOptions>();
			bool inGroup = false;
			foreach (IWriterOptions item in targetItems)
			{
				// Given A, S, B, C, S, D, where S is a ScheduleRow, this yields A, then a summary
				// of B and C, then D. A pair of markers with nothing between them yields nothing.
				if (!inGroup)
				{
					if (item is ScheduleRow)
					{
						inGroup = true;
						continue;
					}
					yield return item;
					continue;
				}
				if (!(item is ScheduleRow))
				{
					stalingItems.Add(item);
					continue;
				}
				if (stalingItems.Any())
				{
					yield return new RouteSummary(stalingItems, distanceUnit, speedUnit);
					stalingItems = new List<IWriterOptions>();
				}
				inGroup = false;
			}
			if (stalingItems.Any())
			{
				yield return new RouteSummary(stalingItems, distanceUnit, speedUnit);
			}
		}

		/// <summary>
		/// This iterator runs lazily, so the IsSignificant change below happens only when the
		/// caller enumerates it. It yields rows in a fixed order: markers, the ETA row, tide ports,
		/// then the leg and its crossings.
		/// </summary>
		private IEnumerable<IWriterOptions> CreateWaypointItems(Route5 route, Waypoint4 waypoint, IWriterOptions previousItem, RouteInfo routeInfo, Length2.LengthUnit distanceUnit, Length2.LengthUnit depthUnit, Angle3.AngleUnit speedUnit, bool isFirst, bool isLast)
		{
			List<IntersectionItemViewModel> intersections = new List<IntersectionItemViewModel>();
			List<Waypoint3> list = new List<Waypoint3>();
			if (routeInfo != null)
			{
				foreach (Zone2 zone in routeInfo.FilteredZones)
				{
					foreach (RouteWaypoint intersection in zone.Intersections)
					{
						if (intersection.WaypointId == waypoint.Id)
						{
							intersections.Add(new IntersectionItemViewModel(zone, intersection, messenger, licenseManager));
						}
					}
				}
				list = (from i in routeInfo.GetAttFeatures()
					where i.WaypointId == waypoint.Id
					select i).ToList();
			}
			if (intersections.Any())
			{
				// Inside-zone rows are shown only before the very first row of the route. On later
				// waypoints, a zone intersection marks the waypoint as significant instead, so it
				// stays out of an indented group.
				if (previousItem == null)
				{
					foreach (IntersectionItemViewModel insideItem in intersections.Where((IntersectionItemViewModel i) => i.Type == IntersectionType.Inside))
					{
						insideItem.IsFirst = true;
						yield return insideItem;
					}
				}
				else
				{
					waypoint.IsSignificant = true;
				}
			}
			bool isWaypointSignificant = waypoint.IsSignificant;
			// When a non-significant waypoint follows a row that is not indented, this opens an
			// indented group, and the next case closes one when a significant waypoint follows an
			// indented row. Together they keep the markers paired for GroupIndentedItems.
			if (!isWaypointSignificant && previousItem != null && !previousItem.IsIndented)
			{
				yield return new ScheduleRow
				{
					IsIndentStart = true
				};
			}
			if (waypoint.IsSignificant && previousItem != null && previousItem.IsIndented)
			{
				yield return new ScheduleRow
				{
					IsIndentStart = false
				};
			}
			List<MissionField> waypointFields = documentSource.Data.WaypointFields;
			// A new resolver is built for each waypoint and stamped with the current UTC time.
			RouteResolver resolver = new RouteResolver(new RouteHeader(ResourceStrings.GetString(457638), ResourceStrings.GetString(72950), DateTimeOffset.UtcNow, ResourceStrings.GetString(38343)), route, routeInfo);
			EtaRowViewModel etaRow = new EtaRowViewModel(waypoint, messenger, waypointFields, resolver)
			{
				IsFirst = isFirst,
				IsLast = isLast
			};
			yield return etaRow;
			foreach (Waypoint3 portFeature in list)
			{
				yield return new TidePort(messenger, depthUnit)
				{
					Product = portFeature.NearestPort.Product,
					Address = portFeature.NearestPort.Address,
					PortState = portFeature.NearestPort.PortState,
					Prediction = portFeature.NearestPort.Prediction,
					Name = portFeature.NearestPort.Name,
					IsIndented = !isWaypointSignificant,
					IsLast = etaRow.IsLast,
					Eta = etaRow.Eta
				};
			}
			if (waypoint.Leg != null)
			{
				yield return new LegViewModel(waypoint.Leg, distanceUnit, speedUnit)
				{
					Eta = waypoint.Eta,
					EtaFixed = waypoint.EtaFixed,
					IsIndented = !isWaypointSignificant
				};
				// Crossings are listed only when the waypoint has a leg, sorted by distance from
				// start and then by type.
				foreach (IntersectionItemViewModel crossing in from i in intersections
					where i.Type != IntersectionType.Inside
					orderby i.DistanceFromStart, i.Type
					select i)
				{
					crossing.IsIndented = !isWaypointSignificant;
					yield return crossing;
				}
			}
		}

		private void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
