/*
 * Maps a DisplayKind to a leg built on one of the shared projections. Plain uses Identity in a
 * RoutePlanner4, while Symbol and Outline use Spherical and Mercator in a PathPlanner.
 */
using System;

namespace Routing {
    [Obsolete("Don't use this in new code")]
    internal static class ProjectionFactory {
        public static IVoyageLeg Create( DisplayKind kind ) {
            // The area defaults to the full rectangle from LatLngRect.CreateFull.
            return CreateWithAngle( kind, LatLngRect.CreateFull() );
        }

        public static IVoyageLeg CreateWithAngle( DisplayKind kind, LatLngRect area ) {
            switch ( kind ) {
                case DisplayKind.Plain:
                    return new RoutePlanner4 ( Projection.Identity, area );
                case DisplayKind.Symbol:
                    return new PathPlanner ( Projection.Spherical, area );
                case DisplayKind.Outline:
                    return new PathPlanner ( Projection.Mercator, area );
                default:
                    // Any kind outside the three listed ones throws, with the kind in the message.
                    throw new InvalidOperationException ( string.Format ( "Can't map {0} to a projection", kind ) );
            }
        }
    }
}
