using System;

namespace Routing {
	/// <summary>
	/// Speed limit
	/// </summary>
	public class SpeedLimitPair : System.ICloneable {
		private double encounterAngle;
		private double speed;

		/// <summary>
		/// Constructs a speed/heading pair with a default speed of 999.9.
		/// </summary>
		public SpeedLimitPair() {
			EncounterAngle = 0;
			// 999.9 m/s is far above any vessel speed, so a default pair effectively imposes no
			// limit.
			Speed = 999.9;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="angle">Encounter angle (0 to pi radians)</param>
		/// <param name="speedLimit">Speed</param>
		public SpeedLimitPair(double angle, double speedLimit) {
			EncounterAngle = angle;
			Speed = speedLimit;
		}

		/// <summary>
		/// Encounter angle (0 to pi radians, defined as angle between bearing and heading, clockwise positive)
		/// (Not normalized)
		/// </summary>
		public double EncounterAngle {
			get { return encounterAngle; }
			// The value is stored as given. Callers are responsible for keeping the table within 0
			// to pi.
			set { encounterAngle = value; }
		}

		/// <summary>
		/// Speed (m/s)
		/// </summary>
		public double Speed {
			get { return speed; }
			set { speed = value; }
		}

		/// <summary>
		/// Friendly string
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			return "Angle (rad): " + EncounterAngle + ", speed (m/s): " + Speed + ResourceStrings.GetString(15645);
		}

		/// <summary>
		/// Pseudo-copy constructor
		/// </summary>
		/// <param name="other">speedlimit to copy</param>
		public void CopyFrom(SpeedLimitPair other) {
			// A null argument throws a NullReferenceException.
			EncounterAngle = other.EncounterAngle;
			Speed = other.Speed;
		}

		/// <summary>
		/// Create a copy of this instance.
		/// </summary>
		/// <returns>A copy of the current instance.</returns>
		public object Clone() {
			SpeedLimitPair sl = new SpeedLimitPair();
			sl.CopyFrom(this);
			return sl;
		}
	}
}
