/*
 * Builds, once per process, a per-time-slot lookup that maps each code to the list of codes
 * combined with it, and exposes it as CombinedRules. The static constructor takes a fixed table
 * shared by every slot and a table specific to each slot, and merges the two for each slot in
 * CategoryGroups.All. It then appends one fixed set of excluded codes to every list. Two checks
 * run first, and either one aborts construction with an exception: a slot may not redefine a key
 * from the shared table, and no list may already contain an excluded code.
 */
namespace Routing {
    internal static class CompatibilityRules {
        /// <summary>
        /// Outer key is the time slot and inner key is a code. Each inner list holds that code's
        /// own entries in source order, followed by all 22 excluded codes in ExcludedCodes order.
        /// It is assigned only in the static constructor, so it is fully built before any caller
        /// can read it.
        /// </summary>
        public static readonly System.Collections.Generic.IReadOnlyDictionary<TimeSlot, System.Collections.Generic.IReadOnlyDictionary<uint, System.Collections.Generic.IReadOnlyList<uint>>> CombinedRules;
        /// <summary>
        /// Runs once, before CombinedRules is first read. If any check below throws, the runtime
        /// wraps the error in a TypeInitializationException, and every later access to this class
        /// fails with that same error.
        /// </summary>
        static CompatibilityRules() {
            var result = new System.Collections.Generic.Dictionary<TimeSlot, System.Collections.Generic.IReadOnlyDictionary<uint, System.Collections.Generic.IReadOnlyList<uint>>>();
            // Each of these properties builds new collections on every get, so each is read once
            // into a local. The tables are then built a single time, and every slot shares the
            // same excluded-code array instance.
            var excludedCodes = ExcludedCodes;
            var commonRules = CommonRules;
            var slotRules = SlotRules;
            // A slot is emitted only if CategoryGroups.All yields it; SlotRules entries for other
            // slots are never read.
            foreach (var slot in CategoryGroups.All) {
                // The indexer throws KeyNotFoundException for a missing key. SlotRules defines
                // slots 1 through 6 only, so any other slot from CategoryGroups.All fails type
                // initialization here.
                var slotSpecific = slotRules[slot];
                {
                    // Intersect yields the distinct keys present in both tables, in slot-table
                    // order. If the result is empty the merge cannot hit a duplicate key. The same
                    // key may still appear in several slots; 310, for instance, is defined in all
                    // six.
                    var proj = System.Linq.Enumerable.Intersect(slotSpecific.Keys, commonRules.Keys);
                    if (System.Linq.Enumerable.Any(proj)) {
                        var duplicate = System.Linq.Enumerable.First(proj);
                        // Only the first conflicting key is reported, followed by its acronym.
                        // Construction stops at that point, so any further conflicts stay hidden
                        // until this one is removed.
                        throw new System.Exception(ResourceStrings.GetString(157383) + string.Format(ResourceStrings.GetString(157579), duplicate, DiagnosticCode.GetAcronym(duplicate)));
                    }
                }
                // Slot-specific entries are enumerated before shared ones. Because the key check
                // above passed, both kinds are added on equal terms, and Add below cannot throw
                // for a duplicate key.
                var entries = System.Linq.Enumerable.Concat(slotSpecific, commonRules);
                var combined = new System.Collections.Generic.Dictionary<uint, System.Collections.Generic.IReadOnlyList<uint>>();
                foreach (var entry in entries) {
                    {
                        // This checks only the list values, never the entry's key. A key that is
                        // itself an excluded code, such as 1 in the shared table, passes and gets
                        // a list ending with the excluded codes, including 1.
                        var projOverlap = System.Linq.Enumerable.Intersect(entry.Value, excludedCodes);
                        if (System.Linq.Enumerable.Any(projOverlap)) {
                            var overlap = System.Linq.Enumerable.First(projOverlap);
                            // As with the key check, only the first overlapping code and its
                            // acronym go into the message.
                            throw new System.Exception(ResourceStrings.GetString(157737) + string.Format(ResourceStrings.GetString(158027), ResourceStrings.GetString(158096), ResourceStrings.GetString(158191), overlap, DiagnosticCode.GetAcronym(overlap)));
                        }
                    }
                    // The overlap check guarantees the list and the excluded codes are disjoint,
                    // so appending adds no repeats across the two parts. Duplicates already inside
                    // an entry's own list are kept, because neither Concat nor ToArray removes
                    // them. Example: slot 5, key 400 has 6 codes, so its combined list holds 6 +
                    // 22 = 28 codes.
                    var set = System.Linq.Enumerable.Concat(entry.Value, excludedCodes);
                    // ToArray takes a snapshot of the concatenation, so the stored list no longer
                    // depends on the source arrays. The array is exposed as IReadOnlyList.
                    combined.Add(entry.Key, System.Linq.Enumerable.ToArray(set));
                }
                result.Add(slot, combined);
            }
            // Published only after every slot has passed both checks, so readers never see a
            // partly built table.
            CombinedRules = result;
        }
        /// <summary>
        /// Twenty-two codes, appended after every entry's own list and forbidden inside any list.
        /// Each get returns a fresh array, and the constructor reads it once.
        /// </summary>
        static uint[] ExcludedCodes => new uint[] { 1, 80, 22489, 22485, 97, 102, 300, 304, 120, 401, 122, 124, 128, 402, 20666, 20663, 20665, 20664, 147, 148, 158, 180 };
        /// <summary>
        /// Rules that apply to every slot. A slot table may not repeat any key defined here. Each
        /// get rebuilds the whole dictionary and its arrays.
        /// </summary>
        static System.Collections.Generic.IReadOnlyDictionary<uint, uint[]> CommonRules {
            get {
                // Add throws ArgumentException on a repeated key, so a key listed twice in this
                // table fails during type initialization.
                var result = new System.Collections.Generic.Dictionary<uint, uint[]>();
                // An empty list is allowed. Its combined list is exactly the 22 excluded codes, in
                // ExcludedCodes order.
                result.Add(301, new uint[0]);
                result.Add(20516, new uint[0]);
                result.Add(20497, new uint[0]);
                result.Add(4, new uint[] { 8, 85, 86, 301, 116, 118, 119, 149 });
                // The key 1 is also in ExcludedCodes. That is accepted, because the constructor
                // tests only the values against the excluded set.
                result.Add(1, new uint[] { 20496, 103, 20677, 111, 301, 116 });
                result.Add(2, new uint[] { 20670, 20516, 7, 90, 96, 301, 116, 20669, 149, 185 });
                result.Add(20485, new uint[] { 20516, 20497, 96, 20677, 20671, 20673, 20672, 20674, 301, 116, 185 });
                result.Add(20484, new uint[] { 20516, 20677, 301, 116 });
                // A key may list itself, as 20489 does here; nothing in the constructor compares a
                // list with its own key.
                result.Add(20489, new uint[] { 20617, 20489, 20693, 20518, 99, 100, 96, 20576, 20574, 20596, 20597, 20595, 151, 152, 20600, 20601, 20646 });
                result.Add(20487, new uint[] { 20693, 20528, 20536, 98, 99, 100, 96, 184, 20612 });
                result.Add(20488, new uint[] { 20487, 20536, 151 });
                result.Add(5, new uint[] { 13, 82, 85, 86, 95, 96, 109, 118, 119, 149, 185 });
                result.Add(6, new uint[] { 82, 85, 86, 95, 96, 109, 118, 119, 149, 185 });
                result.Add(7, new uint[] { 36, 82, 85, 86, 95, 96, 109, 118, 119, 149, 185 });
                result.Add(8, new uint[] { 82, 85, 86, 95, 96, 109, 118, 119, 149, 185 });
                result.Add(9, new uint[] { 66, 82, 85, 86, 95, 96, 109, 118, 119, 149, 185 });
                result.Add(20491, new uint[] { 20499, 20623, 89, 20536, 99, 100, 96, 20553, 20552, 301, 116, 117, 20589, 20592, 186, 187, 20611 });
                result.Add(14, new uint[] { 13, 82, 85, 86, 109, 118, 119, 149 });
                result.Add(15, new uint[] { 33, 82, 85, 86, 109, 118, 119, 123, 149 });
                result.Add(16, new uint[] { 82, 85, 86, 109, 118, 119, 149 });
                result.Add(17, new uint[] { 36, 82, 85, 86, 109, 118, 119, 149 });
                result.Add(18, new uint[] { 82, 85, 86, 109, 118, 119, 149 });
                result.Add(19, new uint[] { 66, 82, 85, 86, 109, 118, 119, 149 });
                result.Add(20527, new uint[] { 20491, 20493, 20494, 20645 });
                result.Add(20536, new uint[] { 20699, 301, 116 });
                result.Add(11, new uint[] { 9, 75, 76, 81, 82, 83, 85, 86, 98, 96, 112, 301, 116, 149, 182, 181, 183, 185, 20612 });
                result.Add(20526, new uint[] { 20630, 20648, 20649, 20650 });
                result.Add(12, new uint[] { 3, 75, 76, 81, 82, 83, 90, 94, 95, 96, 112, 301, 116, 149, 185, 186 });
                result.Add(21, new uint[] { 11, 81, 82, 83, 85, 86, 101, 96, 301, 116, 149, 181, 184, 185 });
                result.Add(29, new uint[] { 20500, 85, 86, 301, 116, 118, 119, 149 });
                result.Add(28, new uint[] { 20516, 14, 20678, 301, 116, 149 });
                result.Add(30, new uint[] { 15, 75, 82, 83, 90, 96, 301, 116, 185 });
                // Long lists like this one are taken as they are: order is kept into the combined
                // list, and no sorting or de-duplication takes place.
                result.Add(20493, new uint[] { 20488, 20491, 20492, 75, 20512, 20514, 20513, 20530, 20540, 20623, 89, 20535, 99, 100, 96, 20538, 20549, 20594, 20550, 20561, 20562, 20563, 20564, 20559, 20560, 20631, 20565, 112, 20567, 20570, 20569, 20652, 20572, 20573, 20574, 117, 125, 20517, 20531, 20541, 20586, 20589, 20591, 20598, 151, 20689, 156, 20608, 186 });
                result.Add(34, new uint[] { 17, 75, 76, 81, 82, 83, 85, 86, 95, 96, 106, 301, 116, 123, 149, 181, 185, 186 });
                result.Add(31, new uint[] { 85, 86, 20677, 111, 149 });
                result.Add(32, new uint[] { 20677, 111, 301, 116, 149 });
                result.Add(20495, new uint[] { 20516, 20515, 20501, 96, 20677, 20671, 20673, 20672, 20674, 301, 116, 185 });
                result.Add(33, new uint[] { 16, 85, 86, 90, 96, 301, 116, 185 });
                result.Add(36, new uint[] { 84, 301, 116, 117, 118, 119 });
                result.Add(42, new uint[] { 87, 88, 89, 20589 });
                result.Add(43, new uint[] { 89, 20615, 20589, 174 });
                result.Add(20496, new uint[] { 20521, 20526, 89, 301, 116, 20602, 20610 });
                result.Add(48, new uint[] { 23, 301, 116, 149 });
                result.Add(20498, new uint[] { 20618, 20624, 20626, 301, 116, 149 });
                result.Add(40, new uint[] { 54, 85, 86, 87, 88, 89, 20677, 301, 116, 117, 125, 144, 20589, 149, 172 });
                result.Add(41, new uint[] { 85, 86, 87, 88, 89, 20677, 301, 116, 117, 125, 131, 144, 20589, 149, 172 });
                result.Add(20499, new uint[] { 20516, 20547, 301, 116, 118, 119 });
                result.Add(50, new uint[] { 20677, 111, 149 });
                result.Add(53, new uint[] { 25, 85, 86, 87, 89, 301, 116, 118, 119, 144, 20589, 149 });
                result.Add(59, new uint[] { 28, 81, 82, 83, 95, 96, 112, 301, 116, 185, 186 });
                result.Add(20500, new uint[] { 20502, 149, 20602 });
                result.Add(55, new uint[] { 26, 96, 301, 116, 118, 119, 149, 186 });
                result.Add(56, new uint[] { 301, 116, 118, 119, 149 });
                result.Add(54, new uint[] { 20677, 111, 301, 116, 20667, 149 });
                result.Add(20494, new uint[] { 20574, 20598, 151 });
                result.Add(63, new uint[] { 20677, 301, 116, 149 });
                result.Add(64, new uint[] { 30, 81, 85, 86, 112, 301, 116, 118, 119, 149 });
                result.Add(20535, new uint[] { 20698, 301, 116 });
                result.Add(66, new uint[] { 32, 83, 90, 95, 96, 301, 116, 118, 119, 149, 185, 186 });
                result.Add(20542, new uint[] { 20707, 20706, 20708, 20705, 301, 116 });
                result.Add(20541, new uint[] { 20704, 20703, 301, 116 });
                result.Add(20538, new uint[] { 20700, 301, 116 });
                result.Add(20543, new uint[] { 20707, 20708, 301, 116 });
                result.Add(20540, new uint[] { 20702, 20701, 301, 116 });
                result.Add(20539, new uint[] { 301, 116 });
                result.Add(20486, new uint[] { 20487, 20503, 90, 96, 20574, 151, 185 });
                result.Add(20533, new uint[] { 20677, 111, 131, 149 });
                result.Add(20501, new uint[] { 20530, 20540, 20623, 89, 93, 20535, 99, 100, 96, 114, 113, 301, 116, 20495, 117, 125, 20531, 20541, 20587, 20532, 20542, 144, 20589, 149, 156, 186, 187 });
                result.Add(68, new uint[] { 67, 85, 86, 131, 149 });
                result.Add(76, new uint[] { 82, 85, 86, 301, 116, 118, 119, 149 });
                result.Add(77, new uint[] { 82, 85, 86, 301, 116, 118, 119, 149 });
                result.Add(71, new uint[] { 81, 301, 116, 149 });
                result.Add(72, new uint[] { 83, 90, 96, 301, 116, 185 });
                result.Add(20537, new uint[] { 20712, 301, 116 });
                result.Add(74, new uint[] { 35, 75, 76, 81, 82, 83, 90, 94, 95, 96, 112, 301, 116, 149, 185, 186 });
                result.Add(20503, new uint[] { 20536, 149, 20612 });
                result.Add(20504, new uint[] { 20618, 20624, 20626, 301, 116, 149 });
                result.Add(73, new uint[] { 34, 20536, 114, 20566, 301, 116, 187 });
                result.Add(20505, new uint[] { 20618, 20624, 20626, 301, 116, 149 });
                result.Add(20506, new uint[] { 20618, 20624, 20626, 301, 116, 149 });
                result.Add(20507, new uint[] { 20618, 20624, 20626, 301, 116, 149 });
                result.Add(20502, new uint[] { 20618, 20624, 20626, 301, 116, 149 });
                result.Add(78, new uint[] { 301, 116, 175 });
                result.Add(20528, new uint[] { 20627, 20602 });
                result.Add(81, new uint[] { 85, 86, 130, 173, 176 });
                result.Add(82, new uint[] { 38, 85, 86, 20623, 89, 93, 96, 301, 116, 118, 119, 125, 131, 144, 20589, 149, 185, 186, 187 });
                result.Add(20508, new uint[] { 20670, 20516, 20504, 20678, 20677, 301, 111, 116, 20667, 149 });
                result.Add(20510, new uint[] { 20558, 20554, 20631, 20568 });
                result.Add(20511, new uint[] { 20670, 20516, 20506, 20677, 20671, 20673, 20672, 20674, 301, 116, 96, 185 });
                result.Add(20512, new uint[] { 20488, 20491, 20492, 75, 20512, 20530, 20540, 20623, 89, 20535, 96, 20538, 20543, 20544, 20545, 20549, 20594, 20550, 20557, 20561, 20562, 20563, 20564, 20559, 20555, 20556, 20560, 20565, 20567, 20570, 20569, 20652, 20572, 20573, 20574, 117, 125, 20517, 20531, 20541, 20586, 20589, 20591, 20598, 151, 20689, 156, 20608, 186 });
                result.Add(83, new uint[] { 20670, 20687, 20516, 20675, 39, 20686, 20685, 87, 88, 89, 96, 20678, 20677, 20671, 20605, 20672, 20676, 111, 301, 116, 20589, 149, 185 });
                result.Add(84, new uint[] { 40, 20621, 20628, 20629, 20632, 20633, 20636, 20635, 20713, 20643, 20640, 20642, 20641, 20681, 20651 });
                result.Add(20509, new uint[] { 20505, 20691, 111, 301, 116 });
                // Single-code entries still receive all the excluded codes, so their combined
                // lists hold 1 + 22 = 23 codes.
                result.Add(21484, new uint[] { 22484 });
                result.Add(302, new uint[] { 18 });
                result.Add(21487, new uint[] { 20677 });
                result.Add(308, new uint[] { 144 });
                result.Add(309, new uint[] { 20589 });
                result.Add(311, new uint[] { 89, 96 });
                result.Add(312, new uint[] { 185 });
                result.Add(21486, new uint[] { 22488 });
                result.Add(20532, new uint[] { 20670, 6, 53, 77, 301, 116, 139 });
                result.Add(87, new uint[] { 20516, 43, 81, 82, 85, 86, 95, 96, 20692, 112, 111, 301, 116, 123, 149, 185 });
                result.Add(88, new uint[] { 20516, 48, 81, 82, 85, 86, 95, 96, 111, 301, 116, 123, 131, 149, 185 });
                result.Add(20513, new uint[] { 20516, 20507, 20678, 20677, 111, 301, 116, 149 });
                result.Add(20529, new uint[] { 20620, 20657, 20659, 20658, 20656, 20655 });
                result.Add(93, new uint[] { 47, 81, 82, 83, 85, 86, 96, 301, 116, 123, 149, 181, 185 });
                result.Add(97, new uint[] { 48, 81, 82, 83, 85, 86, 90, 95, 96, 301, 116, 123, 149, 185, 186 });
                result.Add(20514, new uint[] { 20670, 20683, 96, 20613, 111, 301, 116, 20679, 20614, 149, 172, 20682 });
                result.Add(100, new uint[] { 301, 116, 20690 });
                result.Add(102, new uint[] { 20670, 20516, 51, 111, 301, 116 });
                result.Add(20515, new uint[] { 301, 116 });
                result.Add(104, new uint[] { 77, 301, 116, 149 });
                result.Add(105, new uint[] { 6, 51, 77, 85, 86, 91, 301, 116, 117, 118, 119, 139, 149 });
                result.Add(112, new uint[] { 20670, 20516, 56, 20678, 103, 20677, 111, 301, 116, 131, 149 });
                result.Add(20530, new uint[] { 149, 20647 });
                result.Add(114, new uint[] { 301, 116, 149 });
                result.Add(20531, new uint[] { 20622, 20634, 20638, 20639, 20644, 20660 });
                result.Add(116, new uint[] { 57, 81, 20694, 112, 301, 116, 149 });
                result.Add(111, new uint[] { 55, 85, 86, 301, 116, 118, 119, 149 });
                result.Add(20534, new uint[] { 20696, 20716, 20709, 20710, 20711, 20697, 301, 116 });
                result.Add(20517, new uint[] { 20485, 20490, 75, 20522, 20524, 20525, 89, 20534, 20537, 20653, 20546, 20654, 20695, 20552, 20553, 20551, 114, 20566, 20575, 22490, 20579, 20661, 20662, 20581, 20588, 20586, 20589, 187, 20612 });
                result.Add(20518, new uint[] { 20487, 20593 });
                result.Add(20519, new uint[] { 20530, 20540, 20623, 89, 93, 20535, 96, 20549, 20594, 20550, 301, 116, 20495, 117, 125, 20517, 20531, 20541, 20587, 20532, 20542, 144, 20589, 149, 156, 187 });
                result.Add(20520, new uint[] { 301, 116, 149 });
                result.Add(124, new uint[] { 62, 301, 116, 149 });
                result.Add(122, new uint[] { 60, 75, 76, 81, 82, 83, 20536, 95, 98, 99, 100, 96, 112, 301, 116, 118, 119, 149, 185, 186, 187, 20612 });
                result.Add(129, new uint[] { 93, 89, 125, 144, 20589, 20616 });
                result.Add(132, new uint[] { 20510, 20677, 111, 149 });
                result.Add(133, new uint[] { 20516, 20675, 87, 88, 89, 20678, 20677, 20676, 111, 301, 116, 131, 20589 });
                result.Add(134, new uint[] { 87, 89, 111, 301, 116, 125, 144, 20589, 20668, 156 });
                result.Add(135, new uint[] { 20677, 111, 131, 149 });
                result.Add(20544, new uint[] { 20677, 301, 116, 118, 119, 20714, 172, 20715 });
                result.Add(20522, new uint[] { 20511 });
                result.Add(146, new uint[] { 67, 85, 86, 20677, 149 });
                result.Add(145, new uint[] { 67, 85, 86, 20677, 149 });
                result.Add(150, new uint[] { 67, 85, 86, 149 });
                result.Add(147, new uint[] { 67, 85, 86, 131, 149 });
                result.Add(148, new uint[] { 67, 85, 86, 20677, 117, 131, 149 });
                result.Add(149, new uint[] { 67, 85, 86, 131, 149 });
                result.Add(160, new uint[] { 188, 84, 85, 86, 301, 116, 117, 118, 119 });
                result.Add(138, new uint[] { 301, 116, 159 });
                result.Add(137, new uint[] { 301, 116, 149, 163, 164 });
                result.Add(136, new uint[] { 301, 116, 149, 163, 167 });
                result.Add(139, new uint[] { 301, 116, 149, 168, 169, 160, 165 });
                result.Add(20524, new uint[] { 301, 116 });
                result.Add(20523, new uint[] { 100, 96, 117 });
                result.Add(140, new uint[] { 301, 116, 149, 161, 163, 167 });
                result.Add(141, new uint[] { 301, 116, 149, 161, 163, 164 });
                result.Add(142, new uint[] { 301, 116, 149, 168, 169, 161, 162, 165, 166 });
                result.Add(153, new uint[] { 20530, 20540, 20623, 89, 93, 20535, 99, 100, 96, 20549, 20594, 20550, 114, 113, 301, 116, 125, 20517, 20531, 20541, 20587, 20532, 20542, 144, 20589, 149, 156, 186, 187 });
                // Every code here must stay outside ExcludedCodes; adding one such as 97 or 102
                // would make the constructor throw for every slot, since shared rules are merged
                // into each.
                result.Add(159, new uint[] { 71, 81, 82, 83, 20530, 20540, 20519, 20520, 20623, 89, 93, 20688, 20535, 95, 99, 100, 96, 20549, 20594, 20550, 112, 111, 113, 301, 116, 20495, 117, 123, 125, 20517, 20531, 20541, 20587, 20532, 20542, 144, 20589, 149, 156, 20603, 20607, 20606, 20608, 185, 186, 20486, 20527, 20548, 187 });
                return result;
            }
        }
        /// <summary>
        /// Slot-specific rules, keyed by the TimeSlot values 1 through 6 cast from integers. The
        /// same code may have different lists in different slots. Each slot's keys must not clash
        /// with the shared table's keys.
        /// </summary>
        static System.Collections.Generic.IReadOnlyDictionary<TimeSlot, System.Collections.Generic.IReadOnlyDictionary<uint, uint[]>> SlotRules {
            get {
                var result = new System.Collections.Generic.Dictionary<TimeSlot, System.Collections.Generic.IReadOnlyDictionary<uint, uint[]>>();
                // The collection initializers call Add, so a key repeated within one slot throws
                // as soon as this getter runs.
                result.Add((TimeSlot)1, new System.Collections.Generic.Dictionary<uint, uint[]>
                {
                    { 310, new uint[] { 125, 134, 135, 146, 145, 150, 151, 152, 153, 156 } },
                    { 119, new uint[] { 59, 301, 116 } },
                });
                // Keys 13, 20, 22, 75 and others here also appear in slot 4 with shorter lists.
                // Each slot keeps its own list, and lists are never merged across slots.
                result.Add((TimeSlot)2, new System.Collections.Generic.Dictionary<uint, uint[]>
                {
                    { 13, new uint[] { 10, 81, 82, 83, 95, 96, 20625, 301, 116, 20680, 185 } },
                    { 20, new uint[] { 11, 85, 86, 96, 301, 116, 149, 186 } },
                    { 22, new uint[] { 5, 11, 81, 85, 86, 87, 88, 89, 100, 96, 301, 116, 20589, 149, 186 } },
                    { 400, new uint[] { 20619, 301, 116 } },
                    { 75, new uint[] { 37, 75, 85, 86, 92, 95, 96, 107, 108, 109, 110, 301, 116, 117, 118, 119, 136, 137, 141, 142, 143, 149, 178, 185 } },
                    { 310, new uint[] { 125, 134, 135, 146, 145, 150, 151, 152, 153, 156 } },
                    { 92, new uint[] { 47, 81, 85, 86, 96, 301, 116, 123, 149, 186 } },
                    { 94, new uint[] { 5, 47, 81, 85, 86, 87, 88, 89, 100, 96, 301, 116, 123, 20589, 149, 186 } },
                    { 119, new uint[] { 59, 20536, 301, 116 } },
                    { 20525, new uint[] { 20487, 20503, 90, 96, 185 } },
                    { 158, new uint[] { 70, 20533, 96, 301, 116, 20637, 20582, 186 } },
                });
                // Slot 3 narrows 310 to two codes, so its combined list is 2 + 22 = 24 codes,
                // against 10 + 22 = 32 in slots 1, 2 and 6.
                result.Add((TimeSlot)3, new System.Collections.Generic.Dictionary<uint, uint[]>
                {
                    { 310, new uint[] { 125, 156 } },
                    { 86, new uint[] { 20516, 42, 81, 82, 83, 20484, 20530, 20540, 20577, 20578, 20519, 20590, 20599, 20623, 89, 93, 20688, 20529, 20535, 95, 99, 100, 96, 20549, 20594, 20550, 112, 111, 113, 301, 116, 20571, 20495, 117, 123, 125, 20517, 20531, 20541, 20587, 20532, 20542, 144, 20589, 149, 156, 185, 186, 187 } },
                });
                // Slot 4 repeats many slot 2 keys with different lists, and defines 86, which is
                // otherwise only in slot 3.
                result.Add((TimeSlot)4, new System.Collections.Generic.Dictionary<uint, uint[]>
                {
                    { 13, new uint[] { 10, 81, 82, 83, 95, 96, 301, 116, 185 } },
                    { 20, new uint[] { 11, 85, 86, 301, 116, 131, 149 } },
                    { 22, new uint[] { 5, 11, 81, 85, 86, 87, 88, 89, 96, 20677, 301, 116, 144, 20589, 149 } },
                    { 400, new uint[] { 301, 116 } },
                    { 75, new uint[] { 37, 85, 86, 95, 96, 107, 109, 301, 116, 118, 119, 149, 178, 185 } },
                    { 310, new uint[] { 125, 156 } },
                    { 86, new uint[] { 42, 81, 20623, 89, 93, 95, 96, 112, 301, 116, 125, 144, 20589, 149, 186, 187 } },
                    { 92, new uint[] { 47, 81, 85, 86, 301, 116, 123, 131, 149 } },
                    { 94, new uint[] { 5, 47, 81, 85, 86, 87, 88, 89, 96, 301, 116, 123, 131, 144, 20589, 149, 186 } },
                    { 119, new uint[] { 301, 116 } },
                    { 158, new uint[] { 70, 301, 116 } },
                });
                // Example: key 400 yields its own 6 codes followed by the 22 excluded codes,
                // giving a combined list of 28 entries in this order.
                result.Add((TimeSlot)5, new System.Collections.Generic.Dictionary<uint, uint[]>
                {
                    { 400, new uint[] { 20516, 20501, 20504, 20507, 301, 116 } },
                    { 310, new uint[] { 125, 156 } },
                });
                // 20525 also appears in slot 2 with a different list; only its key, not its
                // contents, is checked against the shared table.
                result.Add((TimeSlot)6, new System.Collections.Generic.Dictionary<uint, uint[]>
                {
                    { 310, new uint[] { 125, 134, 135, 146, 145, 150, 151, 152, 153, 156 } },
                    { 20525, new uint[] { 20487, 20503, 20523, 89, 20583, 20584, 20585, 20604 } },
                });
                // A new dictionary is built on each get; the constructor reads it once, and this
                // table is not kept after construction.
                return result;
            }
        }
    }
}
