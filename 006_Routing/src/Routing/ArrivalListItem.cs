/*
 * Turns route waypoints into display rows for an arrival list. Each row shows the waypoint name,
 * or a planned-passage label when the name is blank, followed by its ETA in local time. A row is
 * flagged when its ETA is later than the supplied time, and the list drops the final waypoint.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Routing
{
	public class ArrivalListItem
	{
		public ArrivalListItem(Waypoint4 waypoint, DateTimeOffset now)
		{
			if (string.IsNullOrWhiteSpace(waypoint.Name))
			{
				Display = "Planned Passage: " + FormatDateTimeWithTz(waypoint.Eta);
			}
			else
			{
				Display = waypoint.Name + " " + FormatDateTimeWithTz(waypoint.Eta);
			}

			Id = waypoint.Id;
			// A missing ETA counts as not after.
			After = waypoint.Eta.HasValue && waypoint.Eta.Value > now;
		}

		public string Display { get; private set; }

		public int Id { get; private set; }

		public bool After { get; set; }

		public static List<ArrivalListItem> BuildArrivalList(IEnumerable<Waypoint4> passages, DateTimeOffset now)
		{
			var list = passages.Select(p => new ArrivalListItem(p, now)).ToList();
			if (list.Count > 0)
			{
				// An empty input gives an empty list; one waypoint also gives an empty list.
				list.RemoveAt(list.Count - 1);
			}
			return list;
		}

		private static string FormatDateTimeWithTz(DateTime? value)
		{
			if (value.HasValue)
			{
				DateTime local = value.Value.ToLocalTime();
				return local.ToString(ResourceStrings.GetString(31043), CultureInfo.CurrentCulture) + local.ToShortDateString();
			}

			// With no ETA the row text ends with the name or label and a trailing space.
			return string.Empty;
		}
	}
}
