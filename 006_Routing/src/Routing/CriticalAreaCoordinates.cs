using LORVETRO.NorreDor.Bathymetry;
using System;
using System.Collections.Generic;
using System.Linq;
using LORVETRO.NorreDor.Weather.WeatherDMI;

namespace Routing
{
    /// <summary>
    /// Arctic Polygons Class
    /// </summary>
    class CriticalAreaCoordinates: System.Collections.Generic.IEnumerable<Coordinate>
    {
        /// <summary>
        /// Our list of coordinates
        /// </summary>
        readonly List<Coordinate> coordinates;

        /// <summary>
        /// Date/Time Issued
        /// </summary>
        private DateTime issueTime;

        /// <summary>
        /// Description
        /// </summary>
        private string description;

        /// <summary>
        /// Polygon Type
        /// </summary>
        private string type;

        /// <summary>
        /// Constructor
        /// </summary>
        public CriticalAreaCoordinates()
        {
            // Create the coordinate array
            coordinates = new System.Collections.Generic.List<Coordinate>();
            // Create the description
            this.Description = string.Empty;

        }

        /// <summary>
        /// Returns the number of coordinates
        /// </summary>
        public int Count
        {
            get{ return coordinates.Count; }
        }

        /// <summary>
        /// To add a coordinate into the array
        /// </summary>
        /// <param name="coordinate">Coordinate value</param>
        private void AddCoordinate(Coordinate coordinate)
        {
            coordinates.Add(coordinate);
        }

        /// <summary>
        /// Gets or sets the issue time
        /// </summary>
        public DateTime IssueTime
        {
            get { return issueTime; }
            set { issueTime = value; }
        }

        /// <summary>
        /// Gets or sets the description
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Gets or sets the type
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Gets the coordinate at the given position
        /// </summary>
        /// <param name="position">The requested index</param>
        /// <returns></returns>
        public Coordinate GetCoordinate(int position)
        {
            // Throws ArgumentOutOfRangeException when position is outside 0 to Count - 1.
            return coordinates[position];
        }

        /// <summary>
        /// Returns the enumerator
        /// </summary>
        /// <returns></returns>
        public IEnumerator<Coordinate> GetEnumerator()
        {
            return this.coordinates.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator delegates to the generic one so both walk the same list.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Clones an XmlCriticalArea
        /// </summary>
        /// <param name="xmlCriticalArea">Provided XmlCriticalArea</param>
        /// <returns>Our cloned ArcticPolygon</returns>
        public static CriticalAreaCoordinates FromCriticalArea(XmlCriticalArea xmlCriticalArea)
        {
            // A null area still returns an empty instance, so callers can always enumerate the
            // result without a null check.
            if (xmlCriticalArea != null)
            {
                // Create the new Arctic Polygon
                var arcticPolygon = new CriticalAreaCoordinates
                {
                    IssueTime = xmlCriticalArea.IssueTime,
                    Description = xmlCriticalArea.Description,
                    Type = xmlCriticalArea.Type
                };

                // Set the coordinates
                if (xmlCriticalArea.LatitudeList != null && xmlCriticalArea.LongitudeList != null)
                {
                    // Latitude and longitude lists are paired by index; if their lengths differ,
                    // the extra entries of the longer list are dropped.
                    int im = Math.Min(xmlCriticalArea.LatitudeList.Count, xmlCriticalArea.LongitudeList.Count);
                    for (int i = 0; i < im; i++)
                    {
                        Coordinate coordinate = new Coordinate(); 
                        coordinate.AssignDegrees(xmlCriticalArea.LatitudeList[i], xmlCriticalArea.LongitudeList[i]);

                        // AddCoordinate is private, so coordinates can only be filled here, and
                        // the order follows the source lists.
                        arcticPolygon.AddCoordinate(coordinate);
                    }
                }

                // Return the cloned arctic polygon
                return arcticPolygon;
            }

            // Empty area
            return new CriticalAreaCoordinates();
        }
    }
}
