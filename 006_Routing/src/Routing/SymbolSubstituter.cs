/*
 * Matches typographic symbols in text against per-token lists of candidate strings. Each instance
 * builds its own table that maps every SymbolToken to a list starting with one base entry from
 * ResourceStrings. The constructor then appends extra candidates depending on the
 * SubstitutionLevel. TryMatchToken tests one token's candidates at a given position and moves the
 * position past the first match. FindToken runs TryMatchToken over a short fixed list of tokens
 * and reports the first token that matches.
 */
using System.Collections.Generic;

namespace Routing
{
    public class SymbolSubstituter
    {
        private const string OrdinalChar = "º";
        private const string DegreeChar = "°";
        private const string BulletChar = "•";
        private const string MiddleDotChar = "·";
        private const string PrimeChar = "′";
        private const string DoublePrimeChar = "″";
        private const string AcuteChar = "´";
        private const string RightSingleQuoteChar = "’";
        private const string RightDoubleQuoteChar = "”";
        private const string GreekTonosChar = "΄";

        /// <summary>
        /// Instance field initialised per object, so the constructor's AddRange and Add calls
        /// change only this instance's lists. Every SymbolToken value has a key here, so the
        /// indexer lookups below find an entry. List order matters, because base entries are tried
        /// before anything the constructor appends. Several tokens start with the same resource id:
        /// DoublePrime, Acute and Apostrophe all begin with entry 21530.
        /// </summary>
        public System.Collections.Generic.Dictionary<SymbolSubstituter.SymbolToken, System.Collections.Generic.List<string>> SubstitutionTable = new System.Collections.Generic.Dictionary<SymbolSubstituter.SymbolToken, System.Collections.Generic.List<string>>
        {
            {
                SymbolSubstituter.SymbolToken.Degree,
                new List<string>
                {
                    ResourceStrings.GetString(382834)
                }
            },
            {
                SymbolSubstituter.SymbolToken.Prime,
                new List<string>
                {
                    ResourceStrings.GetString(79587)
                }
            },
            {
                SymbolSubstituter.SymbolToken.Bullet,
                new List<string>
                {
                    ResourceStrings.GetString(382837)
                }
            },
            {
                SymbolSubstituter.SymbolToken.MiddleDot,
                new List<string>
                {
                    ResourceStrings.GetString(382840)
                }
            },
            {
                SymbolSubstituter.SymbolToken.DoublePrime,
                new List<string>
                {
                    ResourceStrings.GetString(21530)
                }
            },
            {
                SymbolSubstituter.SymbolToken.Ordinal,
                new List<string>
                {
                    ResourceStrings.GetString(3107)
                }
            },
            {
                SymbolSubstituter.SymbolToken.Acute,
                new List<string>
                {
                    ResourceStrings.GetString(21530)
                }
            },
            {
                SymbolSubstituter.SymbolToken.Apostrophe,
                new List<string>
                {
                    ResourceStrings.GetString(21530)
                }
            },
            {
                SymbolSubstituter.SymbolToken.RightSingleQuote,
                new List<string>
                {
                    ResourceStrings.GetString(109618)
                }
            },
            {
                SymbolSubstituter.SymbolToken.GreekTonos,
                new List<string>
                {
                    ResourceStrings.GetString(2797)
                }
            },
            {
                SymbolSubstituter.SymbolToken.Ellipsis,
                new List<string>
                {
                    ResourceStrings.GetString(109621)
                }
            },
            {
                SymbolSubstituter.SymbolToken.RightDoubleQuote,
                new List<string>
                {
                    ResourceStrings.GetString(2789)
                }
            },
            {
                SymbolSubstituter.SymbolToken.Spacing,
                new List<string>
                {
                    ""
                }
            },
            {
                SymbolSubstituter.SymbolToken.Blank,
                new List<string>
                {
                    ""
                }
            }
        };

