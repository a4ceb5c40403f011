/*
 * Models a latitude/longitude rectangle as four inclusive bounds in CoordinateEncoding's integer
 * units. An east bound below the west bound means the longitude range crosses the ±MaxLongitude
 * seam, and a flag marks the empty box. Boxes are built from points, coordinates, degree values,
 * explicit bounds or a center and radius; FromBounds returns the empty box when the latitudes are
 * out of order. Subtract, Intersects, Union (through UnionLongitudes) and IsBefore each branch on
 * whether one or both longitude ranges wrap, while Translate and Move re-wrap shifted longitudes
 * into range. Equals and GetHashCode treat +MaxLongitude and -MaxLongitude as the same meridian,
 * and a nested table gives longitude units per nautical mile by latitude for the radius
 * constructor.
 */
namespace Routing
{
    public partial struct GeoBox : IPageSource, System.IEquatable<GeoBox>
    {
        readonly bool valid; // when false, all values are ignored and the range is empty
        /// <summary>
        /// Bounds are inclusive and in encoded units; FromBounds marks a box valid only when north
        /// &gt;= south and south is at or above -MaxLatitude.
        /// </summary>
        readonly int north;
        readonly int south;
        /// <summary>
        /// When east is less than west, the range runs from west eastward across the ±MaxLongitude
        /// seam to east; Width, Intersects, Subtract and Center all branch on this.
        /// </summary>
        readonly int east;
        readonly int west;

        /// <summary>
        /// Each degree value is encoded separately with the same severity, then the int constructor
        /// marks the result valid.
        /// </summary>
        public GeoBox(double northDegrees, double southDegrees, double eastDegrees, double westDegrees, Severity2 severity)
            : this(CoordinateEncoding.EncodeLatitude(northDegrees, severity), CoordinateEncoding.EncodeLatitude(southDegrees, severity), CoordinateEncoding.EncodeLongitude(eastDegrees, severity), CoordinateEncoding.EncodeLongitude(westDegrees, severity))
        {
        }


        /// <summary>
        /// Unlike FromBounds, this makes no ordering or range check, so the box is valid whatever
        /// the four values are.
        /// </summary>
        public GeoBox(int northBound, int southBound, int eastBound, int westBound)
            : this(true, northBound, southBound, eastBound, westBound)
        {
        }

        /// <summary>
        /// This is the only constructor that takes the valid flag as an argument; Full, Invalid and
        /// FromBounds all build their boxes through it.
        /// </summary>
        private GeoBox(bool isValid, int northBound, int southBound, int eastBound, int westBound)
        {
            north = northBound;
            south = southBound;
            east = eastBound;
            west = westBound;
            valid = isValid;
        }

        // Construct a range for a single value.
        public GeoBox(GeoPoint point)
        {
            // A point gives a degenerate box with Height 1 and Width 1, because the bounds are
            // inclusive.
            valid = true;
            north = point.EncodedLatitude;
            south = point.EncodedLatitude;
            east = point.EncodedLongitude;
            west = point.EncodedLongitude;
        }

        /// <summary>
        /// The chained this() zeroes every field first; the branch then replaces the whole struct,
        /// giving a point box for a valid coordinate and the empty box otherwise.
        /// </summary>
        public GeoBox(Coordinate3 coordinate)
            : this()
        {
            if (coordinate.IsValid) {
                this = new GeoBox(new GeoPoint(coordinate));
            }
            else
            {
                this = Invalid();
            }
        }


        /// <summary>
        /// Construct a rectangle spanning both points, taking the shorter way around in longitude.
        /// </summary>
        public GeoBox(GeoPoint first, GeoPoint second)
        {
            valid = true;
            north = System.Math.Max(first.EncodedLatitude, second.EncodedLatitude);
            south = System.Math.Min(first.EncodedLatitude, second.EncodedLatitude);
            // If the two longitudes differ by more than MaxLongitude, the smaller becomes east and
            // the larger west, so the range wraps across the seam. For example, first =
            // MaxLongitude - 10 and second = -MaxLongitude + 10 differ by 2*MaxLongitude - 20,
            // giving east = -MaxLongitude + 10 and west = MaxLongitude - 10. The sums are done in
            // long so they cannot overflow int.
            if (first.EncodedLongitude > second.EncodedLongitude ? (long)CoordinateEncoding.MaxLongitude + (long)second.EncodedLongitude < first.EncodedLongitude : (long)CoordinateEncoding.MaxLongitude + (long)first.EncodedLongitude < second.EncodedLongitude) {
                east = System.Math.Min(first.EncodedLongitude, second.EncodedLongitude);
                west = System.Math.Max(first.EncodedLongitude, second.EncodedLongitude);
            }
            else
            {
                // Otherwise the plain range from the smaller to the larger longitude is used.
                east = System.Math.Max(first.EncodedLongitude, second.EncodedLongitude);
                west = System.Math.Min(first.EncodedLongitude, second.EncodedLongitude);
            }
        }

        public GeoBox(Coordinate3 first, Coordinate3 second)
        {
            // Each coordinate becomes a point box and the two are unioned; an invalid coordinate
            // gives an empty box, which Union ignores, so the result is empty only when both
            // coordinates are invalid.
            this = new GeoBox(first).Union(new GeoBox(second));
        }

