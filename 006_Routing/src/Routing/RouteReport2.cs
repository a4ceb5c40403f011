/*
 * Holds one route as three caller-supplied lists, exposed read-only through properties, and
 * renders it as text. ToString gives a one-line chain of stations, while BuildReport emits a
 * KML-style Placemark whose line colour comes from the end stations' ids and which lists one
 * gx:coord element per station in route order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Routing
{
    internal class RouteReport2
    {
        /// <summary>
        /// The lists are stored by reference, so later changes the caller makes to them show
        /// through the properties.
        /// </summary>
        internal RouteReport2(List<StationNode> nodes, List<double> distances, List<bool> flags)
        {
            this.nodes = nodes;
            this.distances = distances;
            this.flags = flags;
        }

		public List<StationNode> Nodes
		{
			get
			{
                return this.nodes;
            }
		}

        public List<double> Distances
        {
            get
            {
                return this.distances;
            }
        }

        public List<bool> Flags
        {
            get
            {
                return this.flags;
            }
        }

        public override string ToString()
		{
			// Each node renders as id and code, so a two-stop route reads like "1 -- A - ->2 --
			// B".
			return string.Join(" - ->", from node in this.Nodes
			select node.ToString());
		}

		public string BuildReport()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("<Placemark>");
			stringBuilder.AppendLine("	<name>Path</name>");
			stringBuilder.AppendLine("	<Style>");
			stringBuilder.AppendLine("		<LineStyle>");
			// First and Last throw on an empty list, so Nodes must hold at least one station; end
			// ids 12 and 34 give the colour text 12340000.
			stringBuilder.AppendFormat("			<color>{0}{1}0000</color>", this.Nodes.First<StationNode>().Id, this.Nodes.Last<StationNode>().Id);
			stringBuilder.AppendLine("			<width>3</width>");
			// Each coordinate is written longitude first, then latitude, with altitude 0. The
			// numbers are formatted with the invariant culture, so a point is always the decimal
			// separator in the output.
			foreach (StationNode node in this.Nodes)
			{
				stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "			<gx:coord>{0} {1} 0</gx:coord>", node.Longitude, node.LatGeodetic));
			}
			stringBuilder.AppendLine("		</LineStyle>");
			stringBuilder.AppendLine("	</Style>");
			stringBuilder.AppendLine("</Placemark>");
			return stringBuilder.ToString();
		}

		private readonly List<StationNode> nodes;

		private readonly List<double> distances;

		private readonly List<bool> flags;
	}
}
