/*
 * Builds lists of download request strings for data covering either a box or a whole route. The
 * public constructor tests an area against the grid's two polar rectangles and its tiles, and adds
 * one request for each hit. FromRoute walks each pair of consecutive waypoints and samples points
 * along the leg. It expands every sample into a box by stepping a fixed distance north, south,
 * east and west, and builds a plan for each box. It then merges every plan's requests, without
 * duplicates, into one plan named after the route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Routing {
    /// <summary>
    /// This class holds the format of the download to get the METOC data.
    /// </summary>
    class DownloadPlan {
        
        /// <summary>
        /// Requests keep a fixed order: the north rectangle entry, then the south one, then one per
        /// intersecting tile, made from a shared prefix plus the tile key. An area that touches
        /// nothing leaves the list empty.
        /// </summary>
        public DownloadPlan(GeoBox area, String Name = "view") {
            RequestString = new List<string>();
            this.Name = Name;
            if (area.Intersects(Coverages.NorthIceRect)) {
                RequestString.Add(ResourceStrings.GetString(3519));
            }
            if (area.Intersects(Coverages.SouthIceRect)) {
                RequestString.Add(ResourceStrings.GetString(3580));
            }            

            RequestString.AddRange(Coverages.Tiles.Where(c => c.Value.Intersects(area)).Select(c => ResourceStrings.GetString(2941)  + c.Key));
        }

        readonly List<string> RequestString = new List<string>();
        /// <summary>
        /// Used only for merging; ToList copies the given sequence into a new list, so later
        /// changes to the source do not reach this plan.
        /// </summary>
        private DownloadPlan(IEnumerable<string> requests, String Name) {
            this.Name = Name;
            RequestString = requests.ToList();
        }

        /// <summary>
        /// One grid is shared by all plans, and Coverages is only another name for it.
        /// </summary>
        static readonly TileGrid2 Grid = new TileGrid2(9,-180,81,-81,180);
        internal List<string> Downloads => RequestString;
        static TileGrid2 Coverages => Grid;

        

        public object Name { get; internal set; }

        /// <summary>
        /// The loop runs Count-1 times, so a route with zero or one waypoint returns a plan with no
        /// requests.
        /// </summary>
        public static DownloadPlan FromRoute(Route5 route) {
            List<DownloadPlan> requests = new List<DownloadPlan>();
            for (var i = 0; i < route.Waypoints.Count-1; i++) {
                var start = route.Waypoints[i];
                var end = route.Waypoints[i+1];
                var greatCircle = start.Leg?.GreatCircle == true;
                var length = greatCircle
                    ? new GeodesicLine(Coordinate3.FromAngles(start.Lat, start.Lon, Severity2.None), Coordinate3.FromAngles(end.Lat, end.Lon, Severity2.None)).GetLength()
                    : new GreatCircleArc(Coordinate3.FromAngles(start.Lat, start.Lon, Severity2.None), Coordinate3.FromAngles(end.Lat, end.Lon, Severity2.None)).GetLength();
                // For a leg length of 8000, dist is 2000 and cutoff is 500. For a length of 1000,
                // dist is 250, which is below 500, so cutoff becomes 125 instead of 62.5.
                var dist = Length2.Multiply(length, 0.25);
                var cutoff = Length2.Divide(dist, 4d);
                if (dist.Value < 500) {
                    cutoff = Length2.FromNullable(125d);
                }
                IEnumerable<GeoPoint> path;
                // Great-circle legs get intermediate points from SegmentSplitter using cutoff,
                // while other legs use only their two endpoints.
                if (greatCircle) {
                    path = SegmentSplitter.SimplifyPath(GeoPoint.FromDegrees(start.Lat, start.Lon), GeoPoint.FromDegrees(end.Lat, end.Lon), cutoff);
                }
                else {
                    path = IntermediatePoints(start, end);
                }
                // Each consecutive pair of path points is sampled at cutoff spacing and the
                // samples are flattened. Each sample then becomes a box sized by dist rather than
                // cutoff; ToArray runs the sampling once before the boxes are built.
                var boxes = RouteBuilder3.Pairwise(path)
                    .Select(p => RouteBuilder3.SampleArc(p.Item1, p.Item2, cutoff))
                    .SelectMany(p => p)
                    .ToArray()
                    .Select(p => GenerateForIntermediate(p, dist));
                foreach (var box in boxes) {
                    requests.Add(new DownloadPlan(box,ResourceStrings.GetString(3510)));
                }                                            
            }
            // The plans made for each box are only intermediate, and their names are dropped in
            // the merge.
            return CreateRouteBoundingBox(requests, route.Name);
        }

        private static DownloadPlan CreateRouteBoundingBox(List<DownloadPlan> cover, string Name) {
            return new DownloadPlan(cover.SelectMany(c=>c.Downloads).Distinct(),Name);
        }

        /// <summary>
        /// Gets the box edges by running a geodesic of the given length from the point at bearings
        /// 0, 180, 90 and 270. A point at or beyond 85 or -85 degrees latitude clamps that edge to
        /// ±85 instead of stepping.
        /// </summary>
        private static GeoBox GenerateForIntermediate(GeoPoint point, Length2 cutoff) {
            double Max,Miy;
            if (!(point.LatitudeDegrees >= 85)) {
                var InverseNorth = new GeodesicLine(point.ToCoordinate3(), Angle.Zero, cutoff).End;
                Max = InverseNorth.Latitude.Degrees;
            }
            else {
                Max = 85;
            }

            if (!(point.LatitudeDegrees <= -85)) {
                var InverseSouth = new GeodesicLine(point.ToCoordinate3(), Angle.FromDegrees(180d), cutoff).End;
                Miy = InverseSouth.Latitude.Degrees;
            }
            else {
                Miy = -85;
            }

            var Miny = Miy;

            var Maxx = new GeodesicLine(point.ToCoordinate3(), Angle.FromDegrees(90d), cutoff).End.Longitude.Degrees;
            var Minx = new GeodesicLine(point.ToCoordinate3(), Angle.FromDegrees(270d), cutoff).End.Longitude.Degrees;


            return new GeoBox(Max,Miny,Maxx, Minx,Severity2.None
            );
        }

        /// <summary>
        /// Straight legs are covered by their endpoints alone.
        /// </summary>
        private static List<GeoPoint> IntermediatePoints(Waypoint4 start, Waypoint4 end)
        {
            return new List<GeoPoint>(2) {GeoPoint.FromDegrees(start.Lat, start.Lon), GeoPoint.FromDegrees(end.Lat,end.Lon)};
        }
    }
}
