/*
 * A plain data holder for a vessel's identity, destination, status and comment, with latitude,
 * longitude, speed and heading left null when unknown.
 */
using System;

namespace Routing
{
    internal class VesselPosition
    {
        public string Identifier;
        public string Callsign;
        public string Name;
        public string Destination;
        public Nullable<double> Latitude;
        public Nullable<double> Longitude;
        public Nullable<double> Speed;
        public Nullable<double> Heading;
        public string Status;
        public string Comment;
    }
}
