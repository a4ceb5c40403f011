/*
 * Tests strings against two case-insensitive regular expressions whose patterns are loaded from
 * ResourceStrings, and maps a primary-pattern match to a TimeSlot. GetCategory reads one named
 * capture group and turns its first letter into one of the six Core slots. IsValidForVersion
 * chooses which pattern applies for a given format version.
 */
using System;
using System.Text.RegularExpressions;

namespace Routing {
    internal static class CodeValidator2 {
        /// <summary>
        /// Both regexes are built once, when the type is first used, and are reused by every call.
        /// </summary>
        private static readonly Regex codePattern = new Regex(ResourceStrings.GetString(147606), RegexOptions.IgnoreCase);
        private static readonly Regex secondaryCodePattern = new Regex(ResourceStrings.GetString(147738), RegexOptions.IgnoreCase);

        public static bool IsCode(String text) {
            return text != null && codePattern.IsMatch(text);
        }

        public static TimeSlot GetCategory(String text) {
            if (text == null)
                return TimeSlot.Slot0;

            Match match = codePattern.Match(text);
            if (!match.Success)
                return TimeSlot.Slot0;

            // The group name comes from ResourceStrings. ToUpperInvariant lets lowercase initials
            // accepted under IgnoreCase reach the uppercase cases; for example, 'm' becomes 'M'
            // and yields Slot4.
            char initial = match.Groups[ResourceStrings.GetString(36225)].Value.ToUpperInvariant()[0];
            switch (initial) {
                case 'C': return TimeSlot.Slot1;
                case 'E': return TimeSlot.Slot2;
                case 'L': return TimeSlot.Slot3;
                case 'M': return TimeSlot.Slot4;
                case 'R': return TimeSlot.Slot5;
                case 'S': return TimeSlot.Slot6;
                // A matched initial outside these six letters throws rather than returning Slot0,
                // which here is reserved for null or non-matching text.
                default: throw new Exception(String.Format(ResourceStrings.GetString(147427), initial));
            }
        }

        public static bool MatchesCode(String text) {
            return text != null && secondaryCodePattern.IsMatch(text);
        }

        public static bool IsValidForVersion(int version, String text) {
            switch (version) {
                case 1:
                case 2:
                    return IsCode(text);
                case 3:
                    return MatchesCode(text);
                default:
                    // Any version other than 1, 2 or 3 is rejected; the second argument is the
                    // parameter name, also read from ResourceStrings.
                    throw new ArgumentException(String.Format(ResourceStrings.GetString(147536), version), ResourceStrings.GetString(147585));
            }
        }

        /// <summary>
        /// Returns true when either the primary or the secondary pattern matches.
        /// </summary>
        public static bool IsAnyCode(String text) {
            // Evaluation short-circuits, so the secondary pattern runs only when the primary one
            // fails.
            return IsCode(text) || MatchesCode(text);
        }
    }
}
