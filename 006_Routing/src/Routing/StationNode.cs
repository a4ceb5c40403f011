/*
 * Represents a graph station with id, code, display name, position in degrees and a list of
 * outgoing edges. AddLink adds one directed edge unless one to that target exists, and Connect
 * calls it on both nodes so the pair is linked each way with the same cost, flag, factor and tags.
 * Both AddLink and HasLinkTo lock the node's edge list before reading or changing it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal class StationNode
    {
        public StationNode(int id, string code, string friendlyName, GeoCoordinate position)
        {
            this.Id = id;
            this.Code = code;
            this.FriendlyName = friendlyName;
            // Only the degree values are taken from the position; the coordinate object itself is
            // not kept.
            this.LatGeodetic = position.Latitude.Degrees;
            this.Longitude = position.Longitude.Degrees;
        }

		public double LatGeodetic
		{
			get
			{
                return this.latGeodetic;
            }
			set
			{
                this.latGeodetic = value;
            }
        }

        public double Longitude
        {
            get
            {
                return this.longitude;
            }
            set
            {
                this.longitude = value;
            }
        }

		public int Id
		{
			get
			{
                return this.id;
            }
			set
			{
                this.id = value;
            }
        }

        public string Code
		{
			get
			{
                return this.code;
            }
			set
			{
                this.code = value;
            }
        }

        public string FriendlyName
        {
            get
            {
                return this.friendlyName;
            }
            set
            {
                this.friendlyName = value;
            }
        }

        public List<Edge> Edges
		{
			get
			{
                return this.edges;
            }
			set
			{
                this.edges = value;
            }
        }

        public void AddLink(double cost, bool flag, double factor, StationNode target, List<string> tags)
        {
            // HasLinkTo locks the same list again, which is allowed because the lock is
            // re-entrant; holding it across both the check and the add keeps two concurrent calls
            // from adding the same target twice.
            lock (this.Edges)
            {
                if (this.HasLinkTo(target))
                {
                    return;
                }
                this.Edges.Add(new Edge(cost, flag, factor, tags)
                {
                    From = this,
                    To = target
                });
            }
        }

        public bool HasLinkTo(StationNode target)
        {
            lock (this.Edges)
            {
                return this.Edges.Any((Edge edge) => edge.To == target);
            }
        }

        public void Connect(double cost, bool flag, double factor, StationNode target, List<string> tags)
		{
			// Each direction takes its own lock in turn, so an existing link one way does not stop
			// the reverse edge from being added.
			this.AddLink(cost, flag, factor, target, tags);
			target.AddLink(cost, flag, factor, this, tags);
		}

		public override string ToString()
		{
			return this.Id.ToString() + " -- " + this.Code;
		}

		private double latGeodetic;

		private double longitude;

		private int id;

		private string code;

		private string friendlyName;

		private List<Edge> edges = new List<Edge>();
	}
}