        /// <summary>
        /// Construct a rectangle around a center point with the given radius.
        /// </summary>
        /// <param name="radius">Radius around the center point.</param>
        public GeoBox(GeoPoint center, Length2 radius)
        {
            // The box starts as the point box at the center, and that is what comes back for a
            // radius under the first threshold.
            valid = true;
            north = center.EncodedLatitude;
            south = center.EncodedLatitude;
            east = center.EncodedLongitude;
            west = center.EncodedLongitude;
            if (Length2.IsLessThan(radius, Length2.FromNullable(new System.Nullable<double>(0.01)))) // radius of 1 cm as an immediate bailout (with a little margin for error)
                return;
            if (Length2.IsGreaterThan(radius, Length2.FromNullable(new System.Nullable<double>(1e7)))) // radius of 10k km is grossly over the limit anyways
            {
                this = Full();
                return;
            }
            // One nautical mile spans one arc-minute of latitude, so dividing miles by 60 gives
            // degrees; for example, a 60 nm radius gives 1.01 * UnitsPerDegree units on each side.
            double latitudeRadius = radius.ValueIn(Length2.LengthUnit.NauticalMiles) / 60d * (1.01) * CoordinateEncoding.UnitsPerDegree; // latitude radius in units, with a 1% margin for error
            double top = center.EncodedLatitude + latitudeRadius;
            double bottom = center.EncodedLatitude - latitudeRadius;
            // A circle reaching past a pole covers every longitude, so the box takes the full
            // longitude range and uses the pole as its edge; if it also passes the other pole,
            // both latitude edges are clamped.
            if (top > CoordinateEncoding.MaxLatitude) { // overlaps N Pole
                if (bottom < -CoordinateEncoding.MaxLatitude) { // overlaps S Pole
                    bottom = -CoordinateEncoding.MaxLatitude;
                }
                this = FromBounds(CoordinateEncoding.MaxLatitude, (int)bottom, CoordinateEncoding.MaxLongitude, -CoordinateEncoding.MaxLongitude);
            }
            else if (bottom < -CoordinateEncoding.MaxLatitude) { // overlaps S Pole
                this = FromBounds((int)top, -CoordinateEncoding.MaxLatitude, CoordinateEncoding.MaxLongitude, -CoordinateEncoding.MaxLongitude);
            }
            else {
                // Longitude units per mile grow with latitude, so the table value is looked up at
                // the center's whole-degree latitude.
                double longitudeRadius = radius.ValueIn(Length2.LengthUnit.NauticalMiles) * GeoBox.LongitudeTable.UnitsPerNauticalMile(center);
                double maxLongitude = CoordinateEncoding.MaxLongitude;
                // A radius of MaxLongitude units or more spans twice that, which is at least the
                // full circle used below, so the full longitude range is taken.
                if (longitudeRadius >= maxLongitude)
                {
                    this = FromBounds((int)top, (int)bottom, (int)maxLongitude, -(int)maxLongitude);
                }
                else
                {
                    double right = center.EncodedLongitude + longitudeRadius;
                    double left = center.EncodedLongitude - longitudeRadius;
                    double fullCircle = 2 * (double)CoordinateEncoding.MaxLongitude;
                    // A side that passes the seam is moved back by one full circle, so east can
                    // end up below west and the box wraps; for example, right = MaxLongitude + 5
                    // becomes -MaxLongitude + 5.
                    if (right > maxLongitude) right -= fullCircle;
                    if (left < -maxLongitude) left += fullCircle;
                    // The (int) casts truncate toward zero, so a fractional bound moves toward 0.
                    this = FromBounds((int)top, (int)bottom, (int)right, (int)left);
                }
            }
        }
        public GeoBox(int northBound, int southBound, int eastBound, int westBound, int unitsPerDegree)
            : this(northBound, southBound, eastBound, westBound)
        {
            // Rejects bounds given at any resolution other than the one CoordinateEncoding uses;
            // the chained constructor has already set the fields when the exception is thrown.
            if (unitsPerDegree != CoordinateEncoding.UnitsPerDegree)
                throw new System.InvalidOperationException(ResourceStrings.GetString(79690));
        }

        /// <summary>
        /// Computed once when the type is initialized; because GeoBox is a struct, World returns a
        /// copy of it.
        /// </summary>
        static readonly GeoBox world = Full();
        public static GeoBox World => world;
        /// <summary>
        /// Spans pole to pole and -MaxLongitude to MaxLongitude, which is a non-wrapping range
        /// because east &gt;= west.
        /// </summary>
        public static GeoBox Full() => new GeoBox(true, CoordinateEncoding.MaxLatitude, -CoordinateEncoding.MaxLatitude, CoordinateEncoding.MaxLongitude, -CoordinateEncoding.MaxLongitude);
        public static GeoBox Invalid()
        {
            // In the empty box, valid is false and every bound holds int.MinValue; Height and
            // Center check IsEmpty before using the bounds.
            return new GeoBox(false, int.MinValue, int.MinValue, int.MinValue, int.MinValue);
        }

