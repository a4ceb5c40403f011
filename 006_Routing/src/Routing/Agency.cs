/*
 * Maps numeric codes to country and agency descriptions stored as CountryAgencyEntry records,
 * drawing on a fixed built-in table and a replaceable dictionary of extra entries. The built-in
 * table is assembled once, during static initialization, from resource strings. It is checked for
 * duplicate codes and duplicate agency codes before it is frozen into a read-only dictionary. An
 * Agency instance holds only a code and looks nothing up until a descriptive property is first
 * read. The lookup tries the built-in table, then the extra dictionary, then a shared fallback
 * entry, and the result is cached on the instance. The extra dictionary is static and shared by
 * every instance, so changes to it affect later lookups everywhere but not instances that have
 * already cached an entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// Cheap wrapper around a code. Creating one performs no lookup and no validation, so any uint
    /// yields a usable instance, including one found in neither table. Lookup work happens on the
    /// first read of CountryName, CountryCode, AgencyName or AgencyCode.
    /// </summary>
    internal class Agency
    {
        /// <summary>
        /// The code the caller supplied. Code and ToString report this value even when the resolved
        /// entry is the fallback, whose own code is uint.MaxValue.
        /// </summary>
        private readonly uint code;
        /// <summary>
        /// Lazily filled cache of the resolved entry, null until CachedEntry is first read. Nothing
        /// clears it afterwards, so the instance keeps whatever it resolved at that moment for its
        /// whole lifetime.
        /// </summary>
        private CountryAgencyEntry entry;

        /// <summary>
        /// Only stores the code; FromCode calls this same constructor.
        /// </summary>
        internal Agency(uint code)
        {
            this.code = code;
        }

        /// <summary>
        /// Shared extra entries, consulted only after the built-in table misses. Lookups match the
        /// dictionary key, and nothing checks that key against the entry's own Code. An entry
        /// stored under a different key is found by that key, yet GetAllEntries reports it with its
        /// own Code. Static field initializers run in textual order, so this field is set before
        /// unknownEntry and entries.
        /// </summary>
        private static Dictionary<uint, CountryAgencyEntry> additionalAgencyInfoList = new Dictionary<uint, CountryAgencyEntry>();

        /// <summary>
        /// Fallback that FindEntry returns for codes found in neither table. All four text fields
        /// come from one resource string and its flag is false. A single instance is shared by
        /// every unresolved Agency. Its code uint.MaxValue never reaches callers through
        /// Agency.Code, which returns the instance's own code.
        /// </summary>
        private static readonly CountryAgencyEntry unknownEntry = new CountryAgencyEntry(uint.MaxValue, ResourceStrings.GetString(147408), ResourceStrings.GetString(147408), ResourceStrings.GetString(147408), ResourceStrings.GetString(147408), false);

        /// <summary>
        /// Built once, when the type is initialized. If BuildEntries throws, the runtime wraps the
        /// exception in a TypeInitializationException. Every later use of Agency in the same
        /// application domain then fails as well, not only the first one, so any bad row in the
        /// table disables the whole class.
        /// </summary>
        private static readonly IReadOnlyDictionary<uint, CountryAgencyEntry> entries = BuildEntries();

        /// <summary>
        /// Hands out the live dictionary rather than a copy, so callers can add or remove entries
        /// in place as well as replace it. A null assignment is accepted. After one, GetAllEntries
        /// always throws NullReferenceException. IsKnown and FindEntry also throw it, but only for
        /// codes missing from the built-in table.
        /// </summary>
        public static Dictionary<uint, CountryAgencyEntry> AdditionalAgencyInfoList
        {
            get { return additionalAgencyInfoList; }
            // Replacing the dictionary changes what later lookups see for instances that have not
            // yet cached an entry. Instances that already resolved keep the entry they found in
            // the old dictionary or the fallback.
            set { additionalAgencyInfoList = value; }
        }

        /// <summary>
        /// Keeps each table row short by passing its arguments unchanged, in the same order, to the
        /// CountryAgencyEntry constructor. The row's numeric code is the value later used as the
        /// dictionary key.
        /// </summary>
        private static CountryAgencyEntry Entry(uint code, string first, string second, string third, string fourth, bool fromS62SectionIII)
        {
            return new CountryAgencyEntry(code, first, second, third, fourth, fromS62SectionIII);
        }

        /// <summary>
        /// Shorthand for ResourceStrings.GetString so table rows stay compact; it adds no caching
        /// or fallback of its own.
        /// </summary>
        private static string S(int id)
        {
            return ResourceStrings.GetString(id);
        }

        /// <summary>
        /// Builds the row list, rejects duplicates and converts the list into a dictionary keyed by
        /// code. It runs exactly once, from the static initializer of entries. It throws rather
        /// than silently dropping rows, so a collision surfaces the first time the type is touched
        /// instead of as a wrong lookup later.
        /// </summary>
        private static IReadOnlyDictionary<uint, CountryAgencyEntry> BuildEntries()
        {
            // Each row gives a numeric code, four text values in constructor order, and the
            // FromS62SectionIII flag. Every row flagged true, and a few flagged false such as
            // 1810, passes empty strings in the first and third positions. Some rows share
            // resource ids in certain positions; 10 and 11, for example, share their first and
            // third values but differ in the second and fourth. Row order does not affect lookup,
            // but it decides which duplicate the error message reports. A new row needs both a new
            // code and an AgencyCode value unused by every other row, or type initialization
            // fails.
            List<CountryAgencyEntry> list = new List<CountryAgencyEntry>
            {
                Entry(1u, S(114901), S(114901), S(114906), S(114925), false),
                Entry(10u, S(114996), S(114996), S(115001), S(115020), false),
                Entry(11u, S(114996), S(115095), S(115001), S(115100), false),
                Entry(20u, S(115201), S(115201), S(115206), S(115221), false),
                Entry(660u, S(115274), S(115274), S(115279), S(115300), false),
                Entry(30u, S(115347), S(115347), S(115352), S(115367), false),
                Entry(40u, S(115440), S(115440), S(115445), S(115458), false),
                Entry(710u, S(115553), S(115553), S(115558), S(115593), false),
                Entry(715u, S(115553), S(115634), S(115558), S(115639), false),
                Entry(740u, S(115674), S(115674), S(115679), S(115696), false),
                Entry(50u, S(115755), S(115755), S(115760), S(115773), false),
                Entry(51u, S(115755), S(115844), S(115760), S(115849), false),
                Entry(60u, S(115880), S(115880), S(115885), S(115896), false),
                Entry(70u, S(116011), S(116011), S(116016), S(116027), false),
                Entry(71u, S(116011), S(116100), S(116016), S(116105), false),
                Entry(72u, S(116011), S(116243), S(116016), S(116248), false),
                Entry(73u, S(116011), S(116327), S(116016), S(116332), false),
                Entry(760u, S(116403), S(116403), S(116408), S(116425), false),
                Entry(590u, S(116486), S(116486), S(116491), S(116532), false),
                Entry(80u, S(116617), S(116617), S(116622), S(116637), false),
                Entry(90u, S(116698), S(116698), S(116703), S(116712), false),
                Entry(100u, S(116797), S(116797), S(116802), S(116815), false),
                Entry(110u, S(116928), S(116928), S(116933), S(116948), false),
                Entry(120u, S(117011), S(117011), S(117016), S(117045), false),
                Entry(130u, S(117106), S(117106), S(117111), S(117126), false),
                Entry(140u, S(117217), S(117217), S(117222), S(117233), false),
                Entry(870u, S(117288), S(117288), S(117293), S(117308), false),
                Entry(150u, S(117385), S(117385), S(117390), S(117399), false),
                Entry(160u, S(117502), S(117502), S(117507), S(117522), false),
                Entry(170u, S(117597), S(117597), S(117602), S(117615), false),
                Entry(905u, S(117738), S(117738), S(117743), S(117758), false),
                Entry(180u, S(117833), S(117833), S(117838), S(117853), false),
                Entry(190u, S(117954), S(117954), S(117959), S(117972), false),
                Entry(200u, S(118055), S(118055), S(118060), S(118079), false),
                Entry(201u, S(118055), S(118146), S(118060), S(118151), false),
                Entry(210u, S(118206), S(118206), S(118211), S(118226), false),
                Entry(220u, S(118269), S(118269), S(118274), S(118285), false),
                Entry(221u, S(118269), S(118354), S(118274), S(118359), false),
                Entry(230u, S(114099), S(114099), S(118400), S(118419), false),
                Entry(990u, S(118494), S(118494), S(118499), S(118514), false),
                Entry(240u, S(118569), S(118569), S(118574), S(118615), false),
                Entry(250u, S(118690), S(118690), S(118695), S(118706), false),
                Entry(1010u, S(118785), S(118785), S(118790), S(118805), false),
                Entry(260u, S(118862), S(118862), S(118867), S(118878), false),
                Entry(270u, S(118987), S(118987), S(118992), S(115300), false),
                Entry(280u, S(119021), S(119021), S(119026), S(119057), false),
                Entry(1050u, S(119154), S(119154), S(119159), S(119172), false),
                Entry(1060u, S(119225), S(119225), S(119230), S(119243), false),
                Entry(290u, S(119310), S(119310), S(119315), S(119332), false),
                Entry(1140u, S(119389), S(119389), S(119394), S(119405), false),
                Entry(1170u, S(119528), S(119528), S(119533), S(119552), false),
                Entry(1180u, S(119647), S(119647), S(119652), S(119665), false),
                Entry(300u, S(119887), S(119887), S(119892), S(119905), false),
                Entry(1226u, S(119970), S(119975), S(119980), S(120001), false),
                Entry(1225u, S(119970), S(119970), S(119980), S(120090), false),
                Entry(1200u, S(120167), S(120167), S(120172), S(120187), false),
                Entry(1210u, S(120314), S(120314), S(120319), S(120340), false),
                Entry(1220u, S(120451), S(120451), S(120456), S(120471), false),
                Entry(310u, S(120550), S(120550), S(120555), S(120578), false),
                Entry(320u, S(120675), S(120675), S(120680), S(120703), false),
                Entry(321u, S(120675), S(114165), S(120680), S(120865), false),
                Entry(330u, S(120936), S(120936), S(120941), S(120956), false),
                Entry(340u, S(121023), S(121023), S(121028), S(121041), false),
                Entry(341u, S(121023), S(7625), S(121028), S(121102), false),
                Entry(342u, S(121023), S(7630), S(121028), S(121149), false),
                Entry(350u, S(121184), S(121184), S(121189), S(121198), false),
                Entry(360u, S(121257), S(121257), S(121262), S(121279), false),
                Entry(370u, S(121344), S(121344), S(121349), S(121382), false),
                Entry(380u, S(121509), S(121509), S(121514), S(121523), false),
                Entry(390u, S(121610), S(121610), S(121615), S(121638), false),
                Entry(400u, S(121814), S(121814), S(121819), S(121832), false),
                Entry(401u, S(121814), S(121873), S(121819), S(121878), false),
                Entry(410u, S(121951), S(121951), S(121956), S(121973), false),
                Entry(1290u, S(122050), S(122050), S(122055), S(122066), false),
                Entry(1300u, S(122187), S(122187), S(122192), S(122207), false),
                Entry(420u, S(122268), S(122268), S(122273), S(122310), false),
                Entry(425u, S(122268), S(122413), S(122273), S(122418), false),
                Entry(1360u, S(122507), S(122507), S(122512), S(122537), false),
                Entry(1365u, S(122507), S(122628), S(122512), S(122633), false),
                Entry(580u, S(122704), S(122704), S(122709), S(122722), false),
                Entry(430u, S(122797), S(122797), S(122802), S(122821), false),
                Entry(1400u, S(122938), S(122938), S(122943), S(122960), false),
                Entry(440u, S(123037), S(123037), S(123042), S(123087), false),
                Entry(450u, S(123180), S(123180), S(123185), S(123196), false),
                Entry(460u, S(123279), S(123279), S(123284), S(123303), false),
                Entry(470u, S(123495), S(123495), S(123500), S(123517), false),
                Entry(480u, S(123588), S(123588), S(123593), S(123606), false),
                Entry(490u, S(123701), S(123701), S(123706), S(123747), false),
                Entry(500u, S(123804), S(123804), S(123809), S(123826), false),
                Entry(505u, S(123907), S(123907), S(123912), S(123923), false),
                Entry(510u, S(123968), S(123968), S(123973), S(124008), false),
                Entry(1470u, S(124079), S(124079), S(124084), S(124099), false),
                Entry(520u, S(124222), S(124222), S(124227), S(124240), false),
                Entry(540u, S(3211), S(3211), S(124446), S(124451), false),
                Entry(1490u, S(124520), S(124520), S(124525), S(124540), false),
                Entry(530u, S(124615), S(124615), S(124620), S(119172), false),
                Entry(560u, S(124661), S(124661), S(124666), S(124681), false),
                Entry(550u, S(124829), S(124829), S(124834), S(124841), false),
                Entry(551u, S(124829), S(125045), S(124834), S(125050), false),
                Entry(552u, S(124829), S(125186), S(124834), S(125191), false),
                Entry(553u, S(124829), S(125314), S(124834), S(125319), false),
                Entry(570u, S(125392), S(125392), S(125397), S(125416), false),
                Entry(1510u, S(125574), S(125574), S(125579), S(125596), false),
                Entry(1511u, S(125574), S(125659), S(125579), S(125664), false),
                Entry(1512u, S(125574), S(125739), S(125579), S(125744), false),
                Entry(1810u, "", S(125819), "", S(125824), false),
                Entry(2010u, "", S(125915), "", S(125920), false),
                Entry(2040u, "", S(126148), "", S(126153), false),
                Entry(600u, S(126234), S(126234), S(126239), S(126254), false),
                Entry(620u, S(126313), S(126313), S(126318), S(126331), false),
                Entry(625u, S(126350), S(126350), S(126355), S(126372), false),
                Entry(630u, S(126481), S(126481), S(126486), S(126525), false),
                Entry(640u, S(126594), S(126594), S(126599), S(126610), false),
                Entry(645u, S(126689), S(126689), S(126694), S(126715), false),
                Entry(650u, S(126746), S(126746), S(126751), S(126766), false),
                Entry(670u, S(126869), S(126869), S(126874), S(126891), false),
                Entry(680u, S(126926), S(126926), S(126931), S(126944), false),
                Entry(690u, S(126987), S(126987), S(126992), S(127003), false),
                Entry(695u, S(127096), S(127096), S(127101), S(127116), false),
                Entry(700u, S(127201), S(127201), S(127206), S(127221), false),
                Entry(705u, S(127330), S(127330), S(127335), S(127380), false),
                Entry(720u, S(127427), S(127427), S(127432), S(127449), false),
                Entry(730u, S(127550), S(127550), S(127555), S(127572), false),
                Entry(750u, S(127665), S(127665), S(127670), S(127691), false),
                Entry(770u, S(127766), S(127766), S(127771), S(127786), false),
                Entry(780u, S(127805), S(127805), S(127810), S(127841), false),
                Entry(790u, S(127900), S(127900), S(127905), S(127930), false),
                Entry(800u, S(128035), S(128035), S(128040), S(128061), false),
                Entry(810u, S(128132), S(128132), S(128137), S(128164), false),
                Entry(820u, S(128255), S(128255), S(128260), S(128277), false),
                Entry(830u, S(128433), S(128433), S(128438), S(126331), false),
                Entry(840u, S(128455), S(128455), S(128460), S(128483), false),
                Entry(850u, S(128675), S(128675), S(128680), S(128715), false),
                Entry(860u, S(128806), S(128806), S(128811), S(128826), false),
                Entry(880u, S(128887), S(128887), S(128892), S(128909), false),
                Entry(890u, S(129045), S(129045), S(129050), S(129061), false),
                Entry(900u, S(129144), S(129144), S(129149), S(129162), false),
                Entry(910u, S(129207), S(129207), S(129212), S(129223), false),
                Entry(920u, S(129292), S(129292), S(129297), S(129312), false),
                Entry(930u, S(129359), S(129359), S(129364), S(129377), false),
                Entry(940u, S(129426), S(129426), S(129431), S(129458), false),
                Entry(950u, S(129539), S(129539), S(129544), S(129557), false),
                Entry(960u, S(129666), S(129666), S(129671), S(129682), false),
                Entry(970u, S(129765), S(129765), S(129770), S(129787), false),
                Entry(980u, S(129840), S(129840), S(129845), S(129854), false),
                Entry(1000u, S(129955), S(129955), S(129960), S(129973), false),
                Entry(1001u, S(129955), S(130046), S(129960), S(130051), false),
                Entry(1002u, S(129955), S(130084), S(129960), S(130089), false),
                Entry(1020u, S(130112), S(130112), S(130117), S(130130), false),
                Entry(1030u, S(130189), S(130189), S(130194), S(130205), false),
                Entry(1040u, S(130284), S(130284), S(130289), S(130306), false),
                Entry(1070u, S(130387), S(130387), S(130392), S(130407), false),
                Entry(1080u, S(130480), S(130480), S(130485), S(130500), false),
                Entry(1090u, S(130571), S(130571), S(130576), S(126331), false),
                Entry(1100u, S(130621), S(130621), S(130626), S(130645), false),
                Entry(1110u, S(130728), S(130728), S(130733), S(130754), false),
                Entry(1120u, S(130851), S(130851), S(130856), S(130869), false),
                Entry(1121u, S(130851), S(130918), S(130856), S(130923), false),
                Entry(1130u, S(130958), S(130958), S(130963), S(130980), false),
                Entry(1150u, S(131065), S(131065), S(131070), S(131103), false),
                Entry(1160u, S(131178), S(131178), S(131183), S(131204), false),
                Entry(1190u, S(131271), S(131271), S(131276), S(126331), false),
                Entry(1197u, S(125915), S(131341), S(131346), S(131367), false),
                Entry(1230u, S(131418), S(131418), S(131423), S(131438), false),
                Entry(1240u, S(131535), S(131535), S(131540), S(131551), false),
                Entry(1250u, S(131606), S(131606), S(131611), S(131630), false),
                Entry(1255u, S(131864), S(131864), S(131869), S(131878), false),
                Entry(1260u, S(131929), S(131929), S(131934), S(131945), false),
                Entry(1270u, S(131998), S(131998), S(132003), S(132016), false),
                Entry(1280u, S(132079), S(132079), S(132084), S(132101), false),
                Entry(1310u, S(132253), S(132253), S(132258), S(132301), false),
                Entry(1320u, S(132426), S(132426), S(132431), S(132454), false),
                Entry(1330u, S(132594), S(132594), S(132599), S(132664), false),
                Entry(1340u, S(132737), S(132737), S(132742), S(132753), false),
                Entry(1350u, S(132856), S(132856), S(132861), S(126331), false),
                Entry(1370u, S(132904), S(132904), S(132909), S(132924), false),
                Entry(1380u, S(133051), S(133051), S(133056), S(133077), false),
                Entry(1390u, S(133186), S(133186), S(133191), S(133216), false),
                Entry(1410u, S(133350), S(133350), S(133355), S(133386), false),
                Entry(1420u, S(133473), S(133473), S(133478), S(133493), false),
                Entry(1430u, S(133546), S(133546), S(133551), S(115639), false),
                Entry(1440u, S(133562), S(133562), S(133567), S(133584), false),
                Entry(1441u, S(133562), S(133826), S(133567), S(133831), false),
                Entry(755u, S(133892), S(133892), S(133897), S(133934), false),
                Entry(1450u, S(133969), S(133969), S(133974), S(133983), false),
                Entry(1460u, S(134064), S(134064), S(134069), S(126331), false),
                Entry(1475u, S(134084), S(134084), S(134089), S(133934), false),
                Entry(1480u, S(134134), S(134134), S(134139), S(134152), false),
                Entry(1485u, S(134241), S(134241), S(134246), S(134259), false),
                Entry(1500u, S(134334), S(134334), S(134339), S(134354), false),
                Entry(1520u, S(134405), S(134405), S(134410), S(134421), false),
                Entry(16203u, "", S(134567), "", S(134572), true),
                Entry(36363u, "", S(134613), "", S(134618), true),
                Entry(20316u, "", S(134639), "", S(134644), true),
                Entry(15163u, "", S(134703), "", S(134708), true),
                Entry(16038u, "", S(134755), "", S(134760), true),
                Entry(27242u, "", S(134805), "", S(134810), true),
                Entry(23130u, "", S(134819), "", S(134824), true),
                Entry(7453u, "", S(134911), "", S(134916), true),
                Entry(1600u, "", S(135005), "", S(135010), true),
                Entry(6682u, "", S(135089), "", S(135094), true),
                Entry(19018u, "", S(135107), "", S(135112), true),
                Entry(44444u, "", S(135396), "", S(135401), true),
                Entry(36376u, "", S(135474), "", S(135479), true),
                Entry(32328u, "", S(135522), "", S(135527), true),
                Entry(7980u, "", S(135659), "", S(135664), true),
                Entry(31354u, "", S(135735), "", S(135740), true),
                Entry(10794u, "", S(135851), "", S(135856), true),
                Entry(14906u, "", S(135945), "", S(135950), true),
                Entry(19275u, "", S(136065), "", S(136070), true),
                Entry(3817u, "", S(136109), "", S(136114), true),
                Entry(24181u, "", S(136143), "", S(136148), true),
                Entry(11051u, "", S(136199), "", S(136204), true),
                Entry(12083u, "", S(136281), "", S(136286), true),
                Entry(20323u, "", S(136297), "", S(136302), true),
                Entry(27499u, "", S(136327), "", S(136332), true),
                Entry(7968u, "", S(136371), "", S(136376), true),
                Entry(20306u, "", S(136417), "", S(136422), true),
                Entry(7196u, "", S(136463), "", S(136468), true),
                Entry(20318u, "", S(136479), "", S(136484), true),
                Entry(32652u, "", S(136664), "", S(136669), true),
                Entry(7974u, "", S(136728), "", S(136733), true),
                Entry(11973u, "", S(136768), "", S(136773), true),
                Entry(32298u, "", S(136806), "", S(136811), true),
                Entry(40092u, "", S(136842), "", S(136847), true),
                Entry(39578u, "", S(136878), "", S(136883), true),
                Entry(1620u, "", S(136908), "", S(136913), true),
                Entry(15420u, "", S(136984), "", S(136989), true),
                Entry(44445u, "", S(137060), "", S(137065), true),
                Entry(23644u, "", S(137088), "", S(137093), true),
                Entry(44446u, "", S(137134), "", S(137139), true),
                Entry(42003u, "", S(137154), "", S(137159), true),
                Entry(15934u, "", S(137278), "", S(137283), true),
                Entry(1640u, "", S(137423), "", S(137428), true),
                Entry(12055u, "", S(137517), "", S(137522), true),
                Entry(12097u, "", S(137547), "", S(137552), true),
                Entry(7982u, "", S(137577), "", S(137582), true),
                Entry(20046u, "", S(137671), "", S(137676), true),
                Entry(11822u, "", S(137771), "", S(137776), true),
                Entry(1650u, "", S(137805), "", S(137810), true),
                Entry(1660u, "", S(137873), "", S(137878), true),
                Entry(24418u, "", S(137951), "", S(137956), true),
                Entry(20320u, "", S(138025), "", S(138030), true),
                Entry(1680u, "", S(138145), "", S(138150), true),
                Entry(16191u, "", S(138229), "", S(138234), true),
                Entry(1670u, "", S(138259), "", S(138264), true),
                Entry(7967u, "", S(138331), "", S(138336), true),
                Entry(16035u, "", S(138423), "", S(138428), true),
                Entry(20122u, "", S(138461), "", S(138466), true),
                Entry(27756u, "", S(138479), "", S(138484), true),
                Entry(40865u, "", S(138533), "", S(138538), true),
                Entry(12061u, "", S(138583), "", S(138588), true),
                Entry(28266u, "", S(138641), "", S(138646), true),
                Entry(24422u, "", S(138729), "", S(138734), true),
                Entry(16193u, "", S(138839), "", S(138844), true),
                Entry(16194u, "", S(138869), "", S(138874), true),
                Entry(1630u, "", S(138883), "", S(138888), true),
                Entry(11308u, "", S(138965), "", S(138970), true),
                Entry(32321u, "", S(139003), "", S(139008), true),
                Entry(12056u, "", S(139109), "", S(139114), true),
                Entry(1850u, "", S(139167), "", S(139172), true),
                Entry(1700u, "", S(139257), "", S(139262), true),
                Entry(1710u, "", S(139335), "", S(139340), true),
                Entry(1720u, "", S(139447), "", S(139452), true),
                Entry(1730u, "", S(139555), "", S(139560), true),
                Entry(1690u, "", S(139655), "", S(139660), true),
                Entry(1750u, "", S(139729), "", S(139734), true),
                Entry(1740u, "", S(139815), "", S(139820), true),
                Entry(2030u, "", S(139897), "", S(139902), true),
                Entry(1760u, "", S(139977), "", S(139982), true),
                Entry(1770u, "", S(140049), "", S(140054), true),
                Entry(1780u, "", S(140208), "", S(140213), true),
                Entry(1790u, "", S(140298), "", S(140303), true),
                Entry(1800u, "", S(140386), "", S(140391), true),
                Entry(1820u, "", S(140456), "", S(140461), true),
                Entry(1830u, "", S(140522), "", S(140527), true),
                Entry(1840u, "", S(140598), "", S(140603), true),
                Entry(1860u, "", S(140694), "", S(140699), true),
                Entry(1610u, "", S(140792), "", S(140797), true),
                Entry(1870u, "", S(140882), "", S(140887), true),
                Entry(1880u, "", S(141006), "", S(141011), true),
                Entry(1890u, "", S(141086), "", S(141091), true),
                Entry(1900u, "", S(141182), "", S(141187), true),
                Entry(7987u, "", S(141276), "", S(141281), true),
                Entry(12084u, "", S(141350), "", S(141355), true),
                Entry(7972u, "", S(141374), "", S(141379), true),
                Entry(35466u, "", S(141422), "", S(141427), true),
                Entry(12099u, "", S(141496), "", S(141501), true),
                Entry(7973u, "", S(141602), "", S(141607), true),
                Entry(32264u, "", S(141636), "", S(141641), true),
                Entry(12060u, "", S(141660), "", S(141665), true),
                Entry(42000u, "", S(141760), "", S(141765), true),
                Entry(32320u, "", S(141802), "", S(141807), true),
                Entry(20315u, "", S(141858), "", S(141863), true),
                Entry(20311u, "", S(141912), "", S(141917), true),
                Entry(39624u, "", S(141942), "", S(141947), true),
                Entry(7975u, "", S(142050), "", S(142055), true),
                Entry(7970u, "", S(142122), "", S(142127), true),
                Entry(7971u, "", S(142160), "", S(142165), true),
                Entry(28233u, "", S(142234), "", S(142239), true),
                Entry(24423u, "", S(142258), "", S(142263), true),
                Entry(40883u, "", S(142286), "", S(142291), true),
                Entry(7985u, "", S(142318), "", S(142323), true),
                Entry(32655u, "", S(142362), "", S(142367), true),
                Entry(16200u, "", S(142402), "", S(142407), true),
                Entry(7976u, "", S(142444), "", S(142449), true),
                Entry(1910u, "", S(142492), "", S(142497), true),
                Entry(20317u, "", S(142578), "", S(142583), true),
                Entry(3878u, "", S(142624), "", S(142629), true),
                Entry(7969u, "", S(142658), "", S(142663), true),
                Entry(1920u, "", S(142754), "", S(142759), true),
                Entry(28243u, "", S(142854), "", S(142859), true),
                Entry(42001u, "", S(142904), "", S(142909), true),
                Entry(16201u, "", S(142926), "", S(142931), true),
                Entry(32323u, "", S(143008), "", S(143013), true),
                Entry(32641u, "", S(143032), "", S(143037), true),
                Entry(12063u, "", S(143098), "", S(143103), true),
                Entry(7977u, "", S(143134), "", S(143139), true),
                Entry(12065u, "", S(143188), "", S(143193), true),
                Entry(2020u, "", S(143228), "", S(143233), true),
                Entry(16012u, "", S(143316), "", S(143321), true),
                Entry(12004u, "", S(143442), "", S(143447), true),
                Entry(7978u, "", S(143472), "", S(143477), true),
                Entry(1930u, "", S(143534), "", S(143539), true),
                Entry(19532u, "", S(143636), "", S(143641), true),
                Entry(7979u, "", S(143718), "", S(143723), true),
                Entry(24158u, "", S(143754), "", S(143759), true),
                Entry(24425u, "", S(143848), "", S(143853), true),
                Entry(16204u, "", S(143900), "", S(143905), true),
                Entry(1940u, "", S(143984), "", S(143989), true),
                Entry(24168u, "", S(144076), "", S(144081), true),
                Entry(35980u, "", S(144116), "", S(144121), true),
                Entry(31868u, "", S(144146), "", S(144151), true),
                Entry(20127u, "", S(144188), "", S(144193), true),
                Entry(40876u, "", S(144222), "", S(144227), true),
                Entry(12079u, "", S(144288), "", S(144293), true),
                Entry(24427u, "", S(144382), "", S(144387), true),
                Entry(11565u, "", S(144657), "", S(144662), true),
                Entry(42005u, "", S(144711), "", S(144716), true),
                Entry(24455u, "", S(144743), "", S(144748), true),
                Entry(7986u, "", S(144775), "", S(144780), true),
                Entry(32653u, "", S(144827), "", S(144832), true),
                Entry(7710u, "", S(144853), "", S(144858), true),
                Entry(42002u, "", S(144895), "", S(144900), true),
                Entry(32651u, "", S(145007), "", S(145012), true),
                Entry(1950u, "", S(145125), "", S(145130), true),
                Entry(42004u, "", S(145179), "", S(145184), true),
                Entry(12095u, "", S(145309), "", S(145314), true),
                Entry(7983u, "", S(145419), "", S(145424), true),
                Entry(16207u, "", S(145543), "", S(145548), true),
                Entry(12093u, "", S(145637), "", S(145642), true),
                Entry(40877u, "", S(145671), "", S(145676), true),
                Entry(16205u, "", S(145723), "", S(145728), true),
                Entry(16199u, "", S(145779), "", S(145784), true),
                Entry(28542u, "", S(145821), "", S(145826), true),
                Entry(7981u, "", S(145943), "", S(145948), true),
                Entry(0u, "", S(145999), "", S(146004), true),
                Entry(12094u, "", S(146063), "", S(146068), true),
                Entry(24430u, "", S(146097), "", S(146102), true),
                Entry(1970u, "", S(146153), "", S(146158), true),
                Entry(16206u, "", S(146277), "", S(146282), true),
                Entry(12096u, "", S(146385), "", S(146390), true),
                Entry(43456u, "", S(146509), "", S(146514), true),
                Entry(20319u, "", S(146555), "", S(146560), true),
                Entry(7984u, "", S(146625), "", S(146630), true),
                Entry(24203u, "", S(146749), "", S(146754), true),
                Entry(24432u, "", S(146881), "", S(146886), true),
                Entry(16208u, "", S(147007), "", S(147012), true),
                Entry(32656u, "", S(147065), "", S(147070), true),
                Entry(1960u, "", S(147117), "", S(147122), true)
            };

            // Numeric codes that occur in more than one row. The query is lazy: nothing is grouped
            // until Any below runs, and First repeats the grouping. GroupBy yields groups in order
            // of each key's first appearance. For example, if two rows used 10u, the group for 10
            // would have a count of 2, and the message would end with 10.
            IEnumerable<uint> duplicateCodes = list
                .GroupBy(e => e.Code)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key);
            // Same check applied to the AgencyCode strings of the built entries. It catches two
            // different numeric codes that carry identical agency-code text, which the code check
            // above cannot see. Grouping uses default string equality, so values that differ only
            // in letter case count as distinct.
            IEnumerable<string> duplicateAgencyCodes = list
                .GroupBy(e => e.AgencyCode)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key);

            // Numeric duplicates are checked first. A table with both kinds of duplicates
            // therefore reports only the numeric one, and the agency-code collision is seen only
            // after that is resolved. The message is a resource-string prefix followed by the
            // first offending code in row order.
            if (duplicateCodes.Any())
            {
                throw new Exception(ResourceStrings.GetString(147189) + duplicateCodes.First());
            }
            // Reached only when every numeric code is unique. The message likewise appends the
            // first duplicated agency-code string in row order.
            if (duplicateAgencyCodes.Any())
            {
                throw new Exception(ResourceStrings.GetString(147252) + duplicateAgencyCodes.First());
            }
            // Both checks have passed, so ToDictionary cannot meet a duplicate key here. The field
            // stores the result behind IReadOnlyDictionary, which offers no add or remove members.
            return list.ToDictionary(e => e.Code, e => e);
        }

        /// <summary>
        /// Returns built-in entries followed by extra entries. Each side is copied into a list when
        /// the method is called, so the returned sequence keeps reading those copies even if the
        /// extra dictionary later changes. The Concat itself is lazy but reads only the copies. A
        /// code present in both tables appears twice here, although FindEntry only ever returns the
        /// built-in one. The shared fallback entry is never included.
        /// </summary>
        public static IEnumerable<CountryAgencyEntry> GetAllEntries()
        {
            return entries.Values.ToList().Concat(AdditionalAgencyInfoList.Values.ToList());
        }

        /// <summary>
        /// Equivalent to calling the constructor. Each call returns a fresh instance with an empty
        /// cache, so two instances for the same code can resolve differently if the extra
        /// dictionary changes between their first property reads.
        /// </summary>
        public static Agency FromCode(uint code)
        {
            return new Agency(code);
        }

        /// <summary>
        /// Always the constructor argument, because the backing field is readonly and set only
        /// there.
        /// </summary>
        public uint Code
        {
            get { return code; }
        }

        /// <summary>
        /// True when the code appears in either table. Unlike the descriptive properties, it checks
        /// the tables on every read and ignores the cache. For example, an instance that cached the
        /// fallback reports true here once its code is added to the extra dictionary, while
        /// CountryName still returns the fallback text.
        /// </summary>
        public bool IsKnown
        {
            get
            {
                // Built-in table first; the extra dictionary is consulted only when the built-in
                // table misses, and its answer decides the result.
                if (!entries.ContainsKey(code))
                {
                    return AdditionalAgencyInfoList.ContainsKey(code);
                }
                return true;
            }
        }

        /// <summary>
        /// True only for codes in the built-in table whose row was built with false. Codes known
        /// only through the extra dictionary report false whatever their entry's flag says, and so
        /// do unknown codes. Example: 1u was built with false, so it reports true; 16203u was built
        /// with true, so it reports false.
        /// </summary>
        public bool IsStandard
        {
            get
            {
                // Only the built-in table counts here, so an extra entry can never be reported as
                // standard.
                if (!entries.ContainsKey(code))
                {
                    return false;
                }
                // Negation of the row's flag: rows created with true in BuildEntries are treated
                // as non-standard.
                return !entries[code].FromS62SectionIII;
            }
        }

        /// <summary>
        /// Resolution order behind every descriptive property: built-in table, then extra
        /// dictionary, then fallback. Because the built-in table is checked first, putting a code
        /// it already holds into the extra dictionary has no effect on lookups.
        /// </summary>
        private CountryAgencyEntry FindEntry()
        {
            // ContainsKey followed by the indexer performs two hash lookups. The result matches a
            // single TryGetValue, because the built-in dictionary never changes after
            // initialization.
            if (entries.ContainsKey(code))
            {
                return entries[code];
            }
            // Reached only for codes missing from the built-in table; this is the single place
            // where the extra dictionary's contents shape what an instance reports.
            if (AdditionalAgencyInfoList.ContainsKey(code))
            {
                return AdditionalAgencyInfoList[code];
            }
            // Shared fallback for codes in neither table. CachedEntry stores it like any other
            // entry, so adding the code to the extra dictionary afterwards does not update this
            // instance.
            return unknownEntry;
        }

        /// <summary>
        /// The first read calls FindEntry and stores its result in entry. Later reads return the
        /// stored entry without touching either table, which makes the four descriptive properties
        /// consistent with one another for the life of the instance.
        /// </summary>
        private CountryAgencyEntry CachedEntry
        {
            get
            {
                // The null test is the only cache guard. Once entry holds the fallback or a real
                // entry, FindEntry does not run again for this instance.
                if (entry == null)
                {
                    entry = FindEntry();
                }
                return entry;
            }
        }

        /// <summary>
        /// Each descriptive property forwards to the cached entry. Whichever of the four is read
        /// first fixes the entry for all of them.
        /// </summary>
        public string CountryName
        {
            get { return CachedEntry.CountryName; }
        }

        /// <summary>
        /// For an unknown code this returns the same fallback string as the other three descriptive
        /// properties.
        /// </summary>
        public string CountryCode
        {
            get { return CachedEntry.CountryCode; }
        }

        /// <summary>
        /// DisplayName returns this value for every code except 1810.
        /// </summary>
        public string AgencyName
        {
            get { return CachedEntry.AgencyName; }
        }

        /// <summary>
        /// Text value of the resolved entry. BuildEntries requires it to be unique among built-in
        /// rows, but values in the extra dictionary are not checked against anything.
        /// </summary>
        public string AgencyCode
        {
            get { return CachedEntry.AgencyCode; }
        }

        /// <summary>
        /// Produces the code, a separator, AgencyCode, a separator and AgencyName, optionally
        /// followed by a country part. Reading AgencyCode here triggers the cached lookup, so
        /// calling ToString first fixes the entry just as a property read would.
        /// </summary>
        public override string ToString()
        {
            // Starts from the instance's own code, not the entry's. An unknown code therefore
            // prints as itself rather than uint.MaxValue, followed by the fallback text twice.
            string text = Code + ResourceStrings.GetString(9898) + AgencyCode + ResourceStrings.GetString(14363) + AgencyName;
            // The country part is added when at least one of CountryCode or CountryName is
            // non-empty. When both are null or empty it is left out completely, so the output has
            // no empty country fields or trailing separators.
            if (!string.IsNullOrEmpty(CountryCode) || !string.IsNullOrEmpty(CountryName))
            {
                text = text + ResourceStrings.GetString(21617) + CountryCode + ResourceStrings.GetString(14363) + CountryName + ResourceStrings.GetString(15645);
            }
            // When the country part is added, it wraps CountryCode and CountryName between
            // resource-string delimiters, in the same code-then-name order used for the agency
            // part.
            return text;
        }

        /// <summary>
        /// Same as AgencyName except for code 1810, which returns a dedicated resource string. The
        /// test uses the instance's own code rather than the resolved entry, so for 1810 the cache
        /// is not filled and neither table is consulted.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Compared against the stored code only, so this override holds even if an
                // extra-dictionary entry for 1810 existed; the built-in row for 1810 would win in
                // any case.
                if (code == 1810u)
                {
                    return ResourceStrings.GetString(147329);
                }
                return AgencyName;
            }
        }
    }
}
