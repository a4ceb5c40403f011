namespace Routing;

/// <summary>
/// Each instance holds either a port or a single node paired with a source point; the constructor
/// used decides which fields stay null.
/// </summary>
internal class RouteSegment2
{
	private readonly RoutingPort port;

	private readonly StationNode nodeIn;

	private readonly StationNode nodeOut;

	private readonly GeoCoordinate nodeSourcePoint;

	public RoutingPort Port => port;

	public StationNode NodeIn => nodeIn;

	public StationNode NodeOut => nodeOut;

	public GeoCoordinate NodeSourcePoint => nodeSourcePoint;

	public RouteSegment2(RoutingPort port)
	{
		this.port = port;
	}

	public RouteSegment2(StationNode nodeOut, GeoCoordinate sourcePoint)
	{
		this.nodeOut = nodeOut;
		nodeSourcePoint = sourcePoint;
	}

	public RouteSegment2(GeoCoordinate sourcePoint, StationNode nodeIn)
	{
		this.nodeIn = nodeIn;
		nodeSourcePoint = sourcePoint;
	}

	/// <summary>
	/// A port segment prints the port name; other segments print the position of NodeIn, a
	/// separator, then the position of NodeOut, using the source point for whichever node is unset.
	/// </summary>
	public override string ToString()
	{
		if (Port != null)
		{
			return Port.Name;
		}
		// Each node constructor sets only one of NodeIn and NodeOut; the source point stands in
		// for the one that is unset.
		GeoCoordinate coordinate = NodeIn != null ? GeoCoordinate.Create2(NodeIn.LatGeodetic, NodeIn.Longitude, (Phase2)EmbeddedData2.ReadInt32(1046)) : NodeSourcePoint;
		string text = coordinate.FormatWith(EmbeddedStringTable.ReadString(2921));
		string separator = EmbeddedStringTable.ReadString(2928);
		coordinate = NodeOut != null ? GeoCoordinate.Create2(NodeOut.LatGeodetic, NodeOut.Longitude, (Phase2)EmbeddedData2.ReadInt32(1050)) : NodeSourcePoint;
		return text + separator + coordinate.FormatWith(EmbeddedStringTable.ReadString(2921));
	}
}
