/*
 * Names fixed six-character code strings as constants in one static class, and declares two enums
 * and a struct of a header, a digest body and four pointer-sized offsets. Nothing here runs or
 * holds state; the types only give names to values used elsewhere. Because the string fields are
 * const, each value is copied into the code that uses it at compile time and can serve as a switch
 * case label. Most values equal their field names; the five whose values start with '$' do not.
 */
using System;

namespace Routing
{
    /// <summary>
    /// Being static, the class cannot be instantiated or hold instance state, and being internal it
    /// limits even its public constants to this assembly. Comparing with these values through == or
    /// a switch is ordinal and case-sensitive, so "achare" would match none of them.
    /// </summary>
    internal static class ObjectClassCodes
    {
        /// <summary>
        /// Each value here repeats its field name exactly, so nameof(ObjectClassCodes.ACHARE) and
        /// the constant both give "ACHARE"; renaming a field without changing its value, or the
        /// reverse, breaks that match for any code that pairs names with values.
        /// </summary>
        public const string ACHARE = "ACHARE";
        public const string ACHBRT = "ACHBRT";
        public const string ADMARE = "ADMARE";
        public const string AIRARE = "AIRARE";
        public const string ARCSLN = "ARCSLN";
        public const string ASLXIS = "ASLXIS";
        public const string BCNCAR = "BCNCAR";
        public const string BCNISD = "BCNISD";
        public const string BCNLAT = "BCNLAT";
        public const string BCNSAW = "BCNSAW";
        public const string BCNSPP = "BCNSPP";
        public const string BERTHS = "BERTHS";
        public const string BOYCAR = "BOYCAR";
        public const string BOYINB = "BOYINB";
        public const string BOYISD = "BOYISD";
        public const string BOYLAT = "BOYLAT";
        public const string BOYSAW = "BOYSAW";
        public const string BOYSPP = "BOYSPP";
        public const string BRIDGE = "BRIDGE";
        public const string BUAARE = "BUAARE";
        public const string BUISGL = "BUISGL";
        public const string CANALS = "CANALS";
        public const string CANBNK = "CANBNK";
        public const string CAUSWY = "CAUSWY";
        public const string CBLARE = "CBLARE";
        public const string CBLOHD = "CBLOHD";
        public const string CBLSUB = "CBLSUB";
        public const string CGUSTA = "CGUSTA";
        public const string CHKPNT = "CHKPNT";
        public const string COALNE = "COALNE";
        public const string CONVYR = "CONVYR";
        public const string CONZNE = "CONZNE";
        public const string COSARE = "COSARE";
        public const string CRANES = "CRANES";
        public const string CTNARE = "CTNARE";
        public const string CTRPNT = "CTRPNT";
        public const string CTSARE = "CTSARE";
        public const string CURENT = "CURENT";
        public const string CUSZNE = "CUSZNE";
        public const string DAMCON = "DAMCON";
        public const string DAYMAR = "DAYMAR";
        /// <summary>
        /// Codes that share a prefix, such as DEPARE and DEPCNT, differ only in later characters,
        /// so a prefix test like StartsWith("DEP") selects several constants at once; compare whole
        /// strings to pick exactly one.
        /// </summary>
        public const string DEPARE = "DEPARE";
        public const string DEPCNT = "DEPCNT";
        public const string DISMAR = "DISMAR";
        public const string DMPGRD = "DMPGRD";
        public const string DOCARE = "DOCARE";
        public const string DRGARE = "DRGARE";
        public const string DRYDOC = "DRYDOC";
        public const string DWRTCL = "DWRTCL";
        public const string DWRTPT = "DWRTPT";
        public const string DYKCON = "DYKCON";
        public const string EXEZNE = "EXEZNE";
        public const string FAIRWY = "FAIRWY";
        public const string FERYRT = "FERYRT";
        public const string FLODOC = "FLODOC";
        public const string FNCLNE = "FNCLNE";
        public const string FOGSIG = "FOGSIG";
        public const string FORSTC = "FORSTC";
        public const string FRPARE = "FRPARE";
        public const string FSHFAC = "FSHFAC";
        public const string FSHGRD = "FSHGRD";
        public const string FSHZNE = "FSHZNE";
        public const string GATCON = "GATCON";
        public const string GRIDRN = "GRIDRN";
        public const string HRBARE = "HRBARE";
        public const string HRBFAC = "HRBFAC";
        public const string HULKES = "HULKES";
        public const string ICEARE = "ICEARE";
        public const string ICNARE = "ICNARE";
        public const string ISTZNE = "ISTZNE";
        public const string LAKARE = "LAKARE";
        public const string LAKSHR = "LAKSHR";
        public const string LIGHTS = "LIGHTS";
        public const string LITFLT = "LITFLT";
        public const string LITVES = "LITVES";
        public const string LNDARE = "LNDARE";
        public const string LNDELV = "LNDELV";
        public const string LNDMRK = "LNDMRK";
        public const string LNDRGN = "LNDRGN";
        public const string LOCMAG = "LOCMAG";
        public const string LOGPON = "LOGPON";
        public const string LOKBSN = "LOKBSN";
        public const string MAGVAR = "MAGVAR";
        public const string MARCUL = "MARCUL";
        public const string MIPARE = "MIPARE";
        public const string MORFAC = "MORFAC";
        public const string NAVLNE = "NAVLNE";
        public const string OBSTRN = "OBSTRN";
        public const string OFSPLF = "OFSPLF";
        public const string OILBAR = "OILBAR";
        public const string OSPARE = "OSPARE";
        public const string PILBOP = "PILBOP";
        public const string PILPNT = "PILPNT";
        public const string PIPARE = "PIPARE";
        public const string PIPOHD = "PIPOHD";
        public const string PIPSOL = "PIPSOL";
        public const string PONTON = "PONTON";
        public const string PRCARE = "PRCARE";
        public const string PRDARE = "PRDARE";
        public const string PYLONS = "PYLONS";
        public const string RADLNE = "RADLNE";
        public const string RADRFL = "RADRFL";
        public const string RADRNG = "RADRNG";
        public const string RADSTA = "RADSTA";
        public const string RAILWY = "RAILWY";
        public const string RAPIDS = "RAPIDS";
        public const string RCRTCL = "RCRTCL";
        public const string RCTLPT = "RCTLPT";
        public const string RDOCAL = "RDOCAL";
        public const string RDOSTA = "RDOSTA";
        public const string RECTRC = "RECTRC";
        public const string RESARE = "RESARE";
        public const string RETRFL = "RETRFL";
        public const string RIVBNK = "RIVBNK";
        public const string RIVERS = "RIVERS";
        public const string ROADWY = "ROADWY";
        public const string RSCSTA = "RSCSTA";
        public const string RTPBCN = "RTPBCN";
        public const string RUNWAY = "RUNWAY";
        public const string SBDARE = "SBDARE";
        public const string SEAARE = "SEAARE";
        public const string SILTNK = "SILTNK";
        public const string SISTAT = "SISTAT";
        public const string SISTAW = "SISTAW";
        public const string SLCONS = "SLCONS";
        public const string SLOGRD = "SLOGRD";
        public const string SLOTOP = "SLOTOP";
        public const string SMCFAC = "SMCFAC";
        public const string SNDWAV = "SNDWAV";
        public const string SOUNDG = "SOUNDG";
        public const string SPLARE = "SPLARE";
        public const string SPRING = "SPRING";
        public const string SQUARE = "SQUARE";
        public const string STSLNE = "STSLNE";
        public const string SUBTLN = "SUBTLN";
        public const string SWPARE = "SWPARE";
        public const string TESARE = "TESARE";
        public const string TIDEWY = "TIDEWY";
        public const string TOPMAR = "TOPMAR";
        public const string TSELNE = "TSELNE";
        public const string TSEZNE = "TSEZNE";
        public const string TSSBND = "TSSBND";
        public const string TSSCRS = "TSSCRS";
        public const string TSSLPT = "TSSLPT";
        public const string TSSRON = "TSSRON";
        /// <summary>
        /// Under ordinal comparison '_' (0x5F) sorts after every capital letter, so the TS_ codes
        /// come after TSSRON and, below, T_HMON comes after TWRTPT; the uppercase list keeps that
        /// ordinal order from ACHARE through WRECKS.
        /// </summary>
        public const string TS_FEB = "TS_FEB";
        public const string TS_PAD = "TS_PAD";
        public const string TS_PNH = "TS_PNH";
        public const string TS_PRH = "TS_PRH";
        public const string TS_TIS = "TS_TIS";
        public const string TUNNEL = "TUNNEL";
        public const string TWRTPT = "TWRTPT";
        public const string T_HMON = "T_HMON";
        public const string T_NHMN = "T_NHMN";
        public const string T_TIMS = "T_TIMS";
        public const string UNSARE = "UNSARE";
        public const string UWTROC = "UWTROC";
        public const string VEGATN = "VEGATN";
        public const string WATFAL = "WATFAL";
        public const string WATTUR = "WATTUR";
        public const string WEDKLP = "WEDKLP";
        public const string WRECKS = "WRECKS";
        /// <summary>
        /// NEWOBJ and every group below it stand outside the ordinal run above, so a binary search
        /// over the declared order would hold only for ACHARE to WRECKS.
        /// </summary>
        public const string NEWOBJ = "NEWOBJ";
        /// <summary>
        /// The M_ codes keep an underscore as the second character; M_CSCL is declared before
        /// M_COVR although ordinal order puts COVR first, so this group is not sorted.
        /// </summary>
        public const string M_ACCY = "M_ACCY";
        public const string M_CSCL = "M_CSCL";
        public const string M_COVR = "M_COVR";
        public const string M_HDAT = "M_HDAT";
        public const string M_HOPA = "M_HOPA";
        public const string M_NPUB = "M_NPUB";
        public const string M_NSYS = "M_NSYS";
        public const string M_PROD = "M_PROD";
        public const string M_QUAL = "M_QUAL";
        public const string M_SDAT = "M_SDAT";
        public const string M_SREL = "M_SREL";
        public const string M_UNIT = "M_UNIT";
        public const string M_VDAT = "M_VDAT";
        /// <summary>
        /// Three C_ codes with the same underscore pattern as the M_ group, declared here in
        /// ordinal order.
        /// </summary>
        public const string C_AGGR = "C_AGGR";
        public const string C_ASSO = "C_ASSO";
        public const string C_STAC = "C_STAC";
        /// <summary>
        /// C# identifiers cannot contain '$', so these five fields drop it from their names while
        /// their values keep it: nameof(ObjectClassCodes.AREAS) is "AREAS" but the constant is
        /// "$AREAS". Only these five differ from their field names, so code that maps names to
        /// values by reflection or nameof must add the '$' for them.
        /// </summary>
        public const string AREAS = "$AREAS";
        public const string COMPS = "$COMPS";
        public const string CSYMB = "$CSYMB";
        public const string LINES = "$LINES";
        public const string TEXTS = "$TEXTS";
        /// <summary>
        /// From here to watloc the codes are lowercase; ordinal, case-sensitive comparison keeps
        /// them apart from the uppercase codes, so upper-casing an input before matching would stop
        /// every code in this group from matching.
        /// </summary>
        public const string airres = "airres";
        public const string atsctl = "atsctl";
        public const string bchare = "bchare";
        public const string bchext = "bchext";
        public const string bchprf = "bchprf";
        public const string bedare = "bedare";
        public const string botmft = "botmft";
        public const string bprare = "bprare";
        public const string brgare = "brgare";
        public const string btdare = "btdare";
        public const string centre = "centre";
        public const string contct = "contct";
        public const string ctlasp = "ctlasp";
        public const string divloc = "divloc";
        public const string drpzne = "drpzne";
        public const string envare = "envare";
        public const string fshare = "fshare";
        public const string histob = "histob";
        public const string iceadv = "iceadv";
        public const string icebrg = "icebrg";
        public const string icelea = "icelea";
        public const string icelin = "icelin";
        public const string icemov = "icemov";
        public const string icepol = "icepol";
        public const string icerte = "icerte";
        public const string imgare = "imgare";
        public const string intwtr = "intwtr";
        public const string iscour = "iscour";
        public const string lndice = "lndice";
        public const string lndplc = "lndplc";
        public const string lndpnt = "lndpnt";
        public const string lndste = "lndste";
        public const string lndstp = "lndstp";
        public const string lndzne = "lndzne";
        public const string lngare = "lngare";
        public const string lsrare = "lsrare";
        public const string marman = "marman";
        public const string mcmare = "mcmare";
        public const string mexasp = "mexasp";
        public const string mindev = "mindev";
        public const string msiare = "msiare";
        /// <summary>
        /// The m_ entries follow msiare, yet under ordinal comparison '_' (0x5F) sorts before
        /// lowercase letters (from 0x61), so a sorted copy would place them before marman; this
        /// lowercase group is therefore not in ordinal order.
        /// </summary>
        public const string m_clas = "m_clas";
        public const string m_conf = "m_conf";
        public const string m_line = "m_line";
        public const string m_vers = "m_vers";
        public const string navaid = "navaid";
        public const string patare = "patare";
        public const string pfdare = "pfdare";
        public const string qroute = "qroute";
        public const string rdoare = "rdoare";
        public const string regasp = "regasp";
        public const string resloc = "resloc";
        public const string rkdare = "rkdare";
        public const string seaice = "seaice";
        public const string seddep = "seddep";
        public const string sedlay = "sedlay";
        public const string seiare = "seiare";
        public const string senanm = "senanm";
        public const string shlloc = "shlloc";
        public const string smalbo = "smalbo";
        public const string tfcrte = "tfcrte";
        public const string trfare = "trfare";
        public const string turnpt = "turnpt";
        public const string twlscr = "twlscr";
        /// <summary>
        /// Apart from the m_ entries, u_defd is the only lowercase code containing an underscore.
        /// </summary>
        public const string u_defd = "u_defd";
        public const string viewpt = "viewpt";
        public const string watloc = "watloc";
        /// <summary>
        /// These last three return to uppercase and follow the lowercase group, outside the
        /// alphabetical run that ends at WRECKS.
        /// </summary>
        public const string NOINFO = "NOINFO";
        public const string PRELNM = "PRELNM";
        public const string TEMPNM = "TEMPNM";
    }

