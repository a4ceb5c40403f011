/*
 * Picks one data series from the candidates: the first one the licence filter accepts, otherwise
 * the first one by provider priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing {
  internal class LicenceResolver : MeasureCombiner {
    private List<Guid> order;
    private IFilter licenceProvider;

    public LicenceResolver(IFilter provider, params Guid[] providerOrder) {
      Order = providerOrder.ToList();
      LicenceProvider = provider;
    }

    public LicenceResolver(params Guid[] providerOrder)
		  : this(null, providerOrder) {
    }

    public List<Guid> Order {
      get { return order; }
      set { order = value; }
    }

    public IFilter LicenceProvider {
      get { return licenceProvider; }
      set { licenceProvider = value; }
    }

    public override IDataSeries Combine(IEnumerable<IDataSeries> candidates) {
      // Without a filter, or when the filter accepts no candidate, control falls through to the
      // priority list.
      if (LicenceProvider != null) {
        foreach (var series in candidates)
          if (LicenceProvider.Matches(series))
            return series;
      }

      // Order beats candidate order: with Order [A, B] and candidates from B then A, A's series is
      // returned; the result is null if no provider matches.
      foreach (var providerGuid in Order) {
        var series = candidates.FirstOrDefault(candidate => candidate.Provider.Guid == providerGuid);
        if (series != null)
          return series;
      }

      return null;
    }
  }
}