        // Creates a range from the given bounds, or the empty range if the latitudes are out of order or out of range.
        public static GeoBox FromBounds(int northBound, int southBound, int eastBound, int westBound)
        {
            // Only ordering and the lower latitude limit are tested: north must be at least south,
            // and south at least -MaxLatitude. Longitudes are taken as given, and any failure
            // returns the form built by Invalid.
            var box = new GeoBox(northBound >= -CoordinateEncoding.MaxLatitude && northBound >= southBound && southBound >= -CoordinateEncoding.MaxLatitude, northBound, southBound, eastBound, westBound);
            if (box.valid)
                return box;
            else
                return Invalid();

        }

        /// <summary>
        /// North, South, East and West expose the raw encoded bounds, which hold int.MinValue for
        /// an empty box.
        /// </summary>
        public int North => north;

        public int South => south;

        public int East => east;

        public int West => west;

        // The bounds and the longitude span under the names SphericalEdge reads.
        public int NorthValue => north;
        public int SouthValue => south;
        public int EastValue => east;
        public int WestValue => west;
        public long SpanValue => Width;

        /// <summary>
        /// The integer bounds are divided by UnitsPerDegree to give fractional degrees.
        /// </summary>
        public double NorthDegrees => (double)north / CoordinateEncoding.UnitsPerDegree;
        public double SouthDegrees => (double)south / CoordinateEncoding.UnitsPerDegree;
        public double EastDegrees => (double)east / CoordinateEncoding.UnitsPerDegree;
        public double WestDegrees => (double)west / CoordinateEncoding.UnitsPerDegree;

        /// <summary>
        /// The corners reuse the raw bounds, so for a wrapping box the west corners have a larger
        /// longitude value than the east corners.
        /// </summary>
        public GeoPoint NorthWest => new GeoPoint(north, west);
        public GeoPoint NorthEast => new GeoPoint(north, east);
        public GeoPoint SouthEast => new GeoPoint(south, east);
        public GeoPoint SouthWest => new GeoPoint(south, west);

        // The four corners in ring order, as SphericalPolygon.FromBounds reads them.
        public System.Collections.Generic.IEnumerable<Coordinate3> Vertices => new[] { NorthWest.ToCoordinate3(), NorthEast.ToCoordinate3(), SouthEast.ToCoordinate3(), SouthWest.ToCoordinate3() };

        public System.Collections.Generic.IEnumerable<Coordinate3> Corners
        {
            get
            {   // prepare a list of clockwise corners
                // Boxes narrower than this width get the four plain corners, clockwise from the
                // north-east; wider boxes get extra points that split the long north and south
                // edges.
                if (Width < 1700000000L)
                {
                    var corners = new System.Collections.Generic.List<Coordinate3>();
                    corners.Add(NorthEast.ToCoordinate3());
                    corners.Add(SouthEast.ToCoordinate3());
                    corners.Add(SouthWest.ToCoordinate3());
                    corners.Add(NorthWest.ToCoordinate3());
                    return corners;
                }
                else
                {
                    // The wide lists start at the north-west corner and run west to east along the
                    // north edge, then east to west along the south edge, turning the same way as
                    // the four-corner list.
                    var center = Center;
                    var centerLongitude = center.LongitudeDegrees;
                    var westLongitude = (double)West / CoordinateEncoding.UnitsPerDegree;
                    var eastLongitude = (double)East / CoordinateEncoding.UnitsPerDegree;
                    var northLatitude = (double)North / CoordinateEncoding.UnitsPerDegree;
                    var southLatitude = (double)South / CoordinateEncoding.UnitsPerDegree;

                    // Below 350 degrees, the center longitude splits each long edge into two
                    // halves of under 175 degrees each.
                    if (Width < 350.0 * CoordinateEncoding.UnitsPerDegree) // longitude width less than 350 degrees
                    {
                        return new System.Collections.Generic.List<Coordinate3>
                        {
                            Coordinate3.FromAngles(northLatitude, westLongitude, Severity2.None),
                            Coordinate3.FromAngles(northLatitude, centerLongitude, Severity2.None),
                            Coordinate3.FromAngles(northLatitude, eastLongitude, Severity2.None),
                            Coordinate3.FromAngles(southLatitude, eastLongitude, Severity2.None),
                            Coordinate3.FromAngles(southLatitude, centerLongitude, Severity2.None),
                            Coordinate3.FromAngles(southLatitude, westLongitude, Severity2.None)
                        };
                    }
                    else // whole world
                    {
                        // For wider boxes, points 60 degrees either side of the center cut each
                        // edge into three pieces. For example, a center at -150 gives -210, which
                        // is at or below -180, so 300 is added instead, giving 150.
                        var westOfCenter = centerLongitude + (centerLongitude - 60.0 <= -180.0 ? 300.0 : -60.0); // 60 degrees west of the center, wrapped
                        var eastOfCenter = centerLongitude + (centerLongitude + 60.0 >= 180.0 ? -300.0 : 60.0); // 60 degrees east of the center, wrapped
                        return new System.Collections.Generic.List<Coordinate3>
                        {
                            Coordinate3.FromAngles(northLatitude, westLongitude, Severity2.None),
                            Coordinate3.FromAngles(northLatitude, westOfCenter, Severity2.None),
                            Coordinate3.FromAngles(northLatitude, eastOfCenter, Severity2.None),
                            Coordinate3.FromAngles(northLatitude, eastLongitude, Severity2.None),
                            Coordinate3.FromAngles(southLatitude, eastLongitude, Severity2.None),
                            Coordinate3.FromAngles(southLatitude, eastOfCenter, Severity2.None),
                            Coordinate3.FromAngles(southLatitude, westOfCenter, Severity2.None),
                            Coordinate3.FromAngles(southLatitude, westLongitude, Severity2.None)
                        };
                    }
                }
            }
        }

