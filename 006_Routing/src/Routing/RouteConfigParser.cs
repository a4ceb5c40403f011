/*
 * Turns a fixed-width configuration string into a RouteCatalog by reading a count, splitting the
 * rest into short-code items and code items, and then opening or closing the RegionEntry filters
 * of the catalog returned by RouteCatalog.CloneEntries. Two reserved short codes only set catalog
 * flags, and group short codes expand through RouteCatalog rules. Entries in ManagedShortCodes are
 * opened by their short code and closed otherwise, while a later pass opens or closes entries by
 * their Code and AdditionalCodes. Each item that is used is removed from its list, so anything
 * left at the end is reported in an ArgumentException, as is malformed input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal static class RouteConfigParser
    {

        /// <summary>
        /// Short codes of the entries that are switched by short code rather than by code;
        /// membership decides which of the passes below touch an entry. The first value is also the
        /// rule group that the parser handles on its own.
        /// </summary>
        private static readonly List<string> ManagedShortCodes = new List<string>
        {
            EmbeddedStringTable.ReadString(3130),
            EmbeddedStringTable.ReadString(2982),
            EmbeddedStringTable.ReadString(2989),
            EmbeddedStringTable.ReadString(3062),
            EmbeddedStringTable.ReadString(3069),
            EmbeddedStringTable.ReadString(6019),
            EmbeddedStringTable.ReadString(6026),
            EmbeddedStringTable.ReadString(6033),
            EmbeddedStringTable.ReadString(6040),
            EmbeddedStringTable.ReadString(6047),
            EmbeddedStringTable.ReadString(6054),
            EmbeddedStringTable.ReadString(6061),
            EmbeddedStringTable.ReadString(6068),
            EmbeddedStringTable.ReadString(6075),
            EmbeddedStringTable.ReadString(6082),
            EmbeddedStringTable.ReadString(6089),
            EmbeddedStringTable.ReadString(3076),
            EmbeddedStringTable.ReadString(6096),
            EmbeddedStringTable.ReadString(6103),
            EmbeddedStringTable.ReadString(6110),
            EmbeddedStringTable.ReadString(6117),
            EmbeddedStringTable.ReadString(6124),
            EmbeddedStringTable.ReadString(6131),
            EmbeddedStringTable.ReadString(3236),
            EmbeddedStringTable.ReadString(3341),
            EmbeddedStringTable.ReadString(6138),
            EmbeddedStringTable.ReadString(6145)
        };

        /// <summary>
        /// Returns the configured catalog or throws ArgumentException, always with the same stored
        /// parameter name. Input is cut at fixed offsets, not at separators, so every item must
        /// have exactly the expected width.
        /// </summary>
        public static RouteCatalog ParseRouteConfig(string config)
        {
            if (string.IsNullOrEmpty(config))
            {
                throw new ArgumentException(EmbeddedStringTable.ReadString(5319), EmbeddedStringTable.ReadString(5388));
            }
            // Rejects input below a stored minimum length before any Substring call is made.
            if (config.Length < EmbeddedData2.ReadInt32(2226))
            {
                throw new ArgumentException(EmbeddedStringTable.ReadString(5415), EmbeddedStringTable.ReadString(5388));
            }
            int codeCount;
            // The count field has a fixed offset and width; it sets how many short-code items come
            // before the code items, so a wrong count shifts every later item into the wrong
            // section.
            if (!int.TryParse(config.Substring(EmbeddedData2.ReadInt32(2230), EmbeddedData2.ReadInt32(2234)), out codeCount))
            {
                throw new ArgumentException(EmbeddedStringTable.ReadString(5514), EmbeddedStringTable.ReadString(5388));
            }
            var shortCodes = new List<string>();
            var codes = new List<string>();
            RouteCatalog catalog = RouteCatalog.CloneEntries();
            // Substring throws ArgumentOutOfRangeException when an item runs past the end of the
            // string, for example a trailing partial item; the catch below turns that into
            // ArgumentException and keeps the original as the inner exception.
            try
            {
                // Both the end of the short-code section and the start of the code section grow
                // with codeCount times a stored stride, which is how the count divides the two
                // sections.
                for (int i = EmbeddedData2.ReadInt32(2238); i < EmbeddedData2.ReadInt32(2250) + codeCount * EmbeddedData2.ReadInt32(2254); i += EmbeddedData2.ReadInt32(2246))
                {
                    string shortCodeItem = config.Substring(i, EmbeddedData2.ReadInt32(2242));
                    shortCodes.Add(shortCodeItem);
                }
                // Code items run to the end of the string, so their number is not stored and comes
                // only from the config length.
                for (int j = EmbeddedData2.ReadInt32(2258) + codeCount * EmbeddedData2.ReadInt32(2262); j < config.Length; j += EmbeddedData2.ReadInt32(2270))
                {
                    string codeItem = config.Substring(j, EmbeddedData2.ReadInt32(2266));
                    codes.Add(codeItem);
                }
                // The two reserved short codes only set catalog flags; removing them here keeps
                // the final leftover check from reporting them as unknown.
                if (shortCodes.Contains(EmbeddedStringTable.ReadString(5650)))
                {
                    shortCodes.Remove(EmbeddedStringTable.ReadString(5650));
                    catalog.UseEnvNavRegRouting = (EmbeddedData2.ReadInt32(2274) != 0);
                }
                else
                {
                    catalog.UseEnvNavRegRouting = (EmbeddedData2.ReadInt32(2278) != 0);
                }
                if (shortCodes.Contains(EmbeddedStringTable.ReadString(5657)))
                {
                    shortCodes.Remove(EmbeddedStringTable.ReadString(5657));
                    catalog.UseAntiPiracyRouting = (EmbeddedData2.ReadInt32(2282) != 0);
                }
                else
                {
                    catalog.UseAntiPiracyRouting = (EmbeddedData2.ReadInt32(2286) != 0);
                }
                // When this rule group is listed, every entry in its rule is closed, and when it
                // is absent every one is opened. Single needs exactly one filter per rule code and
                // otherwise throws InvalidOperationException, which the catch below does not
                // convert.
                if (shortCodes.Contains(EmbeddedStringTable.ReadString(3130)))
                {
                    using (var ruleEnumerator = RouteCatalog.GetRuleCodes(EmbeddedStringTable.ReadString(3130)).GetEnumerator())
                    {
                        while (ruleEnumerator.MoveNext())
                        {
                            var closedRuleCode = ruleEnumerator.Current;
                            catalog.Filters.Single((RegionEntry candidate) => candidate.ShortCode == closedRuleCode).CloseIfFlagged();
                        }
                    }

                    shortCodes.Remove(EmbeddedStringTable.ReadString(3130));
                }
                else
                {
                    using (var openRuleEnumerator = RouteCatalog.GetRuleCodes(EmbeddedStringTable.ReadString(3130)).GetEnumerator())
                    {
                        while (openRuleEnumerator.MoveNext())
                        {
                            var openedRuleCode = openRuleEnumerator.Current;
                            catalog.Filters.Single((RegionEntry candidate) => candidate.ShortCode == openedRuleCode).OpenIfFlagged();
                        }
                    }
                }
                // Managed entries whose short codes are in this list are skipped by the managed
                // pass below, although a listed one can still be opened by the later pass over
                // leftover short codes.
                var excludedShortCodes = new List<string>
                {
                    EmbeddedStringTable.ReadString(5664),
                    EmbeddedStringTable.ReadString(5671),
                    EmbeddedStringTable.ReadString(5678),
                    EmbeddedStringTable.ReadString(5685),
                    EmbeddedStringTable.ReadString(5692),
                    EmbeddedStringTable.ReadString(5699),
                    EmbeddedStringTable.ReadString(5706),
                    EmbeddedStringTable.ReadString(5713),
                    EmbeddedStringTable.ReadString(5720),
                    EmbeddedStringTable.ReadString(5727),
                    EmbeddedStringTable.ReadString(5734),
                    EmbeddedStringTable.ReadString(5741),
                    EmbeddedStringTable.ReadString(5748),
                    EmbeddedStringTable.ReadString(5755),
                    EmbeddedStringTable.ReadString(5762),
                    EmbeddedStringTable.ReadString(5769),
                    EmbeddedStringTable.ReadString(5776),
                    EmbeddedStringTable.ReadString(5783),
                    EmbeddedStringTable.ReadString(5790),
                    EmbeddedStringTable.ReadString(5797),
                    EmbeddedStringTable.ReadString(5804)
                };
                var expandedCodes = new List<string>();
                var matchedCodes = new List<string>();
                // Group short codes are replaced by the codes their rules expand to, so a list [A,
                // G], where G's rule yields B and C, becomes [A, B, C]. Expansion goes one level
                // deep, because appended codes are not checked for rules again.
                using (var shortCodeEnumerator = shortCodes.GetEnumerator())
                {
                    while (shortCodeEnumerator.MoveNext())
                    {
                        var listedCode = shortCodeEnumerator.Current;
                        if (RouteCatalog.HasRule(listedCode))
                        {
                            matchedCodes.Add(listedCode);
                            using (var expandedEnumerator = RouteCatalog.GetRuleCodes(listedCode).GetEnumerator())
                            {
                                while (expandedEnumerator.MoveNext())
                                {
                                    var expandedCode = expandedEnumerator.Current;
                                    expandedCodes.Add(expandedCode);
                                }
                            }
                        }
                    }
                }
                // RemoveAll drops every copy of a matched group, while List.Remove would drop only
                // the first.
                shortCodes.RemoveAll((string candidateCode) => matchedCodes.Any((string matched) => candidateCode == matched));
                shortCodes.AddRange(expandedCodes);
                // Managed pass: an entry is opened if its short code is listed and closed
                // otherwise. When it is closed, one copy of its Code is also taken out of codes.
                foreach (var managedEntry in from candidate in catalog.Filters
                                             where ManagedShortCodes.Contains(candidate.ShortCode)
                                             select candidate)
                {
                    if (!excludedShortCodes.Contains(managedEntry.ShortCode))
                    {
                        if (!(managedEntry.ShortCode == EmbeddedStringTable.ReadString(3130)))
                        {
                            if (shortCodes.Contains(managedEntry.ShortCode))
                            {
                                managedEntry.OpenIfFlagged();
                                shortCodes.Remove(managedEntry.ShortCode);
                            }
                            else
                            {
                                managedEntry.CloseIfFlagged();
                                if (codes.Contains(managedEntry.Code))
                                {
                                    codes.Remove(managedEntry.Code);
                                }
                            }
                        }
                    }
                }
                // matchedCodes is reused here to collect leftover short codes that match any
                // filter, managed or not.
                matchedCodes.Clear();
                using (var remainingEnumerator = shortCodes.GetEnumerator())
                {
                    while (remainingEnumerator.MoveNext())
                    {
                        var remainingCode = remainingEnumerator.Current;
                        // Each short code still listed, including excluded managed ones and
                        // duplicates, opens the first filter with that short code. Short codes
                        // with no filter stay in the list and are reported at the end.
                        RegionEntry foundEntry = catalog.Filters.FirstOrDefault((RegionEntry candidate) => candidate.ShortCode == remainingCode);
                        if (foundEntry != null)
                        {
                            foundEntry.OpenIfFlagged();
                            matchedCodes.Add(remainingCode);
                        }
                    }
                }
                shortCodes.RemoveAll((string candidateCode) => matchedCodes.Any((string matched) => matched == candidateCode));
                // Selects entries by comparing their ManagedShortCodes membership, as 1 or 0, with
                // a stored value. Each one is closed when its Code is listed. Otherwise it is
                // opened and then closed again if any of its AdditionalCodes is listed, and each
                // matching code is used up once.
                foreach (var unmanagedEntry in from candidate in catalog.Filters
                                               where (ManagedShortCodes.Contains(candidate.ShortCode) ? 1 : 0) == EmbeddedData2.ReadInt32(3588)
                                               select candidate)
                {
                    if (codes.Contains(unmanagedEntry.Code))
                    {
                        unmanagedEntry.CloseIfFlagged();
                        codes.Remove(unmanagedEntry.Code);
                    }
                    else
                    {
                        unmanagedEntry.OpenIfFlagged();
                        if (unmanagedEntry.AdditionalCodes != null)
                        {
                            foreach (string additionalCode in unmanagedEntry.AdditionalCodes)
                            {
                                if (codes.Contains(additionalCode))
                                {
                                    unmanagedEntry.CloseIfFlagged();
                                    codes.Remove(additionalCode);
                                }
                            }
                        }
                    }
                }
                // Runs after the managed pass, so a listed additional code closes a managed entry
                // even if its short code opened it earlier.
                foreach (var additionalEntry in from candidate in catalog.Filters
                                                where ManagedShortCodes.Contains(candidate.ShortCode)
                                                select candidate)
                {
                    if (additionalEntry.AdditionalCodes != null)
                    {
                        foreach (string extraCode in additionalEntry.AdditionalCodes)
                        {
                            if (codes.Contains(extraCode))
                            {
                                additionalEntry.CloseIfFlagged();
                                codes.Remove(extraCode);
                            }
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException innerException)
            {
                throw new ArgumentException(EmbeddedStringTable.ReadString(5811), EmbeddedStringTable.ReadString(5388), innerException);
            }
            // Codes of managed entries are used up without changing any state, so listing them is
            // accepted but has no effect. Only one copy is removed, so a duplicate still counts as
            // a leftover.
            foreach (var countryEntry in from candidate in catalog.Filters
                                         where ManagedShortCodes.Contains(candidate.ShortCode)
                                         select candidate)
            {
                if (codes.Contains(countryEntry.Code))
                {
                    codes.Remove(countryEntry.Code);
                }
            }
            // Anything not used up is treated as unknown: leftover short codes and codes are
            // merged into one message, so an unknown short code X and a stray code Y both appear
            // in the text.
            if (shortCodes.Any<string>() || codes.Any<string>())
            {
                shortCodes.AddRange(codes);
                throw new ArgumentException(string.Format(EmbeddedStringTable.ReadString(5894), string.Join(EmbeddedStringTable.ReadString(3431), shortCodes)), EmbeddedStringTable.ReadString(5388));
            }
            return catalog;
        }
    }
}
