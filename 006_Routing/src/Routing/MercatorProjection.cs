/*
 * Map projections that turn a latitude into a projected y value with Forward and back with
 * Inverse, while longitude passes through unchanged. Project builds a ScaledPoint from GetY and
 * the longitude, and Unproject reads Northing back through Inverse and Easting as longitude. Three
 * shared instances, Spherical, Mercator and Identity, differ only in Forward, Inverse, GetY for
 * tiles, IsDefined and how ComputeScaleFactors fills its two factors. Every ComputeScaleFactors
 * calls the shared Interpolate, which accepts one DisplayMode and throws for any other.
 */
using System;

namespace Routing {
    internal abstract class Projection {
        public abstract double Forward ( double lat );

        public abstract double Inverse ( double y );

        public abstract void ComputeScaleFactors ( out double horizontalFactor, out double verticalFactor, DisplayMode mode, Angle5 first,
                                        Angle5 second, int level );

        public abstract bool IsDefined { get; }

        protected Projection () {
        }

        public static readonly Projection Spherical = new SphericalProjection ();
        public static readonly Projection Mercator = new MercatorProjection ();
        public static readonly Projection Identity = new IdentityProjection ();

        /// <summary>
        /// Virtual, so a subclass can compute y differently; SphericalProjection overrides only the
        /// tile overload.
        /// </summary>
        public virtual double GetY ( HexCoordinate coordinate ) {
            return Forward ( coordinate.Latitude );
        }

        /// <summary>
        /// A tile stores a conformal latitude, so it is turned into a geodetic latitude before
        /// Forward runs on it.
        /// </summary>
        public virtual double GetY ( TileIndex2 tile ) {
            return Forward ( GeoProjection.GeodeticFromConformal ( tile.ConformalLatitude ) );
        }

        /// <summary>
        /// The rectangle is built from its two projected corners, south-west first.
        /// </summary>
        public IntRect Project ( LatLngRect rect ) {
            ScaledPoint southWest = Project ( rect.SouthWest );
            ScaledPoint northEast = Project ( rect.NorthEast );
            return new IntRect ( southWest, northEast );
        }

        /// <summary>
        /// A GeoCoordinate is projected by first converting it to a HexCoordinate.
        /// </summary>
        public ScaledPoint Project ( GeoCoordinate coordinate ) {
            return Project ( new HexCoordinate ( coordinate ) );
        }

        /// <summary>
        /// The projected y goes into the first slot and the longitude into the second; Unproject
        /// reads these back as Northing and Easting.
        /// </summary>
        public ScaledPoint Project ( HexCoordinate coordinate ) {
            return new ScaledPoint ( GetY ( coordinate ), coordinate.Longitude, (Phase2) Constants.GetInt ( 7722 ) );
        }

        public GeoCoordinate Unproject ( ScaledPoint point ) {
            // Inverse of Northing recovers the latitude, and Easting is passed through unchanged
            // as the longitude.
            return GeoCoordinate.Create2 ( Inverse ( point.Northing ), point.Easting, (Phase2) Constants.GetInt ( 7726 ) );
        }

        public void Unproject ( ScaledPoint point, out HexCoordinate coordinate ) {
            coordinate = HexCoordinate.FromCoordinates ( Inverse ( point.Northing ), point.Easting );
        }

        public void Unproject ( ScaledPoint point, out TileIndex2 tile ) {
            // The same inverse step as the HexCoordinate overload, then wrapped into a tile with
            // TileIndex2.FromRawCoordinate.
            tile = TileIndex2.FromRawCoordinate ( HexCoordinate.FromCoordinates ( Inverse ( point.Northing ), point.Easting ) );
        }

        public ScaledPoint Project ( TileIndex2 tile ) {
            // The tile keeps its conformal latitude in x and its longitude in y (see
            // TileIndex2.FromRawCoordinate, which Unproject uses); y is the value TileIndex2 calls
            // LatitudeDegrees.
            return new ScaledPoint ( GetY ( tile ), tile.LatitudeDegrees, (Phase2) Constants.GetInt ( 7730 ) );
        }

        /// <summary>
        /// Forward gives the isometric latitude, and Inverse treats y as a conformal latitude and
        /// converts it to geodetic.
        /// </summary>
        private class SphericalProjection : Projection {
            public override bool IsDefined => Constants.GetInt ( 12252 ) != 0;

            public override double Inverse ( double y ) {
                return GeoProjection.GeodeticFromConformal ( y );
            }

            public override double Forward ( double lat ) {
                return GeoProjection.IsometricLatitude ( lat );
            }

            public override void ComputeScaleFactors ( out double horizontalFactor, out double verticalFactor, DisplayMode mode, Angle5 first,
                                            Angle5 second, int level ) {
                verticalFactor = Interpolate ( mode, first, second, level );
                horizontalFactor = verticalFactor;
            }

            /// <summary>
            /// Returns the tile's conformal latitude directly, skipping the conversion to geodetic
            /// and Forward that the base version applies.
            /// </summary>
            public override double GetY ( TileIndex2 tile ) {
                return tile.ConformalLatitude;
            }
        }

