/*
 * Describes an intermediate point of a leg by a fraction u along the leg and a signed sideways
 * offset v, together with its resolved Position and three anchor coordinates. Setting Offset moves
 * Position by interpolating from the mid anchor toward the positive anchor when v ≥ 0, or toward
 * the negative anchor when v < 0. The corridor overload of Adjust instead computes a position from
 * a waypoint, a leg length and a heading using great-circle math, with a corridor width that
 * depends on u. Assign and Clone copy every coordinate and share only Parent.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using LORVETRO.NorreDor.Bathymetry;
using GeolibWrapper;

namespace LORVETRO.NorreDor.RouteCalculator
{
    /// <summary>
    /// A fixed leg intermediate position defined by distance and heading from origin
    /// </summary>
    [ComVisible(false)]
    [Serializable]
    public class ControlPoint : ICloneable
    {
        private double u;
        private double v;
        /// <summary>
        /// The parameterless constructor leaves this null. Position must therefore be set before
        /// Offset is assigned, or before this point is passed to Assign, because both read it.
        /// </summary>
        private Coordinate position;
        // structors
        public ControlPoint()
        {
            AnchorPointNegative = new Coordinate();
            AnchorPointMid = new Coordinate();
            AnchorPointPositive = new Coordinate();
        }

        public ControlPoint(double u, double v, double latitude, double longitude)
        {
            AnchorPointNegative = new Coordinate();
            AnchorPointMid = new Coordinate();
            AnchorPointPositive = new Coordinate();
            this.u = u;
            this.v = v;
            position = new Coordinate(latitude, longitude);
        }

        public ControlPoint(Coordinate position)
        {
            AnchorPointNegative = new Coordinate();
            AnchorPointMid = new Coordinate();
            AnchorPointPositive = new Coordinate();
            // The position is cloned, so later changes to the caller's Coordinate do not move this
            // point.
            this.position = position.Clone() as Coordinate;
        }

        /// <summary>
        /// this(position) has already created empty anchors; they are replaced here by clones of
        /// the given ones.
        /// </summary>
        public ControlPoint(double u, double v, Coordinate position, Coordinate anchorPointNegative, Coordinate anchorPointMid, Coordinate anchorPointPositive) : this(position)
        {
            this.u = u;
            this.v = v;
            AnchorPointNegative = anchorPointNegative.Clone() as Coordinate;
            AnchorPointMid = anchorPointMid.Clone() as Coordinate;
            AnchorPointPositive = anchorPointPositive.Clone() as Coordinate;
        }

        // properties

        protected Leg Parent { get; set; }

        public double Fraction
        {
            get { return u; }
            // A value outside the open range (0, 1), such as 0, 1 or 1.5, is ignored without error
            // and u keeps its old value. The constructors set u without this check.
            set
            {
                // Check bounds
                if (value > 0 && value < 1)
                    u = value;
            }
        }

        public double Offset
        {
            get { return v; }
            set
            {
                // The existing position object is updated in place, so anyone holding the Position
                // reference sees the new latitude and longitude.
                v = value;
                var adjusted = Adjust(v, this);
                position.Latitude = adjusted.Latitude;
                position.Longitude = adjusted.Longitude;
            }
        }

        public Coordinate Position
        {
            get { return position; }
            set
            {
                // A null value is ignored. A non-null value is stored as given, without the
                // cloning the constructors do.
                if (value != null)
                    position = value;
            }
        }

        public Coordinate AnchorPointNegative { get; set; }

        public Coordinate AnchorPointMid { get; set; }

        public Coordinate AnchorPointPositive { get; set; }

        // good old static functions

        public static Coordinate Adjust(double v, ControlPoint cp)
        {
            // The sign of v picks the anchor and its magnitude is used as the interpolation
            // fraction. For example, v = -0.4 passes 0.4 with the mid and negative anchors.
            if (v >= 0)    // offset to the right
                return Coordinate.Interpolate(v, cp.AnchorPointMid, cp.AnchorPointPositive);
            else        // offset to the left
                return Coordinate.Interpolate(-v, cp.AnchorPointMid, cp.AnchorPointNegative);
        }

        /// <summary>
        /// Headings are in radians, since π/2 is added or subtracted for the sideways turn. u
        /// scales the distance along the leg and v scales the sideways distance.
        /// </summary>
        public static Coordinate Adjust(double u, double v, ControlPointCorridorType cType, double corridorWidthPct, double length, Coordinate wp1, double heading1)
        {
            GreatCirleCalculator xgc = new GreatCirleCalculator();
            LatLon llWp1 = new LatLon(wp1.Latitude, wp1.Longitude);

            // Start with mid-pt between waypoints
            LatLon llMid1 = xgc.Interpolate(llWp1, u * length, heading1);

            double heading_dummy = heading1;
            double heading2 = heading1;
            // heading2 is passed by reference to Bearing for the wp1-to-mid path, and its value
            // afterwards, not heading1, sets the sideways direction below. The value left in
            // heading_dummy is not used.
            xgc.Bearing(ref heading_dummy, ref heading2, llWp1, llMid1);   // Use true heading which will be used when interpolating

            double corridorWidth;

            switch (cType)
            {
                case ControlPointCorridorType.Parabola:
                    // The width is largest at the middle of the leg and falls to zero at its ends.
                    // With corridorWidthPct 10 and length 1000, u = 0.5 gives 100, u = 0.25 gives
                    // 50 and u = 0 gives 0.
                    corridorWidth = (1 - Math.Abs(2 * u - 1)) * corridorWidthPct * length / 100; // 2*u-1 => theta be -1 <= theta <= 1
                    break;
                case ControlPointCorridorType.Rectangle:
                    // The width does not depend on u: for example, 10 % of 1000 gives 100 anywhere
                    // along the leg.
                    corridorWidth = corridorWidthPct * length / 100;
                    break;
                default:
                    // Any other corridor type gives zero width, so the sideways distance is zero
                    // whatever v is.
                    corridorWidth = 0;
                    break;
            }

            LatLon llAnchorPositive;
            // The sideways distance is |v| × corridorWidth. For example, v = 0.5 with width 100
            // moves 50 along heading2 − π/2, while a negative v moves along heading2 + π/2
            // instead.
            if (v >= 0)        // Check sign of v to determine right/left offset
            {
                llAnchorPositive = xgc.Interpolate(llMid1, v * corridorWidth, heading2 - Math.PI / 2);
            }
            else
            {
                llAnchorPositive = xgc.Interpolate(llMid1, Math.Abs(v) * corridorWidth, heading2 + Math.PI / 2);
            }

            //  return those values
            Coordinate retVal = new Coordinate(llAnchorPositive.GetLat(), llAnchorPositive.GetLon());

            return retVal;
        }

        /// <summary>
        /// Deep copy
        /// </summary>
        public void Assign(ControlPoint cp)
        {
            // Parent is copied as a reference while every coordinate is cloned, so cp's Position
            // and its three anchors must all be non-null.
            Parent = cp.Parent;
            u = cp.u;
            v = cp.v;
            position = cp.Position.Clone() as Coordinate;
            AnchorPointNegative = cp.AnchorPointNegative.Clone() as Coordinate;
            AnchorPointMid = cp.AnchorPointMid.Clone() as Coordinate;
            AnchorPointPositive = cp.AnchorPointPositive.Clone() as Coordinate;
        }

        public object Clone()
        {
            // Assign replaces the anchors that this constructor allocates.
            var copy = new ControlPoint();
            copy.Assign(this);
            return copy;
        }

        public override string ToString()
        {
            var retVal = new StringBuilder("");

            // Only Position is shown. StringBuilder.Append ignores a null object, so an unset
            // position adds no text.
            retVal.Append(Position);

            return retVal.ToString();
        }
    }
}
