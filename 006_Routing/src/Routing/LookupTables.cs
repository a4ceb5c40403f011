/*
 * Builds, once per process, a read-only table that maps a uint code to a list of alternatives for
 * each time slot in CategoryGroups.Core, where each alternative is an ordered list of uint codes.
 * CreateDefaultLookups supplies entries that every core slot receives, and CreateSlotLookups
 * supplies entries specific to each slot. The static constructor merges the two for each slot and
 * refuses any code that appears in both. The helpers Single, Sequence, Either and Joined, with the
 * nested Segment type, shape every entry: Single and Sequence yield one alternative, and Either
 * yields two or more. Because all of this runs in a static constructor, any failure surfaces as a
 * TypeInitializationException on the first use of the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Routing
{
    static class LookupTables
    {
        /// <summary>
        /// The outer key is a slot from CategoryGroups.Core, the inner key is a code, and the value
        /// holds that code's alternatives in the order they were written. Slots outside
        /// CategoryGroups.Core get no entry here, even if CreateSlotLookups defines them, so
        /// indexing with such a slot throws KeyNotFoundException.
        /// </summary>
        public static readonly IReadOnlyDictionary<TimeSlot, IReadOnlyDictionary<uint, IReadOnlyList<IReadOnlyList<uint>>>> GroupedLookups;
        static LookupTables()
        {
            Dictionary<TimeSlot, IReadOnlyDictionary<uint, IReadOnlyList<IReadOnlyList<uint>>>> grouped = new Dictionary<TimeSlot, IReadOnlyDictionary<uint, IReadOnlyList<IReadOnlyList<uint>>>>();
            // The defaults are built once and merged into every core slot. Their inner lists are
            // therefore the same instances in every slot's merged dictionary.
            IReadOnlyDictionary<uint, IReadOnlyList<IReadOnlyList<uint>>> defaults = CreateDefaultLookups();
            IReadOnlyDictionary<TimeSlot, IReadOnlyDictionary<uint, IReadOnlyList<IReadOnlyList<uint>>>> specific = CreateSlotLookups();
            foreach (var slot in CategoryGroups.Core)
            {
                // Iteration follows CategoryGroups.Core, not the keys of specific. A core slot
                // that CreateSlotLookups does not define makes this indexer throw
                // KeyNotFoundException.
                var slotLookups = specific[slot];
                // Intersect is lazy, so Any and First each re-run it. Without this check,
                // ToDictionary below would throw a plain ArgumentException on the duplicate key
                // without naming the clashing code.
                var shared = System.Linq.Enumerable.Intersect(slotLookups.Keys, defaults.Keys);
                if (System.Linq.Enumerable.Any(shared))
                {
                    var code = System.Linq.Enumerable.First(shared);
                    // Only the first clashing code is reported, with its acronym. For example, a
                    // slot that also defined 302, which the defaults already hold, would produce a
                    // message naming 302.
                    throw new System.Exception(ResourceStrings.GetString(157057) + string.Format(ResourceStrings.GetString(157247), code, DiagnosticCode.GetAcronym(code)));
                }
                // The keys are known to be disjoint at this point, so every slot entry and every
                // default entry lands in the new dictionary unchanged. Each slot gets its own
                // dictionary object.
                var merged = System.Linq.Enumerable.ToDictionary(System.Linq.Enumerable.Concat(slotLookups, defaults), pair => pair.Key, pair => pair.Value);
                grouped.Add(slot, merged);
            }
            // The field is assigned only after every core slot has merged without error.
            GroupedLookups = grouped;
        }
        /// <summary>
        /// These entries are merged into every core slot. A code listed here must not also appear
        /// in any core slot's own table, or the constructor throws.
        /// </summary>
        static IReadOnlyDictionary<uint, IReadOnlyList<IReadOnlyList<uint>>> CreateDefaultLookups()
        {
            var lookups = new Dictionary<uint, IReadOnlyList<IReadOnlyList<uint>>>();
            // Code 21485 has three alternatives: the first two hold one code each, and the third
            // is the two-code sequence 20666 then 20663, built by Joined.
            lookups.Add(21485u, Either(Segment<uint>.Create(20665u), Segment<uint>.Create(20664u), Joined(20666u, 20663u)));
            lookups.Add(21484u, Single(22484u));
            lookups.Add(302u, Single(18u));
            lookups.Add(301u, Single(80u));
            // Sequence yields one alternative holding 120 then 124. Either with the same two codes
            // would instead yield two alternatives of one code each.
            lookups.Add(305u, Sequence(120u, 124u));
            lookups.Add(307u, Sequence(1u, 122u));
            lookups.Add(309u, Single(20589u));
            return lookups;
        }
        /// <summary>
        /// Builds a separate table for each slot from Slot1 to Slot6. A code may repeat across
        /// slots, as 300 does in Slot2 through Slot6, but Dictionary.Add throws ArgumentException
        /// on a repeat within one slot's table.
        /// </summary>
        static IReadOnlyDictionary<TimeSlot, IReadOnlyDictionary<uint, IReadOnlyList<IReadOnlyList<uint>>>> CreateSlotLookups()
        {
            var lookups = new Dictionary<TimeSlot, IReadOnlyDictionary<uint, IReadOnlyList<IReadOnlyList<uint>>>>();
            var codes = new Dictionary<uint, IReadOnlyList<IReadOnlyList<uint>>>();
            // Either lists alternatives in argument order, so 42 gets [[87], [88]].
            codes.Add(42u, Either(Segment<uint>.Create(87u), Segment<uint>.Create(88u)));
            codes.Add(43u, Either(Segment<uint>.Create(20615u), Segment<uint>.Create(174u)));
            codes.Add(308u, Single(144u));
            codes.Add(310u, Either(Segment<uint>.Create(150u), Segment<uint>.Create(151u), Segment<uint>.Create(152u)));
            lookups.Add(TimeSlot.Slot1, codes);
            // A fresh dictionary is needed for each slot. Reusing the previous one would alias the
            // earlier slot's table and throw on repeated keys.
            codes = new Dictionary<uint, IReadOnlyList<IReadOnlyList<uint>>>();
            codes.Add(4u, Single(8u));
            codes.Add(20489u, Either(Segment<uint>.Create(20574u), Segment<uint>.Create(20576u), Segment<uint>.Create(151u), Segment<uint>.Create(152u)));
            codes.Add(20491u, Single(20499u));
            codes.Add(11u, Single(9u));
            codes.Add(13u, Single(10u));
            codes.Add(21u, Single(11u));
            // Distinct codes may share a result: 21 and 22 both give 11.
            codes.Add(22u, Single(11u));
            codes.Add(30u, Single(15u));
            codes.Add(34u, Single(17u));
            codes.Add(33u, Single(16u));
            codes.Add(48u, Single(23u));
            codes.Add(59u, Single(28u));
            codes.Add(20486u, Single(20503u));
            codes.Add(75u, Single(37u));
            codes.Add(72u, Single(90u));
            codes.Add(74u, Single(35u));
            codes.Add(73u, Single(34u));
            codes.Add(84u, Single(40u));
            codes.Add(300u, Single(401u));
            // Code 310 has the same three alternatives here as in Slot1 and Slot6, but each slot
            // builds its own lists.
            codes.Add(310u, Either(Segment<uint>.Create(150u), Segment<uint>.Create(151u), Segment<uint>.Create(152u)));
            codes.Add(311u, Sequence(89u, 96u));
            codes.Add(312u, Single(185u));
            codes.Add(21486u, Single(22488u));
            codes.Add(93u, Single(47u));
            codes.Add(94u, Single(47u));
            codes.Add(20530u, Single(20647u));
            codes.Add(116u, Single(57u));
            codes.Add(119u, Single(59u));
            codes.Add(20517u, Single(20566u));
            codes.Add(122u, Single(60u));
            codes.Add(20522u, Single(20511u));
            codes.Add(158u, Single(70u));
            lookups.Add(TimeSlot.Slot2, codes);
            codes = new Dictionary<uint, IReadOnlyList<IReadOnlyList<uint>>>();
            codes.Add(20501u, Single(20623u));
            codes.Add(300u, Single(401u));
            codes.Add(308u, Single(144u));
            codes.Add(312u, Single(185u));
            codes.Add(21486u, Single(22488u));
            codes.Add(86u, Either(Segment<uint>.Create(42u), Segment<uint>.Create(20623u), Segment<uint>.Create(187u)));
            codes.Add(20519u, Single(20623u));
            codes.Add(153u, Sequence(20623u, 187u));
            codes.Add(159u, Either(Segment<uint>.Create(71u), Segment<uint>.Create(20623u), Segment<uint>.Create(187u)));
            lookups.Add(TimeSlot.Slot3, codes);
            codes = new Dictionary<uint, IReadOnlyList<IReadOnlyList<uint>>>();
            codes.Add(1u, Single(20496u));
            codes.Add(5u, Single(13u));
            codes.Add(7u, Single(36u));
            codes.Add(9u, Single(66u));
            codes.Add(14u, Single(13u));
            codes.Add(17u, Single(36u));
            codes.Add(19u, Single(66u));
            codes.Add(64u, Single(30u));
            codes.Add(66u, Single(32u));
            codes.Add(75u, Single(37u));
            codes.Add(78u, Single(175u));
            codes.Add(81u, Either(Segment<uint>.Create(130u), Segment<uint>.Create(173u), Segment<uint>.Create(176u)));
            codes.Add(20509u, Single(20505u));
            codes.Add(300u, Single(401u));
            codes.Add(21487u, Single(20677u));
            codes.Add(308u, Single(144u));
            codes.Add(312u, Single(185u));
            codes.Add(21486u, Single(22488u));
            codes.Add(86u, Single(42u));
            codes.Add(87u, Single(43u));
            codes.Add(88u, Single(48u));
            codes.Add(97u, Single(48u));
            codes.Add(105u, Single(53u));
            codes.Add(111u, Single(55u));
            // The same code can map differently per slot: 119 gives 116 here but 59 in Slot2.
            codes.Add(119u, Single(116u));
            codes.Add(160u, Either(Segment<uint>.Create(188u), Segment<uint>.Create(84u), Segment<uint>.Create(117u)));
            codes.Add(138u, Single(159u));
            codes.Add(137u, Either(Segment<uint>.Create(163u), Segment<uint>.Create(164u)));
            codes.Add(136u, Either(Segment<uint>.Create(163u), Segment<uint>.Create(167u)));
            codes.Add(139u, Either(Segment<uint>.Create(168u), Segment<uint>.Create(169u), Segment<uint>.Create(160u), Segment<uint>.Create(165u)));
            codes.Add(142u, Either(Segment<uint>.Create(168u), Segment<uint>.Create(169u), Segment<uint>.Create(162u)));
            codes.Add(141u, Either(Segment<uint>.Create(163u), Segment<uint>.Create(164u)));
            codes.Add(140u, Either(Segment<uint>.Create(163u), Segment<uint>.Create(167u)));
            lookups.Add(TimeSlot.Slot4, codes);
            codes = new Dictionary<uint, IReadOnlyList<IReadOnlyList<uint>>>();
            codes.Add(2u, Either(Segment<uint>.Create(20516u), Segment<uint>.Create(7u)));
            codes.Add(20485u, Either(Segment<uint>.Create(20516u), Segment<uint>.Create(20497u)));
            codes.Add(20484u, Either(Segment<uint>.Create(20516u), Segment<uint>.Create(116u)));
            codes.Add(28u, Either(Segment<uint>.Create(20516u), Segment<uint>.Create(14u)));
            codes.Add(31u, Either(Segment<uint>.Create(111u), Segment<uint>.Create(149u)));
            codes.Add(32u, Either(Segment<uint>.Create(111u), Segment<uint>.Create(149u)));
            codes.Add(20495u, Either(Segment<uint>.Create(20516u), Segment<uint>.Create(20515u), Segment<uint>.Create(20501u)));
            // Code 400 has six alternatives. Either puts first and second ahead of the params
            // rest, so the order stays exactly as written, starting with 20516.
            codes.Add(400u, Either(Segment<uint>.Create(20516u), Segment<uint>.Create(20501u), Segment<uint>.Create(20504u), Segment<uint>.Create(39u), Segment<uint>.Create(20507u), Segment<uint>.Create(116u)));
            codes.Add(50u, Either(Segment<uint>.Create(111u), Segment<uint>.Create(149u)));
            codes.Add(54u, Either(Segment<uint>.Create(111u), Segment<uint>.Create(149u)));
            codes.Add(20533u, Either(Segment<uint>.Create(111u), Segment<uint>.Create(149u)));
            codes.Add(20508u, Either(Segment<uint>.Create(20516u), Segment<uint>.Create(20504u), Segment<uint>.Create(111u)));
            codes.Add(20511u, Either(Segment<uint>.Create(20516u), Segment<uint>.Create(20506u)));
            codes.Add(83u, Either(Segment<uint>.Create(39u), Segment<uint>.Create(20605u), Segment<uint>.Create(111u)));
            codes.Add(21487u, Single(20677u));
            codes.Add(300u, Single(401u));
            codes.Add(308u, Single(144u));
            codes.Add(312u, Single(185u));
            codes.Add(20532u, Either(Segment<uint>.Create(6u), Segment<uint>.Create(53u), Segment<uint>.Create(77u)));
            codes.Add(20513u, Either(Segment<uint>.Create(20516u), Segment<uint>.Create(20507u), Segment<uint>.Create(111u)));
            // Code 20514 carries seven single-code alternatives, the longest list in these tables.
            codes.Add(20514u, Either(Segment<uint>.Create(20613u), Segment<uint>.Create(111u), Segment<uint>.Create(116u), Segment<uint>.Create(20679u), Segment<uint>.Create(20614u), Segment<uint>.Create(149u), Segment<uint>.Create(172u)));
            codes.Add(100u, Single(20690u));
            codes.Add(102u, Single(51u));
            codes.Add(104u, Either(Segment<uint>.Create(77u), Segment<uint>.Create(149u)));
            codes.Add(112u, Either(Segment<uint>.Create(20516u), Segment<uint>.Create(56u), Segment<uint>.Create(131u)));
            codes.Add(132u, Either(Segment<uint>.Create(20510u), Segment<uint>.Create(111u), Segment<uint>.Create(149u)));
            codes.Add(133u, Either(Segment<uint>.Create(20516u), Segment<uint>.Create(116u), Segment<uint>.Create(131u)));
            codes.Add(134u, Either(Segment<uint>.Create(87u), Segment<uint>.Create(20589u), Segment<uint>.Create(20668u)));
            codes.Add(135u, Either(Segment<uint>.Create(111u), Segment<uint>.Create(149u)));
            codes.Add(20524u, Single(116u));
            lookups.Add(TimeSlot.Slot5, codes);
            codes = new Dictionary<uint, IReadOnlyList<IReadOnlyList<uint>>>();
            codes.Add(20493u, Single(20591u));
            codes.Add(20494u, Either(Segment<uint>.Create(20574u), Segment<uint>.Create(20598u)));
            codes.Add(20512u, Single(20591u));
            codes.Add(300u, Single(401u));
            codes.Add(310u, Either(Segment<uint>.Create(150u), Segment<uint>.Create(151u), Segment<uint>.Create(152u)));
            codes.Add(311u, Sequence(89u, 96u));
            codes.Add(21486u, Single(22488u));
            lookups.Add(TimeSlot.Slot6, codes);
            return lookups;
        }
        /// <summary>
        /// Wraps a list of values so that Either can take whole alternatives, including multi-code
        /// ones from Joined, as single arguments. The private constructor means instances come only
        /// from Create.
        /// </summary>
        class Segment<T> where T : struct
        {
            readonly IReadOnlyList<T> items;
            Segment(IReadOnlyList<T> items)
            {
                this.items = items;
            }
            public IReadOnlyList<T> ReadOnlyList
            {
                get
                {
                    return items;
                }
            }
            /// <summary>
            /// Stores the given array itself, without copying, so later changes to that array would
            /// show through ReadOnlyList.
            /// </summary>
            public static Segment<T> Create(T[] values)
            {
                return new Segment<T>(values);
            }
            public static Segment<T> Create(T value)
            {
                // Wraps one value in a new one-element array, giving an alternative of exactly one
                // code.
                return new Segment<T>(new T[] { value });
            }
        }
        /// <summary>
        /// Returns one alternative that holds one code. For example, Single(18) gives [[18]].
        /// </summary>
        static IReadOnlyList<IReadOnlyList<uint>> Single(uint code)
        {
            return (new uint[][] { (new uint[] { code }) });
        }
        /// <summary>
        /// Uses the params array itself as the only alternative, keeping the argument order.
        /// Sequence(120, 124) gives [[120, 124]], and a call with no arguments would give [[]].
        /// </summary>
        static IReadOnlyList<IReadOnlyList<uint>> Sequence(params uint[] codes)
        {
            return (new uint[][] { (codes) });
        }
        /// <summary>
        /// Requiring first and second guarantees at least two alternatives. ToArray materialises
        /// the lazy Concat, so Either(Create(87), Create(88)) returns the array [[87], [88]].
        /// </summary>
        static IReadOnlyList<IReadOnlyList<uint>> Either(Segment<uint> first, Segment<uint> second, params Segment<uint>[] rest)
        {
            var segments = Enumerable.Concat(new Segment<uint>[] { first, second }, rest);
            return segments.Select(segment => segment.ReadOnlyList).ToArray();
        }
        static Segment<uint> Joined(uint first, uint second, params uint[] rest)
        {
            // Builds one segment of two or more codes for use as a single alternative in Either.
            // Joined(20666, 20663) becomes the segment [20666, 20663] in a new array.
            return Segment<uint>.Create(new uint[] { first, second }.Concat(rest).ToArray());
        }
    }
}