    /// <summary>
    /// Public, unlike the codes class beside it, so it can appear in public signatures. Members run
    /// 0 to 7 without gaps; None, at 0, is what an unset field or default(ViewMode) holds, and
    /// casting 8 gives an unnamed value without error.
    /// </summary>
    public enum ViewMode
    {
        None = 0,
        Simple = 1,
        Detailed = 2,
        Grouped = 3,
        Ordered = 4,
        Filtered = 5,
        Cached = 6,
        Custom = 7,
    }

    /// <summary>
    /// Members are declared out of numeric order, which changes nothing, since only the numbers are
    /// stored. No member is 0, so default(FeatureFlags) is unnamed and prints as "0". Without
    /// [Flags] these are single values, not bits: Flag2 | Flag4 gives 6, the same as Flag6, and
    /// Flag2 | Flag5 gives 7, the same as Flag7.
    /// </summary>
    internal enum FeatureFlags
    {
        Flag7 = 7,
        Flag2 = 2,
        Flag4 = 4,
        Flag6 = 6,
        Flag9 = 9,
        Flag5 = 5,
        Flag11 = 11,
    }

    /// <summary>
    /// A struct, so assigning it or passing it by value copies the header, the body and all four
    /// offsets. C# lays struct fields out sequentially by default, so the field order here sets
    /// memory order when the struct is used with interop or unsafe code.
    /// </summary>
    internal struct RecordSegment
    {
        public SolverState Header;
        public Digest384 Body;
        /// <summary>
        /// nuint is pointer-sized, 4 bytes in a 32-bit process and 8 in a 64-bit one, so each
        /// offset's range and the struct's size depend on the process. Being unsigned, an offset
        /// cannot be negative; in an unchecked context Offset1 - Offset2 wraps to a large value
        /// when Offset2 is larger.
        /// </summary>
        public nuint Offset1;
        public nuint Offset2;
        public nuint Offset3;
        public nuint Offset4;
    }
}