        /// <summary>
        /// IsEmpty and IsInvalid read the same flag.
        /// </summary>
        public bool IsEmpty => !valid;

        public bool IsInvalid => !valid;

        /// <summary>
        /// Height and Width are divided in single precision and then widened to double for the
        /// angle.
        /// </summary>
        public Angle4 LatitudeSpan => Angle4.FromDegrees((double)((float)Height / (float)CoordinateEncoding.UnitsPerDegree));
        public Angle4 LongitudeSpan => Angle4.FromDegrees((double)((float)Width / (float)CoordinateEncoding.UnitsPerDegree));

        public int Height
        {
            get
            {
                // Counts inclusive units, so a point box has height 1; for example, north 10 and
                // south 0 give 11.
                if (IsEmpty) return 0;
                return north - south + 1;
            }
        }

        public long Width
        {
            get
            {
                // For a non-wrapping box, east 10 and west -10 give 21; the long cast keeps east -
                // west from overflowing int.
                if (east >= west)
                {
                    return east - (long)west + 1L;
                }

                // For a wrapping box, the distance from west forward to east is east - west plus
                // one full longitude range, plus one for the inclusive end.
                return CoordinateEncoding.FullLongitudeRange + east - west + 1L;
            }
        }

        /// <summary>
        /// Computes this range minus <paramref name="other"/> (set minus).
        /// </summary>
        /// <returns>The number of pieces written to <paramref name="first"/> and <paramref name="second"/>.</returns>
        public int Subtract(out GeoBox first, out GeoBox second, GeoBox other)
        {
            // Both outputs start empty, so any slot not filled below stays empty, and the return
            // value tells how many leading slots hold pieces.
            first = Invalid();
            second = Invalid();

            if (other.IsEmpty)
            {
                return 0;
            }
            if (IsEmpty)
            {
                return 0;
            }

            // The pieces are the area both boxes cover. Latitudes are clipped to the shared band
            // first, and if that band is empty there are no pieces.
            var top = System.Math.Min(north, other.north);
            var bottom = System.Math.Max(south, other.south);
            if (top < bottom)
            {
                return 0;
            }

            // Special cases for full longitude ranges.
            if (west <= -CoordinateEncoding.MaxLongitude && east >= CoordinateEncoding.MaxLongitude)
            {
                // When this box spans every longitude, the piece takes the other box's longitudes,
                // which may wrap, over the shared band.
                first = FromBounds(top, bottom, other.east, other.west);
                return 1;
            }
            // Likewise, when the other box spans every longitude, this box's longitudes are kept.
            if (other.west <= -CoordinateEncoding.MaxLongitude && other.east >= CoordinateEncoding.MaxLongitude)
            {
                first = FromBounds(top, bottom, east, west);   // never empty
                return 1;
            }

            // Handle the longitudes.
            if (east >= west)
            {
                // With two plain ranges, the overlap is the tighter east and west bounds, or
                // nothing if they cross.
                if (other.east >= other.west)
                {
                    var eastBound = System.Math.Min(east, other.east);
                    var westBound = System.Math.Max(west, other.west);
                    if (eastBound >= westBound)
                    {
                        first = FromBounds(top, bottom, eastBound, westBound);
                        return 1;
                    }
                    return 0;
                }
                // Here this box is plain and the other wraps, covering [other.west, MaxLongitude]
                // and [-MaxLongitude, other.east]; each half is intersected with this range. For
                // example, this [-10, 10] and other west 5, east -5 give [5, 10] first and [-10,
                // -5] second, a count of 2.
                int count = 0;
                var firstEast = System.Math.Min(east, CoordinateEncoding.MaxLongitude);
                var firstWest = System.Math.Max(west, other.west);
                if (firstEast >= firstWest)
                {
                    first = FromBounds(top, bottom, firstEast, firstWest);
                    count++;
                }
                var secondEast = System.Math.Min(east, other.east);
                var secondWest = System.Math.Max(west, -CoordinateEncoding.MaxLongitude);
                if (secondEast >= secondWest)
                {
                    // The second piece moves into first when the first half had no overlap, so
                    // pieces always fill the leading slots.
                    if (count > 0)
                    {
                        second = FromBounds(top, bottom, secondEast, secondWest);
                    }
                    else
                    {
                        first = FromBounds(top, bottom, secondEast, secondWest);
                    }
                    ++count;
                }
                return count;
            }
            else if (other.east >= other.west)
            {
                // Here this box wraps and the other is plain: the same split applies, with this
                // box's two halves each intersected with the other's range.
                int count = 0;
                var firstEast = System.Math.Min(CoordinateEncoding.MaxLongitude, other.east);
                var firstWest = System.Math.Max(west, other.west);
                if (firstEast >= firstWest)
                {
                    first = FromBounds(top, bottom, firstEast, firstWest);
                    count++;
                }
                var secondEast = System.Math.Min(east, other.east);
                var secondWest = System.Math.Max(-CoordinateEncoding.MaxLongitude, other.west);
                if (secondEast >= secondWest)
                {
                    if (count > 0)
                    {
                        second = FromBounds(top, bottom, secondEast, secondWest);
                        ++count;
                    }
                    else
                    {
                        first = FromBounds(top, bottom, secondEast, secondWest);
                        ++count;
                    }
                }
                return count;
            }
            else
            {
                // Both ranges wrap, so both cover the seam. The inner bounds give the shared piece
                // across the seam, which still wraps because the smaller east lies below the
                // larger west.
                var innerEast = System.Math.Min(east, other.east);
                var innerWest = System.Math.Max(west, other.west);
                first = FromBounds(top, bottom, innerEast, innerWest);
                // Where one box's east part reaches past the other's west start, the boxes also
                // share a plain piece; for example, west 10, east 5 and west 0, east -5 share [0,
                // 5] besides the seam piece from 10 to -5.
                var outerEast = System.Math.Max(east, other.east);
                var outerWest = System.Math.Min(west, other.west);
                if (outerEast >= outerWest)
                {
                    second = FromBounds(top, bottom, outerEast, outerWest);
                    return 2;    // never empty
                }
                return 1;
            }
        }

