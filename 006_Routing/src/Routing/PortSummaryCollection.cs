/*
 * Builds port summaries from records and a stop collection, then finds them by name or code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
  internal class PortSummaryCollection : IEnumerable<PortSummary>
  {
    private readonly List<PortSummary> _summaries;

    internal PortSummaryCollection()
    {
      this._summaries = new List<PortSummary>();
    }

    internal PortSummaryCollection(IReadOnlyList<PortRecord> records, StopCollection stops)
    {
      this._summaries = records
        .Select(record => new PortSummary(record, stops.FirstOrDefault(port => object.ReferenceEquals(record.NearestPort, port.Port))))
        .ToList();
    }

    public IEnumerator<PortSummary> GetEnumerator()
    {
      return this._summaries.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    public PortSummary FindByName(string name)
    {
      // SingleOrDefault returns null on no match and throws if two summaries match; the comparison
      // mode is an integer read from embedded data.
      return this._summaries.SingleOrDefault(summary => string.Equals(summary.Name, name, (StringComparison) EmbeddedData2.ReadInt32(2868)));
    }

    public PortSummary FindByCode(string code)
    {
      return this._summaries.SingleOrDefault(summary => string.Equals(summary.Code, code, (StringComparison) EmbeddedData2.ReadInt32(2872)));
    }
  }
}
