/*
 * Matches unit and separator symbols at a position in a string. Each SymbolKind maps to a list of
 * accepted strings, and the constructor extends some of those lists according to ParseMode.
 * TryMatchAt tests one kind at the current position and advances the caller's position on a match.
 * MatchKind runs TryMatchAt over four kinds in a fixed order. Callers pass the same ref position
 * through successive calls to walk along the text.
 */
using System;
using System.Collections.Generic;

namespace Routing
{
    internal class SymbolTable
    {
        /// <summary>
        /// These are literal symbol constants. Matching uses only the Alternates lists, which are
        /// filled from StringHeap, so changing these constants does not change what is recognised.
        /// </summary>
        private const string OrdinalSymbol = "º";
        private const string DegreeSymbol = "°";
        private const string BulletSymbol = "•";
        private const string MiddleDotSymbol = "·";
        private const string PrimeSymbol = "′";
        private const string DoublePrimeSymbol = "″";
        private const string AcuteSymbol = "´";
        private const string ApostropheSymbol = "’";
        private const string ClosingQuoteSymbol = "”";
        private const string TonosSymbol = "΄";
        /// <summary>
        /// Holds one list of accepted strings per SymbolKind, with an entry for every member of the
        /// enum, so the lookup in TryMatchAt finds a key for any kind. The initializer runs per
        /// instance, so constructor additions stay within this table. List order is match priority,
        /// because TryMatchAt stops at the first alternate that begins the text. Ordinal, MiddleDot
        /// and Prime start from the same heap entry.
        /// </summary>
        public Dictionary<SymbolKind, List<string>> Alternates = new Dictionary<SymbolKind, List<string>>
        {
            {
                SymbolKind.None,
                new List<string>
                {
                    StringHeap.ReadString(452)
                }
            },
            {
                SymbolKind.Degree,
                new List<string>
                {
                    StringHeap.ReadString(455)
                }
            },
            {
                SymbolKind.Minute,
                new List<string>
                {
                    StringHeap.ReadString(458)
                }
            },
            {
                SymbolKind.Second,
                new List<string>
                {
                    StringHeap.ReadString(461)
                }
            },
            {
                SymbolKind.Ordinal,
                new List<string>
                {
                    StringHeap.ReadString(464)
                }
            },
            {
                SymbolKind.Bullet,
                new List<string>
                {
                    StringHeap.ReadString(467)
                }
            },
            {
                SymbolKind.MiddleDot,
                new List<string>
                {
                    StringHeap.ReadString(464)
                }
            },
            {
                SymbolKind.Prime,
                new List<string>
                {
                    StringHeap.ReadString(464)
                }
            },
            {
                SymbolKind.DoublePrime,
                new List<string>
                {
                    StringHeap.ReadString(470)
                }
            },
            {
                SymbolKind.Acute,
                new List<string>
                {
                    StringHeap.ReadString(185)
                }
            },
            {
                SymbolKind.Apostrophe,
                new List<string>
                {
                    StringHeap.ReadString(188)
                }
            },
            {
                SymbolKind.ClosingQuote,
                new List<string>
                {
                    StringHeap.ReadString(22)
                }
            },
            {
                SymbolKind.Tonos,
                new List<string>
                {
                    ""
                }
            },
            {
                SymbolKind.Space,
                new List<string>
                {
                    ""
                }
            }
        };
        /// <summary>
        /// Extends the base lists for the chosen mode: Default appends alternates to nine kinds,
        /// Compact to four, and Extended leaves the initial lists unchanged. Appended entries go
        /// after the base entry, so they are tried only when the base entry does not match.
        /// </summary>
        public SymbolTable(ParseMode mode)
        {
            if (mode == ParseMode.Default)
            {
                Alternates[SymbolKind.Tonos].AddRange((IEnumerable<string>)new List<string>
                {
                    StringHeap.ReadString(473),
                    StringHeap.ReadString(476),
                    StringHeap.ReadString(479),
                    StringHeap.ReadString(482),
                    StringHeap.ReadString(487),
                    StringHeap.ReadString(490),
                    StringHeap.ReadString(493)
                });
                Alternates[SymbolKind.Space].Add(StringHeap.ReadString(496));
                Alternates[SymbolKind.Acute].AddRange((IEnumerable<string>)new List<string>
                {
                    StringHeap.ReadString(487),
                    StringHeap.ReadString(473),
                    StringHeap.ReadString(499)
                });
                Alternates[SymbolKind.Apostrophe].AddRange((IEnumerable<string>)new List<string>
                {
                    StringHeap.ReadString(502),
                    StringHeap.ReadString(505),
                    StringHeap.ReadString(508),
                    StringHeap.ReadString(511)
                });
                Alternates[SymbolKind.ClosingQuote].AddRange((IEnumerable<string>)new List<string>
                {
                    StringHeap.ReadString(514),
                    StringHeap.ReadString(519),
                    StringHeap.ReadString(522),
                    StringHeap.ReadString(525),
                    StringHeap.ReadString(530)
                });
                Alternates[SymbolKind.DoublePrime].Add(StringHeap.ReadString(535));
                Alternates[SymbolKind.Minute].Add(StringHeap.ReadString(467));
                Alternates[SymbolKind.Second].AddRange((IEnumerable<string>)new List<string>
                {
                    StringHeap.ReadString(538),
                    StringHeap.ReadString(557),
                    StringHeap.ReadString(568),
                    StringHeap.ReadString(577)
                });
                Alternates[SymbolKind.Degree].AddRange((IEnumerable<string>)new List<string>
                {
                    StringHeap.ReadString(590),
                    StringHeap.ReadString(611),
                    StringHeap.ReadString(624),
                    StringHeap.ReadString(635)
                });
            }
            if (mode == ParseMode.Compact)
            {
                Alternates[SymbolKind.None].Add(StringHeap.ReadString(473));
                Alternates[SymbolKind.Degree].Add(StringHeap.ReadString(502));
                Alternates[SymbolKind.Minute].Add(StringHeap.ReadString(519));
                Alternates[SymbolKind.Second].Add(StringHeap.ReadString(487));
            }
        }
        /// <summary>
        /// Tests whether any alternate of the given kind begins the text at position, and on the
        /// first one that does, moves position past it. Position is left unchanged on every other
        /// exit. Position must lie between 0 and text.Length or Substring throws. At the end of the
        /// text, a fixed result read from Numbers is returned without consulting the lists.
        /// </summary>
        public bool TryMatchAt(SymbolKind kind, string text, ref int position)
        {
            string rest = text.Substring(position);

            if (string.IsNullOrEmpty(rest))
            {
                return Numbers.ReadInt32(805) != 0;
            }                

            // A shorter alternate listed before a longer one that begins with it always wins, so
            // the longer one is never consumed.
            foreach (string alternate in Alternates[kind])
            {
                if (rest.StartsWith(alternate))
                {
                    position += alternate.Length;
                    return Numbers.ReadInt32(809) != 0;
                }
            }
            return Numbers.ReadInt32(813) != 0;
        }
        /// <summary>
        /// Tries Minute, Second, Prime and DoublePrime in that order and returns the first kind
        /// TryMatchAt accepts, with position advanced by that call. Returns null when none is
        /// accepted. Because kinds are tried in order, a string listed under more than one of them
        /// is reported as the earlier kind.
        /// </summary>
        public SymbolKind? MatchKind(string text, ref int position)
        {
            using (List<SymbolKind>.Enumerator enumerator = new List<SymbolKind>()
            {
                SymbolKind.Minute,
                SymbolKind.Second,
                SymbolKind.Prime,
                SymbolKind.DoublePrime
            }.GetEnumerator())
            {
                while (enumerator.MoveNext()) 
                {
                    SymbolKind kind = enumerator.Current;

                    if (TryMatchAt(kind, text, ref position))
                    {
                        return new SymbolKind?(kind);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Chooses which extra alternates the constructor appends.
        /// </summary>
        public enum ParseMode
        {
            Default,
            Extended,
            Compact
        }

        public enum SymbolKind
        {
            None,
            Degree,
            Minute,
            Second,
            Ordinal,
            Bullet,
            MiddleDot,
            Prime,
            DoublePrime,
            Acute,
            Apostrophe,
            ClosingQuote,
            Tonos,
            Space
        }
    }
}