        public System.Collections.Generic.IEnumerable<GeoBox> SubtractPieces(GeoBox other)
        {
            GeoBox first;
            GeoBox second;
            // Execution is deferred: Subtract runs on the first MoveNext, and the pieces are
            // yielded in slot order.
            var count = this.Subtract(out first, out second, other);
            for (int i = 0; i < count; ++i)
            {
                yield return new[] { first, second }[i];
            }
        }

        public bool Intersects(GeoBox other)
        {
            // Empty boxes intersect nothing; the latitude test then requires the two inclusive
            // bands to touch.
            if (IsEmpty || other.IsEmpty) return false;
            if (north < other.south || south > other.north) return false;

            // Handle the longitudes.
            if (east >= west)
            {
                if (other.east >= other.west)
                {
                    // Two plain ranges overlap when each starts no later than the other ends.
                    return east >= other.west && ! (west > other.east);
                }
                // A wrapping other covers both ends of the line, so touching either of its halves
                // is enough.
                return east >= other.west || ! (west > other.east);
            }
            else
            {
                // When this box wraps, a wrapping other shares the seam and always meets it;
                // otherwise the plain other must reach this box's west half or its east half.
                return other.east < other.west || east >= other.west || ! (west > other.east);
            }
        }
        public bool Intersects(GeoPoint point)
        {
            return this.Intersects(new GeoBox(point));
        }
        public bool Intersects(Coordinate3 coordinate)
        {
            // An invalid coordinate never intersects; a valid one is tested as a one-unit box.
            if (coordinate.IsValid)
            {
                return this.Intersects(new GeoBox(coordinate));
            }
            else
            {
                return false;
            }
        }

        public GeoPoint Center
        {
            get
            {
                if (IsEmpty)
                {
                    return new GeoPoint(int.MinValue, int.MinValue);  // flag value, NaN
                }

                // 64-bit arithmetic being used to prevent overflow of signed integers.
                long latitude = (north + (long)south) / 2;
                // The averages are taken in long so that north + south and east + west cannot
                // overflow int; the division truncates toward zero.
                long longitude = (east + (long)west) / 2;

                if (east < west)
                {
                    longitude -= CoordinateEncoding.MaxLongitude; // the range wraps around, so its middle lies on the opposite side
                }

                // One wrap step brings the result back inside ±MaxLongitude. For example, west
                // MaxLongitude - 30 and east -MaxLongitude + 10 average to -10; the seam shift
                // gives -MaxLongitude - 10, which is below -MaxLongitude, so one full range is
                // added.
                if (longitude > CoordinateEncoding.MaxLongitude)
                {
                    longitude -= CoordinateEncoding.FullLongitudeRange;
                }

                if (longitude < -CoordinateEncoding.MaxLongitude)
                {
                    longitude += CoordinateEncoding.FullLongitudeRange;
                }

                return new GeoPoint((int)latitude, (int)longitude);
            }
        }

        public Length2 ToDistance()
        {
            if (IsEmpty
                || (north == south && east == west
                )) // a single point
                return Length2.Zero; // zero error margin instantly

            // The box's diagonal is estimated from its inclusive height and width in units.
            long height = Height;
            long width = Width;
            int nearestLatitude;
            // The latitude nearest the equator is used: south for a box wholly north of it, the
            // mirrored north bound for a box wholly south, and 0 when the box straddles it. A
            // longitude unit is longest there, so the estimate errs on the large side.
            if (south >= 0)
            {
                nearestLatitude = south;
            }
            else if (north <= 0)
            {
                nearestLatitude = -north;
            }
            else
            {
                nearestLatitude = 0;
            }

            // The width term is scaled by the cosine of that latitude before the square root, and
            // units are converted at 60 nautical miles per degree.
            return new Length2(
                    System.Math.Sqrt(System.Math.Pow(height, 2) + System.Math.Pow(width, 2) * System.Math.Cos(MathExtensions2.ToRadians(((double)nearestLatitude) / (double)CoordinateEncoding.UnitsPerDegree)))
                        * 60d * 1.02 / CoordinateEncoding.UnitsPerDegree, // units to nautical miles, with a 2% error margin
                    Length2.LengthUnit.NauticalMiles);
        }


