/*
 * Splits a latitude/longitude box into equal square tiles and indexes them by row and column. The
 * constructor stores the bounds and step, then drains the ComputeTiles iterator into a dictionary
 * keyed by each TileCell's Id. GetTile rebuilds the same key through FormatKey, so each lookup
 * matches how the tile was stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal class TileCell
    {
        private readonly int southIndex;
        private readonly int eastIndex;
        private readonly GeoBox extent;

        public TileCell(GeoBox extent, int southIndex, int eastIndex)
        {
            this.extent = extent;
            this.southIndex = southIndex;
            this.eastIndex = eastIndex;
        }

        public int SouthIndex { get { return southIndex; } }

        public int EastIndex { get { return eastIndex; } }

        /// <summary>
        /// unique tile identifier string
        /// </summary>
        public string Id
        {
            get { return FormatKey(SouthIndex, EastIndex); }
        }

        public GeoBox Extent
        {
            get { return extent; }
        }

        /// <summary>
        /// Shared by Id and GetTile so stored and looked-up keys always agree; row 2, column 5
        /// gives "S2_E5".
        /// </summary>
        internal static string FormatKey(int southIndex, int eastIndex)
        {
            return String.Format("S{0}_E{1}", southIndex, eastIndex);
        }

        public override string ToString()
        {
            return Id;
        }
    }

    internal class TileGrid
    {
        private double latitudeMin;
        private double latitudeMax;
        private double longitudeMax;
        private double longitudeMin;
        private double longitudeStep;
        private double latitudeStep;

        private int tilesLatitudinally;

        private int tilesLongitudinally;

        private Dictionary<string, TileCell> tiles = new Dictionary<string, TileCell>();

        /// <summary>
        /// Latitude min and max come first, then longitude max before min; the GeoBox overload
        /// passes south, north, east, west in that order.
        /// </summary>
        public TileGrid(double latMin, double latMax, double lonMax, double lonMin, double latitudeSpanBetweenTiles)
        {
            this.latitudeMin = latMin;
            this.latitudeMax = latMax;
            this.longitudeMax = lonMax;
            longitudeMin = lonMin;

            // One size serves both axes, so tiles are square in degrees and TileSize can report
            // either step.
            this.longitudeStep = latitudeSpanBetweenTiles;
            this.latitudeStep = latitudeSpanBetweenTiles;
            
            //Here we compute the tiles and store them in our dictionary

            this.tiles = ComputeTiles().ToDictionary(tile => tile.Id);
        }

        public TileGrid(GeoBox extent, double tileSize) : this(extent.SouthDegrees, extent.NorthDegrees, extent.EastDegrees, extent.WestDegrees, tileSize) { }

        public int MinLatitude
        {
            // The cast truncates toward zero, so 47.9 gives 47 and -3.7 gives -3.
            get { return (int)latitudeMin; }
        }

        public int MinLongitude
        {
            get { return (int)longitudeMin; }
        }

        public int MaxLatitude
        {
            get { return (int)latitudeMax; }
        }

        public int NumberOfTilesLatitudinally
        {
            get { return tilesLatitudinally; }
            private set { this.tilesLatitudinally = value; }
        }

        public int NumberOfTilesLongitudinally
        {
            get { return tilesLongitudinally; }
            private set { this.tilesLongitudinally = value; }
        }

        public TileCell this[int southIndex, int eastIndex]
        {
            get { return this.GetTile(southIndex, eastIndex); }
        }
        
        public double TileSize
        {
            get { return this.longitudeStep; }
        }

        public TileCell GetTile(int southIndex, int eastIndex)
        {
            var key = TileCell.FormatKey(southIndex, eastIndex);
            // Throws KeyNotFoundException for indices outside the computed rows and columns.
            return this.tiles[key];
        }

        /// <summary>
        /// list all tiles
        /// </summary>
        public IEnumerable<TileCell> GetTiles()
        {
            return this.tiles.Values;
        }
        
        private IEnumerable<TileCell> ComputeTiles()
        {
            //We initialise our helper members
            NumberOfTilesLatitudinally = (int)Math.Ceiling((this.latitudeMin - this.latitudeMax) / this.latitudeStep);//Latitudinal means North-South direction here
            // Rounding up matches the inner loop; longitudeMin 0, longitudeMax 2.5, step 1 gives 3
            // columns, the last reaching east to 3.
            NumberOfTilesLongitudinally = (int)Math.Ceiling((this.longitudeMax - this.longitudeMin) / this.longitudeStep);//Longitudinal means East-West direction here
            
            //We start by setting our minimum x and y
            int i = 0;
            // Row i gets southDegrees latitudeMin - i*step and northDegrees one step lower, and
            // continues while that southDegrees exceeds latitudeMax: latitudeMin 10, latitudeMax
            // 8, step 1 yields rows 10..9 and 9..8, then stops.
            double x = this.latitudeMin - this.latitudeStep;
            while (x + this.latitudeStep > this.latitudeMax)
            {
                int j = 0;
                double y = this.longitudeMin;
                // A column is emitted while its west edge is below longitudeMax, so the last tile
                // may extend past it.
                while (y < this.longitudeMax)
                {
                    var extent = new GeoBox(southDegrees: x + this.latitudeStep, northDegrees: x,
                        eastDegrees: y + this.longitudeStep, westDegrees: y,
                        severity: Severity2.None);
                    // Tiles come out row by row, and i and j become the indices in the tile's key.
                    yield return new TileCell(extent, southIndex: i, eastIndex: j);
                    
                    y += this.longitudeStep;
                    j++;
                }

                i++;
                x -= this.latitudeStep;
            }
        }
    }
}
