/*
 * Stores a latitude/longitude rectangle as a south-west and a north-east Coordinate and tests
 * whether a point lies inside it, with all four edges counted as inside.
 */
using System;
using LORVETRO.NorreDor.Bathymetry;

namespace LORVETRO.NorreDor.RouteCalculator
{
    /// <summary>
    /// Place holder for polygon bounding box
    /// </summary>
    [Serializable] 
    public class BoundingBox
    {
        /// <summary>
        /// Both corners start at 0,0, giving a degenerate box whose Contains accepts only the point
        /// 0,0.
        /// </summary>
        public BoundingBox()
        {
            SwPosition = new Coordinate(0,0);
            NePosition = new Coordinate(0,0);
            SwPosition.Latitude = 0;
            SwPosition.Longitude = 0;
            NePosition.Latitude = 0;
            NePosition.Longitude = 0;
        }

        /// <summary>
        /// The two Coordinate objects are stored as given, not copied, so later changes to them
        /// move the box. a must be the lower corner and b the upper one, because nothing reorders
        /// them.
        /// </summary>
        public BoundingBox(Coordinate a, Coordinate b)
        {
            SwPosition = a;
            NePosition = b;
        }

        public BoundingBox(double latMin, double latMax, double lonMin, double lonMax)
        {
            SwPosition = new Coordinate(0,0);
            NePosition = new Coordinate(0,0);
            SwPosition.Latitude = latMin;
            SwPosition.Longitude = lonMin;
            NePosition.Latitude = latMax;
            NePosition.Longitude = lonMax;
        }

        public Coordinate SwPosition { get; set; }

        public Coordinate NePosition { get; set; }
        
        /// <summary>
        /// Longitude is compared as a plain number, so a box with lonMin 170 and lonMax -170
        /// contains no point at all.
        /// </summary>
        public bool Contains(Coordinate point)
        {
            return point.Latitude >= SwPosition.Latitude &&
                   point.Latitude <= NePosition.Latitude &&
                   point.Longitude >= SwPosition.Longitude &&
                   point.Longitude <= NePosition.Longitude;
        }
    }
}