        /// <summary>
        /// Give the shortest range (possibly long, if that's the shortest) covering both rectangles.
        /// Use the equals operator to validate whether the result is what you wanted or not.
        /// </summary>
        public GeoBox Union(GeoBox other)
        {
            // An empty side leaves the other box unchanged, and two empty boxes give an empty
            // result.
            if (other.IsEmpty)
            {
                return this;
            }
            else if (IsEmpty)
            {
                return other;
            }
            else
            {
                // Latitudes take the outer bounds, and UnionLongitudes merges the longitudes into
                // the shortest covering range, which may wrap.
                var top = System.Math.Max(north, other.north);
                var bottom = System.Math.Min(south, other.south);
                int eastBound;
                int westBound;
                this.UnionLongitudes(out eastBound, out westBound, east, west, other.east, other.west);
                return FromBounds(top, bottom, eastBound, westBound);
            }
        }
        public GeoBox Union(GeoPoint point)
        {
            return this.Union(new GeoBox(point));
        }
        public GeoBox Union(Coordinate3 coordinate)
        {
            // An invalid coordinate becomes an empty box, so this box comes back unchanged.
            return this.Union(new GeoBox(coordinate));
        }

        public bool IsBefore(GeoBox other)
        {
            // Returns true when this box covers every part of other; first, this box's latitude
            // band must enclose the other's.
            if (North < other.North || South > other.South)
                return false;

            var wraps = West > East;
            var otherWraps = other.West > other.East;
            // When both ranges wrap, or neither does, coverage is a plain comparison of the
            // bounds.
            if (wraps == otherWraps)
            {
                return West <= other.West && East >= other.East;
            }
            else if (wraps)
            {
                // This box wraps and the other is plain: the other lies wholly in this box's west
                // half if it starts at or after west, or wholly in the east half if it ends at or
                // before east.
                return West <= other.West || East >= other.East;
            }

            // A plain box is never reported as covering a wrapping one.
            return false;
        }

        /// <summary>
        /// Returns a range expanded or contracted (if an amount is &lt;0).
        /// Clamps and normalizes, meaning results might be smaller than requested if they cover a pole or the whole longitude circle.
        /// </summary>
        /// <param name="latitudeAmount">Amount added on the north and south sides.</param>
        /// <param name="longitudeAmount">Amount added on the east and west sides.</param>
        public GeoBox Translate(int latitudeAmount, int longitudeAmount)
        {
            // An empty box comes back unchanged.
            if (IsEmpty) return this;

            // kLo starts at north and kHi at south; a positive amount raises north and lowers
            // south by the same amount, and each stops at its pole.
            int kLo = north;
            int kHi = south;
            if (latitudeAmount != 0)
            {
                // Longer latitude ranges.
                if (latitudeAmount < CoordinateEncoding.MaxLatitude - kLo)// Prevent overflow! But, Clamp at the pole.
                    kLo += latitudeAmount;
                else
                    kLo = CoordinateEncoding.MaxLatitude;
                if (latitudeAmount < CoordinateEncoding.MaxLatitude + kHi) // Prevent overflow! But, Clamp at the pole.
                    kHi -= latitudeAmount;
                else
                    kHi = -CoordinateEncoding.MaxLatitude;
                // If shrinking made the bounds cross, both collapse to the midpoint; for example,
                // north 10, south 0 and amount -8 give 2 and 8, half is 3, and both become 5.
                if (kLo < kHi)
                {
                    var half = (kHi - kLo) / 2;
                    kLo += half; // midpoint
                    kHi = kLo;
                }
            }

            var iLo = (long)east;
            var iHi = (long)west;
            if (longitudeAmount != 0)
            {
                // Wider longitude ranges.
                var newWidth = 2 * (long)longitudeAmount + Width;
                // newWidth is the width after adding the amount on both sides; once it reaches a
                // full range, the box takes the full longitude range instead.
                if (newWidth < CoordinateEncoding.FullLongitudeRange)
                {
                    // If shrinking would give a negative width, both ends move to the middle of
                    // the original range. Here the shift is -Width/2, which is applied to the east
                    // side below, and the west side is set equal to it.
                    var shift = newWidth < 0 ? -Width / 2 : longitudeAmount; // The width is too small, move to the middle of the original range.
                    // East moves by shift and west by the same amount the other way, and each is
                    // re-wrapped once into ±MaxLongitude. For example, east 10 and west -10 (Width
                    // 21) with amount -15 give newWidth -9 and shift -10, so both ends land on 0.
                    iLo += shift;
                    if (iLo > CoordinateEncoding.MaxLongitude) iLo -= CoordinateEncoding.FullLongitudeRange;
                    if (iLo < -CoordinateEncoding.MaxLongitude) iLo += CoordinateEncoding.FullLongitudeRange;
                    iHi = newWidth < 0 ? iLo : iHi - shift;
                    if (iHi > CoordinateEncoding.MaxLongitude) iHi -= CoordinateEncoding.FullLongitudeRange;
                    if (iHi < -CoordinateEncoding.MaxLongitude)
                    {
                        iHi += CoordinateEncoding.FullLongitudeRange;
                    }
                }
                else
                {
                    iLo = CoordinateEncoding.MaxLongitude;
                    iHi = -CoordinateEncoding.MaxLongitude;
                }
            }

            // FromBounds recomputes the valid flag from the new latitudes.
            return FromBounds(kLo, kHi, (int)iLo, (int)iHi);
        }

