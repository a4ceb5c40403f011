namespace Routing
{
    /// <summary>
    /// Validator for codes
    /// </summary>
    internal class CodeValidator : DelegatingView
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="CodeValidator"/> class.
        /// </summary>
        /// <param name="blockID">analyzer to wrap</param>
        public CodeValidator(ChainAnalyzer blockID)
            : base(blockID)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="CodeValidator"/> class.
        /// </summary>
        /// <param name="blockID">view whose inner analyzer is wrapped</param>
        public CodeValidator(DelegatingView blockID)
            : base(blockID.inner)
        {
        }

        /// <summary>
        /// Validates the name format
        /// </summary>
        /// <param name="reefName">Name to validate</param>
        /// <returns>True if is valid</returns>
        public static bool IsWellFormed(string reefName)
        {
            // The length check must come first, because the later fixed-position reads at indexes
            // 0 to 11 rely on the string holding exactly 12 characters. A null argument throws
            // here rather than returning false.
            if (reefName.Length != 12)
            {
                return false;
            }

            // Only the first two characters are checked here, and any letter or digit in any case
            // passes. Case is enforced only by IsCanonical.
            for (int c = 0; c <= 1; c++)
            {
                if (char.IsLetterOrDigit(reefName[c]) == false)
                {
                    return false;
                }
            }

            // The third character must be a single digit from 1 to 6. The parsed value is not used
            // after this check.
            if (!TryParseRegionNumber(reefName, out int regionNumber))
            {
                return false;
            }

            // IndexOf finds the first dot, so a dot anywhere before index 8 fails the check. The
            // dot at index 8 leaves exactly three characters after it, at indexes 9 to 11.
            int reefNameSeperator = reefName.IndexOf('.');
            if (reefNameSeperator != 8)
            {
                return false;
            }

            // The three characters after the dot must parse as an int. Because int.TryParse allows
            // a leading sign or surrounding whitespace by default, a value such as "-12" also
            // passes. Characters 3 to 7 are not checked at all here.
            if (!int.TryParse(reefName.Substring(reefNameSeperator + 1, 3), out int reefCode))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the name (Character case is strict)
        /// </summary>
        /// <param name="reefName">string to validate</param>
        /// <returns>bool to return</returns>
        public static bool IsCanonical(string reefName)
        {
            // Every canonical name is also well formed; the extra checks below apply only case
            // rules.
            if (!IsWellFormed(reefName))
            {
                return false;
            }

            // A character that is not a digit must be an uppercase letter. Index 2 is skipped
            // because it is already known to be a digit from 1 to 6.
            for (int c = 0; c <= 1; c++)
            {
                if (char.IsDigit(reefName[c]) == false)
                {
                    if (char.IsUpper(reefName[c]) == false)
                    {
                        return false;
                    }
                }
            }

            // Indexes 3 to 7 get their first check here, so a lowercase letter, a symbol or a
            // space in that range makes a name well formed but not canonical.
            for (int c = 3; c <= 7; c++)
            {
                if (char.IsDigit(reefName[c]) == false)
                {
                    if (char.IsUpper(reefName[c]) == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Validate the Region Number value (1:6) held in the third character
        /// </summary>
        /// <param name="reefName">string to validate</param>
        /// <param name="regionNumber">parsed out value</param>
        /// <returns>bool to return</returns>
        private static bool TryParseRegionNumber(string reefName, out int regionNumber)
        {
            // The out value is always assigned, even on failure. When the digit is out of range it
            // still holds the parsed digit, so callers should read it only when the method returns
            // true.
            regionNumber = 0;
            if (int.TryParse(reefName.Substring(2, 1), out int regionNumberParsed))
            {
                regionNumber = regionNumberParsed;

                if (regionNumberParsed < 1 || regionNumberParsed > 6)
                {
                    return false;
                }

                return true;
            }

            return false;
        }
    }
}
