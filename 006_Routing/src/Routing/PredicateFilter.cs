using System;
using System.Collections.Generic;

namespace Routing
{
    /// <summary>
    /// Filter areas by characteristics
    /// </summary>
    internal class PredicateFilter : EntryFilter
    {
        /// <summary>
        /// This is set once in the constructor and is never null afterwards.
        /// </summary>
        private readonly Predicate<IDataSeries> predicate;

        /// <summary>
        /// Initializes a new instance of the PredicateFilter class.
        /// </summary>
        /// <param name="predicate">The predicate for characterising areas by a given characteristic.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if the predicate is null</exception>
        internal PredicateFilter(Predicate<IDataSeries> predicate)
        {
            // Rejecting null here means Matches never has to check the predicate before invoking
            // it.
            if (predicate == null)
            {
                throw new ArgumentNullException(ResourceStrings.GetString(375056));
            }

            this.predicate = predicate;
        }

        /// <summary>
        /// Characterise this instance against an area.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <returns>
        ///   <c>true</c> if the supplied area holds the requested characteristic, <c>false</c> if it does not.
        /// </returns>
        public override bool Matches(IDataSeries area)
        {
            // Any exception thrown by the predicate goes straight to the caller of Matches.
            return predicate.Invoke(area);
        }

        /// <summary>
        /// Gets a value indicating whether this instance can characterise a collection of areas itself.
        /// </summary>
        public override bool MatchesAll
        {
            // Returning false here marks this filter as unable to narrow a collection by itself.
            get { return false; }
        }

        /// <summary>
        /// Returns the supplied collection of areas unchanged.
        /// </summary>
        /// <param name="areas">The areas.</param>
        public override IEnumerable<IDataSeries> SelectFrom(
            CellCollection areas)
        {
            // Every area is returned. The actual filtering happens only when Matches is applied to
            // each area.
            return areas;
        }
    }
}
