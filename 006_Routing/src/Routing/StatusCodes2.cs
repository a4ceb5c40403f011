namespace Routing {
    /// <summary>
    /// Two-letter names of the record name codes (RCNM) of a record key; a code not listed is
    /// shown as its number.
    /// </summary>
    internal static class StatusCodes2 {
        public static string GetLabel(uint recordType) {
            switch (recordType) {
                case 10: return "DS";
                case 20: return "DP";
                case 30: return "DH";
                case 40: return "DA";
                case 50: return "CR";
                case 60: return "ID";
                case 70: return "IO";
                case 80: return "IS";
                case 90: return "IR";
                case 100: return "FE";
                case 110: return "VI";
                case 120: return "VC";
                case 130: return "VE";
                case 140: return "VF";
                default: return recordType.ToString();
            }
        }
    }
}
