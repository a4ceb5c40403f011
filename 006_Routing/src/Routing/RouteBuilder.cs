/*
 * Holds the parts of a WayPoint2 in mutable fields and assembles them in Build. A source waypoint
 * set through Assign supplies the defaults that Reset restores, so one builder can be reused,
 * since Build resets by default. Create is a one-shot path that fills a fresh builder from
 * optional arguments and builds it.
 */
using System;

namespace Routing
{
    internal class RouteBuilder
    {
        /// <summary>
        /// Waypoint whose cross-track lengths and leg kind Reset copies back; its name, code and
        /// position are not reused.
        /// </summary>
        private WayPoint2 source;

        internal RouteLeg2.LegKind LegType;

        /// <summary>
        /// The default source has empty name and code, an invalid coordinate and a geodesic leg, so
        /// a fresh builder starts with geodesic legs.
        /// </summary>
        public RouteBuilder() : this(new WayPoint2("", "", Coordinate3.Invalid(), RouteLeg2.LegKind.Geodesic))
        {
        }

        internal Angle4 FromPoint = Angle4.Unset;

        internal Angle4 ToPoint = Angle4.Unset;

        internal Length2 PortXte = Length2.Empty;

        internal Length2 StbXte = Length2.Empty;

        internal string Name = "";

        internal string Code = "";

        public RouteBuilder(WayPoint2 wayPoint)
        {
            this.Assign(wayPoint);
        }

        private void Reset()
        {
            WayPoint2 wayPoint = this.source;
            this.FromPoint = Angle4.Unset;
            this.ToPoint = Angle4.Unset;
            this.PortXte = wayPoint.PortXte;
            this.StbXte = wayPoint.StbXte;
            this.LegType = wayPoint.LegType;
            this.Name = "";
            this.Code = "";
        }

        public WayPoint2 Build(bool reset = true)
        {
            // A position exists only when both angles are valid; if either is unset the waypoint
            // gets Coordinate3.Invalid().
            Coordinate3 position = !this.FromPoint.IsValid || !this.ToPoint.IsValid ? Coordinate3.Invalid() : Coordinate3.FromAngles(this.FromPoint, this.ToPoint);
            WayPoint2 rD = new WayPoint2(this.Name, this.Code, position, this.LegType);
            // Invalid lengths are skipped, so the new WayPoint2 keeps its own cross-track values.
            if (this.PortXte.IsValid)
            {
                rD.PortXte = this.PortXte;
            }
            if (this.StbXte.IsValid)
            {
                rD.StbXte = this.StbXte;
            }
            // Resetting lets the next Build start from the source defaults; pass false to build
            // several waypoints from the same settings.
            if (reset)
            {
                this.Reset();
            }
            return rD;
        }

        public static WayPoint2 Create(string code = null, string name = null, Coordinate3? position = null, Angle4? fromPoint = null, Angle4? toPoint = null, RouteLeg2.LegKind? legType = null, Length2? xte = null, Length2? portXte = null, Length2? stbXte = null)
        {
            RouteBuilder routeDatum = new RouteBuilder();
            if (xte.HasValue)
            {
                // A single xte replaces both side values, overriding any portXte or stbXte also
                // passed.
                portXte = stbXte = xte;
            }
            if (code != null)
            {
                routeDatum.Code = code;
            }
            if (name != null)
            {
                routeDatum.Name = name;
            }
            if (position.HasValue)
            {
                // A position and explicit angles are mutually exclusive; the position's latitude
                // becomes FromPoint and its longitude ToPoint.
                if (fromPoint.HasValue || toPoint.HasValue)
                {
                    throw new InvalidOperationException();
                }
                Coordinate3 coordinate = position.Value;
                routeDatum.FromPoint = coordinate.Latitude;
                routeDatum.ToPoint = coordinate.Longitude;
            }
            // Explicit angles are applied only when both are supplied.
            if (fromPoint.HasValue && toPoint.HasValue)
            {
                if (position.HasValue)
                {
                    throw new InvalidOperationException();
                }
                routeDatum.FromPoint = fromPoint.Value;
                routeDatum.ToPoint = toPoint.Value;
            }
            if (legType.HasValue)
            {
                routeDatum.LegType = legType.Value;
            }
            if (portXte.HasValue)
            {
                routeDatum.PortXte = portXte.Value;
            }
            if (stbXte.HasValue)
            {
                routeDatum.StbXte = stbXte.Value;
            }
            return routeDatum.Build(true);
        }

        public void Assign(RouteBuilder builder)
        {
            // Building the other builder also resets it, so its current settings are consumed by
            // this call.
            this.Assign(builder.Build(true));
        }

        public void Assign(WayPoint2 wayPoint)
        {
            this.source = wayPoint;
            this.Reset();
        }

        /// <summary>
        /// An invalid length is ignored. The value lasts only until the next Reset, which restores
        /// the source waypoint's cross-track lengths.
        /// </summary>
        internal void ApplyDefaultXte(Length2 xte)
        {
            if (xte.IsValid)
            {
                this.PortXte = xte;
                this.StbXte = xte;
            }
        }
    }
}
