/*
 * Wraps a numeric code and resolves its name and acronym lazily from the ItemCatalog3.Entries
 * lookup, falling back to the fixed Unknown entry when the code is absent. Static helpers sort raw
 * numbers into fixed inclusive bands. Instance checks combine catalog membership with the legacy
 * and special code sets to answer Matches for a GradeLevel. Acronym lookups go through a reverse
 * index built once from the same catalog.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    class DiagnosticCode
    {
        #region Structures, enumerations, constants
        public static readonly IEnumerable<uint> ReservedCodes = new uint[] { 300U, 301U, 302U, 303U, 304U, 305U, 306U, 307U, 308U, 309U, 310U, 311U, 312U };
        public static readonly Standard Unknown = new Standard("Segregated Ballast", "Segregated Ballast", 0U, "Tank");
        /// <summary>
        /// Reverse index from acronym to code, ignoring case. ToDictionary throws on acronyms that
        /// differ only by case, and that failure surfaces when the type is first initialized.
        /// </summary>
        private static readonly Dictionary<string, uint> codesByAcronym = ItemCatalog3.Entries.ToDictionary(pair => pair.Value.Acronym, pair => pair.Key, StringComparer.OrdinalIgnoreCase);
        #endregion

        #region Static and Instantiation methods
        /// <summary>
        /// Unlike the static overload, falls back to Unknown rather than null, so Name and Acronym
        /// always get an object to read.
        /// </summary>
        private Standard GetInfo()
        {
            Standard standard;
            return ItemCatalog3.Entries.TryGetValue(Code, out standard) ? standard : Unknown;
        }

        /// <summary>
        /// Returns null for codes missing from the catalog.
        /// </summary>
        public static Standard GetInfo(uint code)
        {
            Standard standard;
            return ItemCatalog3.Entries.TryGetValue(code, out standard) ? standard : null;
        }

        public static string GetAcronym(uint code)
        {
            DiagnosticCode diagnosticCode = new DiagnosticCode(code);
            return diagnosticCode.Acronym;
        }

        public static DiagnosticCode FromAcronym(string acronym)
        {
            // Returns null for an unknown acronym instead of throwing.
            return (!codesByAcronym.ContainsKey(acronym)) ? null : new DiagnosticCode(codesByAcronym[acronym]);
        }

        public static DiagnosticCode CreateUnknown()
        {
            // Presetting info means the catalog is never consulted for this instance's name or
            // acronym.
            return new DiagnosticCode(0U) { info = Unknown };
        }

        private readonly uint code;

        internal DiagnosticCode(uint code)
        {
            this.code = code;
        }
        #endregion

        #region Properties and indexers
        public uint Code
        {
            get
            {
                return code;
            }
        }

        /// <summary>
        /// Filled on the first read of Name or Acronym and reused afterwards.
        /// </summary>
        private Standard info;
        #endregion

        #region Methods
        /// <summary>
        /// The bands are inclusive and adjacent: 299 is core, while 300 is reserved.
        /// </summary>
        public static bool IsCoreRange(uint code)
        {
            return (code >= 1U) && (code <= 299U);
        }

        public static bool IsReservedRange(uint code)
        {
            return code >= 300U && code <= 399U;
        }

        public static bool IsExtendedRange(uint code)
        {
            return code >= 400U && code <= 499U;
        }

        public static bool IsLegacyRange(uint code)
        {
            return code >= 500U && code <= 599U;
        }

        public string Name
        {
            get
            {
                if (info == null)
                {
                    info = GetInfo();
                }

                return info.Name;
            }
        }

        public override string ToString()
        {
            return Acronym + " (" + Code + ") - " + Name;
        }

        public bool IsKnown
        {
            get
            {
                return ItemCatalog3.Entries.ContainsKey(Code);
            }
        }

        /// <summary>
        /// A code missing from the catalog fails every level. Option2 reduces to "not legacy",
        /// because the special and legacy sets are disjoint. For example, 21385 fails Option2 and
        /// passes Option1. Any unlisted enum value returns false.
        /// </summary>
        public bool Matches(GradeLevel gradeLevel)
        {
            if (!ItemCatalog3.Entries.ContainsKey(Code))
            {
                return false;
            }

            switch (gradeLevel)
            {
                case GradeLevel.Option0:
                    return IsKnownStandard;
                case GradeLevel.Option2:
                    return IsSpecialCode(this) || IsStandard(this);
                case GradeLevel.Option1:
                    return IsKnownLegacy;
            }

            return false;
        }

        public bool IsKnownStandard
        {
            get
            {
                return ItemCatalog3.Entries.ContainsKey(Code) && IsStandard(this);
            }
        }

        public bool IsKnownLegacy
        {
            get
            {
                return ItemCatalog3.Entries.ContainsKey(Code) && IsLegacyCode(this);
            }
        }

        private static bool IsSpecialCode(DiagnosticCode diagnosticCode)
        {
            // Two inclusive bands, holding 61 and 4 codes.
            return (diagnosticCode.Code >= 20484U && diagnosticCode.Code <= 20544U) || (diagnosticCode.Code >= 21484U && diagnosticCode.Code <= 21487U);
        }

        public static bool IsStandard(DiagnosticCode diagnosticCode)
        {
            return !IsLegacyCode(diagnosticCode) && !IsSpecialCode(diagnosticCode);
        }

        public static bool IsLegacyCode(DiagnosticCode diagnosticCode)
        {
            return (diagnosticCode.Code == 21384U) || (diagnosticCode.Code == 21385U) || (diagnosticCode.Code == 21386U);
        }

        /// <summary>
        /// Calls GetInfo afresh rather than using the cached info, so codes outside the catalog are
        /// checked against Unknown.
        /// </summary>
        public bool Validate(TimeSlot timeSlot, int version)
        {
            return GetInfo().SupportsAmlVersion(timeSlot, version);
        }

        public string Acronym
        {
            get
            {
                if (info == null)
                {
                    info = GetInfo();
                }

                return info.Acronym;
            }
        }
        #endregion
    }
}
