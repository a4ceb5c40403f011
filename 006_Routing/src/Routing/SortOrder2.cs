namespace Routing {
	/// <summary>
	/// The component system Coordinate5.ToComponents and ToVector return: Cartesian unit vector,
	/// geodetic or authalic components. Standard and Default name the Cartesian system, which is
	/// what GeodesicLine and GreatCircleArc read as x, y and z.
	/// </summary>
	public enum SortOrder2 {
		Cartesian,
		Geodetic,
		Authalic,
		Standard = Cartesian,
		Default = Cartesian,
	}
}
