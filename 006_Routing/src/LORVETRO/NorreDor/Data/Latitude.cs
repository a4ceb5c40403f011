/*
 * Holds a latitude as nullable radians plus a stored hemisphere letter, N or S. A nonzero value's
 * sign decides the letter that is read back. For zero or null the stored letter is used, and
 * assigning a letter forces the value's sign to match.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data {

    /// <summary> 
    /// Latitude Coordinates 
    /// </summary> 
    [Serializable()]
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class Latitude : PositionCoordinate {
        public Latitude()
            : this(null) {
        }

        public Latitude(double? rad) {

            MaxDegree = 90;
            Radians = rad;
            // Null and zero both start as N; only a negative value starts as S.
            SignVal = (Radians >= 0 ? "N" : (Radians == null) ? "N" : "S");
        }

        [XmlIgnore()]
        public override string Sign {
            get {
                if (Radians != null) {
                    if (Radians > 0) {
                        return "N";
                    } else if (Radians < 0) {
                        return "S";
                    }
                }
                return SignVal;
            }
            set {
                SignVal = value;
                if (Radians != null) {
                    // The letter is matched without regard to case but stored exactly as given,
                    // and any other text is stored without touching Radians; with Radians 0, S
                    // writes -0.0, which is not below zero, so the getter still returns the stored
                    // letter.
                    switch (value.ToUpper(CultureInfo.InvariantCulture)) {
                        case "N":
                            Radians = Math.Abs((double) Radians);
                            break;
                        case "S":
                            Radians = -Math.Abs((double) Radians);
                            break;
                    }
                }
            }
        }
    }
}
