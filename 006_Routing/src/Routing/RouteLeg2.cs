/*
 * Holds one leg between two waypoints and computes its length and bearing once, in the
 * constructor, from the two positions. The leg kind selects the calculation: Geodesic uses
 * GreatCircleArc and Rhumb uses GeodesicLine, and each object supplies both the length and the
 * bearing.
 */
using System;

namespace Routing
{
    internal class RouteLeg2
    {
        internal RouteLeg2(WayPoint2 startPoint, WayPoint2 endPoint, LegKind routeLegType, Int32 legPosition)
        {
            this.StartPoint = startPoint;
            this.EndPoint = endPoint;
            this.LegPosition = legPosition;
            this.RouteLegType = routeLegType;

            // Because the aliases share values, Standard and RhumbLine legs take this branch and
            // GreatCircle legs take the next one; a value outside 0 and 1 takes neither, leaving
            // LegLength and Bearing unassigned.
            if (routeLegType == LegKind.Geodesic)
            {
                var tempLeg = new GreatCircleArc(this.StartPoint.Position, this.EndPoint.Position);

                this.LegLength = tempLeg.GetLength();
                this.Bearing = tempLeg.Bearing;
            }
            else if (routeLegType == LegKind.Rhumb)
            {
                var tempLeg = new GeodesicLine(this.StartPoint.Position, this.EndPoint.Position);

                this.LegLength = tempLeg.GetLength();
                this.Bearing = tempLeg.Bearing;
            }
        }

        public WayPoint2 StartPoint { get; private set; }
        public WayPoint2 EndPoint { get; private set; }
        public Length2 LegLength { get; private set; }
        public Angle Bearing { get; private set; }
        /// <summary>
        /// Zero-based index of the leg within its route, as counted by Route4.
        /// </summary>
        public Int32 LegPosition { get; private set; }


        public LegKind RouteLegType { get; private set; }

        /// <summary>
        /// Only two distinct values exist, so comparing against any name tests for 0 or 1.
        /// </summary>
        public enum LegKind
        {
            Geodesic = 0,
            Rhumb = 1,
            // Names other readers use. RouteMapper.MapWayPoint makes a great circle leg of Rhumb
            // (1), and LegacyRecordFileReader reads a rhumb flag as 0, so GreatCircle is 1 and
            // RhumbLine and Standard are 0.
            GreatCircle = Rhumb,
            RhumbLine = Geodesic,
            Standard = Geodesic,
        }
    }
}
