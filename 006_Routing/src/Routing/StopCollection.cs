/*
 * Builds a fixed list of Port2 objects from routing ports at construction, and lets callers
 * enumerate them or look one up by code or by name.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

namespace Routing {
    internal class StopCollection :
        IEnumerable<Port2> {

        readonly List<Port2> ports;

        internal StopCollection(
            IReadOnlyList<RoutingPort> routingPorts) {

            ports = routingPorts
                .Select(p => new Port2(p))
                .ToList();
        }

        public IEnumerator<Port2> GetEnumerator() {
            return ports.GetEnumerator();
        }

        System.Collections.IEnumerator
        System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public Port2 FindByShortCode(
            string shortCode) {

            // Case is ignored, so "abc" matches a port coded "ABC"; the result is null when no
            // port matches, and SingleOrDefault throws InvalidOperationException when more than
            // one does.
            return ports
                .SingleOrDefault(port => String.Equals(
                    port.Code,
                    shortCode,
                    StringComparison.OrdinalIgnoreCase));
        }

        public Port2 FindByName(
            string name) {

            // Same rules as the code lookup: case is ignored, the result is null when no name
            // matches, and duplicate names throw.
            return ports
                .SingleOrDefault(port => String.Equals(
                    port.Name,
                    name,
                    StringComparison.OrdinalIgnoreCase));
        }
    }
}
