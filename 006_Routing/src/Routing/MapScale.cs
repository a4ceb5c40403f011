/*
 * Supplies a fixed ladder of 30 scale steps: 1, 2, 4, 5 and 7.5 times each power of ten from 1,000
 * to 100,000,000. The ladder is kept in ascending and in descending order, and a value can be
 * rounded to the next step strictly above or below it.
 */
using System;
using System.Linq;
using System.IO.Compression;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Net.Http.Formatting;

namespace Routing {
    internal static class MapScale {
        static readonly int[] ascendingSteps;
        static readonly int[] descendingSteps;

        static MapScale() {
            var steps = new { baseFactors = new double[] { 1, 2, 4, 5, 7.5 } };
            // The ascending result runs 1000, 2000, 4000, 5000, 7500, 10000 ... 750,000,000, and
            // the largest step still fits in int.
            ascendingSteps = new[] { 1000, 10000, 100000, 1000000, 10000000, 100000000 }.SelectMany(magnitude => steps.baseFactors.Select(factor => (int)(factor * magnitude))).ToArray();
            descendingSteps = ascendingSteps.Reverse().ToArray();
        }

        public enum Rounding : int {
            Floor = 1, Ceiling = -1
        }

        /// <summary>
        /// Returns the stored array itself, so callers must not write into it.
        /// </summary>
        internal static int[] GetSteps(Rounding rounding) {
            return rounding == Rounding.Ceiling ? ascendingSteps : descendingSteps;
        }

        public static IEnumerable<int> EnumerateSteps(Rounding rounding) {
            return GetSteps(rounding);
        }

        /// <summary>
        /// With Ceiling, 4500 gives 5000 and 5000 gives 7500. With Floor, 4500 gives 4000. When no
        /// step lies beyond the value (Ceiling at 750,000,000 or more, Floor at 1000 or less),
        /// FirstOrDefault yields 0 and the value comes back unchanged.
        /// </summary>
        public static int RoundToStep(int value, Rounding rounding) {
            if (rounding == Rounding.Ceiling) {
                int above = ascendingSteps.FirstOrDefault(step => step > value);
                if (above != 0)
                    return above;
                return value;
            } else {
                int below = descendingSteps.FirstOrDefault(step => step < value);
                if (below != 0)
                    return below;
                return value;
            }
        }
    }
}
