using System.Collections.Generic;
using System;
using System.Linq;

namespace Routing {
	/// <summary>
	/// Container for speed limits at a certain wave height.
	/// A 3D hyperplane in speed, heading wrt wave propagation dir, wave height.
	/// </summary>
	public class SpeedLimitProfile : System.ICloneable {
		private double waveHeight;
		private List<Routing.SpeedLimitPair> speedLimitPairs;

		/// <summary>
		/// Constructor
		/// </summary>
		public SpeedLimitProfile() {
			SpeedLimitPairs = new List<Routing.SpeedLimitPair>();
		}

		/// <summary>
		/// Significant wave height
		/// </summary>
		public double WaveHeight {
			get { return waveHeight; }
			set { waveHeight = value; }
		}
		
		/// <summary>
		/// List of speed limits
		/// </summary>
		public List<Routing.SpeedLimitPair> SpeedLimitPairs {
			get { return speedLimitPairs; }
			set { speedLimitPairs = value; }
		}

		/// <summary>
		/// Get the speed limit interpolated from speedlimits in m/s for a given encounter angle normalized to 0..pi.
		/// </summary>
		/// <param name="angle">Encounter angle in radians. (negative, positive, normalized or unnormalized).</param>
		/// <returns>speed limit in m/s</returns>
		public double? GetSpeedAtAngle(double angle) {
			//fix range:
			angle = Math.Abs(angle);
			while (angle > Math.PI) angle = Math.Acos(Math.Cos(angle));
			// With no pairs, null is returned, which means "no limit" to SpeedLimitGrid.
			if (SpeedLimitPairs.Count > 0) {
				// The nearest pair at or below and the nearest pair at or above are found by
				// linear scans, so the list does not need to be sorted. When two pairs have the
				// same angle, the first one in the list wins.
				Routing.SpeedLimitPair lo = FindPairAtOrBelow(angle);
				Routing.SpeedLimitPair hi = FindPairAtOrAbove(angle);
				if (lo != null && hi != null) {
					//do we have two hits with equal encounter angles?
					if ((hi.EncounterAngle - lo.EncounterAngle) <= 0.000001) {
						return lo.Speed;
					}
					// Linear interpolation between the two pairs. Example using the default 8 m
					// profile at angle pi/8: 8.5 + (pi/8)(9.5 - 8.5)/(pi/4) = 9.0.
					double ss = lo.Speed 
						+ (angle - lo.EncounterAngle) 
						* (hi.Speed - lo.Speed) 
						/ (hi.EncounterAngle - lo.EncounterAngle);
					return ss;
				}
				// Outside the table's angle range, the speed of the nearest end pair is used.
				// Values are not extrapolated.
				if (lo == null) return hi?.Speed;
				return lo.Speed;
			}
			return null;
		}

		/// <summary>
		/// Get the speed limit units which encounter angle limit is the closest higher value to the defined value.
		/// </summary>
		/// <param name="angle"></param>
		/// <returns></returns>
		public Routing.SpeedLimitPair FindPairAtOrAbove(double angle) {
			double min = double.PositiveInfinity;
			int? resInd = null;
			for (int i = 0; i < SpeedLimitPairs.Count; i++) {
				// v is at least zero only for pairs at or above the angle. The smallest such v
				// gives the nearest pair.
				double v = SpeedLimitPairs[i].EncounterAngle - angle;
				if (v >= 0) {
					if (v < min) {
						min = v;
						resInd = i;
					}
				}
			}
			if (!resInd.HasValue) {
				return null;
			}
			return SpeedLimitPairs[resInd.Value];
		}

		/// <summary>
		/// Get the speed limit units with the closest smaller value than the defined value
		/// </summary>
		/// <param name="angle"></param>
		/// <returns></returns>
		private Routing.SpeedLimitPair FindPairAtOrBelow(double angle) {
			double min = double.PositiveInfinity;
			int? resInd = null;
			for (int i = 0; i < SpeedLimitPairs.Count; i++) {
				double v = angle - SpeedLimitPairs[i].EncounterAngle;
				if (v >= 0) {
					if (v < min) {
						min = v;
						resInd = i;
					}
				}
			}
			if (!resInd.HasValue) {
				return null;
			}
			return SpeedLimitPairs[resInd.Value];
		}

		/// <summary>
		/// Friendly string
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			string r = "Significant wave height: " + WaveHeight;
			// The pair strings are appended with no separator between them.
			return SpeedLimitPairs.Aggregate(r, (current, t) => current + t.ToString());
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="other">value to copy</param>
		public void CopyFrom(SpeedLimitProfile other) {
			WaveHeight = other.WaveHeight;
			// Each pair is cloned, so editing the copy never changes the source profile.
			SpeedLimitPairs = new List<Routing.SpeedLimitPair>();
			foreach (Routing.SpeedLimitPair sl in other.SpeedLimitPairs) {
				SpeedLimitPairs.Add(sl.Clone() as Routing.SpeedLimitPair);
			}
		}

		/// <summary>
		/// Create a copy of this instance.
		/// </summary>
		/// <returns>A copy of the current instance.</returns>
		public object Clone() {
			SpeedLimitProfile wrl = new SpeedLimitProfile();
			wrl.CopyFrom(this);
			return wrl;
		}
	}
}
