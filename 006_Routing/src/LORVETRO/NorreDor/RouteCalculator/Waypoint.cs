namespace LORVETRO.NorreDor.RouteCalculator
{
    using System;
    using System.Linq;
    using LORVETRO.NorreDor.Bathymetry;

	/// <summary>
	/// Waypoints have a name, which could for instance be a serial number.
	/// </summary>
	[Serializable]
	public class Waypoint
	{
		/// <summary>
		/// Geographical position.
		/// </summary>
		private Coordinate position;

		/// <summary>
		/// Initializes a new instance of the Waypoint type.
		/// </summary>
		public Waypoint()
		{                       
			this.Name = string.Empty;
		}

		/// <summary>
		/// Initializes a new instance of the Waypoint type using the 
		/// specified gps position.
		/// </summary>
		/// <param name="position">Gps position.</param>
		public Waypoint(Coordinate position)
		{
			this.Name = string.Empty;
			// Only constructors that take a position set this fixed early time. The parameterless
			// constructor leaves Time at default(DateTime).
			this.Time = DateTime.Parse("1970-01-01 00:00:00.0001");
			this.position = position;
		}

		/// <summary>
		/// Initializes a new instance of the Waypoint type using the 
		/// specified gps position and name.
		/// </summary>
		/// <param name="name">Name of point. Could for instance be a lock name or buoy number.</param>
		/// <param name="position">Gps position.</param>
		public Waypoint(string name, Coordinate position) : this(position)
		{
			this.Name = name;
		}

		/// <summary>
		/// Initializes a new instance of the Waypoint type using the 
		/// specified gps position.
		/// </summary>
		/// <param name="time">UTC time for when passing.</param>
		/// <param name="position">Gps position.</param>
		public Waypoint(DateTime time, Coordinate position) : this(position)
		{
			this.Time = time;
		}

		/// <summary>
		/// Initializes a new instance of the Waypoint type using the 
		/// specified gps position and name.
		/// </summary>
		/// <param name="name">Name of point. Could for instance be a lock name or buoy number.</param>
		/// <param name="time">UTC time for when passing.</param>
		/// <param name="position">Gps position.</param>
		public Waypoint(string name, DateTime time, Coordinate position) : this(name, position)
		{
			this.Time = time;
		}

		/// <summary>
		/// Gets/sets the name of the waypoint.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets/sets the UTC time for when the waypoint was reached.
		/// </summary>
		public DateTime Time { get; set; }

		/// <summary>
		/// Gets/sets the gps position of the waypoint.
		/// </summary>
		public Coordinate Position
		{
			get { return position; }
			set 
			{ 
				// A null assignment is ignored. Position can still be null after the parameterless
				// constructor or a copy from a waypoint with no position.
				if (value != null)
				{ 
					position = value; 
				}
			}
		}

		/// <summary>
		/// Heading before the waypoint, clockwise with north = 0
		/// </summary>
		public double HeadingBefore { get; set; }

		/// <summary>
		/// Heading after the waypoint, clockwise with north = 0
		/// </summary>
		public double HeadingAfter { get; set; }

		/// <summary>
		/// Gets a string representation of this instance.
		/// </summary>
		/// <returns>A string representing the object.</returns>
		public override string ToString()
		{
			// Time and headings use the invariant culture so that the tab-separated output does
			// not depend on the machine's locale.
			return Name + "\t" + Time.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + position + "\t" + HeadingBefore.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + HeadingAfter.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Copy constructor. The position is cloned.
		/// </summary>
		/// <param name="wp">Waypoint to copy from</param>
		public void PseudoCopyConstructor(Waypoint wp)
		{
			this.Name = wp.Name;
			this.Time = wp.Time;
			// The position is cloned so the copy and the source never share a Coordinate instance.
			// A null position stays null.
			this.position = wp.position?.Clone() as Coordinate;
			this.HeadingBefore = wp.HeadingBefore;
			this.HeadingAfter = wp.HeadingAfter;
		}

		/// <summary>
		/// Create a copy of this instance.
		/// </summary>
		/// <returns>Copy of self</returns>
		public object Clone()
		{
			// The parameterless constructor is used so that no fixed time is set before every
			// field is overwritten from this instance.
			Waypoint wp = new Waypoint();
			wp.PseudoCopyConstructor(this);
			return wp;
		}
	}
}
