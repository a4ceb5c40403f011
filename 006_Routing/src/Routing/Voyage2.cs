/*
 * Holds a computed voyage: the total distance, the ordered legs and the per-zone distances.
 * ToString flattens every leg's route points into comma-separated lines, one per point. A null for
 * a zone becomes the text "null" and a null name becomes an empty field.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Routing
{
	internal class Voyage2
	{
		internal Voyage2(double distance, IEnumerable<Leg2> legList, IEnumerable<ZoneDistance2> distances)
		{
			TotalDistance = distance;
			// ToList copies the incoming sequences, so later changes to the caller's collections
			// do not reach this voyage; a null argument throws ArgumentNullException.
			legs = legList.ToList<Leg2>();
			zoneDistances = distances.ToList<ZoneDistance2>();
		}

		public IReadOnlyList<Leg2> Legs
		{
			get
			{
				return new ReadOnlyCollection<Leg2>(legs);
			}
		}

		public double TotalDistance
		{
			get
			{
				return totalDistance;
			}
			internal set
			{
				totalDistance = value;
			}
		}

		public IReadOnlyList<ZoneDistance2> ZoneDistances
		{
			get
			{
				return new ReadOnlyCollection<ZoneDistance2>(zoneDistances);
			}
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			using (IEnumerator<Leg2> enumerator = Legs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					using (IEnumerator<RoutePoint> enumerator2 = enumerator.Current.Points.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							RoutePoint leg = enumerator2.Current;
							string str;
							if (leg.EcaZoneToPrevious != null)
							{
								str = leg.EcaZoneToPrevious.Name;
							}
							else
							{
								str = "null";
							}
							string text = str;
							string text2 = (leg.AntiPiracyZoneToPrevious == null) ? "null" : leg.AntiPiracyZoneToPrevious.Name;
							string text3 = (leg.LoadLineZoneToPrevious == null) ? "null" : leg.LoadLineZoneToPrevious.Name;
							// Commas inside a name are replaced with spaces, so "Port A, B"
							// becomes "Port A  B" and each line keeps exactly seven fields.
							string arg = (leg.Name == null) ? "" : leg.Name.Replace(",", " ");
							stringBuilder.AppendLine(arg + "," + leg.FormattedPosition + "," + leg.DistanceToPrevious.ToString() + "," + leg.Code + "," + text + "," + text2 + "," + text3);
						}
					}
				}
			}
			return stringBuilder.ToString();
		}

		internal void SetNotices(List<ZoneDistance2> notices)
		{
			// Stores the given list itself without copying it, replacing the list built in the
			// constructor.
			zoneDistances = notices;
		}

		private readonly List<Leg2> legs;

		private double totalDistance;

		private List<ZoneDistance2> zoneDistances = new List<ZoneDistance2>();
	}
}