        /// <summary>
        /// Appends candidates after the base entries according to level. None extends nine tokens,
        /// Full adds one candidate each to four tokens, and Partial enters neither branch, so the
        /// base table stays as initialised.
        /// </summary>
        public SymbolSubstituter(SymbolSubstituter.SubstitutionLevel level)
        {
            if (level == SymbolSubstituter.SubstitutionLevel.None)
            {
                this.SubstitutionTable[SymbolSubstituter.SymbolToken.Acute].AddRange(new List<string>
                {
                    ResourceStrings.GetString(2283),
                    ResourceStrings.GetString(23571),
                    ResourceStrings.GetString(4492),
                    ResourceStrings.GetString(382843),
                    ResourceStrings.GetString(61712),
                    ResourceStrings.GetString(7748),
                    ResourceStrings.GetString(9898)
                });

                this.SubstitutionTable[SymbolSubstituter.SymbolToken.Degree].AddRange(new List<string>
                {
                    ResourceStrings.GetString(382848)
                });

                this.SubstitutionTable[SymbolSubstituter.SymbolToken.Prime].AddRange(new List<string>
                {
                    ResourceStrings.GetString(61712),
                    ResourceStrings.GetString(2283),
                    ResourceStrings.GetString(382851)
                });

                this.SubstitutionTable[SymbolSubstituter.SymbolToken.Bullet].AddRange(new List<string>
                {
                    ResourceStrings.GetString(21407),
                    ResourceStrings.GetString(382854),
                    ResourceStrings.GetString(382857),
                    ResourceStrings.GetString(382860)
                });

                this.SubstitutionTable[SymbolSubstituter.SymbolToken.MiddleDot].AddRange(new List<string>
                {
                    ResourceStrings.GetString(382863),
                    ResourceStrings.GetString(65037),
                    ResourceStrings.GetString(382868),
                    ResourceStrings.GetString(382871),
                    ResourceStrings.GetString(382876)
                });

                this.SubstitutionTable[SymbolSubstituter.SymbolToken.GreekTonos].AddRange(new List<string>
                {
                    ResourceStrings.GetString(382881)
                });

                this.SubstitutionTable[SymbolSubstituter.SymbolToken.Apostrophe].AddRange(new List<string>
                {
                    ResourceStrings.GetString(3107)
                });

                this.SubstitutionTable[SymbolSubstituter.SymbolToken.Spacing].AddRange(new List<string>
                {
                    ResourceStrings.GetString(382884),
                    ResourceStrings.GetString(382903),
                    ResourceStrings.GetString(382914),
                    ResourceStrings.GetString(382923)
                });

                this.SubstitutionTable[SymbolSubstituter.SymbolToken.Blank].AddRange(new List<string>
                {
                    ResourceStrings.GetString(382936),
                    ResourceStrings.GetString(382957),
                    ResourceStrings.GetString(382970),
                    ResourceStrings.GetString(382981)
                });
            }

            // Add places each candidate at the end of its list. For example, under Full the Prime
            // list becomes the 79587 entry followed by the 61712 entry.
            if (level == SymbolSubstituter.SubstitutionLevel.Full)
            {
                this.SubstitutionTable[SymbolSubstituter.SymbolToken.DoublePrime].Add(ResourceStrings.GetString(2283));
                this.SubstitutionTable[SymbolSubstituter.SymbolToken.Bullet].Add(ResourceStrings.GetString(21407));
                this.SubstitutionTable[SymbolSubstituter.SymbolToken.MiddleDot].Add(ResourceStrings.GetString(65037));
                this.SubstitutionTable[SymbolSubstituter.SymbolToken.Prime].Add(ResourceStrings.GetString(61712));
            }
        }

        /// <summary>
        /// Returns true and moves position past the first candidate of token found at position.
        /// Otherwise it returns false and leaves position unchanged. Candidates are tried in list
        /// order, so an earlier short candidate wins over a later, longer one that begins the same
        /// way.
        /// </summary>
        public bool TryMatchToken(SymbolSubstituter.SymbolToken token, string text, ref int position)
        {
            // Substring throws ArgumentOutOfRangeException when position is negative or beyond
            // text.Length, and a null text throws before any matching. A text of length 5 with
            // position 5 yields an empty string, so the method returns false.
            string remaining = text.Substring(position);
            if (string.IsNullOrEmpty(remaining))
            {
                return false;
            }

            // StartsWith(string) compares using the current culture.
            foreach (string candidate in this.SubstitutionTable[token])
            {
                if (remaining.StartsWith(candidate))
                {
                    // Advances by the matched candidate's own length. A three-character candidate
                    // matched at position 4 leaves position at 7, ready for the caller's next
                    // match.
                    position += candidate.Length;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first of four tokens whose list has a candidate at position, advancing
        /// position past that candidate. Returns null with position unchanged when none of them
        /// match. Tokens outside this list, such as Degree or Bullet, are tried only through direct
        /// TryMatchToken calls.
        /// </summary>
        public SymbolSubstituter.SymbolToken? FindToken(string text, ref int position)
        {
            // The list order is the priority: when candidates of two tokens both match at
            // position, the earlier token is returned.
            using (System.Collections.Generic.IEnumerator<SymbolSubstituter.SymbolToken> enumerator = new List<SymbolSubstituter.SymbolToken>
            {
                SymbolSubstituter.SymbolToken.RightSingleQuote,
                SymbolSubstituter.SymbolToken.RightDoubleQuote,
                SymbolSubstituter.SymbolToken.GreekTonos,
                SymbolSubstituter.SymbolToken.Ellipsis
            }.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SymbolSubstituter.SymbolToken token = enumerator.Current;
                    // A failed attempt leaves position untouched, so each token is tested at the
                    // same starting position.
                    if (this.TryMatchToken(token, text, ref position))
                    {
                        return token;
                    }
                }
            }

            // Null signals no match, because Ordinal has the value 0 and a default enum value
            // would look like a real result.
            return null;
        }

        /// <summary>
        /// Members take implicit values 0 to 13 in declared order. The table is keyed by these
        /// values, so a new member needs its own table entry before TryMatchToken can look it up.
        /// </summary>
        public enum SymbolToken
        {
            Ordinal,
            Degree,
            Bullet,
            MiddleDot,
            Prime,
            DoublePrime,
            Acute,
            Apostrophe,
            RightSingleQuote,
            RightDoubleQuote,
            GreekTonos,
            Ellipsis,
            Spacing,
            Blank
        }

        /// <summary>
        /// Only None and Full are tested by the constructor.
        /// </summary>
        public enum SubstitutionLevel
        {
            None,
            Partial,
            Full
        }
    }
}
