using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using LORVETRO.NorreDor.Bathymetry;

namespace LORVETRO.NorreDor.RouteCalculator
{
    /// <summary>
    /// Represents a geometric polygon of coordinates.
    /// </summary>
    [Serializable()]
    public class Polygon
    {
        /// <summary>
        /// The BoundingBox must exist before UpdateBounds writes to it. An empty polygon starts
        /// with a box at (0,0).
        /// </summary>
        public Polygon()
        {
            BoundingBox = new BoundingBox();
            Points = new List<Coordinate>();
            // BoundingBox has a public setter. Assigning null makes the next AddPoint or Clear
            // throw.
            UpdateBounds();
        }

        /// <summary>
        /// Gets the <see cref="FT.NorreDor.Bathymetry.Coordinate" />s represented by this polygon.
        /// </summary>
        public IList<Coordinate> Points { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the polygon is closed.
        /// </summary>
        public bool Closed { get; set; }
        /// <summary>
        /// The bounding box encapsulating this polygon.
        /// </summary>
        public BoundingBox BoundingBox { get; set; }

        /// <summary>
        /// Represents the number of positions in this polygon
        /// </summary>
        public int Count => Points.Count;

        public void Clear()
        {
            Points.Clear();
            UpdateBounds();
        }

        /// <summary>
        /// Recomputes the box over all points on each add, so building a polygon of n points costs
        /// O(n²).
        /// </summary>
        public void AddPoint(Coordinate position)
        {
            // Adding through Points directly skips UpdateBounds and leaves the box stale.
            Points.Add(position);
            UpdateBounds();
        }

        private void UpdateBounds()
        {
            Coordinate sw;
            Coordinate ne;
            if (Points.Count > 0)
            {
                // Copies are made so that widening the box never changes the first point itself.
                sw = new Coordinate(Points[0].Latitude, Points[0].Longitude);
                ne = new Coordinate(Points[0].Latitude, Points[0].Longitude);
                for (int i = 1; i < Points.Count; ++i)
                {
                    sw.Latitude = Math.Min(sw.Latitude, Points[i].Latitude);
                    // A plain longitude min/max does not handle crossing the antimeridian: points
                    // at 179 and -179 give a box spanning nearly the whole globe.
                    sw.Longitude = Math.Min(sw.Longitude, Points[i].Longitude);
                    ne.Latitude = Math.Max(ne.Latitude, Points[i].Latitude);
                    ne.Longitude = Math.Max(ne.Longitude, Points[i].Longitude);
                }
            }
            else
            {
                sw = new Coordinate(0, 0);
                ne = new Coordinate(0, 0);
            }
            BoundingBox.SwPosition = sw;
            BoundingBox.NePosition = ne;
        }
    }
}
