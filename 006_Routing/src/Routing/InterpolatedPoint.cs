/*
 * Holds a latitude, longitude and time tagged Interpolated, Leading or Trailing, and renders them
 * as an XML element whose name the caller chooses. The constructor is private, so points come only
 * from the static factories. CreateEmpty returns a nested subclass that writes no XML.
 */
using System;
using System.Xml.Linq;

namespace Routing {
    class InterpolatedPoint {
        public static InterpolatedPoint CreateInterpolated(double latitude, double longitude, DateTime time) {
            return new InterpolatedPoint(latitude, longitude, time, PointKind.Interpolated);
        }

        public static InterpolatedPoint CreateLeading(double latitude, double longitude, DateTime time) {
            return new InterpolatedPoint(latitude, longitude, time, PointKind.Leading);
        }

        public static InterpolatedPoint CreateTrailing(double latitude, double longitude, DateTime time) {
            return new InterpolatedPoint(latitude, longitude, time, PointKind.Trailing);
        }

        public static InterpolatedPoint CreateEmpty() {
            return new EmptyPoint();
        }

        private class EmptyPoint: InterpolatedPoint {
            public EmptyPoint(): base(0, 0, default(DateTime), PointKind.Interpolated){}
            /// <summary>
            /// Returns null so that XElement.Add drops the element instead of writing the zero
            /// coordinates.
            /// </summary>
            public override XElement ToXml(string name) {
                return null;
            }
        }

        private enum PointKind {
            Interpolated, Leading, Trailing
        }

        private InterpolatedPoint(double latitude, double longitude, DateTime time, PointKind pointKind) {
            Lat = latitude;
            Lon = longitude;
            Time = time;
            kind = pointKind;
        }
        public double Lat { get; private set; }
        public double Lon { get; private set; }
        public DateTime Time { get; private set; }
        /// <summary>
        /// Yields the enum member name, for example "Trailing" for a point from CreateTrailing.
        /// </summary>
        public string PositionKind { get { return kind.ToString(); }}
        private readonly PointKind kind;
        /// <summary>
        /// Because the caller supplies the element name, one class serves both the IpTail and
        /// IpHead slots.
        /// </summary>
        public virtual XElement ToXml(string name) {
            return new XElement(name, 
                new XElement("PositionKind", PositionKind),
                new XElement("Lat", Lat),
                new XElement("Lon", Lon),
                new XElement("Time", Time));
        }
    }
}