        public GeoBox Move(GeoPoint from, GeoPoint to)
        {
            // Shifts the whole box by the offset from one point to the other without changing its
            // size. The latitude offset is cut so the box stops at a pole, and each longitude
            // bound is re-wrapped once.
            long kLo = North;
            long kHi = South;
            long iLo = East;
            long iHi = West;
            // For example, with north at MaxLatitude - 5 and an offset of +20, the offset is cut
            // to 5, so north lands on the pole and south rises by 5 as well.
            long jLatDiff = to.EncodedLatitude - from.EncodedLatitude;
            // Bound by the poles.
            if (kLo + jLatDiff > CoordinateEncoding.MaxLatitude)
                jLatDiff = CoordinateEncoding.MaxLatitude - kLo;
            else if (kHi + jLatDiff < -CoordinateEncoding.MaxLatitude)
                jLatDiff = -CoordinateEncoding.MaxLatitude - kHi;
            kLo += jLatDiff;
            kHi += jLatDiff;
            var jLonDiff = (long)to.EncodedLongitude - from.EncodedLongitude;
            iLo += jLonDiff;
            // Longitude bounds are wrapped with HalfLongitudeRange as the limit and twice that
            // value as the step.
            if (iLo > CoordinateEncoding.HalfLongitudeRange) iLo -= CoordinateEncoding.HalfLongitudeRange * 2L;
            else if (iLo < -CoordinateEncoding.HalfLongitudeRange) iLo += CoordinateEncoding.HalfLongitudeRange * 2L;
            iHi += jLonDiff;
            if (iHi > CoordinateEncoding.HalfLongitudeRange) iHi -= CoordinateEncoding.HalfLongitudeRange * 2L;
            else if (iHi < -CoordinateEncoding.HalfLongitudeRange) iHi += CoordinateEncoding.HalfLongitudeRange * 2L;
            return FromBounds((int)kLo, (int)kHi, (int)iLo, (int)iHi);
        }

        public override string ToString()
        {
            // Formats the four bounds in degrees with the invariant culture, so the number format
            // does not depend on the current culture; the pattern comes from the resource table.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, ResourceStrings.GetString(79629), NorthDegrees, SouthDegrees, EastDegrees, WestDegrees);
        }

        /// <summary>
        /// Computes the shortest longitude range covering both given longitude ranges.
        /// </summary>
        void UnionLongitudes(out int eastResult, out int westResult, int east1, int west1, int east2, int west2)
        {
            // Both ranges are unrolled onto a straight line: a wrapping range gets one full range
            // added to its east end, so that east >= west for both.
            long firstWest = west1;
            long firstEast = east1;
            long secondWest = west2;
            long secondEast = east2;
            if (firstEast < firstWest)
            {
                firstEast += CoordinateEncoding.FullLongitudeRange;
            }
            if (secondEast < secondWest)
            {
                secondEast += CoordinateEncoding.FullLongitudeRange;
            }
            // Swapping makes first the range that starts further west; if second does not end past
            // first's end, it lies inside first and first is returned as it is.
            if (firstWest > secondWest)
            {
                var swapWest = secondWest;
                secondWest = firstWest;
                firstWest = swapWest;
                var swapEast = secondEast;
                secondEast = firstEast;
                firstEast = swapEast;
            }
            if (secondEast > firstEast)
            {
                // If the ranges overlap or touch on the line, first is extended to second's end,
                // unless together they reach a full circle past first's start, which gives the
                // full longitude range.
                if (secondWest <= firstEast)
                {
                    if (secondEast >= firstWest + CoordinateEncoding.FullLongitudeRange)
                    {
                        westResult = -CoordinateEncoding.MaxLongitude;
                        eastResult = CoordinateEncoding.MaxLongitude;
                        return;
                    }
                    firstEast = secondEast;
                }
                else if (secondEast >= firstWest + CoordinateEncoding.FullLongitudeRange)
                {
                    // The ranges are disjoint on the line, but second's unrolled end wraps past
                    // first's start. The union then starts at second's west and ends at whichever
                    // east reaches further once second's east is folded back by one range.
                    firstWest = secondWest;
                    firstEast = System.Math.Max(firstEast, secondEast - CoordinateEncoding.FullLongitudeRange);
                }
                else {
                    // For fully disjoint ranges, the smaller gap is bridged, and equal gaps take
                    // the way across the seam. For example, first [-10, 10] and second [20, 30]
                    // give gapAfter 10 and gapBefore full range - 40, so unless the full range is
                    // 50 units or less the result is [-10, 30].
                    var gapAfter = secondWest - firstEast;
                    var gapBefore = CoordinateEncoding.FullLongitudeRange + firstWest - secondEast;
                    if (gapAfter >= gapBefore)
                    {
                        firstWest = secondWest;
                    }
                    else {
                        firstEast = secondEast;
                    }
                }
            }
            // Results are folded back so each bound is at most MaxLongitude; a folded east below
            // west marks the result as wrapping.
            if (firstWest > CoordinateEncoding.MaxLongitude) firstWest -= CoordinateEncoding.FullLongitudeRange;
            if (firstEast > CoordinateEncoding.MaxLongitude) firstEast -= CoordinateEncoding.FullLongitudeRange;
            westResult = (int)firstWest;
            eastResult = (int)firstEast;
        }

