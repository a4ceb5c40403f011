using System;
using System.Linq;
using System.Collections.Generic;

namespace Routing
{
    /// <summary>
    /// Base class for sets of calculations performed against collections of areas. For voyages,
    /// this is often (but not always) the route. 
    /// </summary>
    public abstract class EntryFilter
    {
        /// <summary>
        /// Characterise this instance against an area
        /// </summary>
        /// <param name="area">The area.</param>
        /// <returns>The characterisation of this instance against the input area.</returns>
        public abstract bool Matches(IDataSeries area);

        /// <summary>
        /// Gets a value indicating whether this instance can characterise a collection of areas itself.
        /// </summary>
        public abstract bool MatchesAll { get; }

        /// <summary>
        /// Characterise a collection of areas against this instance. Returns an appropriate value for each area in the collection.
        /// </summary>
        /// <param name="areas">The areas.</param>
        public abstract IEnumerable<IDataSeries> SelectFrom(
            CellCollection areas);

        /// <summary>
        /// Includes the areas that carry the supported tag and belong to the supported provider.
        /// </summary>
        public static EntryFilter ForSupportedProvider()
        {
            // An area must pass both tests: it carries the tag and belongs to that provider.
            // Either test alone does not include it.
            return new PredicateFilter((Predicate<IDataSeries>)(area =>
                GeneralExtensions2.HasTag(area, ResourceStrings.GetString(467052)) &&
                area.Provider.Guid == ProductGuids.ThirdTypeId));
        }

        /// <summary>
        /// Includes all.
        /// </summary>
        public static EntryFilter ForAll()
        {
            // Every area is included, including suppressed ones.
            return new PredicateFilter((Predicate<IDataSeries>)(area => true));
        }

        /// <summary>
        /// Characterises areas against the supplied polygon.
        /// </summary>
        /// <param name="polygon">The polygon.</param>
        public static EntryFilter FromSource(
            SphericalPolygon polygon)
        {
            return new CellExtentQuery(polygon);
        }

        /// <summary>
        /// Filters an area collection by the result the package source gives for each area name.
        /// </summary>
        /// <param name="packageSource">The package source.</param>
        public static EntryFilter ByNameMatcher(IPackageSource packageSource)
        {
            // The package source is asked once per area, each time Matches is called. Only areas
            // whose package reports Exists are kept.
            return new PredicateFilter((Predicate<IDataSeries>)(area =>
            {
                return packageSource.GetPackage(area.Name).HasBaseVersion;
            }));
        }

        /// <summary>
        /// Filter area collection by those matching the provider id and name
        /// </summary>
        /// <param name="names">Names of the areas</param>
        /// <param name="providerGuid">ProviderId of the areas</param>
        public static EntryFilter ByProviderNames(
            string[] names,
            Guid providerGuid)
        {
            // The provider is checked first, so names are only looked up for areas from that
            // provider.
            return new PredicateFilter((Predicate<IDataSeries>)(area =>
            {
                if (area.Provider.Guid == providerGuid)
                {
                    // This is an exact, case-sensitive lookup through the default string equality.
                    // It is a linear scan of the array for each area.
                    return names.Contains(area.Name);
                }

                return false;
            }));
        }

        /// <summary>
        /// Combines the supplied filters into a group.
        /// </summary>
        /// <param name="filters">The filters.</param>
        public static EntryFilter Union(
            params EntryFilter[] filters)
        {
            // AnyPermitGroup is given all supplied filters. An empty argument list gives a group
            // with no filters.
            return new AnyPermitGroup(filters);
        }

        /// <summary>
        /// Combines the supplied filters into a group.
        /// </summary>
        /// <param name="filters">The filters.</param>
        public static EntryFilter Intersection(
            params EntryFilter[] filters)
        {
            // AnyPermitGroup is given all supplied filters.
            return new AnyPermitGroup(filters);
        }

        /// <summary>
        /// Includes the areas that are not suppressed.
        /// </summary>
        public static EntryFilter NotSuppressed()
        {
            // Only the Suppressed flag is tested. Provider and name are ignored.
            return new PredicateFilter((Predicate<IDataSeries>)(area => !area.Suppressed));
        }

        /// <summary>
        /// Includes by area name.
        /// </summary>
        /// <param name="name">The area name.</param>
        public static EntryFilter ByName(string name)
        {
            // This uses string equality, so the match is exact and case-sensitive. A null name
            // matches only areas whose Name is null.
            return new PredicateFilter((Predicate<IDataSeries>)(area => name == area.Name));
        }
    }
}
