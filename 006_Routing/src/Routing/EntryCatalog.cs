/*
 * Builds a lookup table from a numeric id to a ProductDefinition. Each definition is made from two
 * strings fetched from ResourceStrings by numeric resource id, the same numeric id again, a
 * LoadCase value, one or more TimeSlot values and, for some entries, a ChartFlags value. The
 * public Definitions getter builds a new dictionary on every read and shares no state between
 * reads, so calls can happen in any order. The private AllSlots property feeds the
 * CategoryGroups.All sequence into the entries that take that whole sequence instead of a slot
 * list written out here.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Routing
{
    /// <summary>
    /// Static and internal, so there is no instance to set up and only code in the same assembly
    /// can reach the catalog.
    /// </summary>
    internal static class EntryCatalog
    {
        /// <summary>
        /// Supplies the slot sequence for the entries keyed 22491, 22489, 20666, 20665 and 20720,
        /// which pass it where other entries pass one TimeSlot or a TimeSlot array.
        /// </summary>
        private static IEnumerable<TimeSlot> AllSlots
        {
            // Each read forwards whatever CategoryGroups.All returns at that moment. The getter
            // itself stores nothing.
            get { return CategoryGroups.All; }
        }

        /// <summary>
        /// Keyed by UInt32, so a lookup such as Definitions[20617] finds the definition built from
        /// resource ids 301095 and 301132 with LoadCase.Option1 and TimeSlot.Slot2. A key that is
        /// not present throws KeyNotFoundException through the indexer, while TryGetValue returns
        /// false instead.
        /// </summary>
        public static IReadOnlyDictionary<System.UInt32, ProductDefinition> Definitions
        {
            // Everything below runs on every read of Definitions. A caller that looks up several
            // ids should read the property once and keep the returned dictionary, rather than
            // rebuilding the whole table for each lookup.
            get
            {
                // A fresh Dictionary is created with default capacity and grows as entries are
                // added. Because of that, no two reads return the same instance, and one caller
                // changing its copy cannot affect another caller.
                Dictionary<System.UInt32, ProductDefinition> definitions = new Dictionary<System.UInt32, ProductDefinition>();
                // Every entry follows one pattern: the dictionary key, a first and a second
                // resource string id, the same number again as the third Create argument, a
                // LoadCase and the slot argument. Nothing checks that the key and the third
                // argument match, so when editing an entry keep both numbers in step.
                // Dictionary.Add throws ArgumentException on a duplicate key, and that throw
                // aborts the whole getter, so no table at all is returned.
                definitions.Add(20617, ProductDefinition.Create(ResourceStrings.GetString(301095), ResourceStrings.GetString(301132), 20617, LoadCase.Option1, TimeSlot.Slot2));
                definitions.Add(20670, ProductDefinition.Create(ResourceStrings.GetString(301145), ResourceStrings.GetString(301172), 20670, LoadCase.Option1, TimeSlot.Slot5));
                // The resource string lookups run inside the getter, so each read calls GetString
                // again for every entry. If any GetString or Create call throws, the exception
                // leaves the getter and no partial dictionary is handed back.
                definitions.Add(20618, ProductDefinition.Create(ResourceStrings.GetString(52917), ResourceStrings.GetString(301185), 20618, LoadCase.Option1, TimeSlot.Slot2));
                definitions.Add(20485, ProductDefinition.Create(ResourceStrings.GetString(301198), ResourceStrings.GetString(301221), 20485, LoadCase.Option4, TimeSlot.Slot2));
                // Passes the slots as an explicit array: key 20516 gets Slot2, Slot3, Slot4 and
                // Slot5 in that order, alongside LoadCase.Option1.
                definitions.Add(20516, ProductDefinition.Create(ResourceStrings.GetString(301234), ResourceStrings.GetString(301277), 20516, LoadCase.Option1, new TimeSlot[] { TimeSlot.Slot2, TimeSlot.Slot3, TimeSlot.Slot4, TimeSlot.Slot5 }));
                // A non-contiguous slot set is written out member by member. Key 20487 takes
                // Slot2, Slot4 and Slot6, skipping Slot3 and Slot5.
                definitions.Add(20487, ProductDefinition.Create(ResourceStrings.GetString(301290), ResourceStrings.GetString(301305), 20487, LoadCase.Option4, new TimeSlot[] { TimeSlot.Slot2, TimeSlot.Slot4, TimeSlot.Slot6 }));
                // A single TimeSlot argument, as used by most entries, rather than an array. Key
                // 20488 pairs LoadCase.Option0 with Slot6 alone.
                definitions.Add(20488, ProductDefinition.Create(ResourceStrings.GetString(301318), ResourceStrings.GetString(301339), 20488, LoadCase.Option0, TimeSlot.Slot6));
                definitions.Add(20492, ProductDefinition.Create(ResourceStrings.GetString(301352), ResourceStrings.GetString(301387), 20492, LoadCase.Option5, TimeSlot.Slot6));
                // Key 20493 uses a two-element array with Slot2 and Slot6 and LoadCase.Option5, so
                // the same Create call shape covers one slot or several.
                definitions.Add(20493, ProductDefinition.Create(ResourceStrings.GetString(301400), ResourceStrings.GetString(301427), 20493, LoadCase.Option5, new TimeSlot[] { TimeSlot.Slot2, TimeSlot.Slot6 }));
                definitions.Add(20490, ProductDefinition.Create(ResourceStrings.GetString(301440), ResourceStrings.GetString(301455), 20490, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20675, ProductDefinition.Create(ResourceStrings.GetString(301468), ResourceStrings.GetString(301535), 20675, LoadCase.Option5, TimeSlot.Slot5));
                definitions.Add(20693, ProductDefinition.Create(ResourceStrings.GetString(301548), ResourceStrings.GetString(301567), 20693, LoadCase.Option5, TimeSlot.Slot2));
                definitions.Add(20620, ProductDefinition.Create(ResourceStrings.GetString(301580), ResourceStrings.GetString(301621), 20620, LoadCase.Option5, TimeSlot.Slot2));
                definitions.Add(20657, ProductDefinition.Create(ResourceStrings.GetString(301634), ResourceStrings.GetString(301687), 20657, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20512, ProductDefinition.Create(ResourceStrings.GetString(301700), ResourceStrings.GetString(301729), 20512, LoadCase.Option1, TimeSlot.Slot6));
                definitions.Add(20691, ProductDefinition.Create(ResourceStrings.GetString(301742), ResourceStrings.GetString(301773), 20691, LoadCase.Option1, TimeSlot.Slot4));
                definitions.Add(20622, ProductDefinition.Create(ResourceStrings.GetString(301786), ResourceStrings.GetString(301819), 20622, LoadCase.Option4, TimeSlot.Slot2));
                // A fourth, trailing argument adds a ChartFlags value. Key 20514, and key 20513 on
                // the next line, both combine LoadCase.Option1, Slot6 and ChartFlags.ShowGrid.
                // Entries without this argument use the Create form that omits the flag.
                definitions.Add(20514, ProductDefinition.Create(ResourceStrings.GetString(301832), ResourceStrings.GetString(301859), 20514, LoadCase.Option1, TimeSlot.Slot6, ChartFlags.ShowGrid));
                definitions.Add(20513, ProductDefinition.Create(ResourceStrings.GetString(301872), ResourceStrings.GetString(301921), 20513, LoadCase.Option1, TimeSlot.Slot6, ChartFlags.ShowGrid));
                // Key 22491 combines the AllSlots sequence with ChartFlags.ShowLabels. It is one
                // of two entries, with 20720, that pair the shared sequence with a flag.
                definitions.Add(22491, ProductDefinition.Create(ResourceStrings.GetString(301934), ResourceStrings.GetString(301973), 22491, LoadCase.Option1, AllSlots, ChartFlags.ShowLabels));
                definitions.Add(20659, ProductDefinition.Create(ResourceStrings.GetString(301986), ResourceStrings.GetString(302059), 20659, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20658, ProductDefinition.Create(ResourceStrings.GetString(302072), ResourceStrings.GetString(302133), 20658, LoadCase.Option5, TimeSlot.Slot2));
                definitions.Add(20484, ProductDefinition.Create(ResourceStrings.GetString(302146), ResourceStrings.GetString(302179), 20484, LoadCase.Option0, TimeSlot.Slot3));
                // Keys 20530 and 20540 each pass the same two-slot array, Slot3 then Slot6, with
                // LoadCase.Option0. Only the key and the resource ids set them apart.
                definitions.Add(20530, ProductDefinition.Create(ResourceStrings.GetString(302192), ResourceStrings.GetString(302233), 20530, LoadCase.Option0, new TimeSlot[] { TimeSlot.Slot3, TimeSlot.Slot6 }));
                definitions.Add(20540, ProductDefinition.Create(ResourceStrings.GetString(302246), ResourceStrings.GetString(302285), 20540, LoadCase.Option0, new TimeSlot[] { TimeSlot.Slot3, TimeSlot.Slot6 }));
                definitions.Add(20577, ProductDefinition.Create(ResourceStrings.GetString(302298), ResourceStrings.GetString(302329), 20577, LoadCase.Option0, TimeSlot.Slot3));
                definitions.Add(20578, ProductDefinition.Create(ResourceStrings.GetString(302342), ResourceStrings.GetString(302377), 20578, LoadCase.Option0, TimeSlot.Slot3));
                definitions.Add(20519, ProductDefinition.Create(ResourceStrings.GetString(302390), ResourceStrings.GetString(302409), 20519, LoadCase.Option0, TimeSlot.Slot3));
                definitions.Add(20590, ProductDefinition.Create(ResourceStrings.GetString(302422), ResourceStrings.GetString(302447), 20590, LoadCase.Option0, TimeSlot.Slot3));
                definitions.Add(20599, ProductDefinition.Create(ResourceStrings.GetString(302460), ResourceStrings.GetString(302491), 20599, LoadCase.Option0, TimeSlot.Slot3));
                definitions.Add(20520, ProductDefinition.Create(ResourceStrings.GetString(302504), ResourceStrings.GetString(302529), 20520, LoadCase.Option0, TimeSlot.Slot3));
                definitions.Add(20521, ProductDefinition.Create(ResourceStrings.GetString(302542), ResourceStrings.GetString(302577), 20521, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20522, ProductDefinition.Create(ResourceStrings.GetString(302590), ResourceStrings.GetString(302619), 20522, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20686, ProductDefinition.Create(ResourceStrings.GetString(302632), ResourceStrings.GetString(302667), 20686, LoadCase.Option1, TimeSlot.Slot5));
                // Key 20623 is the one entry here that has both a multi-slot array and a flag. It
                // takes Slot2, Slot3, Slot4 and Slot6 with LoadCase.Option4 and
                // ChartFlags.ShowGrid.
                definitions.Add(20623, ProductDefinition.Create(ResourceStrings.GetString(302680), ResourceStrings.GetString(302735), 20623, LoadCase.Option4, new TimeSlot[] { TimeSlot.Slot2, TimeSlot.Slot3, TimeSlot.Slot4, TimeSlot.Slot6 }, ChartFlags.ShowGrid));
                definitions.Add(20685, ProductDefinition.Create(ResourceStrings.GetString(302748), ResourceStrings.GetString(302775), 20685, LoadCase.Option5, TimeSlot.Slot5));
                definitions.Add(20523, ProductDefinition.Create(ResourceStrings.GetString(302788), ResourceStrings.GetString(302831), 20523, LoadCase.Option4, TimeSlot.Slot6));
                definitions.Add(20683, ProductDefinition.Create(ResourceStrings.GetString(302844), ResourceStrings.GetString(302885), 20683, LoadCase.Option4, TimeSlot.Slot5));
                definitions.Add(20656, ProductDefinition.Create(ResourceStrings.GetString(302898), ResourceStrings.GetString(302939), 20656, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20655, ProductDefinition.Create(ResourceStrings.GetString(302952), ResourceStrings.GetString(302995), 20655, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20525, ProductDefinition.Create(ResourceStrings.GetString(303008), ResourceStrings.GetString(303061), 20525, LoadCase.Option5, TimeSlot.Slot2));
                // Key 22489 takes AllSlots without any flag and uses LoadCase.Option4, unlike the
                // flagged AllSlots entries, which use Option1.
                definitions.Add(22489, ProductDefinition.Create(ResourceStrings.GetString(303074), ResourceStrings.GetString(303127), 22489, LoadCase.Option4, AllSlots));
                // Key 22485 lists Slot2 through Slot6 explicitly instead of using AllSlots. This
                // file does not show whether that list equals CategoryGroups.All, so the two forms
                // should not be treated as interchangeable when editing.
                definitions.Add(22485, ProductDefinition.Create(ResourceStrings.GetString(303140), ResourceStrings.GetString(303167), 22485, LoadCase.Option0, new TimeSlot[] { TimeSlot.Slot2, TimeSlot.Slot3, TimeSlot.Slot4, TimeSlot.Slot5, TimeSlot.Slot6 }));
                definitions.Add(20624, ProductDefinition.Create(ResourceStrings.GetString(303180), ResourceStrings.GetString(303213), 20624, LoadCase.Option1, TimeSlot.Slot2));
                definitions.Add(20529, ProductDefinition.Create(ResourceStrings.GetString(303226), ResourceStrings.GetString(303247), 20529, LoadCase.Option1, TimeSlot.Slot3));
                definitions.Add(20533, ProductDefinition.Create(ResourceStrings.GetString(303260), ResourceStrings.GetString(303285), 20533, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20534, ProductDefinition.Create(ResourceStrings.GetString(303298), ResourceStrings.GetString(303321), 20534, LoadCase.Option5, TimeSlot.Slot2));
                definitions.Add(20535, ProductDefinition.Create(ResourceStrings.GetString(303334), ResourceStrings.GetString(303373), 20535, LoadCase.Option5, new TimeSlot[] { TimeSlot.Slot3, TimeSlot.Slot6 }));
                definitions.Add(20537, ProductDefinition.Create(ResourceStrings.GetString(303386), ResourceStrings.GetString(303407), 20537, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20653, ProductDefinition.Create(ResourceStrings.GetString(303420), ResourceStrings.GetString(303449), 20653, LoadCase.Option4, TimeSlot.Slot2));
                // Key 20719 pairs a single slot, Slot5, with ChartFlags.ShowLabels. This shows
                // that a flag can follow a lone TimeSlot as well as a sequence.
                definitions.Add(20719, ProductDefinition.Create(ResourceStrings.GetString(303462), ResourceStrings.GetString(303481), 20719, LoadCase.Option1, TimeSlot.Slot5, ChartFlags.ShowLabels));
                definitions.Add(20698, ProductDefinition.Create(ResourceStrings.GetString(303494), ResourceStrings.GetString(303529), 20698, LoadCase.Option1, TimeSlot.Slot5));
                definitions.Add(20699, ProductDefinition.Create(ResourceStrings.GetString(303542), ResourceStrings.GetString(303595), 20699, LoadCase.Option5, TimeSlot.Slot2));
                definitions.Add(20708, ProductDefinition.Create(ResourceStrings.GetString(303608), ResourceStrings.GetString(303659), 20708, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20709, ProductDefinition.Create(ResourceStrings.GetString(303672), ResourceStrings.GetString(303715), 20709, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20710, ProductDefinition.Create(ResourceStrings.GetString(303728), ResourceStrings.GetString(303771), 20710, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20678, ProductDefinition.Create(ResourceStrings.GetString(303784), ResourceStrings.GetString(303813), 20678, LoadCase.Option1, TimeSlot.Slot5));
                definitions.Add(20538, ProductDefinition.Create(ResourceStrings.GetString(303826), ResourceStrings.GetString(303849), 20538, LoadCase.Option4, TimeSlot.Slot6));
                definitions.Add(20625, ProductDefinition.Create(ResourceStrings.GetString(303862), ResourceStrings.GetString(303879), 20625, LoadCase.Option1, TimeSlot.Slot2));
                definitions.Add(20544, ProductDefinition.Create(ResourceStrings.GetString(303892), ResourceStrings.GetString(303933), 20544, LoadCase.Option1, TimeSlot.Slot6));
                definitions.Add(20546, ProductDefinition.Create(ResourceStrings.GetString(303946), ResourceStrings.GetString(303971), 20546, LoadCase.Option5, TimeSlot.Slot2));
                definitions.Add(20545, ProductDefinition.Create(ResourceStrings.GetString(303984), ResourceStrings.GetString(304001), 20545, LoadCase.Option0, TimeSlot.Slot6));
                definitions.Add(20547, ProductDefinition.Create(ResourceStrings.GetString(304014), ResourceStrings.GetString(304039), 20547, LoadCase.Option1, TimeSlot.Slot2));
                definitions.Add(20654, ProductDefinition.Create(ResourceStrings.GetString(304052), ResourceStrings.GetString(304081), 20654, LoadCase.Option4, TimeSlot.Slot2));
                // Key 20613 uses LoadCase.Option4 with Slot5, one of several single-slot entries
                // using Slot5 spread through the table.
                definitions.Add(20613, ProductDefinition.Create(ResourceStrings.GetString(304094), ResourceStrings.GetString(304119), 20613, LoadCase.Option4, TimeSlot.Slot5));
                definitions.Add(20692, ProductDefinition.Create(ResourceStrings.GetString(304132), ResourceStrings.GetString(304189), 20692, LoadCase.Option4, TimeSlot.Slot4));
                definitions.Add(20626, ProductDefinition.Create(ResourceStrings.GetString(304202), ResourceStrings.GetString(304239), 20626, LoadCase.Option1, TimeSlot.Slot2));
                definitions.Add(20627, ProductDefinition.Create(ResourceStrings.GetString(304252), ResourceStrings.GetString(304285), 20627, LoadCase.Option1, TimeSlot.Slot2));
                definitions.Add(20550, ProductDefinition.Create(ResourceStrings.GetString(304298), ResourceStrings.GetString(304335), 20550, LoadCase.Option5, new TimeSlot[] { TimeSlot.Slot3, TimeSlot.Slot6 }));
                definitions.Add(20629, ProductDefinition.Create(ResourceStrings.GetString(304348), ResourceStrings.GetString(304371), 20629, LoadCase.Option1, TimeSlot.Slot2));
                definitions.Add(20671, ProductDefinition.Create(ResourceStrings.GetString(304384), ResourceStrings.GetString(304417), 20671, LoadCase.Option5, TimeSlot.Slot5));
                definitions.Add(20673, ProductDefinition.Create(ResourceStrings.GetString(304430), ResourceStrings.GetString(304471), 20673, LoadCase.Option5, TimeSlot.Slot5));
                definitions.Add(20552, ProductDefinition.Create(ResourceStrings.GetString(304484), ResourceStrings.GetString(304523), 20552, LoadCase.Option5, TimeSlot.Slot2));
                definitions.Add(20553, ProductDefinition.Create(ResourceStrings.GetString(304536), ResourceStrings.GetString(304567), 20553, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20672, ProductDefinition.Create(ResourceStrings.GetString(304580), ResourceStrings.GetString(304613), 20672, LoadCase.Option5, TimeSlot.Slot5));
                definitions.Add(20676, ProductDefinition.Create(ResourceStrings.GetString(304626), ResourceStrings.GetString(304663), 20676, LoadCase.Option5, TimeSlot.Slot5));
                definitions.Add(20557, ProductDefinition.Create(ResourceStrings.GetString(304676), ResourceStrings.GetString(304719), 20557, LoadCase.Option1, TimeSlot.Slot6));
                definitions.Add(20674, ProductDefinition.Create(ResourceStrings.GetString(304732), ResourceStrings.GetString(304773), 20674, LoadCase.Option5, TimeSlot.Slot5));
                definitions.Add(20562, ProductDefinition.Create(ResourceStrings.GetString(304786), ResourceStrings.GetString(304819), 20562, LoadCase.Option1, TimeSlot.Slot6));
                // Key 20563 is a single-slot entry pairing LoadCase.Option0 with Slot6, placed
                // between Option1 entries that also use Slot6. Insertion order does not group
                // entries by LoadCase or by slot.
                definitions.Add(20563, ProductDefinition.Create(ResourceStrings.GetString(304832), ResourceStrings.GetString(304857), 20563, LoadCase.Option0, TimeSlot.Slot6));
                definitions.Add(20564, ProductDefinition.Create(ResourceStrings.GetString(304870), ResourceStrings.GetString(304895), 20564, LoadCase.Option1, TimeSlot.Slot6));
                definitions.Add(20559, ProductDefinition.Create(ResourceStrings.GetString(304908), ResourceStrings.GetString(304945), 20559, LoadCase.Option1, TimeSlot.Slot6));
                definitions.Add(20560, ProductDefinition.Create(ResourceStrings.GetString(304958), ResourceStrings.GetString(304997), 20560, LoadCase.Option1, TimeSlot.Slot6));
                definitions.Add(20630, ProductDefinition.Create(ResourceStrings.GetString(305010), ResourceStrings.GetString(305049), 20630, LoadCase.Option5, TimeSlot.Slot2));
                definitions.Add(20551, ProductDefinition.Create(ResourceStrings.GetString(305062), ResourceStrings.GetString(305101), 20551, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20631, ProductDefinition.Create(ResourceStrings.GetString(305114), ResourceStrings.GetString(305149), 20631, LoadCase.Option5, TimeSlot.Slot6));
                definitions.Add(20565, ProductDefinition.Create(ResourceStrings.GetString(305162), ResourceStrings.GetString(305205), 20565, LoadCase.Option1, TimeSlot.Slot6));
                definitions.Add(20632, ProductDefinition.Create(ResourceStrings.GetString(305218), ResourceStrings.GetString(305267), 20632, LoadCase.Option1, TimeSlot.Slot2));
                definitions.Add(20567, ProductDefinition.Create(ResourceStrings.GetString(305280), ResourceStrings.GetString(305315), 20567, LoadCase.Option1, TimeSlot.Slot6));
                definitions.Add(20570, ProductDefinition.Create(ResourceStrings.GetString(305328), ResourceStrings.GetString(305391), 20570, LoadCase.Option5, TimeSlot.Slot6));
                definitions.Add(20569, ProductDefinition.Create(ResourceStrings.GetString(305404), ResourceStrings.GetString(305423), 20569, LoadCase.Option1, TimeSlot.Slot6));
                definitions.Add(20634, ProductDefinition.Create(ResourceStrings.GetString(305436), ResourceStrings.GetString(305487), 20634, LoadCase.Option5, TimeSlot.Slot2));
                // Keys 20722 and 20721 form a pair with identical arguments apart from their ids:
                // LoadCase.Option1, Slot6 and ChartFlags.ShowLabels.
                definitions.Add(20722, ProductDefinition.Create(ResourceStrings.GetString(305500), ResourceStrings.GetString(305525), 20722, LoadCase.Option1, TimeSlot.Slot6, ChartFlags.ShowLabels));
                definitions.Add(20721, ProductDefinition.Create(ResourceStrings.GetString(305538), ResourceStrings.GetString(305585), 20721, LoadCase.Option1, TimeSlot.Slot6, ChartFlags.ShowLabels));
                definitions.Add(20571, ProductDefinition.Create(ResourceStrings.GetString(305598), ResourceStrings.GetString(305615), 20571, LoadCase.Option1, TimeSlot.Slot3));
                definitions.Add(20572, ProductDefinition.Create(ResourceStrings.GetString(305628), ResourceStrings.GetString(305691), 20572, LoadCase.Option4, TimeSlot.Slot6));
                // Key 20574 passes Slot2 and Slot6 with LoadCase.Option1, the same slot pair that
                // key 20493 uses with Option5.
                definitions.Add(20574, ProductDefinition.Create(ResourceStrings.GetString(305704), ResourceStrings.GetString(305725), 20574, LoadCase.Option1, new TimeSlot[] { TimeSlot.Slot2, TimeSlot.Slot6 }));
                definitions.Add(20636, ProductDefinition.Create(ResourceStrings.GetString(305738), ResourceStrings.GetString(305771), 20636, LoadCase.Option1, TimeSlot.Slot2));
                definitions.Add(20635, ProductDefinition.Create(ResourceStrings.GetString(305784), ResourceStrings.GetString(305825), 20635, LoadCase.Option1, TimeSlot.Slot2));
                definitions.Add(20680, ProductDefinition.Create(ResourceStrings.GetString(305838), ResourceStrings.GetString(305859), 20680, LoadCase.Option5, TimeSlot.Slot2));
                definitions.Add(20575, ProductDefinition.Create(ResourceStrings.GetString(305872), ResourceStrings.GetString(305889), 20575, LoadCase.Option5, TimeSlot.Slot2));
                definitions.Add(20638, ProductDefinition.Create(ResourceStrings.GetString(305902), ResourceStrings.GetString(305965), 20638, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20637, ProductDefinition.Create(ResourceStrings.GetString(305978), ResourceStrings.GetString(306011), 20637, LoadCase.Option5, TimeSlot.Slot2));
                definitions.Add(20576, ProductDefinition.Create(ResourceStrings.GetString(306024), ResourceStrings.GetString(306067), 20576, LoadCase.Option0, TimeSlot.Slot2));
                // Key 22490 sits among the 2249x keys but uses a single slot, Slot2, so the key
                // value alone does not indicate which slot form an entry uses.
                definitions.Add(22490, ProductDefinition.Create(ResourceStrings.GetString(306080), ResourceStrings.GetString(306125), 22490, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20661, ProductDefinition.Create(ResourceStrings.GetString(306138), ResourceStrings.GetString(306185), 20661, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20662, ProductDefinition.Create(ResourceStrings.GetString(306198), ResourceStrings.GetString(306253), 20662, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20614, ProductDefinition.Create(ResourceStrings.GetString(306266), ResourceStrings.GetString(306293), 20614, LoadCase.Option4, TimeSlot.Slot5));
                definitions.Add(20593, ProductDefinition.Create(ResourceStrings.GetString(306306), ResourceStrings.GetString(306377), 20593, LoadCase.Option5, TimeSlot.Slot4));
                definitions.Add(20639, ProductDefinition.Create(ResourceStrings.GetString(306390), ResourceStrings.GetString(306467), 20639, LoadCase.Option5, TimeSlot.Slot2));
                definitions.Add(20669, ProductDefinition.Create(ResourceStrings.GetString(306480), ResourceStrings.GetString(306507), 20669, LoadCase.Option5, TimeSlot.Slot5));
                definitions.Add(20581, ProductDefinition.Create(ResourceStrings.GetString(306520), ResourceStrings.GetString(306551), 20581, LoadCase.Option1, TimeSlot.Slot2));
                definitions.Add(20582, ProductDefinition.Create(ResourceStrings.GetString(306564), ResourceStrings.GetString(306595), 20582, LoadCase.Option5, TimeSlot.Slot2));
                // Key 20517 repeats the Slot3 and Slot6 array with LoadCase.Option0, matching
                // 20530 and 20540 apart from its ids.
                definitions.Add(20517, ProductDefinition.Create(ResourceStrings.GetString(306608), ResourceStrings.GetString(306657), 20517, LoadCase.Option0, new TimeSlot[] { TimeSlot.Slot3, TimeSlot.Slot6 }));
                // Keys 20666 and 20665 both take AllSlots with LoadCase.Option1 and no flag. A
                // read of either sees whatever CategoryGroups.All yields when the getter runs.
                definitions.Add(20666, ProductDefinition.Create(ResourceStrings.GetString(306670), ResourceStrings.GetString(306685), 20666, LoadCase.Option1, AllSlots));
                definitions.Add(20665, ProductDefinition.Create(ResourceStrings.GetString(306698), ResourceStrings.GetString(306729), 20665, LoadCase.Option1, AllSlots));
                definitions.Add(20643, ProductDefinition.Create(ResourceStrings.GetString(306742), ResourceStrings.GetString(306773), 20643, LoadCase.Option1, TimeSlot.Slot2));
                definitions.Add(20583, ProductDefinition.Create(ResourceStrings.GetString(306786), ResourceStrings.GetString(306809), 20583, LoadCase.Option4, TimeSlot.Slot6));
                definitions.Add(20644, ProductDefinition.Create(ResourceStrings.GetString(306822), ResourceStrings.GetString(306865), 20644, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20588, ProductDefinition.Create(ResourceStrings.GetString(306878), ResourceStrings.GetString(306907), 20588, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20585, ProductDefinition.Create(ResourceStrings.GetString(306920), ResourceStrings.GetString(306955), 20585, LoadCase.Option4, TimeSlot.Slot6));
                definitions.Add(20667, ProductDefinition.Create(ResourceStrings.GetString(306968), ResourceStrings.GetString(306983), 20667, LoadCase.Option1, TimeSlot.Slot5));
                definitions.Add(20596, ProductDefinition.Create(ResourceStrings.GetString(306996), ResourceStrings.GetString(307019), 20596, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20597, ProductDefinition.Create(ResourceStrings.GetString(307032), ResourceStrings.GetString(307051), 20597, LoadCase.Option5, TimeSlot.Slot2));
                definitions.Add(20592, ProductDefinition.Create(ResourceStrings.GetString(307064), ResourceStrings.GetString(307115), 20592, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20598, ProductDefinition.Create(ResourceStrings.GetString(307128), ResourceStrings.GetString(307169), 20598, LoadCase.Option0, TimeSlot.Slot6));
                definitions.Add(20600, ProductDefinition.Create(ResourceStrings.GetString(307182), ResourceStrings.GetString(307207), 20600, LoadCase.Option4, TimeSlot.Slot2));
                // Key 20668 pairs LoadCase.Option0 with Slot5, one of the few Option0 entries that
                // uses a slot other than Slot3 or Slot6.
                definitions.Add(20668, ProductDefinition.Create(ResourceStrings.GetString(307220), ResourceStrings.GetString(307241), 20668, LoadCase.Option0, TimeSlot.Slot5));
                definitions.Add(20689, ProductDefinition.Create(ResourceStrings.GetString(307254), ResourceStrings.GetString(307285), 20689, LoadCase.Option5, TimeSlot.Slot6));
                definitions.Add(20601, ProductDefinition.Create(ResourceStrings.GetString(307298), ResourceStrings.GetString(307321), 20601, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20603, ProductDefinition.Create(ResourceStrings.GetString(307334), ResourceStrings.GetString(307349), 20603, LoadCase.Option5, TimeSlot.Slot3));
                definitions.Add(20714, ProductDefinition.Create(ResourceStrings.GetString(307362), ResourceStrings.GetString(307393), 20714, LoadCase.Option1, TimeSlot.Slot5));
                definitions.Add(20604, ProductDefinition.Create(ResourceStrings.GetString(307406), ResourceStrings.GetString(307439), 20604, LoadCase.Option4, TimeSlot.Slot6));
                // Key 20720 repeats the pattern of 22491: AllSlots, LoadCase.Option1 and
                // ChartFlags.ShowLabels.
                definitions.Add(20720, ProductDefinition.Create(ResourceStrings.GetString(307452), ResourceStrings.GetString(307491), 20720, LoadCase.Option1, AllSlots, ChartFlags.ShowLabels));
                definitions.Add(20649, ProductDefinition.Create(ResourceStrings.GetString(307504), ResourceStrings.GetString(307577), 20649, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20650, ProductDefinition.Create(ResourceStrings.GetString(307590), ResourceStrings.GetString(307669), 20650, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20648, ProductDefinition.Create(ResourceStrings.GetString(307682), ResourceStrings.GetString(307731), 20648, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20682, ProductDefinition.Create(ResourceStrings.GetString(307744), ResourceStrings.GetString(307781), 20682, LoadCase.Option4, TimeSlot.Slot5));
                // Key 22488 has the same LoadCase.Option4 and the same slot array (Slot2, Slot3,
                // Slot4 and Slot6) as 20623 but no ShowGrid flag, so the two differ only in the
                // flag and their ids.
                definitions.Add(22488, ProductDefinition.Create(ResourceStrings.GetString(307794), ResourceStrings.GetString(307855), 22488, LoadCase.Option4, new TimeSlot[] { TimeSlot.Slot2, TimeSlot.Slot3, TimeSlot.Slot4, TimeSlot.Slot6 }));
                // Keys 20486, 20527 and 20548 are three consecutive entries that each pair
                // LoadCase.Option4 with Slot3 alone.
                definitions.Add(20486, ProductDefinition.Create(ResourceStrings.GetString(307868), ResourceStrings.GetString(307897), 20486, LoadCase.Option4, TimeSlot.Slot3));
                definitions.Add(20527, ProductDefinition.Create(ResourceStrings.GetString(307910), ResourceStrings.GetString(307945), 20527, LoadCase.Option4, TimeSlot.Slot3));
                definitions.Add(20548, ProductDefinition.Create(ResourceStrings.GetString(307958), ResourceStrings.GetString(307991), 20548, LoadCase.Option4, TimeSlot.Slot3));
                definitions.Add(20610, ProductDefinition.Create(ResourceStrings.GetString(308004), ResourceStrings.GetString(308031), 20610, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20611, ProductDefinition.Create(ResourceStrings.GetString(308044), ResourceStrings.GetString(308065), 20611, LoadCase.Option4, TimeSlot.Slot2));
                definitions.Add(20612, ProductDefinition.Create(ResourceStrings.GetString(308078), ResourceStrings.GetString(308129), 20612, LoadCase.Option5, TimeSlot.Slot2));
                // The last entry added. Entries appear in no numeric order, and Dictionary
                // enumeration order is not a documented contract, so callers needing sorted output
                // must sort the keys themselves.
                definitions.Add(20651, ProductDefinition.Create(ResourceStrings.GetString(308142), ResourceStrings.GetString(308173), 20651, LoadCase.Option1, TimeSlot.Slot2));
                // The local Dictionary is returned through the IReadOnlyDictionary interface, so
                // callers see only read operations. The instance is new for this read and is not
                // held anywhere else in this class.
                return definitions;
            }
        }
    }
}
