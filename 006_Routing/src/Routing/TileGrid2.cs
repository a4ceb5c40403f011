/*
 * Splits a latitude/longitude range into square tiles of step degrees and stores each tile's box,
 * passed through Translate by twice the border size, under a name built from its row and column.
 * Two fixed polar boxes, 50 to 90 degrees north and south, do not depend on the constructor
 * arguments.
 */
using System.Collections.Generic;

namespace Routing
{
    internal class TileGrid2
    {
        private readonly GeoBox northIceRect;
        private readonly GeoBox southIceRect;
        private readonly Dictionary<string, GeoBox> tiles = new Dictionary<string, GeoBox>();
        internal TileGrid2(int step = 9, int west = -180, int north = 81, int south = -81, int east = 180)
        {
            northIceRect = new GeoBox(90, 50, 180, -180, Severity2.None);
            southIceRect = new GeoBox(-50, -90, 180, -180, Severity2.None);
            int i = 0, j = 0;

            // With the defaults, lat takes the values 81, 72, … -72 and lon the values -180 … 171,
            // which gives 18 rows by 40 columns; tile r0_c0 spans latitude 81 to 72 and longitude
            // -180 to -171.
            for (int lat = north; lat > south; lat -= step)
            {
                for (int lon = west; lon < east; lon += step)
                {
                    int range = CoordinateEncoding.BorderSize * 2;

                    var rect = new GeoBox(lat, lat - step, lon + step, lon, Severity2.None);
                    var expanded = rect.Translate(range, range);

                    var tileName = "Tile_r" + i.ToString("D1") + "_c" + j.ToString("D1");

                    Tiles.Add(tileName, expanded);
                    j++; // Columns
                }
                j = 0;
                i++; // Rows
            }
        }

        internal GeoBox NorthIceRect { get { return northIceRect; } }

        internal GeoBox SouthIceRect { get { return southIceRect; } }

        /// <summary>
        /// Added to help grib-debug the map. Use it on ctor, it helps gathering rects and get a map of the world!
        /// </summary>
        internal Dictionary<string, GeoBox> Tiles { get { return tiles; } }
    }
}