        /// <summary>Gets this rectangle.</summary>
        public GeoBox Bounds => this;

        /// <summary>Indicates whether this instance and a specified object are equal.</summary>
        public override bool Equals(object o)
        {
            if (o is GeoBox)
            {
                return this.Equals((GeoBox)o);
            }

            return false;
        }

        #region Implementation of IEquatable<GeoBox>
        /// <summary>Indicates whether the current object is equal to another object of the same type.</summary>
        public bool Equals(GeoBox other)
        {
            // An empty box equals nothing, not even itself, so for two empty boxes IsEqual is
            // false and IsNotEqual is true.
            if (IsEmpty || other.IsEmpty) return false;
            // Latitudes must match exactly; a longitude bound also matches when both sides sit at
            // MaxLongitude in either sign, since those are the same meridian.
            if (north == other.north && south == other.south &&
                (east == other.east ||
                 ((System.Math.Abs(east)) == CoordinateEncoding.MaxLongitude && (System.Math.Abs(other.east)) == CoordinateEncoding.MaxLongitude)) && (west == other.west ||
                 (System.Math.Abs(west)) == CoordinateEncoding.MaxLongitude && (System.Math.Abs(other.west)) == CoordinateEncoding.MaxLongitude))
                return true;
            return false;
        }
        #endregion

        /// <summary>Returns the hash code for this instance.</summary>
        public override int GetHashCode()
        {
            unchecked
            {
                // The sign at ±MaxLongitude is dropped, so boxes that Equals treats as the same
                // meridian hash alike.
                int e = System.Math.Abs(east) == CoordinateEncoding.MaxLongitude ? CoordinateEncoding.MaxLongitude : east;
                int w = System.Math.Abs(west) == CoordinateEncoding.MaxLongitude ? CoordinateEncoding.MaxLongitude : west;
                // The four values are mixed with the multiplier 397, and overflow wraps silently
                // inside unchecked.
                return ((north.GetHashCode() * 397 + south.GetHashCode()) * 397 + e.GetHashCode()) * 397 + w.GetHashCode();
            }
        }

        /// <summary>
        /// Determines if two values are equal.
        /// </summary>
        /// <param name="a">The <see cref="GeoBox"/> to compare for equality.</param>
        /// <param name="b">The <see cref="GeoBox"/> to compare for equality.</param>
        /// <returns><c>true</c> if the two values are equal; otherwise <c>false</c>.</returns>
        public static bool IsEqual(GeoBox a, GeoBox b)
        {
            return a.Equals(b);
        }

        /// <summary>
        /// Determines if two values are not equal.
        /// </summary>
        /// <param name="a">The <see cref="GeoBox"/> to compare for inequality.</param>
        /// <param name="b">The <see cref="GeoBox"/> to compare for inequality.</param>
        /// <returns><c>true</c> if the two values are not equal; otherwise <c>false</c>.</returns>
        public static bool IsNotEqual(GeoBox a, GeoBox b)
        {
            return !(IsEqual(a, b));
        }

        static class LongitudeTable
        {
            const int TableSize = 81; // one entry per degree of latitude, positive only.

            /// <summary>
            /// Entry i holds encoded longitude units per nautical mile at latitude i + 1 degrees,
            /// because a degree of longitude there spans 60 * cos(latitude) nautical miles.
            /// </summary>
            static readonly int[] unitsPerMile;
            static LongitudeTable()
            {
                unitsPerMile = new int[TableSize];
                for (int i = 0; i < TableSize; ++i)
                {
                    // Using the upper edge of each one-degree band gives the smaller cosine, so
                    // each entry is at least the exact value for any latitude in its band, apart
                    // from the truncation to int.
                    unitsPerMile[i] = (int)(CoordinateEncoding.UnitsPerDegree / (60 * System.Math.Cos(Angle4.FromDegrees((i + 1)).Radians)));
                }
            }

            /// <summary>
            /// The latitude is truncated toward zero to whole degrees and made positive, so 45.7
            /// and -45.7 degrees both read entry 45, which was built from cos(46 degrees).
            /// </summary>
            public static int UnitsPerNauticalMile(GeoPoint point)
            {
                // Latitudes beyond the table use its last entry.
                return unitsPerMile[MercatorGeometry.Clamp<int>(System.Math.Abs(point.EncodedLatitude / CoordinateEncoding.UnitsPerDegree), 0, TableSize - 1)];
            }
        }
    }
}
