/*
 * Pairs a latitude and a longitude and supports copying values into an existing position, cloning,
 * and equality by text. Two positions are equal when they are the same object or their ToString
 * texts match, which rests on the coordinates' own formatting.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace LORVETRO.NorreDor.Data {

    /// <summary> 
    /// Position Coordinates Info 
    /// </summary> 
    [Serializable()]
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class Position : IEquatable<Position> {
        public Position() {
            Lat = new Latitude();
            Lon = new Longitude();
        }

        public Position(Latitude lat, Longitude lon) {
            Lat = lat;
            Lon = lon;
        }

        public Position(double? radLat, double? radLon) {
            Lat = new Latitude(radLat);
            Lon = new Longitude(radLon);
        }

        public Latitude Lat {
            get;
            set;
        }

        public Longitude Lon {
            get;
            set;
        }

        public void Assign(Position position) {
            if (position == null) {
                throw new ArgumentNullException("position");
            }
            // Radians go first and letters after, so a source value of zero or null still passes
            // on its stored letter, while for a nonzero value the copied letter already matches;
            // the coordinates of both positions must be non-null.
            Lat.Radians = position.Lat.Radians;
            Lon.Radians = position.Lon.Radians;
            Lat.Sign = position.Lat.Sign;
            Lon.Sign = position.Lon.Sign;
        }

        public override string ToString() {
            // Empty text only when both are null; with one null, string.Format writes an empty
            // string in its place.
            if (Lat != null || Lon != null) {
                return string.Format("{0}, {1}", Lat, Lon);
            }

            return string.Empty;
        }

        public Position Clone() {
            // Copies only radians, and the new coordinates re-derive their letters, so zero or
            // null with a stored S or W comes back as N or E.
            return new Position(Lat.Radians, Lon.Radians);
        }

        #region Equals

        public bool Equals(Position other)
        {
            if (other is null)
            {
                return false;
            }

            return ReferenceEquals(this, other) || string.Equals(ToString(), other.ToString());
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((Position)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Lat?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Lon?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        #endregion
    }
}
