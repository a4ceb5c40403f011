/*
 * Describes a harbour by name, short code, open state and waypoint location, with identity defined
 * by the short code alone. Equals, GetHashCode and the == and != operators all compare ShortCode,
 * so harbours with different names or open states are equal when their codes match. Name and
 * ShortCode are fixed after construction, while changing Open or WaypointLocation leaves equality
 * and the hash unchanged.
 */
using System;
using System.Text;

namespace Routing
{
    public class Harbour : IEquatable<Harbour> { 
        private string _name;
        private string _shortCode;
        private bool _open;
        private Coordinate3 _waypointLocation;

        public Harbour(string name, string shortCode, bool open) {
            Name = name;
            ShortCode = shortCode;
            Open = open;
            // Without a supplied waypoint, the location starts as Coordinate3.Invalid() rather
            // than null.
            WaypointLocation = Coordinate3.Invalid();
        }

        public Harbour(string name, string shortCode, bool open, Coordinate3 _waypoint)
        {
            Name = name;
            ShortCode = shortCode;
            Open = open;
            WaypointLocation = _waypoint;
        }

        public string Name { get => _name; private set => _name = value; }
        public string ShortCode { get => _shortCode; private set => _shortCode = value; }
        public bool Open { get => _open; set => _open = value; }
        public Coordinate3 WaypointLocation { get => _waypointLocation; set => _waypointLocation = value; }

        public override string ToString()
        {
            // Inserts Name and one of two resource strings, chosen by Open, into a format string
            // taken from resources.
            return string.Format(ResourceStrings.GetString(22893), this.Name, this.Open ? ResourceStrings.GetString(19944) : ResourceStrings.GetString(22875));
        }

        #region EQUATOR

        public bool Equals(Harbour other)
        {
            //First, by definition nothing == null.
            if (ReferenceEquals(other, null)) return false;

            return ShortCode == other.ShortCode;
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            Harbour objAsShortCode = obj as Harbour;
            if (objAsShortCode == null)
                return false;
            else
                return Equals(objAsShortCode);
        }
        public override int GetHashCode()
        {
            // Hashes ShortCode alone to stay consistent with Equals.
            return ShortCode.GetHashCode();
        }
        public static bool operator ==(Harbour a, Harbour b)
        {
            // When either side is null, Object.Equals gives true for null == null and false when
            // only one side is null, so Equals is never called on a null instance.
            if (((object)a == null) || ((object)b == null))
                return Object.Equals(a, b);

            return a.Equals(b);
        }

        public static bool operator !=(Harbour a, Harbour b)
        {
            if (((object)a == null) || ((object)b == null))
                return !Object.Equals(a, b);

            return !(a.Equals(b));
        }

        #endregion
    }
}
