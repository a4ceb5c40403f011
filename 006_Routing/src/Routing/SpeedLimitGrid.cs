using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing {
	/// <summary>
	/// Container for speed limits at different wave heights as a function of encounter angle and speed.
	/// Ie 4 dimensions.
	/// </summary>
	public class SpeedLimitGrid : System.ICloneable {
		private List<Routing.SpeedLimitProfile> profiles;

		/// <summary>
		/// Constructor
		/// </summary>
		public SpeedLimitGrid() {
			profiles = new List<Routing.SpeedLimitProfile>();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="initDefaultSpeedLimits">Set default speedLimits to defaultSpeedLimits</param>
		public SpeedLimitGrid(bool initDefaultSpeedLimits) {
			profiles = initDefaultSpeedLimits ? CreateDefaultProfiles() : new List<Routing.SpeedLimitProfile>();
		}
		
		/// <summary>
		/// Container for speed limits at different wave heights.
		/// </summary>
		public List<Routing.SpeedLimitProfile> Profiles {
			get { return profiles; }
			set { profiles = value; }
		}

		/// <summary>
		/// Add a pair for handling wave resistance vs significant wave height curves.
		/// </summary>
		/// <param name="profile">the curvepair to add</param>
		public void AddProfile(SpeedLimitProfile profile) {
			profiles.Add(profile);
		}

		/// <summary>
		/// Clear speed limit tables
		/// </summary>
		public void ClearProfiles() {
			profiles.Clear();
		}

		/// <summary>
		/// Get speed limit in m/s
		/// </summary>
		/// <param name="requestedSpeed">Requested speed in m/s, returned when no lower limit applies.</param>
		/// <param name="waveDirection">Wave direction, in radians.</param>
		/// <param name="waveHeight">Significant wave height.
		/// Speed limit will be interpolated between given speed limits.</param>
		/// <param name="heading">Heading of vessel, in radians.</param>
		/// <param name="isLimited">True when the returned speed is a limit below the requested speed.</param>
		/// <returns></returns>
		public double GetSpeedAtWaveAndHeading(double requestedSpeed, double waveDirection, double waveHeight, double heading, out bool isLimited) {
			//fix range:
			double de = heading - waveDirection;
			// This folds the difference into roughly [-pi, pi]. It only corrects by one turn, so
			// inputs must be within about one turn of each other. GetSpeedAtAngle then takes the
			// absolute value.
			if (de > Math.PI) de -= 2*Math.PI;
			else if (de < -Math.PI) de += 2*Math.PI;
			double? speed = InterpolateSpeed(waveHeight, de);
			if (speed.HasValue) {
				// A table limit is returned only when it is below the requested speed. Otherwise
				// the requested speed passes through unchanged and isLimited is false.
				if (speed.Value < requestedSpeed) {
					isLimited = true;
					return speed.Value;
				}
			}
			isLimited = false;
			return requestedSpeed; //OK!
		}

		/// <summary>
		/// Get the speed limit interpolated from speedlimits in m/s for a given encounter angle normalized to 0..pi.
		/// </summary>
		/// <param name="waveHeight">Significant wave height in meters.</param>
		/// <param name="angle">Encounter angle in radians (positive, negative, normalized or unnormalized)</param>
		/// <returns>speed limit in m/s</returns>
		public double? InterpolateSpeed(double waveHeight, double angle) {
			if (profiles.Count > 0) {
				// The profile searches are linear scans over the wave heights, so the list order
				// does not matter.
				Routing.SpeedLimitProfile lo = FindProfileAtOrBelow(waveHeight);
				Routing.SpeedLimitProfile hi = FindProfileAtOrAbove(waveHeight);
				if (lo != null && hi != null) {
					// A profile with no pairs contributes 0 m/s here, because GetValueOrDefault
					// turns null into 0.
					double llower = (lo.GetSpeedAtAngle(angle)).GetValueOrDefault();
					double wlower = lo.WaveHeight;
					double lupper = (hi.GetSpeedAtAngle(angle)).GetValueOrDefault();
					double wupper = hi.WaveHeight;
					//do we have two hits with equal wave height values?
					if ((wupper - wlower) <= 0.000001) {
						return llower;
					}
					// Linear interpolation across wave height between the two profiles. Example
					// using the defaults at 6 m and angle 0: 15 + (6 - 4)(8.5 - 15)/(8 - 4) =
					// 11.75.
					double ss = llower 
						+ (waveHeight - wlower) 
						* (lupper - llower) 
						/ (wupper - wlower);
					return ss;
				}
				// Above the highest profile, that profile's limit is used. Below the lowest
				// profile, lo is null, so null is returned and no limit applies.
				return lo?.GetSpeedAtAngle(angle).GetValueOrDefault();
			}
			return null;
		}

		/// <summary>
		/// Get the speed limit with waveheight as the closest limit above.
		/// </summary>
		/// <param name="waveHeight"></param>
		/// <returns></returns>
		private Routing.SpeedLimitProfile FindProfileAtOrAbove(double waveHeight) {
			double min = double.PositiveInfinity;
			int? resInd = null;
			for (int i = 0; i < profiles.Count; i++) {
				// v is at least zero only for profiles at or above the requested height. The
				// smallest such v gives the nearest one.
				double v = profiles[i].WaveHeight - waveHeight;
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
			return profiles[resInd.Value];
		}

		/// <summary>
		/// Get the speed limit units with the closest smaller value than the defined value
		/// </summary>
		/// <param name="waveHeight"></param>
		/// <returns></returns>
		private Routing.SpeedLimitProfile FindProfileAtOrBelow(double waveHeight) {
			double min = double.PositiveInfinity;
			int? resInd = null;
			for (int i = 0; i < profiles.Count; i++) {
				double v = waveHeight - profiles[i].WaveHeight;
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
			return profiles[resInd.Value];
		}

		/// <summary>
		/// Add some default speed tables.
		/// </summary>
		/// <returns></returns>
		private static List<Routing.SpeedLimitProfile> CreateDefaultProfiles() {
			List<Routing.SpeedLimitProfile> defaults = new List<Routing.SpeedLimitProfile>();
			// The default tables cover wave heights of 4, 8 and 12 m, each at angles 0, pi/4,
			// pi/2, 3pi/4 and pi. At 4 m the limit is a flat 15 m/s.
			Routing.SpeedLimitProfile cp = new Routing.SpeedLimitProfile {WaveHeight = 4};
			cp.SpeedLimitPairs.Add(new Routing.SpeedLimitPair(0, 15));
			cp.SpeedLimitPairs.Add(new Routing.SpeedLimitPair(Math.PI / 4, 15));
			cp.SpeedLimitPairs.Add(new Routing.SpeedLimitPair(Math.PI / 2, 15));
			cp.SpeedLimitPairs.Add(new Routing.SpeedLimitPair(3 * Math.PI / 4, 15));
			cp.SpeedLimitPairs.Add(new Routing.SpeedLimitPair(1 * Math.PI, 15));
			defaults.Add(cp);
			cp = new Routing.SpeedLimitProfile {WaveHeight = 8};
			cp.SpeedLimitPairs.Add(new Routing.SpeedLimitPair(0, 8.5));
			cp.SpeedLimitPairs.Add(new Routing.SpeedLimitPair(Math.PI / 4, 9.5));
			cp.SpeedLimitPairs.Add(new Routing.SpeedLimitPair(Math.PI / 2, 10.5));
			cp.SpeedLimitPairs.Add(new Routing.SpeedLimitPair(3 * Math.PI / 4, 11));
			cp.SpeedLimitPairs.Add(new Routing.SpeedLimitPair(1 * Math.PI, 11));
			defaults.Add(cp);
			cp = new Routing.SpeedLimitProfile { WaveHeight = 12 };
			cp.SpeedLimitPairs.Add(new Routing.SpeedLimitPair(0, 5));
			cp.SpeedLimitPairs.Add(new Routing.SpeedLimitPair(Math.PI / 4, 6));
			cp.SpeedLimitPairs.Add(new Routing.SpeedLimitPair(Math.PI / 2, 7));
			cp.SpeedLimitPairs.Add(new Routing.SpeedLimitPair(3 * Math.PI / 4, 7.5));
			cp.SpeedLimitPairs.Add(new Routing.SpeedLimitPair(1 * Math.PI, 7.5));
			defaults.Add(cp);

			return defaults;
		}

		/// <summary>
		/// Friendly string
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			return profiles.Aggregate(string.Empty, (current, lmt) => current + "\n" + lmt.ToString());
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="other">value to copy</param>
		public void CopyFrom(Routing.SpeedLimitGrid other) {
			// Each profile is cloned, and each profile clones its own pairs, so the copy shares no
			// lists with the source.
			profiles = new List<Routing.SpeedLimitProfile>();
			foreach (Routing.SpeedLimitProfile item in other.profiles) {
				profiles.Add(item.Clone() as Routing.SpeedLimitProfile);
			}
		}

		/// <summary>
		/// Create a copy of this instance.
		/// </summary>
		/// <returns>A copy of the current instance.</returns>
		public object Clone() {
			SpeedLimitGrid wrl = new SpeedLimitGrid();
			wrl.CopyFrom(this);
			return wrl;
		}
	}
}
