/*
 * Keeps a static master list of region entries and hands out per-use catalogs holding independent
 * clones of them, together with two routing flags read from EmbeddedData2 when each catalog is
 * built. It also offers a lazily built list of the distinct non-empty entry codes for membership
 * checks, and a fixed static table of named rules that maps each short code to a list of code
 * strings. Entries must be assigned before CloneEntries or ContainsCode is first called.
 */
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal class RouteCatalog
    {
        /// <summary>
        /// Shared by every catalog; CloneEntries and ContainsCode iterate it and throw
        /// NullReferenceException while it is still null.
        /// </summary>
        internal static List<RegionEntry> Entries;
        public IEnumerable<RegionEntry> Filters
        {
            get { return filters; }
        }
        private readonly List<RegionEntry> filters;
        /// <summary>
        /// Both views return the same list as Filters, not separate collections.
        /// </summary>
        public IEnumerable<RegionEntry> Regions => filters;
        public IEnumerable<RegionEntry> RoutingPoints => filters;

        /// <summary>
        /// The constructor is private, so catalogs come only from CloneEntries, and each new
        /// catalog reads the two flags afresh.
        /// </summary>
        private RouteCatalog()
        {
            filters = new List<RegionEntry>();

            UseEnvNavRegRouting = EmbeddedData2.ReadInt32(1182) != 0;
            UseAntiPiracyRouting = EmbeddedData2.ReadInt32(1186) != 0;
        }

        /// <summary>
        /// Each entry is cloned, so opening or closing entries in one catalog does not alter
        /// Entries or other catalogs.
        /// </summary>
        internal static RouteCatalog CloneEntries()
        {
            var _pf = new RouteCatalog();

            foreach (var _f in Entries)
            {
                _pf.filters.Add(_f.Clone());
            }

            return _pf;
        }

        /// <summary>
        /// Filled once on the first ContainsCode call and never rebuilt, so entries added to
        /// Entries later are not seen.
        /// </summary>
        private static List<string> codeCache = null;

        public static bool ContainsCode(string code)
        {
            if (null == codeCache)
                codeCache = Entries.Select(f => f.Code).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();

            // Null and empty codes were filtered out, so ContainsCode(null) and ContainsCode("")
            // return false.
            return codeCache.Any(c => c == code);
        }

        public bool UseEnvNavRegRouting { get; set; }
        public bool UseAntiPiracyRouting { get; set; }

        public class RouteRule
        {
            private string shortCode;
            public string ShortCode
            {
                get { return shortCode; }
                set { shortCode = value; }
            }
            private string name;
            public string Name
            {
                get { return name; }
                set { name = value; }
            }
            /// <summary>
            /// Stays null unless set in an initializer, as every entry of Rules does.
            /// </summary>
            public List<string> Codes;
        }

        public static readonly List<RouteRule> Rules = new List<RouteRule>()
        {
            new RouteRule()
                    {
                        ShortCode = "encounteringDailyInflation",
                        Name = "Encountering Daily Inflation",
                        Codes = new List<string>(){ "076371", "05x000"}
                    },
            new RouteRule()
                    {
                        ShortCode = "techAtWork",
                        Name = "Tech At Work",
                        Codes = new List<string>(){ "09x000", "13x000"}
                    },
            new RouteRule()
                    {
                        ShortCode = "101Ideas",
                        Name = "101 Ideas",
                        Codes = new List<string>(){ "18x000", "23x000"}
                    },

             new RouteRule()
                    {
                        ShortCode = "deliverToOwners",
                        Name = "Deliver To Owners",
                        Codes = new List<string>(){ "694607", "706835", "701051", "611325"}
                    
                    },
             new RouteRule()
                    {
                        ShortCode = "nuclearByProducts",
                        Name = "Nuclear By-Products",
                        Codes = new List<string>(){ "646206", "643204", "63x000", "651234", "651014","642742", "642090"}
                    },
            new RouteRule()
                    {
                        ShortCode ="neverBreakBad",
                        Name = "Never Break Bad",
                        Codes = new List<string>(){ "604445", "057453", "05x000"}
                    },
        };

        public static System.Collections.Generic.List<string> GetRuleCodes(string q)
        {
            // Single throws InvalidOperationException when no rule, or more than one, has this
            // short code, so HasRule can be used to check first. The returned list is the rule's
            // own, so changes to it alter Rules.
            return Rules.Single(m => m.ShortCode == q).Codes;
        }

        public static bool HasRule(string q)
        {
            return Rules.Any(m => m.ShortCode == q);
        }

        internal static List<RouteCatalog.RouteRule> GetRules()
        {
            return Rules;
        }
    }
}
