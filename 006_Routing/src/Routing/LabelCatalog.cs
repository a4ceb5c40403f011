/*
 * Gives twelve text labels through read-only properties, each fetched from ResourceStrings by a
 * fixed integer key, and pairs each with a Matches method that checks whether a caller's string
 * equals that label. The Matches methods read the property on every call, so matching always uses
 * the label text current at that moment. Nothing is cached or stored, and the class holds no
 * state.
 */
#nullable disable
namespace Routing
{
    /// <summary>
    /// The attribute keeps this class hidden from COM clients, so only managed code in this
    /// assembly reaches it.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    internal static class LabelCatalog
    {
        /// <summary>
        /// Each getter calls ResourceStrings.GetString with its own constant key on every read and
        /// keeps no copy, so repeated reads repeat the lookup.
        /// </summary>
        internal static string Label1
        {
            get
            {
                return ResourceStrings.GetString(308);
            }
        }
        internal static string Label2
        {
            get
            {
                return ResourceStrings.GetString(381);
            }
        }
        internal static string Label3
        {
            get
            {
                return ResourceStrings.GetString(454);
            }
        }
        internal static string Label4
        {
            get
            {
                return ResourceStrings.GetString(527);
            }
        }
        internal static string Label5
        {
            get
            {
                return ResourceStrings.GetString(600);
            }
        }
        internal static string Label6
        {
            get
            {
                return ResourceStrings.GetString(673);
            }
        }
        internal static string Label7
        {
            get
            {
                return ResourceStrings.GetString(746);
            }
        }
        internal static string Label8
        {
            get
            {
                return ResourceStrings.GetString(819);
            }
        }
        internal static string Label9
        {
            get
            {
                return ResourceStrings.GetString(892);
            }
        }
        internal static string Label10
        {
            get
            {
                return ResourceStrings.GetString(965);
            }
        }
        internal static string Label11
        {
            get
            {
                return ResourceStrings.GetString(1038);
            }
        }
        internal static string Label12
        {
            get
            {
                return ResourceStrings.GetString(1111);
            }
        }
        /// <summary>
        /// The comparison uses the invariant culture and ignores case, so "Route" and "ROUTE" match
        /// the same label whatever the current culture. Equals is called on s, so a null s throws
        /// NullReferenceException rather than returning false. If the label itself is null, the
        /// result is false.
        /// </summary>
        public static bool MatchesLabel3(string s)
        {
            return s.Equals(Label3, System.StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool MatchesLabel2(string s)
        {
            return s.Equals(Label2, System.StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool MatchesLabel1(string s)
        {
            return s.Equals(Label1, System.StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool MatchesLabel4(string s)
        {
            return s.Equals(Label4, System.StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool MatchesLabel5(string s)
        {
            return s.Equals(Label5, System.StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool MatchesLabel6(string s)
        {
            return s.Equals(Label6, System.StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool MatchesLabel7(string s)
        {
            return s.Equals(Label7, System.StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool MatchesLabel8(string s)
        {
            return s.Equals(Label8, System.StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool MatchesLabel9(string s)
        {
            return s.Equals(Label9, System.StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool MatchesLabel10(string s)
        {
            return s.Equals(Label10, System.StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool MatchesLabel11(string s)
        {
            return s.Equals(Label11, System.StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// The same rules hold here as in the other Matches methods: the label is fetched again on
        /// each call, case is ignored, and s must not be null.
        /// </summary>
        public static bool MatchesLabel12(string s)
        {
            return s.Equals(Label12, System.StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
