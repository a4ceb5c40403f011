/*
 * Defines fixed sets of TimeSlot values, set operations over them, and extension predicates that
 * test membership. Core and Extended are literal arrays. All, CoreOnly, ExtendedOnly and
 * CoreOrEmpty are derived from those two arrays. Each Is... predicate scans one of these sequences
 * linearly. Every property access builds fresh arrays and queries, so nothing is cached between
 * calls.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Routing {
    internal static class CategoryGroups {
        public static IEnumerable<TimeSlot> Core => new TimeSlot[] {
            TimeSlot.Slot1, TimeSlot.Slot2, TimeSlot.Slot3,
            TimeSlot.Slot4, TimeSlot.Slot5, TimeSlot.Slot6
        };

        /// <summary>
        /// Slot1, Slot3 and Slot6 also appear in Core, so this set overlaps Core by three members.
        /// </summary>
        public static IEnumerable<TimeSlot> Extended => new TimeSlot[] {
            TimeSlot.Slot7, TimeSlot.Slot8, TimeSlot.Slot9, TimeSlot.Slot1,
            TimeSlot.Slot10, TimeSlot.Slot11, TimeSlot.Slot3, TimeSlot.Slot12,
            TimeSlot.Slot13, TimeSlot.Slot14, TimeSlot.Slot15, TimeSlot.Slot16,
            TimeSlot.Slot17, TimeSlot.Slot18, TimeSlot.Slot19, TimeSlot.Slot6,
            TimeSlot.Slot20, TimeSlot.Slot21
        };

        /// <summary>
        /// The union keeps Core's order first, then the new Extended slots: 6 + 18 - 3 shared slots
        /// = 21 distinct values.
        /// </summary>
        public static IEnumerable<TimeSlot> All => (from slot in Core.Concat(Extended) select slot).Distinct();

        /// <summary>
        /// Because of the three shared slots, this leaves only Slot2, Slot4 and Slot5.
        /// </summary>
        public static IEnumerable<TimeSlot> CoreOnly => from slot in Core
                                                        where !Extended.Contains(slot)
                                                        select slot;

        public static IEnumerable<TimeSlot> ExtendedOnly => from slot in Extended
                                                            where !Core.Contains(slot)
                                                            select slot;

        /// <summary>
        /// A one-element array holds default(TimeSlot), the enum's zero value, so this sequence is
        /// that value followed by the six Core slots.
        /// </summary>
        public static IEnumerable<TimeSlot> CoreOrEmpty => new TimeSlot[1].Concat(Core);

        public static bool IsCore(this TimeSlot slot) => Core.Contains(slot);

        public static bool IsExtended(this TimeSlot slot) => Extended.Contains(slot);

        public static bool IsKnownCategory(this TimeSlot slot) => All.Contains(slot);

        public static bool IsCoreOnly(this TimeSlot slot) => CoreOnly.Contains(slot);

        public static bool IsExtendedOnly(this TimeSlot slot) => ExtendedOnly.Contains(slot);

        public static bool IsCoreOrEmpty(this TimeSlot slot) => CoreOrEmpty.Contains(slot);
    }
}
