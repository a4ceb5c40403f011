/*
 * A tag pairs a numeric code with a raw string value and takes its meaning from a
 * ProductDefinition looked up in CodeMapRegistry.CodeMap. Unknown codes get a placeholder
 * definition instead. The definition is resolved lazily and cached in one field. That field is
 * shared by Name, Acronym, Type, FormatValue and IsValidValue, which all branch on the
 * definition's LoadCase and its ValueInfoList. FormatValue turns raw text into display text: coded
 * values become names, lists become joined names, and date codes become culture-formatted dates.
 * IsValidValue checks the same raw text against the same type rules. Static helpers cover acronym
 * lookups and null-safe checks on whether a tag has a value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Routing
{
    internal class DicomTag
    {
        /// <summary>
        /// Cached definition: null until Name, Acronym, Type or FormatValue first needs it, then
        /// kept for the tag's lifetime, since the code it derives from is readonly.
        /// </summary>
        private ProductDefinition definition;
        private readonly uint code;

        private readonly string value;
        public DicomTag(uint code, string value)
        {
            this.code = code;
            this.value = value;
        }

        /// <summary>
        /// Reverse index from acronym to code, built once from the registry and matched ignoring
        /// case. ToDictionary throws on duplicate keys, so every acronym in the map must be unique
        /// regardless of case.
        /// </summary>
        private static readonly Dictionary<string, uint> codesByAcronym = CodeMapRegistry.CodeMap.ToDictionary(entry => entry.Value.Acronym, entry => entry.Key, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Builds a throwaway tag with an empty value so the lookup reuses ResolveDefinition. For
        /// an unregistered code it returns the placeholder acronym made from the formatted resource
        /// string.
        /// </summary>
        public static string GetAcronym(uint code)
        {
            DicomTag tag = new DicomTag(code, "");
            return tag.Acronym;
        }

        /// <summary>
        /// Returns null when no registered acronym matches. A null acronym makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public static ProductDefinition FindByAcronym(string acronym)
        {
            if (!codesByAcronym.ContainsKey(acronym))
            {
                return null;
            }
            return CodeMapRegistry.CodeMap[codesByAcronym[acronym]];
        }

        /// <summary>
        /// Round-trips code to acronym and back to code before indexing the registry. For a
        /// registered code this yields that code's own entry, as long as acronyms are unique. For
        /// an unregistered code the placeholder acronym normally misses the index, so the result is
        /// null.
        /// </summary>
        public static ProductDefinition FindByCode(uint code)
        {
            string acronym = GetAcronym(code);
            if (!codesByAcronym.ContainsKey(acronym))
            {
                return null;
            }
            return CodeMapRegistry.CodeMap[codesByAcronym[acronym]];
        }

        public bool IsKnown
        {
            get
            {
                return CodeMapRegistry.CodeMap.ContainsKey(Code);
            }
        }

        /// <summary>
        /// Unregistered codes get a fresh definition whose name and acronym are both the formatted
        /// resource text with the code inserted, typed LoadCase.Option6. It is not added to the
        /// registry, so each tag builds its own. Because no branch in FormatValue or IsValidValue
        /// handles Option6, such tags display their raw value and always validate.
        /// </summary>
        private ProductDefinition ResolveDefinition()
        {
            if (IsKnown)
            {
                return CodeMapRegistry.CodeMap[Code];
            }
            string name = string.Format(ResourceStrings.GetString(148021), Code);
            return ProductDefinition.Create(name, name, Code, LoadCase.Option6);
        }

        /// <summary>
        /// Resolves and caches the definition on first read. The other lazy getters below share the
        /// same cache.
        /// </summary>
        public string Name
        {
            get
            {
                if (definition == null)
                {
                    definition = ResolveDefinition();
                }
                return definition.Name;
            }
        }

        public string Acronym
        {
            get
            {
                if (definition == null)
                {
                    definition = ResolveDefinition();
                }
                return definition.Acronym;
            }
        }

        public LoadCase Type
        {
            get
            {
                if (definition == null)
                {
                    definition = ResolveDefinition();
                }
                return definition.Type;
            }
        }

        public uint Code
        {
            get
            {
                return code;
            }
        }

        public string Value
        {
            get
            {
                return value;
            }
        }

        /// <summary>
        /// Chooses a rendering by Type. When parsing fails inside a branch, the exception is
        /// swallowed and control falls through to the raw Value at the end.
        /// </summary>
        public string FormatValue(CultureInfo culture)
        {
            if (definition == null)
            {
                definition = ResolveDefinition();
            }
            // List values: every item of SplitValues becomes a name. Empty items show a resource
            // placeholder, and numbers with no matching ValueInfo are shown as typed. For example,
            // "3,,7" where only 3 has a ValueInfo gives that name, the placeholder and "7", joined
            // by the resource separator. A non-numeric item throws FormatException, so the whole
            // list falls back to the raw text.
            if (Type == LoadCase.Option3)
            {
                try
                {
                    List<string> names = new List<string>();
                    foreach (string item in SplitValues())
                    {
                        if (string.IsNullOrEmpty(item))
                        {
                            names.Add(ResourceStrings.GetString(148048));
                        }
                        else
                        {
                            uint itemCode = uint.Parse(item, CultureInfo.InvariantCulture);
                            ProductDefinition.ValueInfo info = definition.ValueInfoList.FirstOrDefault(valueInfo => valueInfo.Code == itemCode);
                            if (info != null)
                            {
                                names.Add(info.Name);
                            }
                            else
                            {
                                names.Add(item);
                            }
                        }
                    }
                    // The list is empty only when Value is empty, in which case the empty raw
                    // value is returned below.
                    if (names.Count > 0)
                    {
                        return string.Join(ResourceStrings.GetString(2283), names);
                    }
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }
            // Single coded value: the number is replaced by the name of its ValueInfo. An
            // unmatched or unparseable number leaves the raw text.
            if (Type == LoadCase.Option2)
            {
                try
                {
                    if (string.IsNullOrEmpty(Value))
                    {
                        return Value;
                    }
                    uint valueCode = GetValueAsUInt();
                    ProductDefinition.ValueInfo info = definition.ValueInfoList.FirstOrDefault(valueInfo => valueInfo.Code == valueCode);
                    if (info != null)
                    {
                        return info.Name;
                    }
                    return Value;
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }
            // Only codes listed in GetDateCodes are reformatted. A null result from
            // FormatDateValue keeps the raw text.
            if (Type == LoadCase.Option0)
            {
                if (HasDateFallback())
                {
                    string formatted = FormatDateValue(culture);
                    if (formatted != null)
                    {
                        return formatted;
                    }
                }
            }
            return Value;
        }

        /// <summary>
        /// Throws FormatException or OverflowException for text that is not a number in the uint
        /// range.
        /// </summary>
        public uint GetValueAsUInt()
        {
            return uint.Parse(Value, CultureInfo.InvariantCulture);
        }

        public double GetValueAsDouble()
        {
            return double.Parse(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only valid for list-typed tags. Both comma and slash separate items, and empty items are
        /// kept, so "1,/2" yields "1", "", "2".
        /// </summary>
        public List<string> SplitValues()
        {
            if (Type != LoadCase.Option3)
            {
                throw new InvalidOperationException(ResourceStrings.GetString(148065));
            }
            if (string.IsNullOrEmpty(Value))
            {
                return new List<string>();
            }
            char[] separators = new char[]
            {
				',',
				'/'
            };
            return Value.Split(separators).ToList();
        }

        /// <summary>
        /// Returns null when any item, including an empty one, is not numeric. An OverflowException
        /// for a number above uint.MaxValue is not caught here and reaches the caller.
        /// </summary>
        public List<uint> GetValuesAsUInts()
        {
            try
            {
                return SplitValues().Select(item => uint.Parse(item, CultureInfo.InvariantCulture)).ToList();
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// The exact form is checked first, so a value both parsers accept counts as Exact.
        /// </summary>
        public DateKind GetDateKind()
        {
            if (IsExactDate())
            {
                return DateKind.Exact;
            }
            if (IsLooseDate())
            {
                return DateKind.Loose;
            }
            return DateKind.Unknown;
        }

        public bool IsAnyDate()
        {
            if (!IsExactDate())
            {
                return IsLooseDate();
            }
            return true;
        }

        public bool IsExactDate()
        {
            DateTime dateTime;
            return TryParseExactDate(out dateTime);
        }

        public bool IsLooseDate()
        {
            DateTime dateTime;
            return TryParseLooseDate(out dateTime);
        }

        /// <summary>
        /// Throws ArgumentException whose message embeds the raw value when the text is not in one
        /// of the exact forms.
        /// </summary>
        public DateTime GetExactDate()
        {
            DateTime result;
            if (!TryParseExactDate(out result))
            {
                throw new ArgumentException(ResourceStrings.GetString(148118) + Value + ResourceStrings.GetString(148141));
            }
            return result;
        }

        public DateTime GetLooseDate()
        {
            DateTime result;
            if (!TryParseLooseDate(out result))
            {
                throw new ArgumentException(ResourceStrings.GetString(148118) + Value + ResourceStrings.GetString(148234));
            }
            return result;
        }

        /// <summary>
        /// Accepts only lengths 8, 6 and 4, read as year digits followed by optional month and day
        /// digits. If the two day characters equal a resource marker, the day becomes 1. Six
        /// characters give the first day of the month, and four give the first day of the year.
        /// Invalid numbers, such as month 13, and a null Value both throw inside the try. The bare
        /// catch turns any of these into false.
        /// </summary>
        private bool TryParseExactDate(out DateTime date)
        {
            date = default(DateTime);
            try
            {
                if (Value.Length == 8)
                {
                    if (Value.Substring(6, 2) == ResourceStrings.GetString(96599))
                    {
                        date = new DateTime(int.Parse(Value.Substring(0, 4), CultureInfo.InvariantCulture), int.Parse(Value.Substring(4, 2), CultureInfo.InvariantCulture), 1);
                    }
                    else
                    {
                        date = new DateTime(int.Parse(Value.Substring(0, 4), CultureInfo.InvariantCulture), int.Parse(Value.Substring(4, 2), CultureInfo.InvariantCulture), int.Parse(Value.Substring(6, 2), CultureInfo.InvariantCulture));
                    }
                    return true;
                }
                if (Value.Length == 6)
                {
                    date = new DateTime(int.Parse(Value.Substring(0, 4), CultureInfo.InvariantCulture), int.Parse(Value.Substring(4, 2), CultureInfo.InvariantCulture), 1);
                    return true;
                }
                if (Value.Length == 4)
                {
                    date = new DateTime(int.Parse(Value.Substring(0, 4), CultureInfo.InvariantCulture), 1, 1);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Tries two resource-supplied formats in order under a culture named by a resource. The
        /// second is attempted only when the first fails, and a new CultureInfo is created on every
        /// call.
        /// </summary>
        private bool TryParseLooseDate(out DateTime date)
        {
            if (!DateTime.TryParseExact(Value, ResourceStrings.GetString(148333), new CultureInfo(ResourceStrings.GetString(79004)), DateTimeStyles.None, out date))
            {
                return DateTime.TryParseExact(Value, ResourceStrings.GetString(148346), new CultureInfo(ResourceStrings.GetString(79004)), DateTimeStyles.None, out date);
            }
            return true;
        }

        /// <summary>
        /// Returns null for values shorter than four characters. First it tries the two regex-gated
        /// loose forms. Otherwise it normalizes the characters after the four-digit year and tries
        /// a full date, then year and month, then year only. Each attempt is rebuilt with a
        /// resource separator and parsed with the invariant culture. Example: eight digits whose
        /// day is invalid fail the first attempt, then format from their year and month alone.
        /// </summary>
        private string FormatDateValue(CultureInfo culture)
        {
            if (Value.Length < 4)
            {
                return null;
            }
            if (Regex.IsMatch(Value, ResourceStrings.GetString(148355)))
            {
                DateTime looseDate;
                if (TryParseLooseDate(out looseDate))
                {
                    return looseDate.ToString(ResourceStrings.GetString(148378), culture);
                }
            }
            if (Regex.IsMatch(Value, ResourceStrings.GetString(148381)))
            {
                DateTime dateTime;
                if (TryParseLooseDate(out dateTime))
                {
                    return dateTime.ToString(ResourceStrings.GetString(148404), culture);
                }
            }
            string yearPart = Value.Substring(0, 4);
            string rest = Value.Substring(4);
            // A four-character remainder ending with the resource suffix keeps only its first two
            // characters, the month part.
            if (rest.Length == 4)
            {
                if (rest.EndsWith(ResourceStrings.GetString(100314)))
                {
                    rest = rest.Substring(0, 2);
                }
            }
            // A remainder made entirely of characters from the resource set is dropped, leaving
            // only the year. An empty remainder also passes All.
            if (rest.All(ch => ResourceStrings.GetString(466282).Contains(ch)))
            {
                rest = "";
            }
            string digits = yearPart + rest;
            DateTime parsed;
            // Only the first eight characters are used, so trailing characters beyond the day are
            // ignored.
            if (digits.Length >= 8 && DateTime.TryParse(digits.Substring(0, 4) + ResourceStrings.GetString(4492) + digits.Substring(4, 2) + ResourceStrings.GetString(4492) + digits.Substring(6, 2), CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                return parsed.ToString(ResourceStrings.GetString(28834), culture);
            }
            if (digits.Length >= 6 && DateTime.TryParse(digits.Substring(0, 4) + ResourceStrings.GetString(4492) + digits.Substring(4, 2) + ResourceStrings.GetString(148413), CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                return parsed.ToString(ResourceStrings.GetString(42991), culture);
            }
            if (digits.Length >= 4 && DateTime.TryParse(digits.Substring(0, 4) + ResourceStrings.GetString(148420), CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                return parsed.ToString(ResourceStrings.GetString(148433), culture);
            }
            return null;
        }

        /// <summary>
        /// Maps a level to code groups: Option1 is the single code 22284, Option0 is registered
        /// codes below 20484, and Option2 is every registered code except 22284. Unregistered codes
        /// and any other level give false.
        /// </summary>
        public bool MatchesRange(GradeLevel level)
        {
            switch (level)
            {
                case GradeLevel.Option1:
                    return IsSecondaryCode;
                case GradeLevel.Option0:
                    return IsPrimaryCode;
                case GradeLevel.Option2:
                    return IsPrimaryCode || IsTertiaryCode;
            }
            return false;
        }

        public bool IsPrimaryCode
        {
            get
            {
                if (Code < 20484u)
                {
                    if (Code != 22284u)
                    {
                        return CodeMapRegistry.CodeMap.ContainsKey(Code);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Registered codes from 20484 upward, excluding 22284.
        /// </summary>
        private bool IsTertiaryCode
        {
            get
            {
                if (Code >= 20484u)
                {
                    if (Code != 22284u)
                    {
                        return CodeMapRegistry.CodeMap.ContainsKey(Code);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True only for code 22284, and only while it is registered.
        /// </summary>
        public bool IsSecondaryCode
        {
            get
            {
                if (CodeMapRegistry.CodeMap.ContainsKey(Code))
                {
                    return Code == 22284u;
                }
                return false;
            }
        }

        /// <summary>
        /// Calls ResolveDefinition directly instead of the cached field, so an unregistered code is
        /// checked against a newly built placeholder.
        /// </summary>
        public bool CheckConstraint(TimeSlot slot, int version)
        {
            return ResolveDefinition().SupportsProductVersion(slot, version);
        }

        /// <summary>
        /// Null or empty text is valid for every type. The branches read definition directly, which
        /// works because the Type getter in each condition has already filled the cache.
        /// </summary>
        public bool IsValidValue()
        {
            if (Value == null || Value == "")
            {
                return true;
            }
            if (Type == LoadCase.Option2)
            {
                uint parsedCode;
                // Parses with the current culture, unlike GetValueAsUInt. The number must then
                // match some ValueInfo code.
                if (!uint.TryParse(Value, out parsedCode))
                {
                    return false;
                }
                using (IEnumerator<ProductDefinition.ValueInfo> enumerator = definition.ValueInfoList.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current.Code == parsedCode)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            if (Type == LoadCase.Option3)
            {
                List<uint> codes;
                // A null result means a non-numeric or empty item. The general catch also turns an
                // out-of-range number into false. Every remaining item must match a ValueInfo.
                try
                {
                    codes = GetValuesAsUInts();
                }
                catch (Exception)
                {
                    return false;
                }
                if (codes == null)
                {
                    return false;
                }
                using (List<uint>.Enumerator enumerator2 = codes.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        uint itemCode = enumerator2.Current;
                        if (!definition.ValueInfoList.Any(valueInfo => valueInfo.Code == itemCode))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            if (Type == LoadCase.Option4)
            {
                double number;
                // NumberStyles.Any under the invariant culture allows signs, thousands separators,
                // exponents and currency symbols.
                return double.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out number);
            }
            if (Type == LoadCase.Option5)
            {
                int integer;
                // Parses with the current culture and must fit in an int.
                return int.TryParse(Value, out integer);
            }
            if (Type == LoadCase.Option0)
            {
                // Date-like rules per code. These thirteen codes, excluding 1, 111 and 122, are
                // the same set GetDateCodes lists, so adding a date code means updating both.
                switch (Code)
                {
                    case 1u:
                    case 111u:
                    case 122u:
                        return Regex.IsMatch(Value, ResourceStrings.GetString(148442));
                    case 79u:
                    case 115u:
                    case 128u:
                    case 147u:
                        return IsExactDate();
                    case 85u:
                    case 86u:
                    case 118u:
                    case 119u:
                        return IsAnyDate();
                    case 130u:
                        // Code 130 accepts only a four-character year, which TryParseExactDate
                        // then reads as the first day of that year.
                        if (Value.Length != 4)
                        {
                            return false;
                        }
                        return IsExactDate();
                    case 151u:
                    case 152u:
                        return IsExactDate();
                    case 168u:
                    case 169u:
                        {
                            DateTime dateTime;
                            return DateTime.TryParseExact(Value, ResourceStrings.GetString(148455), new CultureInfo(ResourceStrings.GetString(79004)), DateTimeStyles.None, out dateTime);
                        }
                    default:
                        // Other codes of this type are not checked.
                        return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Inclusive bounds: 300 and 304 give true, 305 gives false.
        /// </summary>
        public static bool IsInRange300To304(uint code)
        {
            return code >= 300u && code <= 304u;
        }

        public static bool IsInRange400To402(uint code)
        {
            return code >= 400u && code <= 402u;
        }

        /// <summary>
        /// Rebuilds the code list on every call. A linear search over thirteen entries decides the
        /// result.
        /// </summary>
        public bool HasDateFallback()
        {
            return GetDateCodes().Contains(Code);
        }

        private static List<uint> GetDateCodes()
        {
            return new List<uint>
            {
				86u,
				85u,
				147u,
				79u,
				115u,
				128u,
				151u,
				152u,
				168u,
				169u,
				130u,
				118u,
				119u
            };
        }

        /// <summary>
        /// Uses the invariant culture, so date output does not depend on the machine's settings.
        /// </summary>
        public override string ToString()
        {
            return ToDisplayString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reading Acronym, Name and FormatValue resolves the definition if needed. For
        /// unregistered codes the placeholder name and acronym are shown.
        /// </summary>
        public string ToDisplayString(CultureInfo culture)
        {
            return Code + ResourceStrings.GetString(21617) + Acronym + ResourceStrings.GetString(148486) + Value + ResourceStrings.GetString(32846) + Name + ResourceStrings.GetString(148495) + FormatValue(culture) + ResourceStrings.GetString(32851);
        }

        /// <summary>
        /// Null-safe: a null tag, a null value and an empty value all give false. IsValuePresent
        /// behaves the same.
        /// </summary>
        public static bool HasValue(DicomTag tag)
        {
            return !string.IsNullOrEmpty(tag?.Value);
        }

        /// <summary>
        /// Never returns; every call throws a general Exception with a resource message.
        /// </summary>
        public static bool AlwaysThrow(DicomTag tag)
        {
            throw new Exception(ResourceStrings.GetString(148502));
        }

        public static bool IsValuePresent(DicomTag tag)
        {
            return !string.IsNullOrEmpty(tag?.Value);
        }

        /// <summary>
        /// Lowercases with the current culture before comparing with the resource text. Absent
        /// values give false.
        /// </summary>
        public static bool IsTrueValue(DicomTag tag)
        {
            if (IsValuePresent(tag))
            {
                return tag.Value.ToLower() == ResourceStrings.GetString(148918);
            }
            return false;
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison, false for a null tag or empty value.
        /// </summary>
        public static bool ValueEquals(DicomTag tag, string expected)
        {
            return IsValuePresent(tag) && tag.Value == expected;
        }

        /// <summary>
        /// An explicit acronym overrides the tag's own. Four resource-named acronyms print the raw
        /// value twice, with a placeholder in the second slot when it is empty. All others use the
        /// type-based FormatDumpValue. The verbose flag only changes the prefix and, for coded
        /// types, adds names.
        /// </summary>
        public System.Text.StringBuilder ToDumpText(bool verbose, string acronym = null)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            string text = acronym ?? Acronym;
            if (text == ResourceStrings.GetString(148933) || text == ResourceStrings.GetString(148946) || text == ResourceStrings.GetString(148959) || text == ResourceStrings.GetString(148972))
            {
                string prefix = verbose ? ResourceStrings.GetString(148998) : ResourceStrings.GetString(148985);
                stringBuilder.AppendLine(prefix + Code + ResourceStrings.GetString(21617) + text + ResourceStrings.GetString(149083) + Value + ResourceStrings.GetString(149094) + Name + ResourceStrings.GetString(148495) + ((Value != "") ? Value : ResourceStrings.GetString(149101)) + ResourceStrings.GetString(32851));
            }
            else
            {
                string prefix2 = verbose ? ResourceStrings.GetString(149189) : ResourceStrings.GetString(149176);
                stringBuilder.AppendLine(prefix2 + Code + ResourceStrings.GetString(21617) + text + ResourceStrings.GetString(148486) + FormatDumpValue(verbose));
            }
            return stringBuilder;
        }

        /// <summary>
        /// Option0 and Option1 values are wrapped in the same resource string on both sides. Coded
        /// and numeric types show a placeholder when empty, and coded types add their FormatValue
        /// names in verbose mode.
        /// </summary>
        private string FormatDumpValue(bool verbose)
        {
            switch (Type)
            {
                case LoadCase.Option0:
                case LoadCase.Option1:
                    return ResourceStrings.GetString(65037) + Value + ResourceStrings.GetString(65037);
                case LoadCase.Option2:
                case LoadCase.Option3:
                    if (string.IsNullOrEmpty(Value))
                    {
                        return ResourceStrings.GetString(149256);
                    }
                    if (verbose)
                    {
                        return Value + ResourceStrings.GetString(21617) + FormatValue(CultureInfo.InvariantCulture) + ResourceStrings.GetString(15645);
                    }
                    return Value;
                case LoadCase.Option4:
                case LoadCase.Option5:
                    if (string.IsNullOrEmpty(Value))
                    {
                        return ResourceStrings.GetString(149256);
                    }
                    return Value;
                default:
                    return Value;
            }
        }

        /// <summary>
        /// Returns 0 when no definition has that acronym.
        /// </summary>
        public static uint GetCodeByAcronym(string acronym)
        {
            ProductDefinition found = FindByAcronym(acronym);
            return found?.Code ?? 0u;
        }

        /// <summary>
        /// Result of GetDateKind: Exact for the fixed-length digit forms, Loose for the resource
        /// formats, otherwise Unknown.
        /// </summary>
        public enum DateKind
        {
            Unknown,
            Exact,
            Loose
        }
    }
}
