/*
 * Builds one sorted-as-loaded table of integer levels from two constant arrays, plus a reversed
 * copy, and serves them for direction-based searches.
 */
using System.Collections.Generic;
using System.Linq;

namespace Routing {
    internal static class SearchTables {
        private static readonly int[] HostAlts;
        private static readonly int[] HostAltsReversed;

        static SearchTables () {
            var values = new double[Constants.GetInt ( 7842 )];
            Constants.LoadArray ( values, 7846 );
            var sections = new int[Constants.GetInt ( 7887 )];
            Constants.LoadArray ( sections, 7891 );
            // Each section is multiplied by every value, grouped by section: sections [a1,a2] and
            // values [v1,v2] give [a1v1, a1v2, a2v1, a2v2], each truncated by the int cast.
            HostAlts = sections.SelectMany ( a => values.Select ( b => (int) (b * a) ) ).ToArray ();
            HostAltsReversed = HostAlts.Reverse ().ToArray ();
        }

        /// <summary>
        /// Returns the shared array instances themselves, not copies.
        /// </summary>
        internal static int[] GetTable ( Direction2 direction ) {
            if ( (int) direction != Constants.GetInt ( 7834 ) ) {
                return HostAltsReversed;
            }
            return HostAlts;
        }

        public static IEnumerable<int> EnumerateTable ( Direction2 direction ) {
            return GetTable ( direction );
        }

        public static int FindNearest ( int target, Direction2 direction ) {
            if ( (int) direction == Constants.GetInt ( 7838 ) ) {
                // FirstOrDefault yields 0 when no entry matches, so 0 is read as no match and
                // target is returned unchanged.
                var above = HostAlts.FirstOrDefault ( a => a > target );
                if ( above != 0 ) {
                    return above;
                }
                return target;
            }
            // The other direction scans the reversed table for the first entry below target, with
            // the same 0 handling.
            var below = HostAltsReversed.FirstOrDefault ( a => a < target );
            if ( below != 0 ) {
                return below;
            }
            return target;
        }

        public enum Direction2 {
            Ascending = 1,
            Descending = -1
        }
    }
}
