namespace Routing
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Filter for ids grouped by category
    /// </summary>
    internal class IdFilter
    {
        /// <summary>
        /// Allowed values for the first category
        /// </summary>
        private readonly IReadOnlyList<uint> mvValues;

        /// <summary>
        /// Allowed values for the second category
        /// </summary>
        private readonly IReadOnlyList<uint> noValues;

        /// <summary>
        /// Allowed values for the third category
        /// </summary>
        private readonly IReadOnlyList<uint> gvValues;

        /// <summary>
        /// Values that are excluded when given.
        /// </summary>
        private readonly IReadOnlyList<uint> otherValues;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdFilter"/> class.
        /// </summary>
        /// <param name="mvListReef">First category list of ids</param>
        /// <param name="noListReef">Second category list of ids</param>
        /// <param name="gvListReef">Third category list of ids</param>
        /// <param name="otherValues">Values to be excluded</param>
        public IdFilter(
            uint[] mvListReef,
            uint[] noListReef,
            uint[] gvListReef,
            uint[] otherValues = null)
        {
            // Each list is copied, so later changes to the caller's arrays do not affect the
            // filter. A null category array throws here.
            this.mvValues = new List<uint>(mvListReef);
            this.noValues = new List<uint>(noListReef);
            this.gvValues = new List<uint>(gvListReef);
            // A null exclusion array is kept as null rather than an empty list, and the methods
            // below test for that case.
            this.otherValues = otherValues != null ?
        new List<uint>(otherValues) : null;
        }

        /// <summary>
        /// Returns true if the value is in any category
        /// </summary>
        /// <param name="id">id Value</param>
        /// <returns>true if valid</returns>
        public bool ContainsId(uint id)
        {
            // This method ignores both the excluded values and the fixed values 128, 129 and 132,
            // so it can return true for an id that IsAllowed rejects.
            if (this.mvValues.Contains(id) ||
                this.noValues.Contains(id) ||
                this.gvValues.Contains(id))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the ids for a corresponding category
        /// </summary>
        /// <param name="vegTypeAbbreviation">Category abbreviation</param>
        /// <returns>List of id values</returns>
        public IEnumerable<uint> GetIds(string vegTypeAbbreviation)
        {
            // Matching is an exact, case-sensitive string comparison against resource strings. An
            // unmatched or null abbreviation gives an empty sequence rather than an error.
            if (vegTypeAbbreviation == ResourceStrings.GetString(151953))
            {
                // The stored list itself is returned, without removing excluded values or 128, 129
                // and 132.
                return this.mvValues;
            }

            if (vegTypeAbbreviation == ResourceStrings.GetString(151956))
            {
                return this.noValues;
            }

            if (vegTypeAbbreviation == ResourceStrings.GetString(151959))
            {
                return this.gvValues;
            }

            return Enumerable.Empty<uint>();
        }

        /// <summary>
        /// Returns true if the value is in any category, is not 128, 129 or 132
        /// and is not among the excluded values
        /// </summary>
        /// <param name="id">Value to check</param>
        /// <returns>true if allowed</returns>
        public bool IsAllowed(uint id)
        {
            // These three ids are rejected before any list lookup, even when a category list
            // contains them.
            if (id == 132 ||
                id == 128 ||
                id == 129)
            {
                return false;
            }

            if (this.mvValues.Contains(id) ||
                this.noValues.Contains(id) ||
                this.gvValues.Contains(id))
            {
                // An exclusion only affects ids that are already in some category; without an
                // exclusion list, membership in a category is enough.
                if (this.otherValues != null)
                {
                    return !this.otherValues.Contains(id);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the id is allowed for the category.
        /// </summary>
        /// <param name="id">id to check</param>
        /// <param name="vegTypeAbbreviation">Category abbreviation</param>
        /// <returns>true | false</returns>
        public bool IsAllowedIn(uint id, string vegTypeAbbreviation)
        {
            // The empty-list default makes an unknown or null abbreviation reject every id.
            IReadOnlyList<uint> mechanisms = new List<uint>();
            if (vegTypeAbbreviation == ResourceStrings.GetString(151953))
            {
                mechanisms = this.mvValues;
            }
            else if (vegTypeAbbreviation == ResourceStrings.GetString(151956))
            {
                mechanisms = this.noValues;
            }
            else if (vegTypeAbbreviation == ResourceStrings.GetString(151959))
            {
                mechanisms = this.gvValues;
            }

            if (id == 132 || id == 128 || id == 129)
            {
                return false;
            }

            // This gives the same result as IsAllowed, but restricted to the single matched
            // category.
            return mechanisms.Contains(id) &&
                (this.otherValues == null ||
                !this.otherValues.Contains(id));
        }
    }
}
