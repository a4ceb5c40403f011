/*
 * Filters data series by a spherical polygon, first by cell bounds and then by each series'
 * extent.
 */
using System.Collections.Generic;

namespace Routing {
  internal class CellExtentQuery : EntryFilter {
    private SphericalPolygon boundary;

    internal CellExtentQuery(SphericalPolygon polygon) {
      boundary = polygon;
    }

    public override bool MatchesAll {
      get { return true; }
    }

    public override IEnumerable<IDataSeries> SelectFrom(CellCollection cells) {
      // Selects by the polygon's bounding box rather than its outline; Matches then tests each
      // series' extent against the polygon itself.
      return cells.CellsIntersecting(boundary.Bounds);
    }

    public override bool Matches(IDataSeries series) {
      return series.Extent.ContainsSegment(boundary);
    }
  }
}
