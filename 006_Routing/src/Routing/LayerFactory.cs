/*
 * Maps a ConnectionState to the IWeatherSource built for it, limited to the given bounds. Option0
 * gives a RoutePlanner2 with a planar projection. Option1 and Option2 give a RouteSmoother with an
 * equirectangular or a Mercator projection.
 */
using System;
using System.Net.Http;
using System.Windows;
using Routing;

namespace Routing {
    internal static class LayerFactory {
        public static IWeatherSource Create(ConnectionState state) {
            // Without bounds, GeoBox.Full() is used.
            return Create(state, GeoBox.Full());
        }

        public static IWeatherSource Create(ConnectionState state, GeoBox bounds) {
            switch (state) {
                case ConnectionState.Option0:
                    return new RoutePlanner2(MapProjection.Planar, bounds);
                case ConnectionState.Option1:
                    return new RouteSmoother(MapProjection.Equirectangular, bounds);
                case ConnectionState.Option2:
                    return new RouteSmoother(MapProjection.Mercator, bounds);
                // Any other value throws InvalidOperationException naming the state.
                default:
                    throw new InvalidOperationException(string.Format(@"Unsupported cloud type {0}", state));
            }
        }
    }
}