        private class MercatorProjection : Projection {
            public override bool IsDefined => Constants.GetInt ( 12256 ) != 0;

            public override double Inverse ( double y ) {
                // The formula is applied to the magnitude and the sign is put back afterwards, so
                // Inverse(-y) equals -Inverse(y).
                bool negative = y < Constants.GetDouble ( 12260 );
                double magnitude = negative ? -y : y;
                var yr = MathExtensions.ScaleDown ( magnitude );
                // The atan(exp) form of the inverse Mercator formula; all of its coefficients are
                // read from Constants.
                double lr = Constants.GetDouble ( 12268 ) * Math.Atan ( Math.Exp ( yr ) ) - Constants.GetDouble ( 12276 );
                return MathExtensions.ScaleUp ( negative ? -lr : lr );
            }

            public override double Forward ( double lat ) {
                // Latitude is clamped first, which keeps the log(tan) below finite at the range
                // ends.
                lat = MathExtensions.Clamp ( lat, Constants.GetDouble ( 12284 ), Constants.GetDouble ( 12292 ) );
                bool negative = lat < Constants.GetDouble ( 12300 );
                double magnitude = negative ? -lat : lat;
                var lr = MathExtensions.ScaleDown ( magnitude );
                // Runs on the scaled-down magnitude; ScaleUp converts the result back and the sign
                // is restored, so Forward is odd in lat.
                double y = Math.Log ( Math.Tan ( Constants.GetDouble ( 12308 ) + lr / Constants.GetDouble ( 12316 ) ) );
                return MathExtensions.ScaleUp ( negative ? -y : y );
            }

            public override void ComputeScaleFactors ( out double horizontalFactor, out double verticalFactor, DisplayMode mode, Angle5 first,
                                            Angle5 second, int level ) {
                verticalFactor = Interpolate ( mode, first, second, level );
                horizontalFactor = verticalFactor;
            }
        }

        /// <summary>
        /// Forward and Inverse return their input, so a point's northing equals its latitude.
        /// </summary>
        private class IdentityProjection : Projection {
            public override bool IsDefined => Constants.GetInt ( 12324 ) != 0;

            public override double Inverse ( double y ) {
                return y;
            }

            public override double Forward ( double lat ) {
                return lat;
            }

            public override void ComputeScaleFactors ( out double horizontalFactor, out double verticalFactor, DisplayMode mode, Angle5 first,
                                            Angle5 second, int level ) {
                // The identity projection fixes horizontalFactor to a constant and interpolates only verticalFactor.
                horizontalFactor = Constants.GetDouble ( 12328 );
                verticalFactor = Interpolate ( mode, first, second, level );
            }
        }

        /// <summary>
        /// Combines the two angles as a sum and a difference, each bounded by a constant from one
        /// side, orders the pair, and returns the cosine of their scaled, weighted sum.
        /// </summary>
        private static double sphericalIntegrate ( Angle5 x, Angle5 y ) {
            var start = Math.Min ( x.ValueIn ( (Phase2) Constants.GetInt ( 7734 ) ) + y.ValueIn ( (Phase2) Constants.GetInt ( 7738 ) ),
                                   Constants.GetDouble ( 7742 ) );
            var end = Math.Max ( x.ValueIn ( (Phase2) Constants.GetInt ( 7750 ) ) - y.ValueIn ( (Phase2) Constants.GetInt ( 7754 ) ),
                                 Constants.GetDouble ( 7758 ) );
            var max = Math.Max ( start, end );
            var min = Math.Min ( start, end );
            return Math.Cos ( MathExtensions.ScaleDown ( (max + min) * Constants.GetDouble ( 7766 ) ) );
        }

        /// <summary>
        /// For the accepted mode there are three ranges of numSubDivisions: above one bound it
        /// returns a constant, below another it returns the spherical integral, and between them it
        /// blends the integral and a constant linearly in numSubDivisions.
        /// </summary>
        internal static double Interpolate ( DisplayMode mode, Angle5 first, Angle5 second, int numSubDivisions ) {
            if ( (int) mode == Constants.GetInt ( 7774 ) ) {
                if ( numSubDivisions > Constants.GetDouble ( 7778 ) ) {
                    return Constants.GetDouble ( 7786 );
                }
                double integral = sphericalIntegrate ( first, second );
                if ( numSubDivisions < Constants.GetDouble ( 7794 ) ) {
                    return integral;
                }
                return ( (Constants.GetDouble ( 7802 ) - integral) * numSubDivisions - Constants.GetDouble ( 7810 )
                          + integral * Constants.GetDouble ( 7818 ) ) / Constants.GetDouble ( 7826 );
            }
            // Any mode except the accepted one ends here, so ComputeScaleFactors on every
            // projection throws for those modes.
            throw new ArgumentException ( "Not valid for projections that don't have any states", "numSubDivisions" );
        }
    }
}
