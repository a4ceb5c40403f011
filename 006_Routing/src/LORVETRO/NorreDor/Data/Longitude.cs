/*
 * Holds a longitude as nullable radians plus a stored hemisphere letter, E or W. A nonzero value's
 * sign decides the letter that is read back, zero or null falls back to the stored letter, and
 * assigning a new letter forces the value's sign to match.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data {

    /// <summary> 
    /// Longitude Coordinates 
    /// </summary> 
    [Serializable()]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Longitude : PositionCoordinate {
        public Longitude()
            : this(null) {
        }

        public Longitude(double? rad) {
            if (rad == null)
                SignVal = "E";
            MaxDegree = 180;
            Radians = rad;
            // Null and zero start as E; only a negative value starts as W.
            SignVal = (Radians >= 0 ? "E" : (Radians == null) ? "E" : "W");
        }

        [XmlIgnore()]
        public override string Sign {
            get {
                if (Radians != null) {
                    if (Radians > 0) {
                        return "E";
                    } else if (Radians < 0) {
                        return "W";
                    }
                }
                return SignVal;
            }
            set {
                // A letter equal to the stored one, compared case-sensitively, returns at once and
                // leaves Radians as it is, so with SignVal E and Radians -0.2, setting E keeps
                // -0.2.
                if (SignVal == value) {
                    return;
                }
                SignVal = value;
                if (Radians != null) {
                    switch (value.ToUpper(CultureInfo.InvariantCulture)) {
                        case "E":
                            Radians = Math.Abs((double) Radians);
                            break;
                        case "W":
                            Radians = -Math.Abs((double) Radians);
                            break;
                    }
                }
            }
        }
    }
}
