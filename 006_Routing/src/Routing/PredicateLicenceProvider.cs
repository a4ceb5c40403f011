/*
 * Adapts a predicate delegate to IFilter, so LicenceResolver can take any lambda as its licence
 * filter.
 */
using System;

namespace Routing {
  internal class PredicateLicenceProvider : IFilter {
    private Predicate<IDataSeries> predicate;

    public PredicateLicenceProvider(Predicate<IDataSeries> match) {
      predicate = match;
    }

    public bool Matches(IDataSeries series) {
      return predicate.Invoke(series);
    }
  }
}
